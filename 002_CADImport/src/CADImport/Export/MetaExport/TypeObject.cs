namespace CADImport.Export.MetaExport
{
    /// <summary>
    /// EMF+ object type less one (RecordDataReader.GetTypeObject subtracts 1 from the flags' type field)
    /// </summary>
    public enum TypeObject
    {
        Invalid = -1, Brush, Pen, Path, Region, Image, Font, StringFormat, ImageAttributes, CustomLineCap
    }
}
