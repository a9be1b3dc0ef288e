namespace CADImport
{
    public static partial class CADConst
    {
        /// <summary>
        /// GDSII: элементы загружаются плоскими объектами (FlatHatch, FlatPoly) - быстрее для больших файлов
        /// </summary>
        public static bool GDSOptimisation;
    }
}
