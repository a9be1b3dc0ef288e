/*
 * Base for entities that carry an insertion point and an extrusion normal, with the normal
 * defaulting to +Z (0, 0, 1).
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Базовый класс объектов с точкой вставки и нормалью (вершины, тексты, вставки)
    /// </summary>
    [Serializable]
    public class CADCustomVertex : CADPlotEntity
    {
        internal DPoint ajw;
        internal DPoint extrusion = new DPoint(0.0, 0.0, 1.0);

        public virtual DPoint Point
        {
            get { return ajw; }
            set { ajw = value; }
        }

        public DPoint Extrusion
        {
            get { return extrusion; }
            set { extrusion = value; }
        }

        public override void AssignEntity(CADEntity source)
        {
            // Base fields are copied first. The point and the normal are copied only when the
            // source is also a CADCustomVertex; otherwise this object keeps its own values.
            base.AssignEntity(source);
            CADCustomVertex src = source as CADCustomVertex;
            if (src != null)
            {
                // Copies the ajw field directly instead of going through the virtual Point, so any
                // override of Point is bypassed.
                ajw = src.ajw;
                extrusion = src.extrusion;
            }
        }
    }
}
