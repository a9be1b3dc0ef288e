using CADImport.Export.MetaExport;

namespace MetaRecords
{
    /// <summary>
    /// A GDI brush (the record readers store brushes as PenInfo): style, hatch (-1 = none) and DXF colour
    /// </summary>
    internal class PenInfo : ObjectRecord
    {
        public int fii;
        public int fij = -1;
        public int fik;

        public PenInfo()
        {
            Type = GDITypeObject.Brush;
        }

        public int style { get { return fii; } set { fii = value; } }

        public int hatch { get { return fij; } set { fij = value; } }

        public int colorDXF { get { return fik; } set { fik = value; } }
    }
}
