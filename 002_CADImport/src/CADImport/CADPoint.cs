/*
 * A single-point entity at avg. After loading, the bounding box is set to an invalid rectangle and
 * rebuilt by ApplyBox. The bounds come from the point and, when the entity has height, from its
 * raised copy.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Точка
    /// </summary>
    [Serializable]
    public class CADPoint : CADPenLine
    {
        internal ref DPoint ajw => ref avg;

        public override EntityType EntType
        {
            get { return EntityType.Point; }
        }

        public override void Loaded(CADConverter converter)
        {
            base.Loaded(converter);
            box = DRect.BadRect;
            ApplyBox();
        }

        public override bool GetBoxPoints(FPointProc proc, bool full)
        {
            ThickPoint(proc, avg);
            return true;
        }

        internal override void CollectVertexPoints(List<DPoint> points)
        {
            points.Add(avg);
        }
    }
}
