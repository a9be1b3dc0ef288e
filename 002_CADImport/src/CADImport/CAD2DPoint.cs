/*
 * A value-type plane point with vector-style addition and subtraction, exact component equality
 * and an angle helper. Empty is the origin, so a point at (0, 0) cannot be told apart from Empty.
 */
using System;

namespace CADImport
{
    /// <summary>
    /// Точка на плоскости
    /// </summary>
    [Serializable]
    public struct CAD2DPoint
    {
        public double X;
        public double Y;

        public static readonly CAD2DPoint Empty = new CAD2DPoint(0.0, 0.0);

        public CAD2DPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public CAD2DPoint(DPoint p)
        {
            X = p.X;
            Y = p.Y;
        }

        /// <summary>
        /// Угол (в градусах, 0..360) направления из a в b
        /// </summary>
        public static double GetAngle(CAD2DPoint a, CAD2DPoint b)
        {
            // Converts both points to DPoint and delegates the angle calculation to
            // DPoint.GetAngle.
            return DPoint.GetAngle((DPoint)a, (DPoint)b);
        }

        public static CAD2DPoint operator -(CAD2DPoint a, CAD2DPoint b)
        {
            return new CAD2DPoint(a.X - b.X, a.Y - b.Y);
        }

        public static CAD2DPoint operator +(CAD2DPoint a, CAD2DPoint b)
        {
            return new CAD2DPoint(a.X + b.X, a.Y + b.Y);
        }

        public static bool operator ==(CAD2DPoint a, CAD2DPoint b)
        {
            // Compares coordinates exactly with no tolerance, so (0.1 + 0.2, 0) differs from (0.3,
            // 0); a NaN coordinate never equals itself.
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(CAD2DPoint a, CAD2DPoint b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is CAD2DPoint && this == (CAD2DPoint)obj;
        }

        public override int GetHashCode()
        {
            // Y's hash is shifted left by 7 before the XOR, so swapped points such as (1, 2) and
            // (2, 1) usually get different hashes.
            return X.GetHashCode() ^ (Y.GetHashCode() << 7);
        }
    }
}
