namespace CADImport.HpglInternal
{
    /// <summary>
    /// Формат точек растра PCL (значение - индекс в CadConstants.BitsPerPixel)
    /// </summary>
    internal enum HpglImagePixelFormat
    {
        Custom = 0,
        Format1bit = 1,
        Format4bit = 2,
        Format8bit = 3,
        Format15bit = 4,
        Format16bit = 5,
        Format24bit = 6,
        Format32bit = 7,
        Device = 8
    }
}
