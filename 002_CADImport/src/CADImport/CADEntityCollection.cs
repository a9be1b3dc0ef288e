using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Список примитивов с поиском по дескриптору
    /// </summary>
    [Serializable]
    public class CADEntityCollection : CADCollection<CADEntity>
    {
        private int modified;

        public CADEntityCollection()
        {
        }

        public CADEntityCollection(IEnumerable<CADEntity> items)
            : base(items)
        {
        }

        /// <summary>
        /// Примитив по индексу (объявлен здесь, чтобы целая константа не выбирала поиск по дескриптору)
        /// </summary>
        public new CADEntity this[int index]
        {
            get { return base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Примитив по дескриптору (null, если не найден)
        /// </summary>
        public CADEntity this[ulong handle]
        {
            get
            {
                foreach (CADEntity e in this)
                    if (e != null && e.Handle == handle)
                        return e;
                return null;
            }
            set
            {
                int i = FindIndex(e => e != null && e.Handle == handle);
                if (i < 0)
                    Add(value);
                else
                    base[i] = value;
                SetModified();
            }
        }

        /// <summary>
        /// Удаляет примитив с заданным дескриптором
        /// </summary>
        public bool Remove(ulong handle)
        {
            int i = FindIndex(e => e != null && e.Handle == handle);
            if (i < 0)
                return false;
            RemoveAt(i);
            SetModified();
            return true;
        }

        /// <summary>
        /// Счетчик изменений списка
        /// </summary>
        public int Modified
        {
            get { return modified; }
        }

        public void SetModified()
        {
            modified++;
        }

        public override object Clone()
        {
            return new CADEntityCollection(this);
        }
    }
}
