namespace CADImport.GBR
{
    /// <summary>
    /// G-коды Gerber (значение - номер кода)
    /// </summary>
    internal enum GCommand
    {
        G01 = 1,
        G02 = 2,
        G03 = 3,
        G10 = 10,
        G11 = 11,
        G12 = 12,
        G36 = 36,
        G37 = 37,
        G54 = 54,
        G74 = 74,
        G75 = 75
    }
}
