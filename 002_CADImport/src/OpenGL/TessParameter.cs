/*
 * Tessellator parameter keys for winding rule, boundary-only mode and tolerance, numbered
 * consecutively.
 */
namespace OpenGL
{
    public enum TessParameter
    {
        TessWindingRule = 100140,
        TessBoundaryOnly = 100141,
        TessTolerance = 100142
    }
}
