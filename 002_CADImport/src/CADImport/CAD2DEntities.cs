using System;
using System.Drawing.Drawing2D;
using CADImport.Professional;
using App.Registration;

namespace CADImport
{
    /// <summary>
    /// Curve is the base class of a curve in 2D space.
    /// </summary>
    [Serializable]
    public abstract class CAD2DCurve : ICloneable, IDisposable
    {
        /// <summary>
        /// If derived from this interface then it creates and returns a new object that is a copy of the current instance or its members.
        /// </summary>
        /// <returns>A new object that is a copy of this instance or its members.</returns>
        public abstract object Clone();
        internal virtual int Count { get { return 0; } }
        /// <summary>
        /// Gets or sets the ending point of the primitive.
        /// </summary>
        public virtual CAD2DPoint EndPoint
        {
            get { return CAD2DPoint.Empty; }
            set { }
        }

        internal virtual byte EdgeType { get { return 255; } }

        internal virtual CAD2DPoint GetPoint(int index)
        {
            return default(CAD2DPoint);
        }
        /// <summary>
        /// Gets or sets the starting point of the primitive.
        /// </summary>
        public virtual CAD2DPoint StartPoint
        {
            get { return CAD2DPoint.Empty; }
            set { }
        }
        /// <summary>
        /// Overrides cast the argument to their own class, so passing a curve of another type
        /// throws InvalidCastException.
        /// </summary>
        internal virtual void CopyFrom(CAD2DCurve val) { }
        internal virtual void ClearPoints() { }
        internal virtual void BuildPoints() { }
        internal virtual void ResetData() { }
        /// <summary>
        /// Method destroys an instance of a class and releases memory.
        /// </summary>
        public virtual void Dispose() { }

        protected CAD2DCurve()
        {
        }
    }

