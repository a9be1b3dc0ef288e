namespace CADImport
{
    /// <summary>
    /// Выравнивание строки относительно точки вывода
    /// </summary>
    public enum CADTextHorizontalAlign
    {
        Left,
        Center,
        Right
    }
}
