/*
 * Turns spline definitions into sequences of points and hands each point, together with the stored
 * target object, to the PointHandler delegate given at construction. CreateBSpline samples every
 * non-degenerate knot span at a fixed count of evenly spaced parameters. It evaluates each sample
 * through BSplineComplexInternal, which picks the span with BSplineComplexKnotIndex and gets the
 * degree+1 basis values from BSplineCoefficients. CreateSplineByKnots handles cubic curves only:
 * it steps through each span by a fraction of its length and sums four control points weighted by
 * the recursive BSplineBasisPnts. Both paths compare knot differences through Zero, so values
 * within the knot tolerance count as equal.
 */
using System;
using CADImport;
namespace App.Registration
{
	/// <summary>
	/// The class spline generator for  simlple graphic systems.
	/// </summary>
	/// <typeparam name="T">Parameter of delegate AProc.</typeparam>
	internal class SplineBuilder<T> where T : class 
	{
        /// <summary>
        /// FProc receives FList with every generated point; the builder passes FList through
        /// without reading it.
        /// </summary>
        private PointHandler FProc;
		private T FList;
		double FTolerance;
        double FKnotTolerance;
		int FNumSplineSegments;
		int FNumCircleSegments;

		/// <summary>
		/// SplineBuilder constructors.
		/// </summary>
		/// <param name="list">Object with reference.</param>
		/// <param name="proc">Data handler.</param>
		/// <param name="controlTol">distance between control points.</param>
        /// <param name="knotTol">distance between knots.</param>
		public SplineBuilder(T list, PointHandler proc, double controlTol, double knotTol)
		{
			// 24 spline segments yield 25 sampled points per knot span in CreateBSpline.
			FNumSplineSegments = 24;
			FNumCircleSegments = 47;

			FList = list;
			FProc = proc;
            // A zero or negative tolerance falls back to CADConst.DefaultTolerance.
            FTolerance = (controlTol > 0 ? controlTol : CADConst.DefaultTolerance);
            FKnotTolerance = (knotTol > 0 ? knotTol : CADConst.DefaultTolerance);
		}

		/// <summary>
		/// SplineBuilder constructors.
		/// </summary>
		/// <param name="list">Object with reference.</param>
		/// <param name="proc">Data handler.</param>
		public SplineBuilder(T list, PointHandler proc)
		{
			FNumSplineSegments = 24;
			FNumCircleSegments = 47;

			FList = list;
			FProc = proc;
            FTolerance = CADConst.DefaultTolerance;
            FKnotTolerance = CADConst.DefaultTolerance;
		}

		/// <summary>
		/// Number spline polyline segments.
		/// </summary>
		public int NumberSplinePart
		{
			// CreateBSpline divides each knot span by this value, so it should be positive.
			get { return FNumSplineSegments; }
			set { FNumSplineSegments = value; }
		}

		/// <summary>
		/// Number circle and helix polyline segments.
		/// </summary>
		public int NumberCirclePart
		{
			get { return FNumCircleSegments; }
			set { FNumCircleSegments = value; }
		}

		/// <summary>
		/// True for degrees 1 to 9 except 3: degree 2 gives true, while 3 and 10 give false. The
		/// upper bound matches the 10-by-10 table in BSplineCoefficients.
		/// </summary>
		public bool IsBSpline(int degree)
		{
			bool result;
			result = degree > 0 & degree < 10 & !(degree == 3);
			return result;
		}

		/// <summary>
		/// Create spline  from NUBS-format (not rational) NURBS.
		/// </summary>
		/// <param name="controls">Controls point list.</param>
		/// <param name="knots"> Knot point list.</param>
		/// <param name="weights"> Weights list.</param>
		/// <param name="degree">Curve degree for (NUBS, NURBS) format.</param>
		public void CreateBSpline(CADCollection<DPoint> controls, CADCollection<double> knots,
			CADCollection<float> weights, int degree)
		{
			CreateBSpline(controls.ToArrayPoints(), knots, weights, degree);
		}

