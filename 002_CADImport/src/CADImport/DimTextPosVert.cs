namespace CADImport
{
    /// <summary>
    /// Вертикальное положение размерного текста (DIMTAD)
    /// </summary>
    public enum DimTextPosVert : byte
    {
        Center = 0,
        Above = 1,
        OutSide = 2,
        JIS = 3
    }
}
