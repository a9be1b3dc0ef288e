using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;

namespace OpenGL
{
    /// <summary>
    /// Static P/Invoke bindings into opengl32.dll, so this class works on Windows only.
    /// </summary>
    public static class WGL
    {
        /// <summary>
        /// Library name for the WGL imports; the font imports name "opengl32" without the
        /// extension, which loads the same DLL.
        /// </summary>
        private const string OpenGL32 = "opengl32.dll";
        /// <summary>
        /// Inside WGL this nested type hides OpenGL.PolygonMode, so here the name means the outline
        /// font format, 0 or 1.
        /// </summary>
        public enum PolygonMode
        {
            /// <summary>
            /// Specifies the glyphs' outlines
            /// </summary>
            WGL_FONT_LINES = 0,

            /// <summary>
            /// Specifies filled polygons
            /// </summary>
            WGL_FONT_POLYGONS = 1
        };

        /// <summary>
        /// The wglUseFontOutlines procedure creates a set of display lists, one for each glyph of the currently selected outline font of a device context, for use with the current rendering context. The display lists are glyph polygon or line display lists in a font display list bitmap. The wglUseFontOutlines function returns TRUE if it is successful, or FALSE otherwise.
        /// </summary>
        [DllImport("opengl32", EntryPoint = "wglUseFontOutlines")]
        public static extern bool wglUseFontOutlines(IntPtr hDC, [MarshalAs(UnmanagedType.U4)] int first,
            [MarshalAs(UnmanagedType.U4)] int count, [MarshalAs(UnmanagedType.U4)] int listBase,
            [MarshalAs(UnmanagedType.R4)] float deviation, [MarshalAs(UnmanagedType.R4)] float extrusion,
            [MarshalAs(UnmanagedType.I4)] PolygonMode format, [Out] GLYPHMETRICSFLOAT[] lpgmf);


        /// <summary>
        /// Use WglUseFontBitmaps to create a set of bitmap display lists for use in the current OpenGL rendering context. WglUseFontBitmaps creates count display lists, one for each of a run of count glyphs that begins with the first glyph in the font of the specified device context (DC). (Windows also uses the term "glyph" to refer to a bitmap that defines a character in a particular font.) The display lists are numbered consecutively, beginning with the value of listBase.
        /// </summary>
        /// <param name="hDC">Specifies the device context from which to obtain the current font.</param>
        /// <param name="first">Specifies the first glyph in the run of glyphs for which display lists are to be created.</param>
        /// <param name="count">Specifies the number of glyphs in the desired run of glyphs.</param>
        /// <param name="listBase">Specifies the first of a run of consecutive identifiers that are to be associated with the display lists.</param>
        /// <returns>You can delete the display lists by calling the OpenGL function glDeleteLists.</returns>
        [DllImport("opengl32", EntryPoint = "wglUseFontBitmapsW", CharSet = CharSet.Auto), SuppressUnmanagedCodeSecurity]
        public static extern bool wglUseFontBitmaps(
            IntPtr hDC,
            int first,
            int count,
            int listBase
            );



        #region PInvoke for WGL
        /// <summary>
        /// SetLastError lets callers read the Win32 error with Marshal.GetLastWin32Error after a
        /// false result.
        /// </summary>
        [DllImport(OpenGL32, EntryPoint = "wglSetPixelFormat", SetLastError = true, ExactSpelling = true)]
        public static extern unsafe bool SetPixelFormat(IntPtr hdc, int ipfd, PixelFormatDescriptor* ppfd);
        /// <summary>
        /// Returns IntPtr.Zero on failure; a context created here must be released with
        /// DeleteContext.
        /// </summary>
        [DllImport(OpenGL32, EntryPoint = "wglCreateContext", SetLastError = true, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CreateContext(IntPtr hDc);
        [DllImport(OpenGL32, EntryPoint = "wglDeleteContext", SetLastError = true, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
        public static extern bool DeleteContext(IntPtr oldContext);
        [DllImport(OpenGL32, EntryPoint = "wglGetCurrentContext", SetLastError = true, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
        public static extern IntPtr GetCurrentContext();
        /// <summary>
        /// Current context is per thread; passing IntPtr.Zero as newContext releases the current
        /// one.
        /// </summary>
        [DllImport(OpenGL32, EntryPoint = "wglMakeCurrent", SetLastError = true, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
        public static extern bool MakeCurrent(IntPtr hDc, IntPtr newContext);
        /// <summary>
        /// mask selects which attribute groups are copied from source to destination.
        /// </summary>
        [DllImport(OpenGL32, EntryPoint = "wglCopyContext", SetLastError = true, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
        public static extern bool CopyContext(IntPtr hglrcSrc, IntPtr hglrcDst, uint mask);
        [DllImport(OpenGL32, EntryPoint = "wglChoosePixelFormat", SetLastError = true, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
        public static extern unsafe int ChoosePixelFormat(IntPtr hDc, PixelFormatDescriptor* pPfd);
        /// <summary>
        /// cjpfd must be the byte size of PixelFormatDescriptor; the result is the highest format
        /// index.
        /// </summary>
        [DllImport(OpenGL32, EntryPoint = "wglDescribePixelFormat", SetLastError = true, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
        public static extern unsafe int DescribePixelFormat(IntPtr hdc, int ipfd, uint cjpfd, PixelFormatDescriptor* ppfd);
        [DllImport(OpenGL32, EntryPoint = "wglGetCurrentDC", SetLastError = true, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
        public static extern IntPtr GetCurrentDC();
        /// <summary>
        /// The name is marshalled as ANSI by default. A current context is required, and a missing
        /// function yields IntPtr.Zero.
        /// </summary>
        [DllImport(OpenGL32, EntryPoint = "wglGetProcAddress", SetLastError = true, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
        public static extern IntPtr wglGetProcAddress(string lpszProc);
        [DllImport(OpenGL32, EntryPoint = "wglSwapBuffers", SetLastError = true, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
        public static extern bool wglSwapBuffers(IntPtr hdc);
        #endregion
        #region wglUseFontOutline structs

        /// <summary>
        /// Field order and types must match the Win32 GLYPHMETRICSFLOAT layout, so reordering
        /// breaks marshalling. The output array needs at least count elements.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct GLYPHMETRICSFLOAT
        {
            public float gmfBlackBoxX;
            public float gmfBlackBoxY;
            /// <summary>
            /// PointF stands in for POINTFLOAT; both are two 32-bit floats, x then y.
            /// </summary>
            public PointF gmfptGlyphOrigin;
            public float gmfCellIncX;
            public float gmfCellIncY;
        }

        #endregion
    }
}
