/*
 * Stores a 2D point as two single-precision floats in a fixed memory layout.
 */
using System.Runtime.InteropServices;

namespace WebCAD.Engines
{
    /// <summary>
    /// Fields sit in declared order, X then Y, eight bytes in all with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RPoint
    {
        public float X;//=0
        public float Y;//=0
        public RPoint(float x, float y)
        {
            X = x;
            Y = y;
        }
    };
}
