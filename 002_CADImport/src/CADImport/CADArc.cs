/*
 * Models a circular arc as a circle's center and radius plus start and end parameters in degrees,
 * traced counter-clockwise because GetArcPoint uses cos for X and sin for Y. Arcs are built either
 * from a polyline bulge by CreateArcFromVertexes or from edited control points by ChangeEntityExt,
 * and both set StartParam and EndParam. UpdateParams then wraps those raw values into
 * normStartParam and normEndParam. StartPoint, EndPoint and the end markers come from GetArcPoint,
 * and GetVisiblePoints uses IsAngleInArc to keep only the quadrant points the arc actually passes.
 */
using System;
using System.Collections.Generic;
using CADImport.Professional;

namespace CADImport
{
    [Serializable]
    public class CADArc : CADCircle
    {
        /// <summary>
        /// The point on the circle at EndParam, rotated by Extrusion so it lies in the entity's
        /// plane rather than in plain XY.
        /// </summary>
        public DPoint EndPoint
        {
            get
            {
                DPoint point = this.GetArcPoint(this.EndParamValue);
                CADConst.RotateZ(ref point, this.Extrusion);
                return point;
            }
        }

        public DPoint StartPoint
        {
            get
            {
                DPoint point = this.GetArcPoint(this.StartParamValue);
                CADConst.RotateZ(ref point, this.Extrusion);
                return point;
            }
        }

        public CADArc()
        {
        }


        /// <summary>
        /// Brings the start down to at most 360 and the end to within one full turn of the start,
        /// so 720..800 becomes 360..440. Negative values are left as they are.
        /// </summary>
        protected virtual void CorrectArcAngles()
        {
            while (this.StartParamValue > 360.0)
            {
                this.StartParamValue -= 360.0;
            }
            while (this.EndParamValue - this.StartParamValue > 360.0)
            {
                this.EndParamValue -= 360.0;
            }
        }

        /// <summary>
        /// A zero bulge means a straight segment, so null is returned. The start and end are
        /// ordered so the arc always runs counter-clockwise from StartParam to EndParam.
        /// </summary>
        public static CADArc CreateArcFromVertexes(CADVertex vertex1, CADVertex vertex2)
        {
            if (vertex1.Bulge == 0.0)
            {
                return null;
            }
            double x = (vertex1.Point.X + vertex2.Point.X) / 2.0;
            double y = (vertex1.Point.Y + vertex2.Point.Y) / 2.0;
            double z = vertex1.Point.Z;
            double num4 = vertex1.Bulge;
            // (num5, num6) is the half-chord vector from the chord midpoint (x, y) to vertex1.
            double num5 = vertex1.Point.X - x;
            double num6 = vertex1.Point.Y - y;


            // (num7, num8) is the midpoint pushed sideways by bulge times the half chord, which
            // gives the arc's middle point. For vertex1 (1,0), vertex2 (-1,0) and bulge 1, this is
            // (0,1).
            double num7 = x - (num4 * num6);
            double num8 = y + (num4 * num5);
            // The center lies on the same perpendicular, offset by (1-b²)/(2b) half chords the
            // other way. With b = 1 the factor is 0, so the center is (0,0), and the radius, taken
            // as the distance to the middle point, is 1.
            num4 = (1.0 - (num4 * num4)) / (2.0 * num4);
            x += num4 * num6;
            y -= num4 * num5;
            num5 = num7 - x;
            num6 = num8 - y;
            num4 = Math.Sqrt((num5 * num5) + (num6 * num6));
            double angle = DPoint.GetAngle(DPoint.Empty, new DPoint(vertex1.Point.X - x, vertex1.Point.Y - y, 0.0));
            double num11 = DPoint.GetAngle(DPoint.Empty, new DPoint(vertex2.Point.X - x, vertex2.Point.Y - y, 0.0));
            // A positive bulge turns counter-clockwise from vertex1 to vertex2, so the start angle
            // is pulled below the end angle. A negative bulge pulls the end angle below instead,
            // and the two angles are then swapped.
            if ((vertex1.Bulge > 0.0) && (angle > num11))
            {
                angle -= 360.0;
            }
            if ((vertex1.Bulge < 0.0) && (angle < num11))
            {
                num11 -= 360.0;
            }
            CADArc arc = new CADArc();
            arc.Point = new DPoint(x, y, z);
            arc.Radius = num4;
            if (num11 > angle)
            {
                arc.StartParam = angle;
                arc.EndParam = num11;
            }
            else
            {
                arc.StartParam = num11;
                arc.EndParam = angle;
            }
            // Only one lap is added here, which undoes a single -360 shift from the steps above.
            if (arc.StartParam < 0.0)
            {
                arc.StartParam += 360.0;
            }
            if (arc.EndParam < 0.0)
            {
                arc.EndParam += 360.0;
            }
            return arc;
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            if (source is CADArc)
            {
                CADArc arc = source as CADArc;
                this.EndParamValue = arc.EndParamValue;
                this.StartParamValue = arc.StartParamValue;
            }
        }

