using System.Collections;
using CADImport;

namespace App.Registration
{
    /// <summary>
    /// Множители межстрочного интервала многострочного текста
    /// </summary>
    internal class MTextLineSpacingConverter : NameListConverter
    {
        protected override ICollection Names
        {
            get { return MTextProperties.Line_spacing; }
        }
    }
}
