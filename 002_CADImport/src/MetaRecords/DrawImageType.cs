namespace MetaRecords
{
    /// <summary>
    /// EMF+ image data type
    /// </summary>
    internal enum DrawImageType
    {
        Unknown = 0, Bitmap = 1, Metafile = 2
    }
}
