/*
 * Declares eight object kinds, with values 0 (Undefined) through 7 (Redline).
 */
namespace WebCAD
{
    public enum JsonCADObjectClass
    {
        /// <summary>
        /// Value 0, so an unset field of this type reads as Undefined.
        /// </summary>
        Undefined,
        Composite,
        Text,
        MText,
        Polyline,
        Insert,
        Block,
        Redline
    }
}
