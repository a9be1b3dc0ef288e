using System;
using System.Runtime.InteropServices;
using System.Security;

namespace OpenGL.Tesselator
{
    public partial class OpenGLTesselator
    {
        internal static class GluInterop
        {
            #region External functions
            private const string GluLibrary = "glu32.dll";
            
            /// <summary>
            /// Invoke to destroy a tessellator object.
            /// </summary>
            /// <param name="tess">the tessellation object to destroy</param>
            [DllImport("glu32.dll", ExactSpelling = true, EntryPoint = "gluDeleteTess"), SuppressUnmanagedCodeSecurity]
            public static extern void gluDeleteTess(IntPtr tess);

            /// <summary>
            /// Invoke to create and get new tessellation object.
            /// </summary>
            /// <returns></returns>
            [DllImport("glu32.dll", ExactSpelling = true, EntryPoint = "gluNewTess"), SuppressUnmanagedCodeSecurity]
            public static extern IntPtr gluNewTess();

            /// <summary>
            /// Invoke to break the current contour and begin a new one.
            /// </summary>
            /// <param name="tess">the tessellator object whose contour you wish to break</param>
            /// <param name="type">the winding rule for the new contour</param>
            [DllImport("glu32.dll", ExactSpelling = true, EntryPoint = "gluNextContour"), SuppressUnmanagedCodeSecurity]
            public static extern void gluNextContour(IntPtr tess, TessContour type);

            /// <summary>
            /// Invoke to delineate the beggining of a contour definition.
            /// </summary>
            /// <param name="tess">the tesselation object whose contour is starting</param>
            [DllImport("glu32.dll", ExactSpelling = true, EntryPoint = "gluTessBeginContour"), SuppressUnmanagedCodeSecurity]
            public static extern void gluTessBeginContour(IntPtr tess);
            
            /// <summary>
            /// Invoke to delineate the beginning of a polygon definition.
            /// </summary>
            /// <param name="tess">the tesselation object whose polygon is starting</param>
            /// <param name="data">the data that you wish to pass in to the polygon</param>
            [DllImport("glu32.dll", ExactSpelling = true, EntryPoint = "gluTessBeginPolygon"), SuppressUnmanagedCodeSecurity]
            public static extern void gluTessBeginPolygon(IntPtr tess, IntPtr data);

            /// <summary>
            /// Invoke to define a callback for the tesselator.
            /// </summary>
            /// <param name="tess">the tesselator object whose callback to assign</param>
            /// <param name="which">the action being performed by the tesselator</param>
            /// <param name="CallBackFunc">the callback function to assign</param>
            [DllImport("glu32.dll", ExactSpelling = true, EntryPoint = "gluTessCallback"), SuppressUnmanagedCodeSecurity]
            public static extern void gluTessCallback(IntPtr tess, TessCallback which, Delegate CallBackFunc);
            
            /// <summary>
            /// Invoke to delineate the end of a contour.
            /// </summary>
            /// <param name="tess">the tesselation object whose contour is ending</param>
            [DllImport("glu32.dll", ExactSpelling = true, EntryPoint = "gluTessEndContour"), SuppressUnmanagedCodeSecurity]
            public static extern void gluTessEndContour(IntPtr tess);
            
            /// <summary>
            /// Invoke to delineate the end of the definition of a polygon. This is where the 
            /// actual work of tesselation occurs.
            /// </summary>
            /// <param name="tess">the tesselation object having its polygon ended</param>
            [DllImport("glu32.dll", ExactSpelling = true, EntryPoint = "gluTessEndPolygon"), SuppressUnmanagedCodeSecurity]
            public static extern void gluTessEndPolygon(IntPtr tess);
            
            /// <summary>
            /// Invoke to determine the plane normal to use for subsequent vertex tessellation.
            /// </summary>
            /// <param name="tess">the tesselation object to specify the plane for</param>
            /// <param name="valueX">the X value of the plane normal</param>
            /// <param name="valueY">the Y value of the plane normal</param>
            /// <param name="valueZ">the Z value of the plane normal</param>
            [DllImport("glu32.dll", ExactSpelling = true, EntryPoint = "gluTessNormal"), SuppressUnmanagedCodeSecurity]
            public static extern void gluTessNormal(IntPtr tess, double valueX, double valueY, double valueZ);
            
