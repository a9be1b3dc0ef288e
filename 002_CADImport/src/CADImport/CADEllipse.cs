/*
 * Extends the arc to an ellipse described by its center, a MajorAxis vector and a minor-to-major
 * ratio, where StartParam and EndParam hold parametric angles rather than geometric ones.
 * StartAngle and EndAngle convert between the two: the getter uses atan(ratio·tan t), the setter
 * uses atan(tan a / ratio), and both add quadrant corrections. Loaded optionally pre-extrudes the
 * center and axis once, then derives Radius and angle from MajorAxis before running the base load.
 * UpdateParams extends the arc's normalization with the minor radius and the sine and cosine of
 * the axis direction. Editing through ChangeEntityExt rebuilds the axis and ratio from dragged
 * points and reloads the entity through the converter.
 */
using System;
using System.Collections.Generic;
using CADImport.Professional;

namespace CADImport
{
    [Serializable]
    public class CADEllipse : CADArc
    {
        public double StartAngle
        {
            get
            {
                return this.GetAngle(this.StartParam, this.Ratio, true);
            }
            set
            {
                this.StartParam = this.GetAngle(value, true);
            }
        }

        public double EndAngle
        {
            get
            {
                return this.GetAngle(this.EndParam, this.Ratio, false);
            }
            set
            {
                this.EndParam = this.GetAngle(value, false);
            }
        }

        /// <summary>
        /// Turns a parametric angle into the geometric angle of the point on the ellipse. Example:
        /// with ratio 0.5 and param 45, atan(0.5) gives 26.565. With param 135 the result is
        /// atan(-0.5) = -26.565, which becomes 333.435 after adding 360 and 153.435 after
        /// subtracting 180. The rounding to 4 decimals lets exact quadrant values skip Tan, where
        /// 90 and 270 would explode.
        /// </summary>
        private double GetAngle(double param, double ratio, bool startAngle)
        {
            param = Math.Round(param, 4);
            while (param > 360.0)
            {
                param -= 360.0;
            }
            if ((((param == 0.0) || (param == 90.0)) || ((param == 180.0) || (param == 270.0))) || (param == 360.0))
            {
                return param;
            }
            double angle = CADMath.Radian(param);
            double num2 = Math.Atan(ratio * Math.Tan(angle));
            // This constant is 180/π, converting radians to degrees.
            num2 *= 57.29577951308232;
            if (num2 < 0.0)
            {
                num2 += 360.0;
            }
            if (startAngle)
            {
                if ((param > 90.0) && (param <= 270.0))
                {
                    num2 -= 180.0;
                }
            }
            else
            {
                if ((param < 180.0) && (param > 90.0))
                {
                    num2 += 180.0;
                }
                if ((param >= 180.0) && (param <= 270.0))
                {
                    num2 += 180.0;
                }
            }
            if (num2 > 360.0)
            {
                num2 -= 360.0;
            }
            return num2;
        }

        /// <summary>
        /// Inverse of the conversion above: geometric angle to parameter. Example: ratio 0.5 and
        /// angle 26.565 give atan(0.5/0.5) = 45. Because Atan only spans -90..90, the half-turn
        /// adjustments below place the result in the right quadrant.
        /// </summary>
        private double GetAngle(double angle, bool startAngle)
        {
            double num = Math.Atan(Math.Tan(CADMath.Radian(angle)) / this.ratio);
            num *= 57.29577951308232;
            if (startAngle)
            {
                if ((angle > 90.0) && (angle <= 270.0))
                {
                    num -= 180.0;
                }
            }
            else
            {
                if ((angle >= 90.0) && (angle < 180.0))
                {
                    num -= 180.0;
                }
                if ((angle >= 180.0) && (angle < 270.0))
                {
                    num += 180.0;
                }
            }
            return num;
        }

        /// <summary>
        /// Left empty so the ellipse's parametric angles are kept as given, instead of being
        /// wrapped the way CADArc wraps them.
        /// </summary>
        protected override void CorrectArcAngles()
        {
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            if (source is CADEllipse)
            {
                CADEllipse ellipse = source as CADEllipse;
                this.angle = ellipse.angle;
                this.MajorAxis = ellipse.MajorAxis;
                this.ratio = ellipse.ratio;
            }
        }

