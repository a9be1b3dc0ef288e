using CADImport;

namespace GdsElements
{
    /// <summary>
    /// Прямая через две точки: a*x + b*y = c
    /// </summary>
    internal class KBLine
    {
        private readonly double a, b, c;

        public KBLine(DPoint p1, DPoint p2)
        {
            a = p2.Y - p1.Y;
            b = p1.X - p2.X;
            c = a * p1.X + b * p1.Y;
        }

        /// <summary>
        /// Точка пересечения с другой прямой (у параллельных p не меняется)
        /// </summary>
        public void GetIntersection(KBLine other, ref DPoint p)
        {
            double d = a * other.b - other.a * b;
            if (d == 0)
                return;
            p = new DPoint((c * other.b - other.c * b) / d, (a * other.c - other.a * c) / d, 0);
        }
    }
}
