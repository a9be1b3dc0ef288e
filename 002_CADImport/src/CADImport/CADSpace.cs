/*
 * Lists the drawing spaces an entity can use: undefined or two-dimensional.
 */
namespace CADImport
{
    public enum CADSpace
    {
        Undefined,
        S2D
    }
}
