namespace CADImport
{
    /// <summary>
    /// Получает концы штрихов: точку, долю длины пути (0..1) и направление пути (радианы)
    /// </summary>
    public delegate void OffsetWriter(DPoint point, double position, double angle);
}