        /// <summary>
        /// pts[0] is the center, and pts[1] and pts[2] are the two axis ends. Both distances are
        /// clamped to at least CADMath.accuracy so the ratio never divides by zero. The longer axis
        /// becomes MajorAxis and the ratio is short over long, so it is at most 1.
        /// </summary>
        protected override bool ChangeEntityExt(DPoint[] pts, CADConverter conv)
        {
            base.Point = pts[0];
            double num = DPoint.Distance(pts[1], pts[0]);
            double num2 = DPoint.Distance(pts[2], pts[0]);
            if (Math.Abs(num) < CADMath.accuracy)
            {
                num = CADMath.accuracy;
            }
            if (Math.Abs(num2) < CADMath.accuracy)
            {
                num2 = CADMath.accuracy;
            }
            DPoint point;
            double num3;
            if (num > num2)
            {
                num3 = num2 / num;
                point = pts[1];
            }
            else
            {
                num3 = num / num2;
                // When pts[2] is the longer axis, the major axis direction changes, so the
                // parameters are shifted by 270 and then wrapped to the nearest turn. Example: a
                // start of 100 becomes 370, and 370 - 360 = 10.
                this.StartParam += 270.0;
                this.EndParamValue += 270.0;
                this.StartParam = this.StartParamValue - (Math.Round((double)(this.StartParamValue / 360.0)) * 360.0);
                this.EndParamValue -= Math.Round((double)(this.EndParamValue / 360.0)) * 360.0;
                point = pts[2];
            }
            this.MajorAxis = point - pts[0];
            this.MajorAxis.Z = 0.0;
            this.ratio = num3;
            conv.Loads(this);
            return true;
        }

        /// <summary>
        /// Moves the center by the given offset from centerPoint, recomputes the parameters and
        /// reloads the entity.
        /// </summary>
        protected override bool ChangeEntityExt(double dx, double dy, double dz, CADConverter conv)
        {
            base.RealPoint = new DPoint(this.centerPoint.X + dx, this.centerPoint.Y + dy, this.centerPoint.Z + dz);
            this.UpdateParams();
            conv.Loads(this);
            return true;
        }

        internal override void AddCurvePoints(List<DPoint> pts)
        {
            // A span of exactly 360 means a full ellipse, which has no end points to add.
            if (Math.Abs((double)(this.EndParamValue - this.StartParamValue)) != 360.0)
            {
                base.AddCurvePoints(pts);
            }
        }

        internal override void AddCurveSnaps(List<DPoint> pts)
        {
            if (Math.Abs((double)(this.EndParamValue - this.StartParamValue)) != 360.0)
            {
                base.AddCurveSnaps(pts);
            }
        }

        /// <summary>
        /// The first visible point gets code 1, and each further point i gets code 40 + i.
        /// </summary>
        internal override void AddEllipseMarkers(CADCollection<Marker> list)
        {
            if (!CADImage.MarkersHidden())
            {
                DPoint[] insertPoints = this.GetVisiblePoints();
                list.Add(new Marker(this, 1, 0, insertPoints[0]));
                for (int i = 1; i < insertPoints.Length; i++)
                {
                    list.Add(new Marker(this, (byte)(i + 40), i, insertPoints[i]));
                }
            }
        }

        /// <summary>
        /// [0] is the center and [1] the end of the major axis. [2] is the end of the minor axis,
        /// found by turning the major direction 90° and scaling its length by Ratio. [3] and [4]
        /// are DPoint.Minor of those two axis ends taken with the center.
        /// </summary>
        internal override DPoint[] GetEllipseKeyPoints()
        {
            DPoint[] pArray = new DPoint[5];
            DPoint point = this.centerPoint;
            pArray[0] = point;
            DPoint pt = this.RadPt;
            if (DPoint.Extruded(this.Extrusion))
            {
                CADExtrusion.DoExtrusion(ref pt, this.Extrusion);
            }
            DPoint point3 = this.centerPoint + pt;
            pArray[1] = point3;
            // This constant is π/180, converting degrees to radians.
            double num = (DPoint.GetAngle(point, point3) + 90.0) * 0.017453292519943295;
            double num2 = DPoint.Distance(DPoint.Empty, pt) * this.Ratio;
            double num3 = Math.Sin(num);
            double num4 = Math.Cos(num);
            DPoint point2 = new DPoint(num4 * num2, num3 * num2, 0.0);
            if (DPoint.Extruded(this.Extrusion))
            {
                CADExtrusion.DoExtrusion(ref point2, this.Extrusion);
            }
            pArray[2] = point + point2;
            pArray[3] = DPoint.Minor(point3, point, 3);
            pArray[4] = DPoint.Minor(pArray[2], point, 3);
            return pArray;
        }

        /// <summary>
        /// Uses the first and last computed InsertPoints, because the arc's StartPoint and EndPoint
        /// lie on the radius circle rather than on the ellipse.
        /// </summary>
        internal override void AddEndMarkers(CADCollection<Marker> list)
        {
            list.Add(new Marker(this, 31, 2, this.InsertPoints[0]));
            list.Add(new Marker(this, 32, 3, this.InsertPoints[this.InsertPoints.Count - 1]));
        }

