namespace CADImport
{
    /// <summary>
    /// Координата точки изменена в таблице свойств
    /// </summary>
    public delegate void PointValueChange(Point3D point);
}
