namespace CADImport
{
    /// <summary>
    /// Тип примитива
    /// </summary>
    public enum EntityType
    {
        None,
        ACADTable, Arc, Body, Circle, CurvePolygon, DWGPolyline, Dimension, DimensionArc, DimensionRadialLarge,
        Ellipse, FlatEntity, FlatHatch, FlatPoly, GradientPolygon, Hatch, Helix, ImageEnt, Insert, LWPolyline,
        Leader, Line, MInsert, MLine, MPolygon, MText, Mesh, Ole2Frame, Point, PolyPolygon, Polyline, Proxy,
        Region, Shape, Solid, Spline, Surface, Text, Tolerance, Trace, _3DFace, _3DSolid
    }
}
