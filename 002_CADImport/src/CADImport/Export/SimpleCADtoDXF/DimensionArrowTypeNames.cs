/*
 * Fixed list of dimension arrowhead names, each with a leading underscore, looked up by index.
 */
namespace CADImport.Export.SimpleCADtoDXF
{
    internal struct DimensionArrowTypeNames
    {
        /// <summary>
        /// Twenty entries, index 0 being _CLOSEDFILLED and index 19 being _NONE.
        /// </summary>
        public static readonly string[] val = new string[] { 
          "_CLOSEDFILLED",
          "_CLOSEDBLANK",
          "_CLOSED",
          "_DOT",
          "_ARCHITECTURALTICK",
          "_OBLIQUE",
          "_OPEN",
          "_ORIGIN",
          "_ORIGIN2",
          "_RIGHTANGLE",
          "_OPEN30",
          "_DOTSMALL",
          "_DOTBLANK",
          "_DOTSMALLBLANK",
          "_BOX",
          "_BOXFILLED",
          "_DATUMTRIANGLE",
          "_INTEGRAL",
          "_USERARROW",
          "_NONE"
        };
    }
}
