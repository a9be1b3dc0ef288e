using System;
using System.Runtime.InteropServices;

namespace WebCAD.Engines
{
    /// <summary>
    /// What DrawCADEx draws: into the device context DC, in the rectangle R, in the drawing mode DrawMode
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CADDraw
    {
        /// <summary>Marshal.SizeOf of this structure</summary>
        public int Size;
        public IntPtr DC;
        public Rect R;
        public byte DrawMode;
    }
}