        public override EntityType EntType
        {
            get
            {
                return EntityType.Ellipse;
            }
        }

        /// <summary>
        /// Equal normalized ends make the base UpdateParams add 360, so matching start and end
        /// describe a closed ellipse.
        /// </summary>
        protected override bool paramEq
        {
            get
            {
                return (this.normStartParam == this.normEndParam);
            }
        }

        public double Angle
        {
            get
            {
                return this.angle;
            }
            set
            {
                this.angle = value;
            }
        }

        public double Ratio
        {
            get
            {
                return this.ratio;
            }
            set
            {
                this.ratio = value;
            }
        }

        public DPoint RadPt
        {
            get
            {
                return this.MajorAxis;
            }
            set
            {
                this.MajorAxis = value;
            }
        }

        public CADEllipse()
        {
        }

        public override void Loaded(CADConverter AConverter)
        {
            // Pre-extrusion runs only once per entity, because the flag is cleared first. When
            // useFullExtrusion is off, each nonzero extrusion component is applied separately, and
            // only when the matching MajorAxis component is zero; an existing X component is
            // instead rotated by 270 or 90 depending on the sign of Extrusion.X.
            if (this.needsPreExtrusion && DPoint.Extruded(this.Extrusion))
            {
                this.needsPreExtrusion = false;
                CADExtrusion.DoPreExtrusion(ref this.pointValue, this.Extrusion);
                if (this.useFullExtrusion)
                {
                    CADExtrusion.DoPreExtrusion(ref this.MajorAxis, this.Extrusion);
                }
                else
                {
                    if (this.Extrusion.X != 0.0)
                    {
                        if (this.MajorAxis.X == 0.0)
                        {
                            CADExtrusion.DoPreExtrusion(ref this.MajorAxis, new DPoint(this.Extrusion.X, 0.0, 0.0));
                        }
                        else
                        {
                            this.MajorAxis = this.MajorAxis.Rotate(180 + (90 * Math.Sign(this.Extrusion.X)));
                        }
                    }
                    if ((this.Extrusion.Y != 0.0) && (this.MajorAxis.Y == 0.0))
                    {
                        CADExtrusion.DoPreExtrusion(ref this.MajorAxis, new DPoint(0.0, this.Extrusion.Y, 0.0));
                    }
                    if ((this.Extrusion.Z != 0.0) && (this.MajorAxis.Z == 0.0))
                    {
                        CADExtrusion.DoPreExtrusion(ref this.MajorAxis, new DPoint(0.0, 0.0, -this.Extrusion.Z));
                    }
                }
            }
            // Radius is the XY length of MajorAxis, and angle is its direction in radians from
            // Atan2.
            base.Radius = Math.Sqrt((this.MajorAxis.X * this.MajorAxis.X) + (this.MajorAxis.Y * this.MajorAxis.Y));
            this.angle = Math.Atan2(this.MajorAxis.Y, this.MajorAxis.X);
            // The base load always runs with useFullExtrusion set to true; the caller's setting is
            // restored afterwards.
            bool useFullExtrusion = this.useFullExtrusion;
            this.useFullExtrusion = true;
            base.Loaded(AConverter);
            this.useFullExtrusion = useFullExtrusion;
        }

        internal override void UpdateParams()
        {
            base.UpdateParams();
            // When the end has passed 360 and lies ahead of the start, the normalized pair is
            // reset to the raw values and the span is capped at one full turn. The loop body runs
            // at most once.
            if ((this.EndParamValue > this.StartParamValue) && (this.EndParamValue >= 360.0))
            {
                this.normStartParam = this.StartParamValue;
                this.normEndParam = this.EndParamValue;
                while ((this.normEndParam - this.normStartParam) > 360.0)
                {
                    this.normEndParam = this.normStartParam + 360.0;
                }
            }
            this.minorRadius = this.majorRadius * this.ratio;
            // A near-zero radius has no direction, so the sine and cosine fall back to those of 90
            // degrees.
            if (Math.Abs(base.Radius) > 1E-10)
            {
                this.sinAngle = this.MajorAxis.Y / base.Radius;
                this.cosAngle = this.MajorAxis.X / base.Radius;
            }
            else
            {
                this.sinAngle = 1.0;
                this.cosAngle = 0.0;
            }
        }

        /// <summary>
        /// Set in radians by Loaded, but the Angle setter accepts any value.
        /// </summary>
        private double angle;
        /// <summary>
        /// The vector from the center to the end of the major axis. Radius and angle are derived
        /// from it.
        /// </summary>
        internal DPoint MajorAxis;
        /// <summary>
        /// The ratio of minor axis to major axis. ChangeEntityExt keeps it at most 1.
        /// </summary>
        private double ratio;
    }
}
