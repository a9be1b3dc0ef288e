using CADImport;

namespace b
{
    /// <summary>
    /// Параметры разбиения контуров на треугольники и отрезки
    /// </summary>
    public class TessellationContext
    {
        /// <summary>
        /// Допуск спрямления контуров символов TrueType в единицах контура (0 - по умолчанию)
        /// </summary>
        internal static double ecz;

        /// <summary>
        /// Контуры многоугольника, который разбивается на треугольники
        /// </summary>
        internal CADCollection<CADCollection<CAD2DPoint>> Glu;
    }
}
