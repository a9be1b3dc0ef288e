/*
 * Spline entity that turns its definition into the polyline points that get drawn. A spline is
 * given either by control points with knots, optional weights and a degree, or only by fit points
 * it must pass through. ReloadPolyPoints picks the path. With two or more control points, it hands
 * them to SplineBuilder and fills in uniform knots when too few are stored. Otherwise, with two or
 * more fit points, Interpolate builds a chord-length cubic spline whose end slopes come from the
 * tangent fields via Tangent.
 */
using System;
using System.Collections.Generic;
using App.Registration;

namespace CADImport
{
    /// <summary>
    /// Сплайн: по контрольным точкам, узлам и весам или по точкам, через которые он проходит (Fit)
    /// </summary>
    [Serializable]
    public class CADSpline : CADPolylineBase
    {
        /// <summary>
        /// With two or more of these, control points take priority over fit points when the
        /// polyline is rebuilt.
        /// </summary>
        internal CADCollection<DPoint> controls = new CADCollection<DPoint>();
        internal CADCollection<DPoint> fit = new CADCollection<DPoint>();
        /// <summary>
        /// When fewer than the control count plus two knots are stored, generated uniform knots are
        /// used instead.
        /// </summary>
        internal CADCollection<double> knots = new CADCollection<double>();
        /// <summary>
        /// When empty, null is passed to the B-spline builder instead of weights.
        /// </summary>
        internal CADCollection<float> weights = new CADCollection<float>();
        /// <summary>
        /// Defaults to cubic; UniformKnots falls back to 3 when this is outside 1 to 9.
        /// </summary>
        internal int degree = 3;
        /// <summary>
        /// A zero-length tangent, the default, gives the matching end of an interpolated spline
        /// zero curvature.
        /// </summary>
        internal DPoint beginningTangent;
        internal DPoint endingTangent;
        internal double controlPointTolerance;
        internal double fitTolerance;
        internal double knotTolerance;

        public CADCollection<DPoint> Controls
        {
            get { return controls; }
        }

        public CADCollection<DPoint> Fit
        {
            get { return fit; }
        }

        public CADCollection<double> Knots
        {
            get { return knots; }
        }

        public CADCollection<float> Weights
        {
            get { return weights; }
        }

        public int ControlCount
        {
            get { return controls.Count; }
        }

        public int FitCount
        {
            get { return fit.Count; }
        }

        public int Degree
        {
            get { return degree; }
            set { degree = value; }
        }

        public DPoint BeginningTangent
        {
            get { return beginningTangent; }
            set { beginningTangent = value; }
        }

        public DPoint EndingTangent
        {
            get { return endingTangent; }
            set { endingTangent = value; }
        }

        /// <summary>
        /// Кривая задана точками Fit (без контрольных точек)
        /// </summary>
        public bool IsByAngles
        {
            // A single fit point still makes this true, although ReloadPolyPoints then adds no
            // spline points.
            get { return controls.Count == 0 && fit.Count > 0; }
        }

        public override EntityType EntType
        {
            get { return EntityType.Spline; }
        }

        /// <summary>
        /// Добавляет узел
        /// </summary>
        internal void agk(float knot)
        {
            // The float argument is widened to double when stored.
            knots.Add(knot);
        }

        private int SplineParts
        {
            // Example: when aia is null or its count is 0 or 1, each piece is split into the
            // default 24 parts.
            get { return aia != null && aia.NumberOfPartsInSpline > 1 ? aia.NumberOfPartsInSpline : 24; }
        }

        /// <summary>
        /// Callback through which SplineBuilder appends each computed point to the target list.
        /// </summary>
        private static void AddPoint(CADCollection<DPoint> list, DPoint p)
        {
            list.Add(p);
        }

        /// <summary>
        /// Разбивает сплайн на отрезки (Converter.NumberOfPartsInSpline на интервал узлов)
        /// </summary>
        protected override void ReloadPolyPoints()
        {
            // Base reload runs first; the spline points below are appended to pointsPolyLine after
            // it.
            base.ReloadPolyPoints();
            int parts = SplineParts;
            SplineBuilder<CADCollection<DPoint>> sb = new SplineBuilder<CADCollection<DPoint>>(pointsPolyLine, AddPoint, controlPointTolerance, knotTolerance);
            sb.NumberSplinePart = parts;
            if (controls.Count > 1)
            {
                CADCollection<double> kn = new CADCollection<double>(knots);
                // Example: 5 control points need at least 7 stored knots; with only 6 stored,
                // uniform knots are built.
                if (kn.Count < controls.Count + 2)
                    kn = UniformKnots(controls.Count, degree);
                // Weights are used only on the B-spline path; the other path steps the parameter
                // by 1/parts, e.g. 1/24.
                if (sb.IsBSpline(degree))
                    sb.CreateBSpline(controls, kn, weights.Count > 0 ? weights : null, degree);
                else
                    sb.CreateSplineByKnots(controls, kn, 1.0 / parts);
            }
            else if (fit.Count > 1)
                Interpolate(parts);
        }

        /// <summary>
        /// Равномерные узлы с кратными концами
        /// </summary>
        private static CADCollection<double> UniformKnots(int count, int deg)
        {
            // An out-of-range degree falls back to cubic rather than failing.
            if (deg < 1 || deg > 9)
                deg = 3;
            CADCollection<double> kn = new CADCollection<double>();
            // At least one span, so a point count not above the degree still gives a valid ramp.
            int spans = Math.Max(1, count - deg);
            // Produces count+deg+1 values: deg+1 zeros, a step of one per inner knot, then repeats
            // of spans. Example: count 5, deg 3 gives spans 2 and 0,0,0,0,1,2,2,2,2.
            for (int i = 0; i < count + deg + 1; i++)
                kn.Add(Math.Min(spans, Math.Max(0, i - deg)));
            return kn;
        }