    /// <summary>
    /// Class represents the arc of a circle in 2D space.
    /// </summary>
    [Serializable]
    public class CAD2DArc : CAD2DCurve
    {
        #region Private variables
        CAD2DPoint FCenterPoint;
        double FEndParam;
        internal byte flags;
        CADCollection<CAD2DPoint> FPoints;
        internal double radiusLength;
        double FStartParam;
        #endregion
        /// <summary>
        /// Releases all resources used by the <see cref="CAD2DArc"/>. 
        /// </summary>
        public override void Dispose()
        {
            CADConst.DisposeObject(FPoints);
            FPoints = null;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CAD2DArc"/> class.
        /// </summary>
        public CAD2DArc()
        {
            FPoints = null;
        }
        internal override void ResetData()
        {
            ClearPoints();
        }

        /// <summary>
        /// This property is the coordinates of the circle center
        /// </summary>
        public CAD2DPoint CenterPoint
        {
            get { return FCenterPoint; }
            set { FCenterPoint = value; }
        }
        /// <summary>
        /// Gets and sets the end parameter.
        /// </summary>
        public double EndParam
        {
            get { return FEndParam; }
            set { FEndParam = value; }
        }
        /// <summary>
        /// Gets and sets the radius of the circle.
        /// </summary>
        public double Radius
        {
            get { return radiusLength; }
            set { radiusLength = value; }
        }
        /// <summary>
        /// Gets and sets the start parameter.
        /// </summary>
        public double StartParam
        {
            get { return FStartParam; }
            set { FStartParam = value; }
        }
        /// <summary>
        /// Arcs and ellipses are always sampled with this fixed count, whatever the sweep.
        /// </summary>
        internal override int Count { get { return 47; } }
        #region IprimitiveInternal
        /// <summary>
        /// Gets and sets a value indicating whether orientation is counterclockwise. 
        /// <para>The angles of arc are counted counterclockwise from the positive X-axis (when set to <strong>true</strong>) or clockwise (when set to <strong>false</strong>).</para></summary>
        public bool CounterClockWise
        {
            // Bit 0 of the flags byte is shared with the ellipse's IsAngleInParam bit 1. The
            // setter masks only its own bit so the other survives.
            get { return (flags & 1) != 0; }
            set { flags = (byte)((flags & ~1) | Convert.ToByte(value)); }
        }
        /// <summary>
        /// Gets the ending point of the primitive.
        /// </summary>
        public override CAD2DPoint EndPoint
        {
            // StartPoint, EndPoint and GetPoint read the sampled list, so BuildPoints must run
            // first; before that FPoints is null. Index Count - 1 (46) is the sample that lands
            // exactly on the end angle.
            get { return FPoints[Count - 1]; }
        }
        internal override byte EdgeType { get { return 2; } }
        /// <summary>
        /// The arc uses parameters as given; the ellipse override maps angles to ellipse
        /// parameters.
        /// </summary>
        internal virtual double NormalizeParam(double value)
        {
            return value;
        }
        internal override CAD2DPoint GetPoint(int index)
        {
            return FPoints[index];
        }
        /// <summary>
        /// Gets the starting point of the primitive.
        /// </summary>
        public override CAD2DPoint StartPoint
        {
            get { return FPoints[0]; }
        }
        /// <summary>
        /// Copies the geometry only; the sampled points are left to Clone or a later BuildPoints.
        /// </summary>
        internal override void CopyFrom(CAD2DCurve val)
        {
            CAD2DArc src = (CAD2DArc)val;
            FCenterPoint = src.CenterPoint;
            flags = src.flags;
            FEndParam = src.FEndParam;
            radiusLength = src.radiusLength;
            FStartParam = src.FStartParam;
        }

        internal override void ClearPoints()
        {
            if (FPoints != null)
            {
                FPoints.Clear();
            }
        }
        /// <summary>
        /// A circle has equal radii along both axes and no rotation (sin 0, cos 1).
        /// </summary>
        internal virtual void GetScaleAndAngles(out double ADX, out double ADY, out double S1, out double C1)
        {
            ADX = radiusLength;
            ADY = radiusLength;
            S1 = 0;
            C1 = 1;
        }
        internal override void BuildPoints()
        {
            ClearPoints();
            FPoints = new CADCollection<CAD2DPoint>(Count);
            // Parameters within 1e-9 of zero snap to exactly 0 so tiny noise does not shift the
            // sweep.
            double P1 = (Math.Abs(FEndParam) > 1e-9 ? FEndParam : 0);
            double P2 = (Math.Abs(FStartParam) > 1e-9 ? FStartParam : 0);
            double step = 1, angle = 0, X;
            // For clockwise arcs the angles are negated and swapped. The sweep can then be
            // computed counterclockwise from P2 up to P1 and walked backwards below.
            if (!CounterClockWise)
            {
                X = P1;
                P1 = -P2;
                P2 = -X;
            }
            // Truncate keeps the sign, so both values end up in (-360, 360) before normalising.
            P2 -= (Math.Truncate(P2 / 360) * 360);
            P1 -= (Math.Truncate(P1 / 360) * 360);
            double ADX;
            double ADY;
            double S1;
            double C1;
            GetScaleAndAngles(out ADX, out ADY, out S1, out C1);
            P2 = NormalizeParam(P2);
            P1 = NormalizeParam(P1);
            // An end at or below the start wraps a full turn. The ellipse defaults 0 and 360 both
            // reduce to 0 above, so this gives a full 360 degree ellipse.
            if (P1 <= P2) P1 += 360;
            int Steps = Count;
            P2 = P2 * (Math.PI / 180);
            P1 = P1 * (Math.PI / 180);
            // Count - 1 intervals, so with 47 samples and a 90 degree sweep each step is 90 / 46
            // degrees.
            X = (P1 - P2) / (Steps - 1);
            if (!CounterClockWise)
            {
                step = -1;
                angle = P1;
            }
            else
            {
                angle = P2;
            }
            // The sine and cosine are taken before the angle advances, so the first sample sits
            // exactly on the starting angle.
            for (int i = 0; i <= Steps; i++)
            {
                double sinA = Math.Sin(angle);
                double cosA = Math.Cos(angle);
                angle += step * X;
                double X0 = ADX * cosA;
                double Y0 = ADY * sinA;
                // The local (X0, Y0) is rotated by the axis angle (S1, C1) and then moved to the
                // center.
                FPoints.Add(new CAD2DPoint(FCenterPoint.X + X0 * C1 - Y0 * S1, FCenterPoint.Y + X0 * S1 + Y0 * C1));
            }
        }

        /// <summary>
        /// If derived from this interface then it creates and returns a new object that is a copy of the current instance or its members.
        /// </summary>
        /// <returns>A new object that is a copy of this instance or its members.</returns>
        public override object Clone()
        {
            var res = new CAD2DArc();
            res.CopyFrom(this);
            // Without a built list the clone's FPoints stays null until BuildPoints is called on
            // it.
            if (FPoints != null)
            {
                res.FPoints = (CADCollection<CAD2DPoint>)FPoints.Clone();
            }
            return res;
        }
        #endregion //IprimitiveInternal
    }

