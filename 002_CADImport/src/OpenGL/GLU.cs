using System;
using System.Runtime.InteropServices;
using System.Security;

namespace OpenGL
{
    /// <summary>
    /// The GLU functions the painter calls (glu32.dll; under Mono mapped to libGLU.so.1 by CADImport.dll.config)
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static class GLU
    {
        private const string Glu32 = "glu32.dll";

        [DllImport(Glu32)]
        public static extern int gluUnProject(double winX, double winY, double winZ, double[] model, double[] proj, int[] view,
            out double objX, out double objY, out double objZ);

        [DllImport(Glu32)]
        public static extern IntPtr gluErrorString(GluErrorCode errorCode);
    }
}
