/*
 * Names the three coordinate axes X, Y and Z.
 */
namespace CADImport
{
    public enum Axes
    {
        X,
        Y,
        Z
    }
}
