using System;

namespace WebCAD
{
    /// <summary>
    /// Set of object snaps: one bit per ObjectSnapMode (1 &lt;&lt; mode)
    /// </summary>
    [Flags]
    public enum ObjectSnapFlags : uint
    {
        osEmpty = 0,
        osInsert = 0x1,
        osEndPt = 0x2,
        osCenter = 0x4,
        osNode = 0x8,
        osMiddle = 0x10,
        osNormal = 0x20,
        osNearest = 0x40,
        osIntersection = 0x80,
        osExtension = 0x100,
        osDisabled = 0x200
    }
}
