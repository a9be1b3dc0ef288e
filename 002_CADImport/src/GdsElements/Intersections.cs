using CADImport;

namespace GdsElements
{
    /// <summary>
    /// Пересечения отрезков
    /// </summary>
    internal static class Intersections
    {
        /// <summary>
        /// Точка пересечения отрезков a1-a2 и b1-b2; false, если они не пересекаются (допуск double.Epsilon - без допуска)
        /// </summary>
        public static bool LineIntersectionPoint(DPoint a1, DPoint a2, DPoint b1, DPoint b2, ref DPoint result)
        {
            return CADMath.CrossPoints2D(a1, a2, b1, b2, ref result, double.Epsilon) == 2;
        }
    }
}
