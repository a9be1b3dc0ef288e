/*
 * Builds a leader's drawing path from its control vertices and adds an arrow at the first vertex.
 * ReloadPolyPoints fills pointsPolyLine straight from controls, or for a spline leader through the
 * base spline code by passing the vertices in as fit points for that call. It then either places
 * the arrow block insert at the tip or puts a filled triangle in front of the path. AssignEntity
 * copies the arrow settings and the arrow block reference from another leader.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Выноска: ломаная (или сплайн) по вершинам Controls со стрелкой в первой вершине
    /// </summary>
    [Serializable]
    public class CADLeader : CADSpline
    {
        /// <summary>
        /// Arrow length before scaling; a product with arrowScale of zero or less suppresses the
        /// arrow.
        /// </summary>
        internal float arrowSize;
        /// <summary>
        /// A value of 0 is treated as 1 when the arrow size is computed.
        /// </summary>
        internal float arrowScale = 1f;
        internal byte arrowType;
        internal bool arrowhead = true;
        /// <summary>
        /// Has an effect only when there are more than two vertices.
        /// </summary>
        internal bool isSpline;
        /// <summary>Вставка блока стрелки</summary>
        internal CADInsert insert = new CADInsert();
        /// <summary>Дескриптор размерного стиля (строка расширенных данных)</summary>
        internal string aox;

        public float ArrowSize
        {
            get { return arrowSize; }
            set { arrowSize = value; }
        }

        public float ArrowScale
        {
            get { return arrowScale; }
            set { arrowScale = value; }
        }

        /// <summary>
        /// Индекс имени блока стрелки в CADConst.bnd
        /// </summary>
        public byte ArrowType
        {
            get { return arrowType; }
            set { arrowType = value; }
        }

        public bool Arrowhead
        {
            get { return arrowhead; }
            set { arrowhead = value; }
        }

        public bool IsSpline
        {
            get { return isSpline; }
            set { isSpline = value; }
        }

        public CADInsert Insert
        {
            get { return insert; }
        }

        public override EntityType EntType
        {
            get { return EntityType.Leader; }
        }

        /// <summary>
        /// Путь выноски и стрелка: вставка блока стрелки или, без блока, закрашиваемый треугольник
        /// в начале пути
        /// </summary>
        protected override void ReloadPolyPoints()
        {
            CADConst.ResetCollection(ref pointsPolyLine);
            CADConst.ResetCollection(ref pointsDotted);
            // With fewer than two vertices there is no direction for an arrow, so the vertices are
            // copied as they are and no arrow is built.
            if (controls.Count < 2)
            {
                pointsPolyLine.AddRange(controls);
                return;
            }
            if (isSpline && controls.Count > 2)
            {
                // The vertices are moved into fit and controls is emptied for the base call, so
                // the base spline builds its curve from them; both fields are restored afterwards
                // so the leader's vertices stay in controls.
                CADCollection<DPoint> path = fit;
                fit = controls;
                controls = new CADCollection<DPoint>();
                base.ReloadPolyPoints();
                controls = fit;
                fit = path;
            }
            else
                pointsPolyLine.AddRange(controls);
            // Example: arrowSize 2.5 with arrowScale 0 gives 2.5, and with arrowScale 2 gives 5.
            double size = arrowSize * (arrowScale == 0f ? 1f : arrowScale);
            if (!arrowhead || size <= 0.0)
                return;
            DPoint tip = pointsPolyLine[0], next = pointsPolyLine[1];
            double angle = Math.Atan2(next.Y - tip.Y, next.X - tip.X);
            if (insert.Block != null)
            {
                insert.Point = tip;
                // The block is turned by the path angle plus 180 degrees; with the second point
                // directly to the right of the tip, the angle is 0 and the insert angle is 180.
                insert.Angle = (float)(angle * 180.0 / Math.PI + 180.0);
                insert.Scale = new DPoint(size, size, size);
                insert.Layer = layer;
                insert.Color = color;
                // The insert is reloaded through the converter only when one is attached.
                if (aia != null)
                    aia.Loads(insert);
                return;
            }
            // Without a block, a triangle is built: its base centre lies size along the path from
            // the tip, and its two corners are w = size/6 to each side. Example: tip (0,0), next
            // (10,0), size 6 gives b = (6,0) and corners (6,1) and (6,-1).
            double w = size / 6.0, c = Math.Cos(angle), s = Math.Sin(angle);
            DPoint b = new DPoint(tip.X + size * c, tip.Y + size * s, tip.Z);
            // The triangle goes before the path, so pointsPolyLine starts with the triangle and
            // then the path starts again at the tip.
            pointsPolyLine.InsertRange(0, new DPoint[] { tip, new DPoint(b.X - w * s, b.Y + w * c, b.Z), new DPoint(b.X + w * s, b.Y - w * c, b.Z) });
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADLeader src = source as CADLeader;
            if (src != null)
            {
                arrowSize = src.arrowSize;
                arrowScale = src.arrowScale;
                arrowType = src.arrowType;
                arrowhead = src.arrowhead;
                isSpline = src.isSpline;
                // Only the block reference is copied; the insert's position, angle and scale are
                // set again by ReloadPolyPoints.
                insert.Block = src.insert.Block;
                aox = src.aox;
            }
        }
    }
}
