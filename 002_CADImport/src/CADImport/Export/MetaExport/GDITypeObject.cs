namespace CADImport.Export.MetaExport
{
    /// <summary>
    /// Kind of a GDI object in the metafile's object table
    /// </summary>
    public enum GDITypeObject
    {
        Font, Brush, Pen, Region
    }
}
