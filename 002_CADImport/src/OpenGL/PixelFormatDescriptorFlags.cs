/*
 * Bits for the descriptor's Flags, matching the Win32 PFD_* values; combine them with |.
 */
using System;

namespace OpenGL
{
    /// <summary>
    /// dwFlags of PIXELFORMATDESCRIPTOR
    /// </summary>
    [Flags]
    public enum PixelFormatDescriptorFlags
    {
        DOUBLEBUFFER = 0x00000001,
        DRAW_TO_WINDOW = 0x00000004,
        SUPPORT_OPENGL = 0x00000020
    }
}
