using CADImport.Export.MetaExport;

namespace MetaRecords
{
    /// <summary>
    /// A GDI pen (the record readers store pens as BrushInfo): style, width and DXF colour
    /// </summary>
    internal class BrushInfo : ObjectRecord
    {
        public int fil;
        public int fim;
        public int fin;

        public BrushInfo()
        {
            Type = GDITypeObject.Pen;
        }

        public int PenStyle { get { return fil; } set { fil = value; } }

        public int PenWidth { get { return fim; } set { fim = value; } }

        public int PenColor { get { return fin; } set { fin = value; } }
    }
}