		/// <summary>
		/// Create spline  from NUBS-format (not rational) NURBS.
		/// </summary>
		/// <param name="controls">Control point list.</param>
		/// <param name="knots">Knot point list.</param>
		/// <param name="weights">Weights list.</param>
		/// <param name="degree">Curve degree.</param>
		public void CreateBSpline(CADCollection<CAD2DPoint> controls, CADCollection<double> knots,
			CADCollection<float> weights, int degree)
		{
			CreateBSpline(controls.ToArrayPoints(), knots, weights, degree);
		}

		/// <summary>
		/// Create spline  from NUBS-format (not rational) NURBS.
		/// </summary>
		/// <param name="controls">Control point list.</param>
		/// <param name="knots">Knot point list.</param>
		/// <param name="weights">Weights list.</param>
		/// <param name="degree">Curve degree for (NUBS, NURBS) format.</param>
		public void CreateBSpline(IArrayPoints controls, CADCollection<double> knots,
			CADCollection<float> weights, int degree)
		{
			double s, k;
			int i, j, iEnd;
			DPoint P1;

			// With fewer than two knots the loop does not run and nothing is emitted.
			iEnd = knots.Count - 2;

			for (i = 0; i <= iEnd; i++)
			{
				// Spans shorter than the knot tolerance, such as those between repeated knots,
				// produce no points.
				s = Zero(knots[i + 1] - knots[i]);
				if (s != 0)
				{
					// Example: span [0, 1] with 24 segments gives s = 1/24 and parameters 0, 1/24,
					// …, 1. The end parameter of one span is evaluated again as the start of the
					// next.
					s = s / FNumSplineSegments;
					for (j = 0; j <= FNumSplineSegments; j++)
					{
						k = knots[i] + j * s;
						P1 = DPoint.Empty;
						BSplineComplexInternal(controls, knots, weights, degree,
							k, ref P1);
						FProc(FList, P1);
					}
				}
			}
		}

		/// <summary>
		/// Returns the start index of the highest non-degenerate span [knots[i], knots[i+1]] that
		/// contains t within tolerance, scanning down to index 1. A t lying on a shared knot
		/// belongs to the upper span, and 0 comes back when no span matches.
		/// </summary>
		private int BSplineComplexKnotIndex(CADCollection<double> knots, double t)
		{
			int i;

			for (i = knots.Count - 2; i >= 1; i--)
			{
				if (Zero(knots[i + 1] - knots[i]) > 0)
					if (Zero(t - knots[i]) >= 0)
						if (Zero(knots[i + 1] - t) >= 0)
							return i;
			}
			return 0;
		}

		/// <summary>
		/// Snaps values whose magnitude does not exceed FKnotTolerance to 0; because the test is
		/// negated, NaN also becomes 0.
		/// </summary>
		private double Zero(double number)
		{
			if (!(Math.Abs(number) > FKnotTolerance))
				return 0.0;
			else
				return number;
		}

