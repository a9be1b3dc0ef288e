using System;
using System.Runtime.InteropServices;

namespace WebCAD.Engines
{
    /// <summary>
    /// A layer as the engine's CADLayer fills it in
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CADData
    {
        /// <summary>Bit 0: on; bit 1: frozen</summary>
        public byte Flags;
        /// <summary>Win32 colour (0x00BBGGRR)</summary>
        public int Color;
        /// <summary>The layer name (UTF-16, owned by the engine)</summary>
        public IntPtr Text;
    }
}
