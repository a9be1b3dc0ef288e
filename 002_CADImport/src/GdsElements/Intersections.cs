using CADImport;

namespace GdsElements
{
    /// <summary>
    /// Пересечения отрезков
    /// </summary>
    internal static class Intersections
    {
        /// <summary>
        /// Точка пересечения отрезков a1-a2 и b1-b2; false, если они не пересекаются
        /// </summary>
        public static bool LineIntersectionPoint(DPoint a1, DPoint a2, DPoint b1, DPoint b2, ref DPoint result)
        {
            double dax = a2.X - a1.X, day = a2.Y - a1.Y;
            double dbx = b2.X - b1.X, dby = b2.Y - b1.Y;
            double d = dax * dby - day * dbx;
            if (d == 0)
                return false;
            double t = ((b1.X - a1.X) * dby - (b1.Y - a1.Y) * dbx) / d;
            double u = ((b1.X - a1.X) * day - (b1.Y - a1.Y) * dax) / d;
            if (t < 0 || t > 1 || u < 0 || u > 1)
                return false;
            result = new DPoint(a1.X + t * dax, a1.Y + t * day, 0);
            return true;
        }
    }
}
