/*
 * Holds the attributes of a GDI font object from the metafile object table; the constructor sets
 * Type to Font.
 */
using CADImport.Export.MetaExport;

namespace MetaRecords
{
    internal class FontInfo : ObjectRecord
    {
        /// <summary>
        /// Starts empty, not null.
        /// </summary>
        public string fontName = string.Empty;
        public float text_size;
        public int text_style;
        public bool m_bItalic;
        public bool m_bUnderlined;
        public bool m_bStrikeout;
        public int m_weight;
        public int m_escapement;

        public FontInfo()
        {
            Type = GDITypeObject.Font;
        }
    }
}
