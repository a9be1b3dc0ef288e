namespace CADImport
{
    /// <summary>
    /// Режим отрисовки: в цвете, черно-белый, в оттенках серого
    /// </summary>
    public enum CADDrawMode
    {
        Normal = 0,
        Black = 1,
        Gray = 2
    }
}