		/// <summary>
		/// Evaluates one point at parameter t in the rational form: control points are scaled by
		/// their weights, blended by the basis values, then divided by the blended weight.
		/// </summary>
		private void BSplineComplexInternal(IArrayPoints controls, CADCollection<double> knots,
			CADCollection<float> weights, int degree, double t, ref DPoint retptPointOfRay)
		{
			int k;
			int i;
			DPoint[] pts;
			double[] b;

			// Spans below the degree have too few preceding control points, so the index is raised
			// to degree; controls k-degree to k are then used.
			k = BSplineComplexKnotIndex(knots, t);
			if (k < degree)
				k = degree;
			pts = new DPoint[degree + 1];
			for (i = 0; i <= degree; i++)
			{
				int index = k - degree + i;
				// An index past the control count stops the collection, leaving the later entries
				// of pts unset.
				if (index >= controls.PointsCount())
					break;
				pts[i] = controls.GetPoint(index);
				if (weights != null && weights.Count > 0)
				{
					for (int j = 0; j <= 2; j++)
						pts[i][j] *= weights[index];
				}
			}

			b = new double[degree + 1];
			BSplineCoefficients(knots, degree, k, t, ref b);
			for (int j = 0; j <= 2; j++)
				retptPointOfRay[j] = b[0] * pts[0][j];
			for (i = 1; i <= degree; i++)
			{
				for (int j = 0; j <= 2; j++)
					retptPointOfRay[j] = retptPointOfRay[j] + b[i] * pts[i][j];
			}
			// Weights past the end of the list count as 0. With a non-null empty list the sum
			// stays 0 and the division below is skipped.
			if (weights != null)
			{
				int ind = k - degree;
				double w = 0.0;
				for (i = 0; i <= degree; i++)
				{
					double we = 0.0;
					if (ind < weights.Count)
						we = weights[ind];
					w += b[i] * we;
					ind += 1;
				}
				// A near-zero weight sum skips the division, so the weighted sum is returned as
				// is.
				if (Math.Abs(w) >= 1e-009)
				{
					for (int j = 0; j <= 2; j++)
						retptPointOfRay[j] = retptPointOfRay[j] / w;
				}
			}
		}

		/// <summary>
		/// Computes one term of the triangular basis recurrence: the previous row value Q[k-1, ptr]
		/// times (t − a knot) over a knot difference, with Sig flipping the sign. A zero difference
		/// gives 0 instead of dividing; knots is the local buffer from BSplineCoefficients.
		/// </summary>
		private double BSplineBasisWeights(int i, double t, int startKnotIndex, int ptr, int k, int Sig, double[,] Q, double[] knots)
		{
			double result;
			double denominator;

			denominator = knots[i - k + ptr] - knots[i + ptr];

			if (denominator != 0)
				result = Q[k - 1, ptr] * Sig * (t - knots[i - startKnotIndex + ptr]) / (denominator);
			else
				result = 0;
			return result;
		}
		/// <summary>
		/// Fills basis_fns with the degree+1 basis values that are non-zero on span startKnotIndex,
		/// where row k of Q holds the degree-k values built from row k-1. Example with degree 1,
		/// knots 0 and 1, t = 0.25: Q[1,0] = (1 − 0.25)/1 = 0.75 and Q[1,1] = 0.25.
		/// </summary>
		private void BSplineCoefficients(CADCollection<double> knots, int degree, int startKnotIndex, double t, ref double[] basis_fns)
		{
			int j;
			int k;
			int startKnotInd;
			// The fixed sizes, 10 rows and 18 = 2·9 knots, hold degrees up to 9; a larger degree
			// indexes outside them.
			double[,] Q = new double[10,10];
			double[] static_knot_buffer = new double[18];

			// Copies the 2·degree knots around the span into a zero-based buffer; positions beyond
			// the collection read as 0.
			startKnotInd = startKnotIndex - degree + 1;
			for (k=0; k<=2 * degree - 1; k++)
			{
				if (startKnotInd < knots.Count)
				  static_knot_buffer[k] = knots[startKnotInd];
				else
				  static_knot_buffer[k] = 0;
				startKnotInd++;
			}


			// At degree 0 the single basis function is 1 on the span.
			Q[0, 0] = 1;
			for (k=1; k<=degree; k++)
			{
				Q[k, 0] = BSplineBasisWeights(degree, t, 0, 0, k, 1, Q, static_knot_buffer);
				for (j=1; j<=k - 1; j++)
				{
					Q[k, j] = BSplineBasisWeights(degree, t, k, j- 1, k, (-1), Q, static_knot_buffer) + BSplineBasisWeights(degree, t, 0, j, k, 1, Q, static_knot_buffer);
				}

				Q[k, k] = BSplineBasisWeights(degree, t, k, k- 1, k, (-1), Q, static_knot_buffer);
			}

			for (k=0; k<=degree; k++)
			{
				basis_fns[k] = Q[degree, k];
			}
		}

