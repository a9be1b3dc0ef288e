/*
 * Hatch fill styles: solid, pattern data and four line directions.
 */
namespace CADImport
{
    public enum CADHatchStyle
    {
        Solid, SolidFill, PatternData, Horizontal, Vertical, FDiagonal, BDiagonal
    }
}
