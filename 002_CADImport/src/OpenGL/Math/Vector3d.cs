/*
 * A mutable 3D double vector with cross product, in-place normalisation, component-wise addition
 * and subtraction, and exact equality.
 */
using System;

namespace OpenGL.Math
{
    /// <summary>
    /// Вектор (точка) в трехмерном пространстве для OpenGL
    /// </summary>
    [Serializable]
    public struct Vector3d
    {
        public double X;
        public double Y;
        public double Z;

        public static readonly Vector3d Zero = new Vector3d(0.0, 0.0, 0.0);

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Right-handed cross product: Cross((1,0,0),(0,1,0)) gives (0,0,1); parallel vectors give
        /// Zero.
        /// </summary>
        public static Vector3d Cross(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>
        /// Scales to unit length in place; a zero-length vector stays unchanged instead of being
        /// divided by zero. Because this is a struct, calling it on a copy, such as the readonly
        /// Zero, changes only the copy.
        /// </summary>
        public void Normalize()
        {
            double l = System.Math.Sqrt(X * X + Y * Y + Z * Z);
            if (l > 0.0)
            {
                X /= l;
                Y /= l;
                Z /= l;
            }
        }

        public static Vector3d operator +(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3d operator -(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        /// <summary>
        /// Compares components exactly with no tolerance, so values that differ only by rounding
        /// are unequal, and a NaN component makes a vector unequal to itself.
        /// </summary>
        public static bool operator ==(Vector3d a, Vector3d b)
        {
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(Vector3d a, Vector3d b)
        {
            return !(a == b);
        }
    }
}
