namespace CADImport.HpglInternal
{
    /// <summary>
    /// Выравнивание надписи HPGL (значения CADText.HAlign и VAlign)
    /// </summary>
    internal enum HEJustify
    {
        hejLeft = 0,
        hejMiddle = 1,
        hejRight = 2,
        hejBaseLine = 0
    }
}
