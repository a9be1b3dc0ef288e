/*
 * Five XML attribute names given fixed enum values, counted from zero.
 */
namespace WebCAD
{
    public enum SGXMLWellKnownAttribs
    {
        Color,
        Layer,
        Name,
        Point,
        Point1
    }
}
