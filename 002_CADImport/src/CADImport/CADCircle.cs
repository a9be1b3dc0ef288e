using System;
using System.Collections.Generic;
using CADImport.Professional;

namespace CADImport
{
    /// <summary>
    /// Окружность (центр Point в системе объекта, радиус Radius); база дуг и эллипсов
    /// </summary>
    [Serializable]
    public class CADCircle : CADPolylineBase
    {
        internal double radius;
        /// <summary>Начальный и конечный параметры построения (градусы, конечный больше начального)</summary>
        internal double normStartParam;
        /// <summary>
        /// With start 0, a fresh object describes a full 0..360 sweep.
        /// </summary>
        internal double normEndParam = 360.0;
        internal double majorRadius;
        internal double minorRadius;
        internal double cosAngle = 1.0;
        internal double sinAngle;
        /// <summary>Центр в мировых координатах</summary>
        internal DPoint centerPoint;
        /// <summary>Центр и ось эллипса заданы в мировых координатах и еще не переведены в систему объекта</summary>
        internal bool needsPreExtrusion = true;
        internal bool useFullExtrusion = true;
        internal int Reserved294;
        internal bool PrimHard;

        /// <summary>
        /// avg holds the centre in object coordinates. RealPoint keeps the world value in
        /// centerPoint and the pre-extruded one here.
        /// </summary>
        internal ref DPoint pointValue => ref avg;
        internal CADCollection<DPoint> InsertPoints => pointsPolyLine;

        public double Radius
        {
            get { return radius; }
            set { radius = value; }
        }

        /// <summary>
        /// Центр в мировых координатах
        /// </summary>
        public DPoint RealPoint
        {
            get { return centerPoint; }
            set
            {
                DPoint p = value;
                // Only a non-default extrusion needs the world point converted, so otherwise avg
                // equals the given point.
                if (DPoint.Extruded(extrusion))
                    CADExtrusion.DoPreExtrusion(ref p, extrusion);
                avg = p;
                centerPoint = value;
            }
        }

        public override EntityType EntType
        {
            get { return EntityType.Circle; }
        }

        internal virtual void UpdateParams()
        {
            // For a circle, both radii equal the radius, there is no rotation and the sweep is
            // full.
            majorRadius = radius;
            minorRadius = radius;
            cosAngle = 1.0;
            sinAngle = 0.0;
            normStartParam = 0.0;
            normEndParam = 360.0;
        }

        /// <summary>
        /// Точка кривой для параметра param (градусы) в мировых координатах
        /// </summary>
        internal DPoint CurvePoint(double param)
        {
            double t = CADMath.Radian(param);
            // An ellipse point is rotated by (cosAngle, sinAngle) about avg. For example, radius
            // 2, avg (1,1,0) and param 90 give (1,3,0) before RotateZ.
            double x = majorRadius * Math.Cos(t), y = minorRadius * Math.Sin(t);
            DPoint p = new DPoint(avg.X + x * cosAngle - y * sinAngle, avg.Y + x * sinAngle + y * cosAngle, avg.Z);
            CADConst.RotateZ(ref p, extrusion);
            return p;
        }

        /// <summary>
        /// Разбивает кривую на Converter.NumberOfPartsInCircle отрезков
        /// </summary>
        protected override void ReloadPolyPoints()
        {
            base.ReloadPolyPoints();
            UpdateParams();
            // The centre is taken from avg after UpdateParams, so it follows the latest RealPoint.
            centerPoint = avg;
            CADConst.RotateZ(ref centerPoint, extrusion);
            double sweep = normEndParam - normStartParam;
            // The tolerance lets a sweep computed as 359.9999999999 still count as closed.
            Closed = sweep >= 360.0 - 1E-9;
            int n = CircleParts;
            // The loop makes n + 1 points, so both ends are included. With n = 4 and a full sweep
            // the params are 0, 90, 180, 270 and 360, and the last point repeats the first.
            for (int i = 0; i <= n; i++)
                pointsPolyLine.Add(CurvePoint(normStartParam + sweep * i / n));
        }

        /// <summary>
        /// Центр и точки квадрантов (0, 90, 180, 270 градусов) в мировых координатах
        /// </summary>
        internal virtual DPoint[] GetEllipseKeyPoints()
        {
            // UpdateParams runs first so the quadrants use the current radius. Element 0 is
            // centerPoint from the last ReloadPolyPoints.
            UpdateParams();
            return new DPoint[] { centerPoint, CurvePoint(0.0), CurvePoint(90.0), CurvePoint(180.0), CurvePoint(270.0) };
        }

        internal virtual DPoint[] GetVisiblePoints()
        {
            return GetEllipseKeyPoints();
        }

        /// <summary>
        /// Центр и видимые точки квадрантов
        /// </summary>
        internal DPoint[] agk()
        {
            return GetVisiblePoints();
        }

        /// <summary>
        /// Точки кривой и видимые точки квадрантов (крайние точки окружности)
        /// </summary>
        public override bool GetBoxPoints(FPointProc proc, bool full)
        {
            DPoint[] keys = GetVisiblePoints();
            // Index 0 is the centre, so it is skipped because it never lies on the boundary.
            for (int i = 1; i < keys.Length; i++)
                ThickPoint(proc, keys[i]);
            return base.GetBoxPoints(proc, full);
        }

        internal override void AddMarkers(CADCollection<Marker> markers)
        {
            AddEllipseMarkers(markers);
        }

        internal virtual void AddEllipseMarkers(CADCollection<Marker> markers)
        {
            if (CADImage.MarkersHidden())
                return;
            DPoint[] pts = GetVisiblePoints();
            // Marker index i matches pts[i] in ChangeEntityExt: 0 is the centre and 1.. are the
            // quadrants.
            markers.Add(new Marker(this, 11, 0, pts[0]));
            for (int i = 1; i < pts.Length; i++)
                markers.Add(new Marker(this, 10, i, pts[i]));
        }

        /// <summary>
        /// Маркер 0 - центр, остальные - точки окружности (новый радиус по активному маркеру)
        /// </summary>
        protected override bool ChangeEntityExt(DPoint[] pts, CADConverter conv)
        {
            // Radius changes only when a quadrant marker is active. With ahl 0 or -1 the circle
            // just moves. For example, pts[0] (0,0) and pts[2] (3,4) give radius 5.
            if (ahl > 0 && ahl < pts.Length)
                radius = DPoint.Distance(pts[0], pts[ahl]);
            // Set through RealPoint so avg gets the pre-extruded centre again.
            RealPoint = pts[0];
            conv.Loads(this);
            return true;
        }

        /// <summary>
        /// Концы незамкнутой кривой
        /// </summary>
        internal override void AddCurvePoints(List<DPoint> points)
        {
            // A closed curve has no end points, and fewer than two points give none.
            if (!Closed && pointsPolyLine.Count > 1)
            {
                points.Add(pointsPolyLine[0]);
                points.Add(pointsPolyLine[pointsPolyLine.Last]);
            }
        }

        internal override void AddCurveSnaps(List<DPoint> points)
        {
            AddCurvePoints(points);
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADCircle src = source as CADCircle;
            if (src != null)
            {
                radius = src.radius;
                centerPoint = src.centerPoint;
                needsPreExtrusion = src.needsPreExtrusion;
            }
        }
    }
}
