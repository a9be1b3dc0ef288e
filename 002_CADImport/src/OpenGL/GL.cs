/*
 * Declares the OpenGL 1.x calls as P/Invoke entries of opengl32.dll and loads glMultiDrawArrays at
 * run time through wglGetProcAddress, because opengl32.dll exports only OpenGL 1.1 functions.
 * InitializeExtensions must run after a rendering context is made current, since wglGetProcAddress
 * returns null without one. Until then, and when the driver lacks the function,
 * Extensions.glMultiDrawArrays is null, so callers must check it. Enum parameters pass their
 * OpenGL constant values as integers, and SuppressUnmanagedCodeSecurity skips the security stack
 * walk on each call.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace OpenGL
{
    /// <summary>
    /// The OpenGL 1.x entry points the painter calls (opengl32.dll; under Mono mapped to libGL.so.1 by CADImport.dll.config)
    /// and the extension functions read through wglGetProcAddress once a context is current
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static class GL
    {
        private const string OpenGL32 = "opengl32.dll";

        /// <summary>
        /// Extension (and post-1.1) functions; null where the driver lacks them
        /// </summary>
        public static class Extensions
        {
            /// <summary>
            /// Winapi means stdcall on Windows, the convention OpenGL entry points use there; first
            /// and count each point to an int array of primcount entries.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Winapi)]
            public delegate void MultiDrawArrays(BeginMode mode, IntPtr first, IntPtr count, int primcount);

            public static MultiDrawArrays glMultiDrawArrays;
        }

        /// <summary>
        /// Reads the extension functions of the current context
        /// </summary>
        public static void InitializeExtensions()
        {
            // Each call overwrites the field with the pointer for the context that is current at
            // that time.
            IntPtr proc = WGL.wglGetProcAddress("glMultiDrawArrays");
            Extensions.glMultiDrawArrays = proc == IntPtr.Zero ? null
                : (Extensions.MultiDrawArrays)Marshal.GetDelegateForFunctionPointer(proc, typeof(Extensions.MultiDrawArrays));
        }

        [DllImport(OpenGL32)] public static extern void glEnable(EnableCap cap);
        [DllImport(OpenGL32)] public static extern void glDisable(EnableCap cap);
        [DllImport(OpenGL32)] public static extern void glEnableClientState(EnableCap array);
        [DllImport(OpenGL32)] public static extern void glDisableClientState(EnableCap array);
        [DllImport(OpenGL32)] public static extern void glClear(ClearBufferMask mask);
        [DllImport(OpenGL32)] public static extern void glClearColor(float red, float green, float blue, float alpha);
        [DllImport(OpenGL32)] public static extern void glClearStencil(int s);
        [DllImport(OpenGL32)] public static extern void glLoadIdentity();
        [DllImport(OpenGL32)] public static extern void glMatrixMode(MatrixMode mode);
        [DllImport(OpenGL32)] public static extern void glTranslated(double x, double y, double z);
        [DllImport(OpenGL32)] public static extern void glScaled(double x, double y, double z);
        [DllImport(OpenGL32)] public static extern void glOrtho(double left, double right, double bottom, double top, double zNear, double zFar);
        [DllImport(OpenGL32)] public static extern void glViewport(int x, int y, int width, int height);
        /// <summary>
        /// The caller allocates data with as many elements as pname returns, for example four for
        /// the viewport.
        /// </summary>
        [DllImport(OpenGL32)] public static extern void glGetIntegerv(GetPName pname, [Out] int[] data);
        [DllImport(OpenGL32)] public static extern void glGetDoublev(GetPName pname, [Out] double[] data);
        /// <summary>
        /// Fills textures with n new names, which glDeleteTextures frees later.
        /// </summary>
        [DllImport(OpenGL32)] public static extern void glGenTextures(int n, [Out] uint[] textures);
        [DllImport(OpenGL32)] public static extern void glBindTexture(TextureTarget target, uint texture);
        [DllImport(OpenGL32)] public static extern void glDeleteTextures(int n, [In] uint[] textures);
        /// <summary>
        /// EntryPoint binds this name to the float variant, so the C# method has no type suffix.
        /// </summary>
        [DllImport(OpenGL32, EntryPoint = "glTexParameterf")] public static extern void glTexParameter(TextureTarget target, TextureParameterName pname, float param);
        /// <summary>
        /// OpenGL copies the pixel data before the call returns, so pixels needs to stay valid only
        /// during the call.
        /// </summary>
        [DllImport(OpenGL32)] public static extern void glTexImage2D(TextureTarget target, int level, PixelInternalFormat internalformat, int width, int height, int border, PixelFormat format, PixelType type, IntPtr pixels);
        /// <summary>
        /// Each glBegin needs a matching glEnd; between them only per-vertex calls such as
        /// glVertex3d, glTexCoord2d and glColor4f are allowed.
        /// </summary>
        [DllImport(OpenGL32)] public static extern void glBegin(BeginMode mode);
        [DllImport(OpenGL32)] public static extern void glEnd();
        [DllImport(OpenGL32)] public static extern void glVertex3d(double x, double y, double z);
        [DllImport(OpenGL32)] public static extern void glTexCoord2d(double s, double t);
        [DllImport(OpenGL32)] public static extern void glColor4f(float red, float green, float blue, float alpha);
        /// <summary>
        /// OpenGL keeps the pointer and reads the memory only when glDrawArrays or glDrawElements
        /// runs. The array must stay pinned until then, and the matching client state must be
        /// enabled.
        /// </summary>
        [DllImport(OpenGL32)] public static extern void glVertexPointer(int size, VertexPointerType type, int stride, IntPtr pointer);
        [DllImport(OpenGL32)] public static extern void glNormalPointer(NormalPointerType type, int stride, IntPtr pointer);
        [DllImport(OpenGL32)] public static extern void glDrawArrays(BeginMode mode, int first, int count);
        [DllImport(OpenGL32)] public static extern void glDrawElements(BeginMode mode, int count, IndexElementsType type, IntPtr indices);
        [DllImport(OpenGL32)] public static extern void glStencilFunc(StencilFunction func, int reference, int mask);
        [DllImport(OpenGL32)] public static extern void glStencilOp(StencilOp fail, StencilOp zfail, StencilOp zpass);
        [DllImport(OpenGL32)] public static extern void glDepthFunc(DepthFunction func);
        [DllImport(OpenGL32)] public static extern void glFrontFace(FrontFaceDirection mode);
        [DllImport(OpenGL32)] public static extern void glShadeModel(ShadingModel mode);
        [DllImport(OpenGL32)] public static extern void glLightfv(LightName light, LightParameter pname, float[] parameters);
        [DllImport(OpenGL32)] public static extern void glLightModelfv(LightModelParameter pname, float[] parameters);
        [DllImport(OpenGL32)] public static extern void glLightModelf(LightModelParameter pname, float param);
        [DllImport(OpenGL32)] public static extern void glMaterialfv(MaterialFace face, MaterialParameter pname, float[] parameters);
        [DllImport(OpenGL32)] public static extern void glMaterialf(MaterialFace face, MaterialParameter pname, float param);
    }
}