    /// <summary>
    /// Class represents the ellipse arc in 2D space.
    /// </summary>
    [Serializable]
    public class CAD2DEllipse : CAD2DArc
    {
        #region Private variables
        internal CAD2DPoint majorAxisEnd;
        #endregion
        #region Properties
        /// <summary>
        /// This property is the endpoint of major axis of the ellipse.
        /// </summary>
        public CAD2DPoint MajorPoint { get { return majorAxisEnd; } set { majorAxisEnd = value; } }
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="CAD2DEllipse"/> class.
        /// <para>Initialize class variables with these values <b>IsAngleInParam</b> = True, <b>StartParam</b> = 0, <b>EndParam</b> = 360.</para>
        /// </summary>
        public CAD2DEllipse()
        {
            // These defaults describe a full ellipse given as angles.
            IsAngleInParam = true;
            StartParam = 0;
            EndParam = 360;
        }
        internal override byte EdgeType { get { return 3; } }

        #region IprimitiveInternal
        /// <summary>
        /// Gets and sets a flag indicating whether angles are in param. This flag indicates whether the EndParam and StartParam properties specifies angles or parameters.
        /// </summary>
        public bool IsAngleInParam
        {
            get { return (flags & 2) != 0; }
            set { flags = (byte)((flags & ~2) | (Convert.ToByte(value) << 1)); }
        }
        /// <summary>
        /// If derived from this interface then it creates and returns a new object that is a copy of the current instance or its members.
        /// </summary>
        /// <returns>A new object that is a copy of this instance or its members.</returns>
        public override object Clone()
        {
            // The clone rebuilds its samples rather than copying them, so it is always ready to
            // query.
            var res = new CAD2DEllipse();
            res.CopyFrom(this);
            res.majorAxisEnd = majorAxisEnd;
            res.BuildPoints();
            return res;
        }
        internal override double NormalizeParam(double value)
        {
            double endY, startX, ACosA;
            // When set, StartParam and EndParam are geometric angles. They are converted to the
            // parameter with tan(parameter) = tan(angle) / ratio, where radiusLength holds the
            // minor to major ratio.
            if (IsAngleInParam)
            {
                double ParamRad = CADMath.Radian(value);
                endY = Math.Sin(ParamRad);
                startX = Math.Cos(ParamRad);
                // Near 90 or 270 degrees the cosine is about zero. The division would blow up, and
                // there the angle and the parameter coincide, so the value is kept.
                if (Math.Abs(startX) > CADMath.accuracy)
                {
                    ACosA = CADConst.bnx(Math.Atan(endY / startX / radiusLength));
                    // Bit 1 is set for a negative sine and bit 0 for a negative cosine. Values 1
                    // and 3 mean the angle lies left of the Y axis, where atan returns the
                    // opposite half-turn. Adding 180 and wrapping into [0, 360) fixes that.
                    int N3 = (Convert.ToInt32(endY < 0) << 1) + Convert.ToInt32(startX < 0);
                    if ((N3 == 1) || (N3 == 3))
                    {
                        ACosA += 180; ACosA -= 360 * Math.Floor(ACosA / 360);
                    }
                }
                else ACosA = value;
            }
            else ACosA = value;
            return ACosA;
        }
        internal override void CopyFrom(CAD2DCurve val)
        {
            base.CopyFrom(val);
            majorAxisEnd = ((CAD2DEllipse)val).majorAxisEnd;
        }

        /// <summary>
        /// MajorPoint is read as a vector from the center, so its length is the semi-major axis.
        /// For example (3, 4) gives 5; with a ratio of 0.5 the semi-minor axis is 2.5, and the
        /// ellipse is rotated by atan2(4, 3).
        /// </summary>
        internal override void GetScaleAndAngles(out double ADX, out double ADY, out double S1, out double C1)
        {
            ADX = Math.Sqrt(CADMath.Sqr(majorAxisEnd.X) + CADMath.Sqr(majorAxisEnd.Y));
            ADY = ADX * radiusLength;
            double W = Math.Atan2(majorAxisEnd.Y, majorAxisEnd.X);
            S1 = Math.Sin(W);
            C1 = Math.Cos(W);
        }
        #endregion //IprimitiveInternal
    }