		public void CreateSplineByKnots(CADCollection<DPoint> controls, CADCollection<double> knots, double incT)
		{
			CreateSplineByKnots(controls.ToArrayPoints(), knots, incT);
		}

		public void CreateSplineByKnots(CADCollection<CAD2DPoint> controls, CADCollection<double> knots, double incT)
		{
			CreateSplineByKnots(controls.ToArrayPoints(), knots, incT);
		}

		/// <param name="controls">Control point list.</param>
		/// <param name="knots">Knot point list.</param>
		public void CreateSplineByKnots(IArrayPoints controls, CADCollection<double> knots, double incT)
		{
			int i, m;
			double k, t;

			m = controls.PointsCount();
			// Repeats the last knot until there are at least four more knots than control points,
			// because BSplineBasisPnts reads up to knots[m+3]. This adds to the caller's
			// collection.
			while (knots.Count - m < 4)
				knots.Add(knots[knots.Last]);
            // The curve is pinned to the first and, at the end, the last control point.
            FProc(FList, controls.GetPoint(0));

			// Cubic spans start at index 3, the first span with three control points before it.
			for (i = 3; i < m; i++)
			{
				k = knots[i];
				// The step is incT times the span length. Example: incT 0.1 on span [0, 2] gives
				// 0.2 and points at 0, 0.2, …, 1.8, with the end knot left to the next span. incT
				// is expected to be positive, since only t advances k.
				t = incT * Math.Abs(Zero(knots[i + 1] - knots[i]));
				if ((Zero(t) == 0) && (controls.Equal(i - 3)))
					continue;

				while (Zero(knots[i + 1] - k) > 0)
				{
					FProc(FList, BSplineSplineRational(controls, knots, i, k));
					k += t;
				}
			}
            FProc(FList, controls.GetPoint(m - 1));
		}

		/// <summary>
		/// Applies the Cox–de Boor recursion for the degree-i basis function starting at knot j.
		/// Degree 0 is 1 on the half-open interval [knots[j], knots[j+1]), and each 0/0 term counts
		/// as 0.
		/// </summary>
		private double BSplineBasisPnts(CADCollection<double> knots, int i, int j, double t)
		{
			double Result, k;
			if (i == 0)
				if (Zero(t - knots[j]) >= 0 && Zero(knots[j + 1] - t) > 0)
					Result = 1.0;
				else
					Result = 0.0;
			else
			{
				Result = Zero(knots[j + i] - knots[j]);
				k = Zero(t - knots[j]) * BSplineBasisPnts(knots, i - 1, j, t);
				if (Result == 0)
					k = 0;
				else
					k = k / Result;
				Result = Zero(knots[j + i + 1] - knots[j + 1]);
				double l = Zero(knots[j + i + 1] - t) * BSplineBasisPnts(knots, i - 1, j + 1, t);
				if (Result == 0)
					l = 0;
				else
					l = l / Result;
				Result = k + l;
			}
			return Result;
		}
		
		/// <summary>
		/// Sums control points j-3 to j weighted by their cubic basis values at t; no weights are
		/// applied.
		/// </summary>
		private DPoint BSplineSplineRational(IArrayPoints controls, CADCollection<double> knots, int j, double t)
		{
			const int DEGREE = 3;
			int i;
			DPoint RetVal = DPoint.Empty;

			for (i = j - DEGREE; i <= j; i++)
			{
				double n = BSplineBasisPnts(knots, DEGREE, i, t);
				RetVal.X += controls.GetPoint(i).X * n;
				RetVal.Y += controls.GetPoint(i).Y * n;
				RetVal.Z += controls.GetPoint(i).Z * n;
			}
			return RetVal;
		}

		/// <summary>
		/// Delegate initializing add point to object.
		/// </summary>
		/// <param name="List">Object for which the reference.</param>
		/// <param name="p">Parameter. (2 and 3 dimension point).</param>
		public delegate void PointHandler(T List, DPoint p);
	}
}
