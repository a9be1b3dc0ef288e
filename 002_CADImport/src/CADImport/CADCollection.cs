/*
 * A generic List for drawing objects that adds cloning, disposal of its items and a read-only view
 * of point lists as IArrayPoints. Clone makes a new list holding the same item references. Dispose
 * disposes each IDisposable item and then empties the list, so the items must not be used
 * afterwards.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Список объектов чертежа
    /// </summary>
    [Serializable]
    public class CADCollection<T> : List<T>, ICloneable, IDisposable
    {
        public CADCollection()
        {
        }

        public CADCollection(int capacity)
            : base(capacity)
        {
        }

        public CADCollection(IEnumerable<T> items)
            : base(items)
        {
        }

        /// <summary>
        /// Индекс последнего элемента
        /// </summary>
        public int Last
        {
            // Returns -1 for an empty list.
            get { return Count - 1; }
        }

        public virtual object Clone()
        {
            return new CADCollection<T>(this);
        }

        public virtual void Dispose()
        {
            foreach (T item in this)
            {
                IDisposable d = item as IDisposable;
                if (d != null)
                    d.Dispose();
            }
            Clear();
        }

        /// <summary>
        /// Список точек (DPoint или CAD2DPoint) как IArrayPoints
        /// </summary>
        public IArrayPoints ToArrayPoints()
        {
            // The wrapper keeps a reference to this list rather than a copy, so later changes to
            // the collection show through it.
            return new ArrayPoints(this);
        }

        private class ArrayPoints : IArrayPoints
        {
            private readonly List<T> list;

            public ArrayPoints(List<T> list)
            {
                this.list = list;
            }

            public DPoint GetPoint(int index)
            {
                object p = list[index];
                // Accepts only CAD2DPoint or DPoint items; any other item type makes the cast
                // throw.
                return p is CAD2DPoint ? (DPoint)(CAD2DPoint)p : (DPoint)p;
            }

            public int PointsCount()
            {
                return list.Count;
            }

            public bool Equal(int index)
            {
                DPoint p = GetPoint(index);
                // Compares at most the next three points. For A, A, A, A at index 0 it returns
                // true; nearer the end fewer points are compared, and the last index returns true.
                for (int i = index + 1; i <= index + 3 && i < list.Count; i++)
                    if (GetPoint(i) != p)
                        return false;
                return true;
            }
        }
    }
}
