using System;
using System.Runtime.InteropServices;
using CADImport;
using CADImport.Extensions.WinApiModule;

namespace c
{

    internal abstract partial class ScrollNativeMethods
    {
        /// <summary>
        /// ExactSpelling makes the runtime look up this exact export name, with no A or W suffix.
        /// </summary>
        [DllImport("user32.dll", EntryPoint="ScrollWindow", CharSet=CharSet.Auto, SetLastError=false,ExactSpelling=true)]
        private static extern bool user32ScrollWindow(
        HandleRef hWnd,
        int nXAmount,
        int nYAmount,
        ref RECT rectScrollRegion,
        ref RECT rectClip);

        /// <summary>
        /// Returns the scroll box's previous position.
        /// </summary>
        [DllImport("user32.dll", EntryPoint="SetScrollPos", CharSet=CharSet.Auto, SetLastError=false, ExactSpelling=true)]
        private static extern int user32SetScrollPos
        (
        HandleRef		hWnd,		//Handle to window with scroll bar
        int				nBar,		//Scroll bar flag (SB_CONST)
        int				nPos,		//Scroll bar position
        bool			bRedraw			//Sets whether to redraw scroll bar
        );

        /// <summary>
        /// Returns the scroll box's current position after the update.
        /// </summary>
        [DllImport("user32.dll", EntryPoint="SetScrollInfo", CharSet=CharSet.Auto, SetLastError=false, ExactSpelling=true)]
        private static extern int user32SetScrollInfo
        (
        HandleRef		hWnd,		//Handle to window with scroll bar
        int				nBar,		//Scroll bar flag (SB_CONST)
        ref SCROLLINFO	lpsi,		//Pointer to a CScrollInfo structure with the settings
        bool			bRedraw		//Sets whether to redraw scroll bar
        );

        /// <summary>
        /// Takes a raw IntPtr rather than a HandleRef, so the caller must keep the window alive
        /// during the call.
        /// </summary>
        [DllImport("user32.dll", CharSet=CharSet.Auto, SetLastError=false,ExactSpelling=true)]
        internal static extern bool ShowScrollBar
        (
        IntPtr			hWnd,		//Handle to window with scroll bar
        int				nBar,		//Scroll bar flag (SB_CONST)
        bool			bShow		//Sets whether to show scroll bar
        );

        [DllImport("user32.dll", CharSet=CharSet.Auto, SetLastError=false, ExactSpelling=true)]
        internal static extern bool GetScrollInfo
        (
            HandleRef		hWnd,		//Handle to window with scroll bar
            int				nBar,		//Scroll bar flag (SB_CONST)
            ref SCROLLINFO	lpsi		//Pointer to a CScrollInfo structure
        );
    }
}

namespace CADImport.Extensions.WinApiModule
{
    /// <summary>
    /// Field order and types follow the Win32 SCROLLINFO layout, which the calls above rely on when
    /// passing it by ref.
    /// </summary>
    internal struct SCROLLINFO
    {
        public int cbSize;
        
        public int fMask;
        
        public int nMin;
        
        public int nMax;
        
        public int nPage;
 
        public int nPos;
        
        public int nTrackPos;

        public void SetParams(int mask, int min, int max, int page, int pos)
        {
            // cbSize must hold the structure's byte size before it is passed to SetScrollInfo or
            // GetScrollInfo.
            cbSize=Marshal.SizeOf(typeof(SCROLLINFO));
            fMask=mask;
            nMin=min;
            nMax=max;
            nPage=page;
            nPos=pos;
            nTrackPos=pos;
        }
    }
}
