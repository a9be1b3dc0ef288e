/*
 * A filled four-corner shape made of the line's two points plus point2 and point3. Corners
 * converts all four points by extrusion and returns them in outline order avg, ajh, point3,
 * point2. The drawing, bounds, vertex, outline and midpoint methods all work from that list.
 * Loaded replaces the line's dash points with the closed outline.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Закрашенный четырехугольник (углы в системе объекта, порядок 0-1-3-2)
    /// </summary>
    [Serializable]
    public class CADSolid : CADLine
    {
        internal DPoint point2;
        internal DPoint point3;

        public DPoint Point2
        {
            get { return point2; }
            set { point2 = value; }
        }

        public DPoint Point3
        {
            get { return point3; }
            set { point3 = value; }
        }

        public override EntityType EntType
        {
            get { return EntityType.Solid; }
        }

        /// <summary>
        /// Углы в мировых координатах в порядке обхода контура
        /// </summary>
        internal virtual DPoint[] Corners()
        {
            // point3 comes before point2, so the corners stored as 0-1-2-3 are walked in the
            // outline order 0-1-3-2.
            DPoint[] res = new DPoint[] { avg, ajh, point3, point2 };
            for (int i = 0; i < res.Length; i++)
                CADConst.RotateZ(ref res[i], extrusion);
            return res;
        }

        public override void Loaded(CADConverter converter)
        {
            base.Loaded(converter);
            // The base line load already filled pointsDotted with endpoints or dashes; resetting
            // it here means the solid is drawn by its outline and not by the line type.
            CADConst.ResetCollection(ref pointsDotted);
            CollectOutlinePoints(pointsDotted);
        }

        public override bool GetBoxPoints(FPointProc proc, bool full)
        {
            foreach (DPoint p in Corners())
                ThickPoint(proc, p);
            return true;
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADSolid src = source as CADSolid;
            if (src != null)
            {
                point2 = src.point2;
                point3 = src.point3;
            }
        }

        protected override bool ChangeEntityExt(double dx, double dy, double dz, CADConverter conv)
        {
            DPoint d = new DPoint(dx, dy, dz);
            // point2 and point3 move here; the base calls move ajh and avg and then reload the
            // entity.
            point2 += d;
            point3 += d;
            return base.ChangeEntityExt(dx, dy, dz, conv);
        }

        internal override void CollectVertexPoints(List<DPoint> points)
        {
            points.AddRange(Corners());
        }

        internal override void CollectOutlinePoints(List<DPoint> points)
        {
            DPoint[] c = Corners();
            points.AddRange(c);
            // The first corner is added again to close the outline, giving five points.
            points.Add(c[0]);
        }

        internal override void AddMidpoints(List<DPoint> points)
        {
            DPoint[] c = Corners();
            // The modulo pairs the last corner with the first, so four edge midpoints are added,
            // including the closing edge.
            for (int i = 0; i < c.Length; i++)
                points.Add(DPoint.Middle(c[i], c[(i + 1) % c.Length]));
        }
    }
}
