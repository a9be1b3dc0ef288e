/* Replacement for gdi32 GetDeviceCaps (GDIApi, 002_CADImport/src/CADImport/Extensions/WinApiModule/GDIApi.cs) where
 * gdi32 does not exist (Mono on Linux and macOS: Mono maps gdi32 to libgdiplus, which has no GetDeviceCaps). Callers
 * take the device context from Graphics.GetHdc(); libgdiplus hands out the graphics object itself as that "DC" (busy
 * until ReleaseHdc). The device's values are read from it: resolution (LOGPIXELSX/Y), size in pixels of its surface
 * (HORZRES/VERTRES: the page of a print or preview, the bitmap, the control) and its width in millimetres (HORZSIZE);
 * GDI+ pages under Mono have no unprintable margin, so PHYSICALOFFSETX/Y are 0. Other indices give 0. On Windows the
 * gdi32 function is called. Compiled into CADImport.dll (002_CADImport/CADImport.csproj).
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace CADImport.Extensions.WinApiModule
{
    public abstract partial class GDIApi
    {
        private static readonly bool gdi32 = Environment.OSVersion.Platform == PlatformID.Win32NT;

        [DllImport("gdiplus")]
        private static extern int GdipReleaseDC(nint graphics, nint hdc);
        [DllImport("gdiplus")]
        private static extern int GdipGetDC(nint graphics, out nint hdc);
        [DllImport("gdiplus")]
        private static extern int GdipGetDpiX(nint graphics, out float dpi);
        [DllImport("gdiplus")]
        private static extern int GdipGetDpiY(nint graphics, out float dpi);
        [DllImport("gdiplus")]
        private static extern int GdipGetVisibleClipBounds(nint graphics, out RectangleF rect);

        /// <summary>
        /// Retrieves device-specific information about a specified device (see the file's head for non-Windows systems).
        /// </summary>
        public static int GetDeviceCaps(nint hdc, int nIndex)
        {
            if (gdi32)
                return gdi32GetDeviceCaps(hdc, nIndex);
            float dpiX, dpiY;
            RectangleF r;
            GdipReleaseDC(hdc, hdc);
            GdipGetDpiX(hdc, out dpiX);
            GdipGetDpiY(hdc, out dpiY);
            GdipGetVisibleClipBounds(hdc, out r);
            GdipGetDC(hdc, out hdc);
            switch (nIndex)
            {
                case 4: return (int)Math.Round(r.Width * 25.4 / dpiX);   // HORZSIZE
                case 8: return (int)Math.Round(r.Width);                 // HORZRES
                case 10: return (int)Math.Round(r.Height);               // VERTRES
                case 88: return (int)Math.Round(dpiX);                   // LOGPIXELSX
                case 90: return (int)Math.Round(dpiY);                   // LOGPIXELSY
                default: return 0;                                       // PHYSICALOFFSETX/Y (112, 113) and the rest
            }
        }
    }
}