            /// <summary>
            /// Invoke to specify a rendering property of this tesselator.
            /// </summary>
            /// <param name="tess">the tesselator object whose property to define</param>
            /// <param name="which">the property to define</param>
            /// <param name="data">the value to associate with the property</param>
            [DllImport("glu32.dll", ExactSpelling = true, EntryPoint = "gluTessProperty"), SuppressUnmanagedCodeSecurity]
            public static extern void gluTessProperty(IntPtr tess, TessParameter which, double data);
            
            /// <summary>
            /// Invoke to specify a vertex in the current polygon or contour definition.
            /// Called after TessBeginPolygon or TessBeginContour.
            /// </summary>
            /// <param name="tess">the tesselation object in which to put the vertex</param>
            /// <param name="location">the array of vertex coordinates to place in the polygon or contour definition</param>
            /// <param name="data">a pointer to data associated with this vertex that you wish to get back when the vertex is output by the tesselator</param>
            [DllImport("glu32.dll", ExactSpelling = true, EntryPoint = "gluTessVertex"), SuppressUnmanagedCodeSecurity]
            public static extern void gluTessVertex(IntPtr tess, double[] location, double[] data);            
            #endregion

            #region Supporting members
            /// <summary>
            /// Stores the tesselation object for this instance.
            /// </summary>
            private static IntPtr tessObject;

            internal static IntPtr tessObj
            {
                get
                {
                    if (tessObject == System.IntPtr.Zero)
                    {
                        tessObject = gluNewTess();
                    }
                    return tessObject;
                }
            }

            public static void CreateTessObject()
            {
                if (tessObject != IntPtr.Zero)
                {
                    gluDeleteTess(tessObject);
                }
                tessObject = gluNewTess();
            }
            
            /// <summary>
            /// A wrapper function to delete the tesselation object.
            /// </summary>
            public static void DeleteTessObject()
            {
                if (tessObject != IntPtr.Zero)
                {
                    gluDeleteTess(tessObject);
                    tessObject = IntPtr.Zero;
                }
            }
            #endregion
       
            #region Native callback Definitions
            /// <summary>
            /// The following callback is invoked to report whether the following vertices
            /// start edges that lie on the polygon boundary.
            /// </summary>
            /// <param name="flag">the OpenGL boolean value of the edge flag</param>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void EdgeFlagCallback(int flag);

            /// <summary>
            /// The following callback is invoked to report whether the following vertices
            /// start edges that lie on the polygon boundary.
            /// </summary>
            /// <param name="flag">the OpenGL boolean value of the edge flag</param>
            /// <param name="polygonData">user provided callback function data</param>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void EdgeFlagDataCallback(int flag, [In] IntPtr polygonData);

            /// <summary>
            /// The following callback is invoked when the tesselator has completed a section of
            /// the shape being tesselated.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void EndCallback();

            /// <summary>
            /// The following callback is invoked when the tesselator has completed a section of
            /// the shape being tesselated.
            /// </summary>
            /// <param name="polygonData">user data provided to the tesselator that is now being returned</param>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void EndDataCallback(IntPtr polygonData);

            /// <summary>
            /// The following callback is invoked when the tesselator encounters an error.
            /// </summary>
            /// <param name="errorCode">The OpenGL enumerated error code (the error codes for the GLU)</param>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void ErrorCallback(int errorCode);

            /// <summary>
            /// The following callback is invoked when the tesselator encounters an error.
            /// </summary>
            /// <param name="errorCode">The OpenGL enumerated error code</param>
            /// <param name="polygonData">user data provided to the tesselator</param>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void ErrorDataCallback(int errorCode, [In] IntPtr polygonData);

            /// <summary>
            /// The following callback is invoked when the tesselator outputs a vertex.
            /// </summary>
            /// <param name="vertexData">the data associated with the vertex</param>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void VertexCallback([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)]double[] vertexData);

            /// <summary>
            /// The following callback is invoked when the tesselator needs to combine multiple points (for instance when removing intersections).
            /// Arguments received:
            ///    coordinates = an array of 3 double precision floating point numbers representing the X, Y and Z coordinates of the location of the new vertex
            ///    vertexData = an array of 4 pointers, that being the source pointers of the 4 previous vertices that make up the new vertex
            ///    weight = an array of 4 floats describing the weight of each of the 4 source vertices in the creation of the new vertex
            ///    outData = an array of 1 pointer that represents the actual newly created point
            /// </summary>
            /// <param name="coordinates">an array of 3 doubles representing the coordinates of the new vertex</param>
            /// <param name="vertexData">an array of pointers to the data of the source vertices that spawned the new point</param>
            /// <param name="weight">an array of 4 floats representing the weight of each of the source vertices in the creation of the new vertex</param>
            /// <param name="outData">an array of 1 pointer to the data of the new point being generated</param>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public unsafe delegate void CombineCallback([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)]double[] coordinates, [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 4)]double*[] vertexData, [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 4)]float[] weight, [Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 1)]double*[] outData);

