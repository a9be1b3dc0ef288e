using System.Drawing;

namespace CADImport.CADImportForms
{
    /// <summary>
    /// Шрифт и цвет страницы многострочного текста
    /// </summary>
    public class MTextProp
    {
        public string fontName;
        public Font font;
        /// <summary>Цвет (ARGB)</summary>
        public int intColor;

        public MTextProp(Font font, Color color)
        {
            this.font = font;
            fontName = font.Name;
            intColor = color.ToArgb();
        }
    }
}
