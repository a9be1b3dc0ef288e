/* Replacement for the user32 scrolling calls of c.ScrollNativeMethods (002_CADImport/src/c/GUIApi.cs) where user32 does
 * not exist (Mono on Linux and macOS). CADListView and PrintPreviewControlEx scroll with the window's own scroll bars
 * (WS_HSCROLL/WS_VSCROLL, SetScrollInfo, SetScrollPos, ScrollWindow, WM_HSCROLL/WM_VSCROLL), which Mono's WinForms
 * does not draw. Here the control gets managed HScrollBar/VScrollBar children instead: SetScrollInfo sets a bar's range
 * and page (shown only while the range exceeds the page), SetScrollPos its position, ScrollWindow repaints the control,
 * and moving a bar sends the control WM_HSCROLL/WM_VSCROLL with SB_THUMBPOSITION, as the window's bar does. On Windows
 * the user32 functions are called. Compiled into CADImport.dll (002_CADImport/CADImport.csproj).
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CADImport;
using CADImport.Extensions.WinApiModule;

namespace c
{
    internal abstract partial class ScrollNativeMethods
    {
        private static readonly bool user32 = Environment.OSVersion.Platform == PlatformID.Win32NT;
        private static readonly MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static bool ScrollWindow(HandleRef hWnd, int nXAmount, int nYAmount, ref RECT rectScrollRegion, ref RECT rectClip)
        {
            if (user32)
                return user32ScrollWindow(hWnd, nXAmount, nYAmount, ref rectScrollRegion, ref rectClip);
            ((Control)hWnd.Wrapper).Invalidate();
            return true;
        }

        internal static int SetScrollPos(HandleRef hWnd, int nBar, int nPos, bool bRedraw)
        {
            if (user32)
                return user32SetScrollPos(hWnd, nBar, nPos, bRedraw);
            ScrollBar bar = Bar((Control)hWnd.Wrapper, nBar);
            int old = bar.Value;
            bar.Value = Math.Max(bar.Minimum, Math.Min(nPos, bar.Maximum - bar.LargeChange + 1));
            return old;
        }

        internal static int SetScrollInfo(HandleRef hWnd, int nBar, ref SCROLLINFO lpsi, bool bRedraw)
        {
            if (user32)
                return user32SetScrollInfo(hWnd, nBar, ref lpsi, bRedraw);
            ScrollBar bar = Bar((Control)hWnd.Wrapper, nBar);
            if ((lpsi.fMask & 1) != 0) // SIF_RANGE
            {
                bar.Minimum = Math.Min(bar.Minimum, lpsi.nMin);
                bar.Maximum = Math.Max(lpsi.nMin, lpsi.nMax);
                bar.Minimum = lpsi.nMin;
            }
            if ((lpsi.fMask & 2) != 0) // SIF_PAGE
                bar.LargeChange = Math.Max(1, lpsi.nPage);
            if ((lpsi.fMask & 4) != 0) // SIF_POS
                SetScrollPos(hWnd, nBar, lpsi.nPos, bRedraw);
            bar.Visible = bar.Maximum - bar.Minimum + 1 > bar.LargeChange;
            return bar.Value;
        }

        /// <summary>
        /// The control's bar nBar (0 = SB_HORZ, 1 = SB_VERT), made on first use
        /// </summary>
        private static ScrollBar Bar(Control control, int nBar)
        {
            foreach (Control child in control.Controls)
                if (child is ScrollBar && (child is VScrollBar) == (nBar == 1))
                    return (ScrollBar)child;
            ScrollBar bar = nBar == 1 ? (ScrollBar)new VScrollBar { Dock = DockStyle.Right } : new HScrollBar { Dock = DockStyle.Bottom };
            bar.Visible = false;
            bar.Scroll += (s, e) =>
            {
                Message m = Message.Create(control.Handle, nBar == 1 ? 0x115 : 0x114, (IntPtr)((e.NewValue << 16) | 4), IntPtr.Zero);
                wndProc.Invoke(control, new object[] { m });
            };
            control.Controls.Add(bar);
            return bar;
        }
    }
}
