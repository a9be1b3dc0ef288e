namespace CADImport
{
    /// <summary>
    /// Точность целых чисел CGM (значение - число байт)
    /// </summary>
    public enum IntPrecision : byte
    {
        Byte = 1,
        ShortInt = 2,
        Int24 = 3,
        Int32 = 4
    }
}
