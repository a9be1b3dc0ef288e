namespace CADImport.CGM
{
    /// <summary>
    /// Вид читаемого элемента CGM (от него зависят заливка и свойства линий)
    /// </summary>
    public enum CGMTypeEntity
    {
        None,
        Polyline,
        Polygone,
        DisjtPolyline,
        Marker,
        Text,
        Rectangle,
        Circle,
        Arc,
        CircularArcCenter,
        CircularArcCenterClose,
        Ellipse,
        EllipticalArc,
        EllipticalArcClose,
        PolyBezier,
        Image
    }
}
