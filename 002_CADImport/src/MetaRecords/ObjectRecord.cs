using CADImport.Export.MetaExport;

namespace MetaRecords
{
    /// <summary>
    /// A GDI object of the metafile's object table (key Id)
    /// </summary>
    internal class ObjectRecord
    {
        public long Id;
        public GDITypeObject Type;
    }
}