    /// <summary>
    /// Class represents the segment of a line in 2D space.
    /// </summary>
    [Serializable]
    public class CAD2DLine : CAD2DCurve
    {
        CAD2DPoint FEndPoint, FStartPoint;
        internal override int Count { get { return 2; } }
        internal override byte EdgeType { get { return 1; } }
        /// <summary>
        /// Gets or sets the ending point of the primitive.
        /// </summary>
        public override CAD2DPoint EndPoint
        {
            get { return FEndPoint; }
            set { FEndPoint = value; }
        }
        /// <summary>
        /// Gets or sets the starting point of the primitive.
        /// </summary>
        public override CAD2DPoint StartPoint
        {
            get { return FStartPoint; }
            set { FStartPoint = value; }
        }
        internal override CAD2DPoint GetPoint(int index)
        {
            // Any index other than 0 returns the end point.
            return (index == 0) ? FStartPoint : FEndPoint;
        }
        internal override void CopyFrom(CAD2DCurve val)
        {
            CAD2DLine src = (CAD2DLine)val;
            FEndPoint = src.FEndPoint;
            FStartPoint = src.FStartPoint;
        }
        /// <summary>
        /// If derived from this interface then it creates and returns a new object that is a copy of the current instance or its members.
        /// </summary>
        /// <returns>A new object that is a copy of this instance or its members.</returns>
        public override object Clone()
        {
            var res = new CAD2DLine();
            res.CopyFrom(this);
            return res;
        }
    }

    /// <summary>
    /// Class represents a polyline in 2D space.
    /// </summary>
    /// <remarks>
    /// Apart from the list of Points, a polyline can also have an associated list of Bulges.
    /// </remarks>
    [Serializable]
    public class CAD2DPolyline : CAD2DCurve
    {
        #region Private variables
        internal CADCollection<float> bulgeValues;
        CADCollection<CAD2DPoint> FPoints;
        /// <summary>
        /// Bit 0 is Closed and bit 1 is HasBulge; each setter masks only its own bit.
        /// </summary>
        byte FPolyFlags;
        internal CADCollection<CAD2DPoint> vertexList;
        #endregion
        /// <summary>
        /// Destroys an instance of a polyline and releases memory.
        /// </summary>
        public override void Dispose()
        {
            CADConst.DisposeObject(bulgeValues);
            CADConst.DisposeObject(FPoints);
            CADConst.DisposeObject(vertexList);
            bulgeValues = null;
            FPoints = null;
            vertexList = null;
            base.Dispose();
        }

