namespace CADImport
{
    /// <summary>
    /// Результат поиска пересечения двух отрезков (прямых)
    /// </summary>
    public enum IntersectionMode
    {
        None,
        Point,
        Parallel
    }
}