        /// <summary>
        /// Кубический сплайн через точки Fit (параметр - длина хорд); касательные на концах
        /// из BeginningTangent/EndingTangent, иначе нулевая кривизна
        /// </summary>
        private void Interpolate(int parts)
        {
            List<DPoint> q = new List<DPoint>(fit);
            // A closed spline gets its first point appended so the curve returns to the start;
            // nothing is added when the ends already coincide.
            if (Closed && CADConst.PointsDiffer(q[0], q[q.Count - 1]))
                q.Add(q[0]);
            // n is the number of segments; the caller requires two or more fit points, so n is at
            // least 1.
            int n = q.Count - 1;
            double[] h = new double[n];
            for (int i = 0; i < n; i++)
                h[i] = Math.Max(DPoint.Distance(q[i], q[i + 1]), 1E-12);
            // m holds the second derivative at each point, solved separately for X, Y and Z.
            DPoint[] m = new DPoint[n + 1];
            for (int c = 0; c < 3; c++)
            {
                double[] sub = new double[n + 1], diag = new double[n + 1], sup = new double[n + 1], rhs = new double[n + 1];
                // Default end rows read m = 0 with a zero right side, giving zero curvature at
                // both ends.
                diag[0] = 1.0;
                diag[n] = 1.0;
                double t0 = Tangent(beginningTangent, c), t1 = Tangent(endingTangent, c);
                // With a start tangent, the first row becomes the clamped condition 2*h0*m0 +
                // h0*m1 = 6*((q1 - q0)/h0 - t0).
                if (!double.IsNaN(t0))
                {
                    diag[0] = 2.0 * h[0];
                    sup[0] = h[0];
                    rhs[0] = 6.0 * ((q[1][c] - q[0][c]) / h[0] - t0);
                }
                // Same clamped condition at the last point, using the end tangent component.
                if (!double.IsNaN(t1))
                {
                    sub[n] = h[n - 1];
                    diag[n] = 2.0 * h[n - 1];
                    rhs[n] = 6.0 * (t1 - (q[n][c] - q[n - 1][c]) / h[n - 1]);
                }
                // Interior rows make the first derivative continuous across each inner point.
                for (int i = 1; i < n; i++)
                {
                    sub[i] = h[i - 1];
                    diag[i] = 2.0 * (h[i - 1] + h[i]);
                    sup[i] = h[i];
                    rhs[i] = 6.0 * ((q[i + 1][c] - q[i][c]) / h[i] - (q[i][c] - q[i - 1][c]) / h[i - 1]);
                }
                // Forward elimination of the tridiagonal system, the Thomas algorithm, without
                // pivoting.
                for (int i = 1; i <= n; i++)
                {
                    double k = sub[i] / diag[i - 1];
                    diag[i] -= k * sup[i - 1];
                    rhs[i] -= k * rhs[i - 1];
                }
                // Back substitution; the last row has no super-diagonal term.
                for (int i = n; i >= 0; i--)
                    m[i][c] = (rhs[i] - (i < n ? sup[i] * m[i + 1][c] : 0.0)) / diag[i];
            }
            // The start point is added once, and each segment then adds parts points ending at its
            // end point. So 3 fit points with 24 parts give 1 + 2*24 = 49 points.
            pointsPolyLine.Add(q[0]);
            for (int i = 0; i < n; i++)
                for (int j = 1; j <= parts; j++)
                {
                    // s is the distance from the segment start and r the distance left to its end.
                    double s = h[i] * j / parts, r = h[i] - s;
                    DPoint p = DPoint.Empty;
                    // Cubic segment from the end values and second derivatives; at s = h[i] it
                    // yields q[i+1].
                    for (int c = 0; c < 3; c++)
                        p[c] = (m[i][c] * r * r * r + m[i + 1][c] * s * s * s) / (6.0 * h[i])
                            + (q[i][c] / h[i] - m[i][c] * h[i] / 6.0) * r + (q[i + 1][c] / h[i] - m[i + 1][c] * h[i] / 6.0) * s;
                    pointsPolyLine.Add(p);
                }
        }

        /// <summary>
        /// Компонента c единичной касательной или NaN, если касательная не задана
        /// </summary>
        private static double Tangent(DPoint t, int c)
        {
            // A zero or near-zero vector counts as no tangent, so that end of the spline stays
            // natural.
            double len = t.Length;
            return len < 1E-12 ? double.NaN : t[c] / len;
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADSpline src = source as CADSpline;
            if (src != null)
            {
                // Builds new collection objects from the source's lists instead of reusing the
                // source's instances.
                controls = new CADCollection<DPoint>(src.controls);
                fit = new CADCollection<DPoint>(src.fit);
                knots = new CADCollection<double>(src.knots);
                weights = new CADCollection<float>(src.weights);
                degree = src.degree;
                beginningTangent = src.beginningTangent;
                endingTangent = src.endingTangent;
                controlPointTolerance = src.controlPointTolerance;
                fitTolerance = src.fitTolerance;
                knotTolerance = src.knotTolerance;
            }
        }

        protected override bool ChangeEntityExt(double dx, double dy, double dz, CADConverter conv)
        {
            DPoint d = new DPoint(dx, dy, dz);
            // Only control and fit points move; knots and weights do not depend on position.
            for (int i = 0; i < controls.Count; i++)
                controls[i] += d;
            for (int i = 0; i < fit.Count; i++)
                fit[i] += d;
            // The moved spline is then passed to conv.Loads, and the method always reports
            // success.
            conv.Loads(this);
            return true;
        }
    }
}
