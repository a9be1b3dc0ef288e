using System.Collections;
using CADImport;

namespace App.Registration
{
    /// <summary>
    /// Имена текстовых стилей чертежа (загружает EntityProperties.bpv)
    /// </summary>
    internal class TextStyleConverter : NameListConverter
    {
        protected override ICollection Names
        {
            get { return EntityProperties.styleNames; }
        }
    }
}
