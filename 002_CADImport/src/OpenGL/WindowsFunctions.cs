using System;
using System.Runtime.InteropServices;
using System.Security;

namespace OpenGL
{
    /// <summary>
    /// The Win32 window and pixel-format calls an OpenGL context needs (user32, gdi32); under Mono CADImport.dll.config
    /// maps them to the stand-in stubs/wgl (see README)
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static class WindowsFunctions
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("gdi32.dll")]
        public static extern int ChoosePixelFormat(IntPtr hdc, ref PixelFormatDescriptor ppfd);

        [DllImport("gdi32.dll")]
        public static extern bool SetPixelFormat(IntPtr hdc, int format, ref PixelFormatDescriptor ppfd);
    }
}
