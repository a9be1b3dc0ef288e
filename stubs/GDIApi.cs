/* Replacement for gdi32 GetDeviceCaps (GDIApi, 002_CADImport/src/CADImport/Extensions/WinApiModule/GDIApi.cs) where
 * gdi32 does not exist (Mono on Linux and macOS: Mono maps gdi32 to libgdiplus, which has no GetDeviceCaps). Callers
 * take the device context from Graphics.GetHdc(); libgdiplus hands out the graphics object itself as that "DC" (busy
 * until ReleaseHdc). The device's values are read from it: resolution (LOGPIXELSX/Y), size in pixels of its surface
 * (HORZRES/VERTRES: the page of a preview, the bitmap, the control; for a printer's page, which libgdiplus gives no
 * bounds, the paper of the page settings Mono made it with, which then also becomes the graphics' bounds, so that its
 * VisibleClipBounds is the page, as on Windows) and its width in millimetres (HORZSIZE); GDI+ pages under Mono have
 * no unprintable margin, so PHYSICALOFFSETX/Y are 0; other indices give 0. On Windows the gdi32 function is called.
 * Compiled into CADImport.dll (002_CADImport/CADImport.csproj).
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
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
        [DllImport("gdiplus")]
        private static extern int GdipSetVisibleClip_linux(nint graphics, ref Rectangle rect);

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
            GdipGetDC(hdc, out _);
            if (r.IsEmpty)
            {
                Rectangle page = Rectangle.Round(PrinterPage(hdc, dpiX, dpiY));
                GdipSetVisibleClip_linux(hdc, ref page);
                r = page;
            }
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

        /// <summary>
        /// The page of a printer graphics (a PostScript surface, which has no bounds): Mono keeps the page settings it
        /// was made with in PrintingServicesUnix.doc_info, keyed by the graphics; empty if it is not there
        /// </summary>
        private static RectangleF PrinterPage(nint graphics, float dpiX, float dpiY)
        {
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic;
            Type unix = typeof(Graphics).Assembly.GetType("System.Drawing.Printing.PrintingServicesUnix");
            Hashtable docs = unix == null ? null : unix.GetField("doc_info", all | BindingFlags.Static)?.GetValue(null) as Hashtable;
            object doc = docs == null ? null : docs[(IntPtr)graphics];
            PageSettings page = doc == null ? null : doc.GetType().GetField("default_page_settings", all | BindingFlags.Instance)?.GetValue(doc) as PageSettings;
            if (page == null)
                return RectangleF.Empty;
            PaperSize paper = page.PaperSize;
            return new RectangleF(0, 0, (page.Landscape ? paper.Height : paper.Width) * dpiX / 100f,
                (page.Landscape ? paper.Width : paper.Height) * dpiY / 100f);
        }
    }
}
