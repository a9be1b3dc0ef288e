namespace CADImport
{
    /// <summary>
    /// Точность вещественных чисел CGM (значение - индекс в таблице размеров)
    /// </summary>
    public enum RealPrecision
    {
        Default = 0,
        Fixed = 1,
        Fixed64 = 2,
        Single = 3,
        Double = 4
    }
}
