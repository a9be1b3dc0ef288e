/*
 * Tessellator winding rule choices, declared out of numeric order, with Odd the lowest value.
 */
namespace OpenGL
{
    public enum TessWinding
    {
        TessWindingNonzero = 100131,
        TessWindingOdd = 100130,
        TessWindingPositive = 100132,
        TessWindingAbsGeqTwo = 100134,
        TessWindingNegative = 100133
    }
}
