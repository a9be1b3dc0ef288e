using System.Runtime.InteropServices;

namespace WebCAD.Engines
{
    /// <summary>
    /// The snap the engine found near a screen point
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SnapData
    {
        /// <summary>An ObjectSnapMode; 9 when nothing snapped</summary>
        public uint SnapType;
        public FPoint CADPointInUCS;
    }
}
