using System;

namespace CADImport
{
    /// <summary>
    /// Константы и функции геометрии (линии, кривые, штриховки)
    /// </summary>
    public static partial class CADConst
    {
        /// <summary>Допуск узлов и контрольных точек сплайна по умолчанию</summary>
        public const double DefaultTolerance = 1E-10;
        /// <summary>Число точек на виток спирали</summary>
        public const int HelixPrecision = 24;
        /// <summary>Наибольшее число штрихов на отрезке (больше - рисуется сплошной)</summary>
        public const int MaxDashesPerLine = 10000;
        /// <summary>Число точек, начиная с которого полилиния считается большой</summary>
        public const int PointsThreshold = 4096;
        /// <summary>Наибольшее число точек кривой, для которой меняется разбиение</summary>
        public const int MaxPointCountForHatch = 100000;
        /// <summary>Заливать штриховки по умолчанию</summary>
        public static bool FillHatchesDefault = true;
        /// <summary>Сохранять пропорции изображения при изменении размера маркерами</summary>
        public static bool respectImageentRatio = true;
        /// <summary>Сплошная линия</summary>
        public static readonly SGLines sgLinesObj = new SGLines();

        /// <summary>
        /// Переводит точку из системы объекта (OCS) с нормалью extrusion в мировую
        /// </summary>
        public static void RotateZ(ref DPoint point, DPoint extrusion)
        {
            if (DPoint.Extruded(extrusion))
                CADExtrusion.DoExtrusion(ref point, extrusion);
        }

        /// <summary>
        /// Переводит вектор из системы объекта в мировую
        /// </summary>
        public static void CheckR(ref DPoint vector, DPoint extrusion)
        {
            RotateZ(ref vector, extrusion);
        }

        public static bool PointsDiffer(DPoint a, DPoint b)
        {
            return Math.Abs(a.X - b.X) > 1E-10 || Math.Abs(a.Y - b.Y) > 1E-10 || Math.Abs(a.Z - b.Z) > 1E-10;
        }

        public static double SGArcCos(double value)
        {
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, value)));
        }

        /// <summary>
        /// Точка пересечения прямых, проходящих через отрезки a и b (в плоскости XY)
        /// </summary>
        public static DPoint AreIntersected(PointPair a, PointPair b, ref IntersectionMode mode)
        {
            DPoint p = DPoint.Empty;
            mode = CADMath.CrossPoints2D(a.point1, a.point2, b.point1, b.point2, ref p) > 0 ? IntersectionMode.Point : IntersectionMode.Parallel;
            p.Z = a.point1.Z;
            return p;
        }

        /// <summary>
        /// Точка пересечения отрезков a и b (в плоскости XY); mode = None, если их нет
        /// </summary>
        public static DPoint Intersection(PointPair a, PointPair b, ref IntersectionMode mode)
        {
            DPoint p = DPoint.Empty;
            mode = CADMath.CrossPoints2D(a.point1, a.point2, b.point1, b.point2, ref p) == 2 ? IntersectionMode.Point : IntersectionMode.None;
            p.Z = a.point1.Z;
            return p;
        }

        /// <summary>
        /// Масштабы по осям X и Y матрицы обхода
        /// </summary>
        public static void DoScale2D(ref CADIterate iterate)
        {
            CADMatrix m = iterate.matrix;
            iterate.xScale = (float)Math.Sqrt(m[0, 0] * m[0, 0] + m[0, 1] * m[0, 1]);
            iterate.yScale = (float)Math.Sqrt(m[1, 0] * m[1, 0] + m[1, 1] * m[1, 1]);
        }

        /// <summary>Добавляет точку сплайна в список 2D-точек</summary>
        internal static void bnx(CADCollection<CAD2DPoint> list, DPoint point)
        {
            list.Add(new CAD2DPoint(point));
        }

        /// <summary>Ненулевой вектор (подъем)</summary>
        internal static bool bnx(DPoint point)
        {
            return PointsDiffer(point, DPoint.Empty);
        }

        /// <summary>Восстанавливает параметры обхода конвертера (в тот же объект: его держат вызывающие обхода)</summary>
        internal static void bnx(CADConverter converter, CADIterate saved)
        {
            CADIterate p = converter.Params;
            p.matrix = saved.matrix;
            p.matrix2 = saved.matrix2;
            p.insert = saved.insert;
            p.xScale = saved.xScale;
            p.yScale = saved.yScale;
        }

        /// <summary>Совпадение точек</summary>
        internal static bool bnx(DPoint a, DPoint b)
        {
            return !PointsDiffer(a, b);
        }

        /// <summary>Расширяет прямоугольник до точки</summary>
        internal static void bnx(ref DRect rect, DPoint point)
        {
            rect.Expand(point);
        }
    }
}
