namespace CADImport
{
    /// <summary>
    /// Положение точки относительно отрезка
    /// </summary>
    public enum PointClassify
    {
        LEFT,
        RIGHT,
        BEYOND,
        BEHIND,
        BETWEEN,
        ORIGIN,
        DESTINATION
    }
}
