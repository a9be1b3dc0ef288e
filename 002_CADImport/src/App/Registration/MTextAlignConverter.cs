/*
 * Supplies the nine multiline-text attachment names to a name-list converter for the property
 * grid.
 */
using System.Collections;
using CADImport;

namespace App.Registration
{
    /// <summary>
    /// Выравнивание многострочного текста (точка присоединения 1..9)
    /// </summary>
    internal class MTextAlignConverter : NameListConverter
    {
        /// <summary>
        /// Runs row by row: three top, three middle and three bottom positions, each left, center,
        /// then right.
        /// </summary>
        public static readonly ArrayList AlignsConst = new ArrayList(new string[] { "Top-left", "Top-center", "Top-right",
            "Middle-left", "Middle-center", "Middle-right", "Bottom-left", "Bottom-center", "Bottom-right" });

        protected override ICollection Names
        {
            get { return AlignsConst; }
        }
    }
}
