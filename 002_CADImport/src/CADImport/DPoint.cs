/*
 * Three doubles that serve both as a point and as a direction. There are helpers in the XY plane
 * for angles, rotation, mirroring and the centre of a circle through three points. Equality
 * compares the components exactly, with no tolerance, and Equals, == and GetHashCode agree with
 * one another.
 */
using System;

namespace CADImport
{
    /// <summary>
    /// Точка (вектор) в трехмерном пространстве
    /// </summary>
    [Serializable]
    public struct DPoint
    {
        public double X;
        public double Y;
        public double Z;

        /// <summary>
        /// Empty is the origin, and Rotate(p, angle) also uses it as the centre of rotation.
        /// </summary>
        public static readonly DPoint Empty = new DPoint(0.0, 0.0, 0.0);
        public static readonly DPoint One = new DPoint(1.0, 1.0, 1.0);

        /// <summary>
        /// This two-argument form always puts the point at Z = 0.
        /// </summary>
        public DPoint(double x, double y)
        {
            X = x;
            Y = y;
            Z = 0.0;
        }

        public DPoint(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public DPoint(CAD2DPoint p)
            : this(p.X, p.Y, 0.0)
        {
        }

        public DPoint(DPoint p)
        {
            X = p.X;
            Y = p.Y;
            Z = p.Z;
        }

        /// <summary>
        /// Index 0 is X, 1 is Y and 2 is Z. Any other index throws IndexOutOfRangeException for
        /// both reading and writing.
        /// </summary>
        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return X;
                    case 1: return Y;
                    case 2: return Z;
                }
                throw new IndexOutOfRangeException();
            }
            set
            {
                switch (index)
                {
                    case 0: X = value; break;
                    case 1: Y = value; break;
                    case 2: Z = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Длина вектора
        /// </summary>
        public double Length
        {
            // This is the Euclidean length, and Distance is the length of the difference of the
            // two points.
            get { return Math.Sqrt(X * X + Y * Y + Z * Z); }
        }

        public static double Distance(DPoint a, DPoint b)
        {
            return (b - a).Length;
        }

        public static DPoint Middle(DPoint a, DPoint b)
        {
            return new DPoint((a.X + b.X) / 2.0, (a.Y + b.Y) / 2.0, (a.Z + b.Z) / 2.0);
        }

        /// <summary>
        /// Угол (в градусах, 0..360) направления из center в p в плоскости XY
        /// </summary>
        public static double GetAngle(DPoint center, DPoint p)
        {
            double dx = p.X - center.X, dy = p.Y - center.Y;
            // When p and center coincide there is no direction, so 0 is returned.
            if (dx == 0.0 && dy == 0.0)
                return 0.0;
            // Atan2 returns -180..180, so negative values are shifted up. For example, dx = 0 and
            // dy = -1 give -90, which becomes 270.
            double a = Math.Atan2(dy, dx) * 180.0 / Math.PI;
            if (a < 0.0)
                a += 360.0;
            return a;
        }

        /// <summary>
        /// Поворот точки вокруг center на angle (в градусах; isRadian - в радианах) в плоскости XY
        /// </summary>
        public static DPoint Rotate(DPoint p, DPoint center, bool isRadian, double angle)
        {
            // The angle is treated as radians only when isRadian is true.
            double a = isRadian ? angle : CADMath.Radian(angle);
            double s = Math.Sin(a), c = Math.Cos(a);
            double dx = p.X - center.X, dy = p.Y - center.Y;
            // This is a plain rotation in XY, and Z keeps p's value. For example, p = (1,0)
            // rotated about the origin by 90 gives (0,1), up to the rounding of cos.
            return new DPoint(center.X + dx * c - dy * s, center.Y + dx * s + dy * c, p.Z);
        }

        /// <summary>
        /// Поворот точки вокруг начала координат на angle (в градусах)
        /// </summary>
        public static DPoint Rotate(DPoint p, double angle)
        {
            return Rotate(p, Empty, false, angle);
        }

        /// <summary>
        /// Поворот точки вокруг начала координат на angle (в градусах)
        /// </summary>
        public DPoint Rotate(double angle)
        {
            return Rotate(this, angle);
        }

        /// <summary>
        /// Точка, симметричная p относительно center (по осям, заданным битами mask: 1 - X, 2 - Y, 4 - Z)
        /// </summary>
        public static DPoint Minor(DPoint p, DPoint center, int mask)
        {
            DPoint r = p;
            // Each set bit reflects one coordinate through center. For example, center.X = 2 and
            // p.X = 5 give X = -1.
            if ((mask & 1) != 0) r.X = 2.0 * center.X - p.X;
            if ((mask & 2) != 0) r.Y = 2.0 * center.Y - p.Y;
            if ((mask & 4) != 0) r.Z = 2.0 * center.Z - p.Z;
            return r;
        }

        /// <summary>
        /// Центр окружности, проходящей через три точки (в плоскости XY)
        /// </summary>
        public static DPoint CALCCRT(DPoint p1, DPoint p2, DPoint p3)
        {
            double ax = p2.X - p1.X, ay = p2.Y - p1.Y;
            double bx = p3.X - p1.X, by = p3.Y - p1.Y;
            double d = 2.0 * (ax * by - ay * bx);
            // Collinear or coincident points have no circle through them, so the midpoint of p1
            // and p3 is returned instead.
            if (d == 0.0)
                return Middle(p1, p3);
            double a2 = ax * ax + ay * ay, b2 = bx * bx + by * by;
            // For example, p1 = (0,0), p2 = (2,0) and p3 = (0,2) give d = 8 and a2 = b2 = 4, and
            // the centre is (1,1). The result's Z is taken from p1.
            return new DPoint(p1.X + (by * a2 - ay * b2) / d, p1.Y + (ax * b2 - bx * a2) / d, p1.Z);
        }

        /// <summary>
        /// Истина, если вектор выдавливания отличается от (0,0,1)
        /// </summary>
        public static bool Extruded(DPoint n)
        {
            // X and Y within CADMath.accuracy of zero with Z >= 0 count as not extruded, so
            // (0,0,-1) counts as extruded.
            return !(Math.Abs(n.X) < CADMath.accuracy && Math.Abs(n.Y) < CADMath.accuracy && n.Z >= 0.0);
        }

        public static DPoint XMat(DPoint p, CADMatrix m)
        {
            return m.AffinePtXMat(p);
        }

        /// <summary>
        /// Точка, округленная до целых (экранные координаты)
        /// </summary>
        public DPoint XMatrix4()
        {
            // Math.Round rounds halves to even by default, so 2.5 becomes 2 and 3.5 becomes 4.
            return new DPoint(Math.Round(X), Math.Round(Y), Math.Round(Z));
        }

        public DPoint Scale(double sx, double sy, double sz)
        {
            return new DPoint(X * sx, Y * sy, Z * sz);
        }

        public static DPoint operator +(DPoint a, DPoint b)
        {
            return new DPoint(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static DPoint operator -(DPoint a, DPoint b)
        {
            return new DPoint(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static DPoint operator *(DPoint a, double k)
        {
            return new DPoint(a.X * k, a.Y * k, a.Z * k);
        }

        public static bool operator ==(DPoint a, DPoint b)
        {
            // The comparison is exact, with no accuracy margin, so values that differ only by
            // arithmetic noise are unequal.
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(DPoint a, DPoint b)
        {
            return !(a == b);
        }

        public static explicit operator DPoint(CAD2DPoint p)
        {
            return new DPoint(p.X, p.Y, 0.0);
        }

        public static explicit operator CAD2DPoint(DPoint p)
        {
            return new CAD2DPoint(p.X, p.Y);
        }

        public override bool Equals(object obj)
        {
            return obj is DPoint && this == (DPoint)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() << 7) ^ (Z.GetHashCode() << 13);
        }

        public override string ToString()
        {
            // InvariantCulture keeps the decimal separator a point, so the commas unambiguously
            // separate X, Y and Z.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
        }
    }
}
