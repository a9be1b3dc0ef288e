namespace CADImport
{
    /// <summary>
    /// Вид объекта, создаваемого мышью (EntitiesCreator)
    /// </summary>
    public enum CreatorType
    {
        Line,
        Leader,
        Arc,
        Circle,
        Ellipse,
        Image,
        Rectangle,
        Polyline,
        Pen,
        Cloud,
        Point,
        Text,
        MText,
        Hatch
    }
}