        /// <summary>
        /// Gets and set the CADCollection of the 2D points that make up the polyline.
        /// </summary>
        public CADCollection<CAD2DPoint> Vertexes
        {
            get { return vertexList; }
            set { vertexList = value; }
        }
        /// <summary>
        /// Gets and set the CADCollection of floats that specify the bulges for each segment in the polyline.
        /// </summary>
        public CADCollection<float> Bulges
        {
            get { return bulgeValues; }
            set { bulgeValues = value; }
        }
        /// <summary>
        /// Gets and set the CADCollection of the 2D points that the conversion polyline.
        /// </summary>
        public CADCollection<CAD2DPoint> Points
        {
            get { return FPoints; }
            set { FPoints = value; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CAD2DPolyline"/> class.
        /// </summary>
        public CAD2DPolyline()
        {
            vertexList = new CADCollection<CAD2DPoint>();
            bulgeValues = null;
            FPoints = null;
        }

        /// <summary>
        /// Bulge i belongs to the segment that starts at vertex i. Missing entries read as 0, which
        /// means a straight segment.
        /// </summary>
        internal float GetBulge(int index)
        {
            if (bulgeValues != null && index < bulgeValues.Count)
                return (float)bulgeValues[index];
            else
                return 0;
        }

        internal void SetBulge(int index, float value)
        {
            // Out of range indices are ignored; the list is not grown here.
            if (bulgeValues != null && index < bulgeValues.Count)
                bulgeValues[index] = value;
        }

        /// <summary>
        /// This property specifies whether the polyline is closed.
        /// </summary>
        public bool Closed
        {
            get { return (FPolyFlags & 1) != 0; }
            set { FPolyFlags = (byte)((FPolyFlags & ~1) | Convert.ToByte(value)); }
        }
        /// <summary>
        /// Counts the built points, not the vertices, so it is valid only after BuildPoints.
        /// </summary>
        internal override int Count { get { return FPoints.Count; } }
        /// <summary>
        /// Gets or sets the ending point of the primitive.
        /// </summary>
        public override CAD2DPoint EndPoint
        {
            // Start and end come from the vertices, not from the built points, and are default for
            // an empty polyline. Setting them goes to the base and is ignored.
            get
            {
                int L = vertexList.Last;
                return (vertexList.Count > 0) ? vertexList[L] : default(CAD2DPoint);
            }
            set { base.EndPoint = value; }
        }
        internal override byte EdgeType { get { return 0; } }
        internal bool HasBulge
        {
            get { return (FPolyFlags & 2) != 0; }
            set { FPolyFlags = (byte)((FPolyFlags & ~2) | (Convert.ToByte(value) << 1)); }
        }
        internal override CAD2DPoint GetPoint(int index)
        {
            return ((index < FPoints.Count) ? FPoints[index] : default(CAD2DPoint));
        }
        /// <summary>
        /// Gets or sets the starting point of the primitive.
        /// </summary>
        public override CAD2DPoint StartPoint
        {
            get { return (vertexList.Count > 0) ? vertexList[0] : default(CAD2DPoint); }
            set { base.StartPoint = value; }
        }
        /// <summary>
        /// The built point list is not copied here; Clone copies it separately.
        /// </summary>
        internal override void CopyFrom(CAD2DCurve val)
        {
            CAD2DPolyline src = (CAD2DPolyline)val;
            FPolyFlags = src.FPolyFlags;
            if (src.Vertexes != null)
            {
                vertexList = (CADCollection<CAD2DPoint>)src.Vertexes.Clone();
            }
            if (src.bulgeValues != null)
            {
                bulgeValues = (CADCollection<float>)src.Bulges.Clone();
            }
        }

        internal override void ClearPoints()
        {
            if (FPoints != null)
            {
                FPoints.Clear();
            }
        }
        /// <summary>
        /// Maps Atan2 into [0, 2*pi) so the two angles can be compared directly.
        /// </summary>
        double StartAngle(double X1, double Y1, double X2, double Y2)
        {
            double G = Math.Atan2(Y2 - Y1, X2 - X1);
            if (G < 0)
                G += Math.PI * 2;
            return G;
        }
        internal override void BuildPoints()
        {
            ClearPoints();
            FPoints = new CADCollection<CAD2DPoint>();
            var FM = 46;
            {
                //Loop through the vertex of each segment.
                int L = vertexList.Count - 1;
                for (int i = 0; i <= L; i++)
                {
                    //Location of current vertex.
                    CAD2DPoint P1 = vertexList[i];
                    // A bulge on the last vertex draws an arc back to vertex 0, whether or not
                    // Closed is set.
                    var B = GetBulge(i);
                    if (B != 0)
                    {
                        CAD2DPoint P3;
                        if (i < L)
                            P3 = vertexList[i + 1];
                        else
                            P3 = vertexList[0];
                        double dblThird, dblSecond, dblHypotenuse;

                        // (T1, T2) is the chord midpoint. Offsetting it perpendicular by bulge
                        // times half the chord gives the arc's middle point (T3, T4).
                        double T1 = (P1.X + P3.X) * 0.5;
                        double T2 = (P1.Y + P3.Y) * 0.5;
                        double J = B;

                        dblThird = P1.X - T1;
                        dblSecond = P1.Y - T2;

                        double T3 = T1 - J * dblSecond;
                        double T4 = T2 + J * dblThird;
                        // The center lies on the same perpendicular, (1 - B^2) / (2B) half-chords
                        // the other way, and the radius is its distance to (T3, T4). For example,
                        // (0,0) to (2,0) with B = 1 gives center (1,0), radius 1 and middle point
                        // (1,-1).
                        J = (1 - J * J) * 0.5 / J;

                        T1 += (J * dblSecond);
                        T2 -= (J * dblThird);

                        // Radius of the arc for the segment
                        dblThird = T3 - T1;
                        dblSecond = T4 - T2;
                        dblHypotenuse = Math.Sqrt(dblThird * dblThird + dblSecond * dblSecond);
                        // Beginning and ending angle of the segment arc
                        double dblS = StartAngle(T1, T2, P1.X, P1.Y);
                        double dblE = StartAngle(T1, T2, P3.X, P3.Y);
                        // A positive bulge runs counterclockwise, so the start angle is moved
                        // below the end angle; a negative bulge runs clockwise, so the end is
                        // moved below the start.
                        if ((B > 0.0) && (dblS > dblE))
                            dblS -= (Math.PI * 2);
                        if ((B < 0.0) && (dblS < dblE))
                            dblE -= (Math.PI * 2);
                        CAD2DPoint N2 = P1;
                        FPoints.Add(N2);
                        // Angle between each plot point of the arc
                        dblE = (dblS - dblE) / 47.0;
                        double dblZ;
                        double dblCosA;
                        for (int j = 0; j < FM; j++)
                        {
                            dblS -= dblE;

                            dblZ = Math.Sin(dblS);
                            dblCosA = Math.Cos(dblS);

                            N2 = default(CAD2DPoint);
                            N2.X = (T1 + dblHypotenuse * dblCosA);
                            N2.Y = (T2 + dblHypotenuse * dblZ);

                            FPoints.Add(N2);
                        }
                        FPoints.Add(P3);
                    }
                    else
                    {
                        FPoints.Add(P1);
                    }
                }
            }
        }

        /// <summary>
        /// The collections are emptied but kept, so references held elsewhere stay valid.
        /// </summary>
        internal override void ResetData()
        {
            if (bulgeValues != null)
                bulgeValues.Clear();
            if (vertexList != null)
                vertexList.Clear();
            ClearPoints();
            base.ResetData();
        }
        /// <summary>
        /// Pads with zero bulges so the new value lands at the index of the last vertex. For
        /// example, 3 vertices and no bulges store 0, 0 and then val at index 2. If the list is
        /// already long enough, val is simply appended.
        /// </summary>
        internal void AddBulge(float val)
        {
            if (bulgeValues == null)
                bulgeValues = new CADCollection<float>(vertexList.Count);
            for (int i = bulgeValues.Count, T = vertexList.Count - 1; i < T; i++)
            {
                bulgeValues.Add(0);
            }
            bulgeValues.Add(val);
        }
        /// <summary>
        /// Appends the vertex to the end of the polyline.
        /// </summary>
        /// <param name="point">New 2D point.</param>
        public void AddVertex(CAD2DPoint point)
        {
            vertexList.Add(point);
        }

        internal CAD2DPoint LastVertex
        {
            get
            {
                int L = vertexList.Last;
                return (vertexList.Count > 0) ? vertexList[L] : default(CAD2DPoint);
            }
            set
            {
                int L = vertexList.Last;
                if (vertexList.Count > 0) vertexList[L] = value;
            }
        }
        /// <summary>
        /// If derived from this interface then it creates and returns a new object that is a copy of the current instance or its members.
        /// </summary>
        /// <returns>A new object that is a copy of this instance or its members.</returns>
        public override object Clone()
        {
            var res = new CAD2DPolyline();
            res.CopyFrom(this);
            if (FPoints != null)
                res.FPoints = (CADCollection<CAD2DPoint>)FPoints.Clone();
            return res;
        }
    }

    /// <summary>
    /// Class represents a NURB spline in 2D space.
    /// </summary>
    [Serializable]
    public class CAD2DSpline : CAD2DCurve
    {
        internal CADCollection<CAD2DPoint> controlPoints;
        internal CADCollection<double> knots;
        internal CADCollection<CAD2DPoint> curvePoints;
        int FDegree;
        bool FRational;
        CADCollection<float> FWeights;
        /// <summary>
        /// Releases all memory occupied by the spline.
        /// </summary>
        public override void Dispose()
        {
            CADConst.DisposeObject(controlPoints);
            CADConst.DisposeObject(knots);
            CADConst.DisposeObject(FWeights);
            CADConst.DisposeObject(curvePoints);
            controlPoints = null;
            knots = null;
            curvePoints = null;
            base.Dispose();
        }
        /// <summary>
        /// Gets and sets the degree of the NURB spline.
        /// </summary>
        public int Degree { get { return FDegree; } set { FDegree = value; } }
        /// <summary>
        /// Gets and sets a value indicating whether the NURB spline is rational.
        /// <para>If set to <strong>true</strong> then spline is rational polynomial, and <strong>false</strong> - this is a non-rational polynomial function (called <strong>B-splines</strong>).</para>
        /// </summary>
        public bool Rational { get { return FRational; } set { FRational = value; } }
        /// <summary>Creates a new instance of the <see cref="CAD2DSpline"/> class.</summary>
        public CAD2DSpline()
        {
            controlPoints = new CADCollection<CAD2DPoint>();
            knots = new CADCollection<double>();
            curvePoints = null;
            FRational = false;
            FDegree = 3;
        }
        /// <summary>
        /// Valid only after BuildPoints; before that curvePoints is null.
        /// </summary>
        internal override int Count { get { return curvePoints.Count; } }
        internal override void ResetData()
        {
            knots.Clear();
            controlPoints.Clear();
            ClearPoints();
            base.ResetData();
        }

        internal override byte EdgeType { get { return 4; } }
        /// <summary>
        /// Gets or sets the ending point of the primitive.
        /// </summary>
        public override CAD2DPoint EndPoint
        {
            get { return curvePoints[Count - 1]; }
            set { base.EndPoint = value; }
        }
        internal double GetKnot(int index)
        {
            if (index < knots.Count)
                return Convert.ToDouble(knots[index]);
            else
                return 0;
        }
        internal override CAD2DPoint GetPoint(int index)
        {
            return ((curvePoints.Count > 0) ? curvePoints[index] : default(CAD2DPoint));
        }
        /// <summary>
        /// Gets or sets the starting point of the primitive.
        /// </summary>
        public override CAD2DPoint StartPoint
        {
            get { return curvePoints[0]; }
            set { }
        }
        internal override void CopyFrom(CAD2DCurve val)
        {
            CAD2DSpline src = (CAD2DSpline)val;
            FRational = src.FRational;
            FDegree = src.FDegree;
            if (src.controlPoints != null)
            {
                controlPoints = (CADCollection<CAD2DPoint>)src.controlPoints.Clone();
            }
            if (src.knots != null)
            {
                knots = (CADCollection<double>)src.knots.Clone();
            }
            if (src.FWeights != null)
            {
                FWeights = (CADCollection<float>)src.FWeights.Clone();
            }
        }
        internal override void ClearPoints()
        {
            if (curvePoints == null) { return; }
            curvePoints.Clear();
        }
        double i2D(int i, int j, double FKnott)
        {
            if (i == 0)
                return Convert.ToInt32(knots[j] <= FKnott && FKnott < knots[j + 1]);
            double FA = (FKnott - knots[j]) * i2D(i - 1, j, FKnott);
            double D3 = knots[j + i] - knots[j];
            if (D3 == 0) FA = 0;
            else FA /= D3;
            double FB = (knots[j + i + 1] - FKnott) * i2D(i - 1, j + 1, FKnott);
            double D6 = knots[j + i + 1] - knots[j + 1];
            if (D6 == 0) FB = 0;
            else FB /= D6;
            return FA + FB;
        }

        CAD2DPoint GetK(int i, double Val)
        {
            double Fx;
            CAD2DPoint T;
            T = new CAD2DPoint();
            for (int k = i - 3; k <= i; k++)
            {
                Fx = i2D(3, k, Val);
                T.X += controlPoints[k].X * Fx;
                T.Y += controlPoints[k].Y * Fx;
            }
            return T;
        }
        internal override void BuildPoints()
        {
            ClearPoints();
            curvePoints = new CADCollection<CAD2DPoint>();
            // Without knots the control points are used directly as a polyline.
            if (knots.Count != 0)
            {
                SplineBuilder<CADCollection<CAD2DPoint>> S1 = new SplineBuilder<CADCollection<CAD2DPoint>>(curvePoints, new SplineBuilder<CADCollection<CAD2DPoint>>.PointHandler(CADConst.bnx));
                if (S1.IsBSpline(Degree))
                {
                    // Weights are passed only for rational splines; otherwise the builder receives
                    // null.
                    S1.CreateBSpline(controlPoints, knots, FRational ? FWeights : null, Degree);
                    return;
                }
                // When control points 3 and 4 coincide, the tighter 0.01 tolerance is used
                // instead.
                double offsetDistTolerance = 0.041666666666666664;
                if (controlPoints.Count > 4 && (controlPoints[3].X == controlPoints[4].X && controlPoints[3].Y == controlPoints[4].Y))
                    offsetDistTolerance = 0.01;
                S1.CreateSplineByKnots(controlPoints, knots, offsetDistTolerance);
            }
            else
            {
                for (int j = 0; j < controlPoints.Count; j++)
                    curvePoints.Add(controlPoints[j]);
            }
        }
        /// <summary>
        /// Appends the control point to this spline.
        /// </summary>
        /// <param name="point">2D CAD point.</param>
        public void AddControl(CAD2DPoint point)
        {
            controlPoints.Add(point);
        }
        /// <summary>
        /// Method adds a knot to a spline.
        /// </summary>
        /// <param name="val">Double value of the knot.</param>
        public void AddKnot(double val)
        {
            knots.Add(val);
        }
        internal CAD2DPoint LastVertex
        {
            get
            {
                int L = controlPoints.Last;
                return (controlPoints.Count > 0) ? controlPoints[L] : default(CAD2DPoint);
            }
            set
            {
                int L = controlPoints.Last;
                if (controlPoints.Count > 0) controlPoints[L] = value;
            }
        }
        /// <summary>
        /// If derived from this interface then it creates and returns a new object that is a copy of the current instance or its members.
        /// </summary>
        /// <returns>A new object that is a copy of this instance or its members.</returns>
        public override object Clone()
        {
            var res = new CAD2DSpline();
            res.CopyFrom(this);
            if (curvePoints != null)
            {
                res.curvePoints = (CADCollection<CAD2DPoint>)curvePoints.Clone();
            }
            return res;
        }
        /// <summary>
        /// The weight list is created on first use, so non-rational splines never allocate it.
        /// </summary>
        internal void AddWeight(float value)
        {
            if (FWeights == null)
                FWeights = new CADCollection<float>();
            FWeights.Add(value);
        }
    }

    /// <summary>
    /// Class represents a 2D list of primitives.
    /// </summary>
    /// <remarks>
    /// A boundary path is composed of an array of primitives.
    /// <see cref="CAD2DArc"/>.
    /// <see cref="CAD2DEllipse"/>.
    /// <see cref="CAD2DLine"/>.
    /// <see cref="CAD2DPolyline"/>.
    /// <see cref="CAD2DSpline"/>.
    /// </remarks>
    [Serializable]
    public class CAD2DBoundaryList : CADCollection<CAD2DCurve>, IDisposable
    {
        /// <summary>
        /// Gets and sets the type of boundary.
        /// </summary>
        public int BoundaryType
        {
            get { return boundaryFlags; }
            set { boundaryFlags = value; }
        }
        /// <summary>
        /// Gets a value indicating whether it is text box.
        /// </summary>
        public bool IsTextBox { get { return (boundaryFlags & 8) != 0; } }
        /// <summary>
        /// Gets a value indicating whether it is not use.
        /// </summary>
        public bool IsNotUse { get { return (boundaryFlags & 128) != 0; } }
        internal int boundaryFlags = 2;
        /// <summary>
        /// Creates a new instance of the <see cref="CAD2DBoundaryList"/> class.
        /// </summary>
        public CAD2DBoundaryList()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CAD2DBoundaryList"/> class with a specified capacity.
        /// </summary>
        /// <param name="capacity">Number of curves that the primitive list initially stores.</param>
        public CAD2DBoundaryList(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// If derived from this interface then it creates and returns a new object that is a copy of the current instance or its members.
        /// </summary>
        /// <returns>A new object that is a copy of this instance or its members.</returns>
        public override object Clone()
        {
            // Each curve is cloned, so the copy shares no curve objects with this list.
            var res = new CAD2DBoundaryList(Count);
            for (int i = 0; i < Count; i++)
            {
                res.Add((CAD2DCurve)this[i].Clone());
            }
            res.BoundaryType = BoundaryType;
            return res;
        }
    }
}