            /// <summary>
            /// The following callback is invoked when the tesselator needs to combine multiple points (for instance when removing intersections).
            /// Arguments received:
            ///    coordinates = an array of 3 double precision floating point numbers representing the X, Y and Z coordinates of the location of the new vertex
            ///    vertexData = an array of 4 pointers to the source vertices that make up the new vertex
            ///    weight = an array of 4 floats describing the weight of each of the 4 source vertices in the creation of the new vertex
            ///    outData = an array of 1 pointer that represents the actual newly created point
            /// </summary>
            /// <param name="coordinates">an array of 3 doubles representing the coordinates of the new vertex</param>
            /// <param name="vertexData">an array of 4 pointers to the source vertices that spawned the new point</param>
            /// <param name="weight">an array of 4 floats representing the weight of each of the source vertices in the creation of the new vertex</param>
            /// <param name="outData">an array of 1 pointer representing the new point being generated</param>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void CombineDoubleCallback([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)]double[] coordinates, [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 4)]IntPtr[] vertexData, [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 4)]float[] weight, [Out]IntPtr[] outData);

            /// <summary>
            /// The following callback is invoked when the tesselator needs to combine multiple points (for instance when removing intersections).
            /// Arguments received:
            ///    coordinates = an array of 3 double precision floating point numbers representing the X, Y and Z coordinates of the location of the new vertex
            ///    vertexData = an array of 4 pointers, that being the source pointers of the 4 previous vertices that make up the new vertex
            ///    weight = an array of 4 floats describing the weight of each of the 4 source vertices in the creation of the new vertex
            ///    outData = an array of 1 pointer that represents the actual newly created point
            /// </summary>
            /// <param name="coordinates">an array of 3 double precision floating point numbers representing the X, Y and Z coordinates of the location of the new vertex</param>
            /// <param name="vertexData">an array of 4 pointers pointing to the source vertices that spawned the new point</param>
            /// <param name="weight">an array of 4 floats representing the weight of each of the source vertices in the creation of the new vertex</param>
            /// <param name="outData">an array of 1 pointer representing the new point being generated</param>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void CombineNativeCallback([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)]double[] coordinates, [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 4)]IntPtr[] vertexData, [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 4)]float[] weight, [Out]IntPtr[] outData);

            /// <summary>
            /// The following callback is invoked when the tesselator needs to combine multiple points (for instance when removing intersections).
            /// Arguments received:
            ///    coordinates = an array of 3 double precision floating point numbers representing the X, Y and Z coordinates of the location of the new vertex
            ///    vertexData = an array of 4 pointers, that being the source pointers of the 4 previous vertices that make up the new vertex
            ///    weight = an array of 4 floats describing the weight of each of the 4 source vertices in the creation of the new vertex
            ///    outData = an array of 1 pointer that represents the actual newly created point
            /// </summary>
            /// <param name="coordinates">an array of 3 double precision floating point numbers representing the X, Y and Z coordinates of the location of the new vertex</param>
            /// <param name="vertexData">an array of 4 pointers pointing to the source vertices that spawned the new point</param>
            /// <param name="weight">an array of 4 floats representing the weight of each of the source vertices in the creation of the new vertex</param>
            /// <param name="outData">an array of 1 pointer representing the new point being generated</param>
            /// <param name="polygonData">user data associated with the polygon/tesselator relationship, considered global for all tesselations performed</param>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void CombineWithDataCallback([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)]double[] coordinates, [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 4)]IntPtr[] vertexData, [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 4)]float[] weight, [Out]IntPtr[] outData, [In]IntPtr polygonData);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void BeginCallback(int type);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void BeginDataCallback(int type, [In]IntPtr polygonData);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void VertexDataCallback([In]IntPtr vertexData);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void VertexWithDataCallback([In]IntPtr vertexData, [In]IntPtr polygonData);

            internal enum TessContour
            {
                Cw = 100120,
                Ccw = 100121,
                Interior = 100122,
                Exterior = 100123,
                Unknown = 100124
            }
            #endregion
        }
    }
}
