/*
 * A ray from StartPoint along Direction, drawn through the line base as a segment one unit long.
 * Loaded normalizes the direction and sets the second endpoint before the base loading runs, so
 * the line drawing uses start plus direction.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Луч из StartPoint в направлении Direction; Point1 = StartPoint + Direction (единичный)
    /// </summary>
    [Serializable]
    public class CADRay : CADLine
    {
        internal DPoint direction = new DPoint(1.0, 0.0, 0.0);

        public DPoint StartPoint
        {
            get { return avg; }
            set { avg = value; }
        }

        public DPoint Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        public override void Loaded(CADConverter converter)
        {
            // Example: direction (3,4,0) has length 5 and becomes (0.6,0.8,0); a zero-length
            // direction is left as is, so the endpoint equals the start.
            double len = direction.Length;
            if (len > 0.0)
                direction = direction * (1.0 / len);
            // This must come before base.Loaded, because the line's dash points are built from
            // ajh.
            ajh = avg + direction;
            base.Loaded(converter);
        }

        /// <summary>
        /// Бесконечный объект в границы чертежа не входит: только начальная точка
        /// </summary>
        public override bool GetBoxPoints(FPointProc proc, bool full)
        {
            // Only the start point is passed, with no raised copy for height.
            proc(avg);
            return true;
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADRay src = source as CADRay;
            if (src != null)
                direction = src.direction;
        }
    }
}
