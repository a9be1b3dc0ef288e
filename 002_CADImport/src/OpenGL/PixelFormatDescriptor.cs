/*
 * Mirrors the Win32 PIXELFORMATDESCRIPTOR field by field in sequential layout, so it can be passed
 * by ref to ChoosePixelFormat and SetPixelFormat.
 */
using System.Runtime.InteropServices;

namespace OpenGL
{
    /// <summary>
    /// The Win32 PIXELFORMATDESCRIPTOR (40 bytes): the pixel format asked of a window for OpenGL
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PixelFormatDescriptor
    {
        /// <summary>
        /// Win32 expects Size to hold the structure's byte size and Version to be 1.
        /// </summary>
        public short Size;
        public short Version;
        public PixelFormatDescriptorFlags Flags;
        public PixelType1 PixelType;
        public byte ColorBits;
        public byte RedBits;
        public byte RedShift;
        public byte GreenBits;
        public byte GreenShift;
        public byte BlueBits;
        public byte BlueShift;
        public byte AlphaBits;
        public byte AlphaShift;
        public byte AccumBits;
        public byte AccumRedBits;
        public byte AccumGreenBits;
        public byte AccumBlueBits;
        public byte AccumAlphaBits;
        /// <summary>
        /// These request buffer depths; ChoosePixelFormat returns the closest supported format,
        /// which may differ from the request.
        /// </summary>
        public byte DepthBits;
        public byte StencilBits;
        public byte AuxBuffers;
        public byte LayerType;
        public byte Reserved;
        public int LayerMask;
        public int VisibleMask;
        public int DamageMask;
    }
}