        protected override bool ChangeEntityExt(DPoint[] pts, CADConverter conv)
        {
            // When Reserved294 is 1, the center is recomputed from the three edited points, and
            // pts[2] and pts[3] are swapped if the turn measured at pts[2] falls outside 0..180,
            // which keeps the arc on the side those points describe.
            if (this.Reserved294 == 1)
            {
                pts[0] = DPoint.CALCCRT(pts[1], pts[2], pts[3]);
                double num = (DPoint.GetAngle(pts[2], pts[1]) - DPoint.GetAngle(pts[2], pts[3])) + 180.0;
                if (num > 360.0)
                {
                    num -= 360.0;
                }
                if ((num > 180.0) || (num < 0.0))
                {
                    CADConst.Exchange<DPoint>(ref pts[2], ref pts[3]);
                }
            }
            double num2 = DPoint.GetAngle(pts[0], pts[2]);
            double angle = DPoint.GetAngle(pts[0], pts[3]);
            // Identical start and end directions would give a zero-length arc, so the end is set
            // to just under a full turn instead.
            if (num2 == angle)
            {
                angle = num2 + 359.9999;
            }
            base.Point = pts[0];
            base.Radius = DPoint.Distance(pts[0], pts[1]);
            this.StartParam = num2;
            this.EndParam = angle;
            // Converter.Loads runs after all the geometry is set, so derived data is rebuilt from
            // the new center, radius and angles.
            base.Converter.Loads(this);
            return true;
        }

        /// <summary>
        /// Index 1..4 maps to 0, 90, 180 and 270 degrees. The test accepts the angle when it lies
        /// between the raw start and end in either order.
        /// </summary>
        protected bool IsAngleInArc(int ind)
        {
            double num = 90 * (ind - 1);
            return ((((this.StartParamValue <= num) && (num <= this.EndParamValue)) || ((this.StartParamValue >= num) && (num >= this.EndParamValue))));
        }

        /// <summary>
        /// Example: a start of 350 and an end of 10 gives round(350/360) = 1, so normStart becomes
        /// -10 and normEnd stays 10. A start of 100 and an end of 50 rounds to 0 turns, so normEnd
        /// is raised to 410.
        /// </summary>
        internal override void UpdateParams()
        {
            base.UpdateParams();
            this.CorrectArcAngles();
            this.normStartParam = this.StartParamValue;
            this.normEndParam = this.EndParamValue;
            if (this.StartParamValue > this.EndParamValue)
            {
                this.normStartParam -= Math.Round((double)(this.StartParamValue / 360.0)) * 360.0;
            }
            if ((this.normEndParam < this.normStartParam) || this.paramEq)
            {
                this.normEndParam += 360.0;
            }
        }

        /// <summary>
        /// The flag is set when the arc wraps through 0 (start greater than end by less than a
        /// turn), which inverts the range test. Example: start 300 and end 60 keep the 0° point and
        /// drop the 90°, 180° and 270° points.
        /// </summary>
        internal override DPoint[] GetVisiblePoints()
        {
            DPoint[] pArray = base.GetVisiblePoints();
            List<DPoint> source = new List<DPoint>();
            source.Add(pArray[0]);
            double num = this.StartParamValue - this.EndParamValue;
            bool flag = (num > 0.0) && (num < 360.0);
            for (int i = 1; i < pArray.Length; i++)
            {
                bool flag2 = this.IsAngleInArc(i);
                if (flag2 != flag)
                {
                    source.Add(pArray[i]);
                }
            }
            return source.ToArray();
        }

        internal override void AddMarkers(CADCollection<Marker> list)
        {
            if (!CADImage.MarkersHidden())
            {
                DPoint point = this.Point;
                if (DPoint.Extruded(this.Extrusion))
                {
                    CADConst.RotateZ(ref point, this.Extrusion);
                }
                list.Add(new Marker(this, 11, 0, point));
                // The middle marker is taken from the midpoint index of PolyPoints, so PolyPoints
                // must not be empty when markers are shown.
                list.Add(new Marker(this, 30, 1, this.PolyPoints[this.PolyPoints.Count >> 1]));
                this.AddEndMarkers(list);
            }
        }

        internal virtual void AddEndMarkers(CADCollection<Marker> list)
        {
            list.Add(new Marker(this, 31, 2, this.StartPoint));
            list.Add(new Marker(this, 32, 3, this.EndPoint));
        }

        public override EntityType EntType
        {
            get
            {
                return EntityType.Arc;
            }
        }

        /// <summary>
        /// Subclasses can return true here to make UpdateParams treat equal normalized ends as a
        /// full turn. For a plain arc this is never the case.
        /// </summary>
        protected virtual bool paramEq
        {
            get
            {
                return false;
            }
        }

        public double EndParam
        {
            get
            {
                return this.EndParamValue;
            }
            set
            {
                this.EndParamValue = value;
            }
        }

        public double StartParam
        {
            get
            {
                return this.StartParamValue;
            }
            set
            {
                this.StartParamValue = value;
            }
        }

        public override void Loaded(CADConverter AConverter)
        {
            // Closed is cleared before the base load runs, so the arc is processed as an open
            // curve.
            this.Closed = false;
            base.Loaded(AConverter);
        }
        
        /// <summary>
        /// Converts degrees to radians and places the point on the circle in the XY plane at the
        /// center's Z. Example: center (0,0,0), radius 2 and param 90 give approximately (0,2,0).
        /// </summary>
        private DPoint GetArcPoint(double param)
        {
            DPoint point;
            point = default(DPoint);
            param = CADMath.Radian(param);
            point.X = Point.X + (Radius * Math.Cos(param));
            point.Y = Point.Y + (Radius * Math.Sin(param));
            point.Z = Point.Z;
            return point;
        }

        /// <summary>
        /// These hold the raw degrees; EndParam and StartParam read and write them directly.
        /// </summary>
        internal double EndParamValue;
        internal double StartParamValue;
    }
}
