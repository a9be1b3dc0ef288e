using System;
using System.Runtime.InteropServices;

namespace OpenGL.Tesselator
{
    /// <summary>
    /// Public class providing access to the tesselator interface. The
    /// tesselator is meant to break complex polygons into simple
    /// triangles that can then be rendered directly by OpenGL.
    /// </summary>
    public partial class OpenGLTesselator: IDisposable
    {
        /// <summary>
        /// The delegates are kept in fields because native GLU holds only function pointers;
        /// without a managed reference the GC could collect them while they are still registered.
        /// </summary>
        private GluInterop.BeginCallback callBackBeginNative;
        private GluInterop.VertexCallback callBackVertexNative;
        private GluInterop.CombineCallback callBackCombineNative;
        private GluInterop.EndCallback callBackEndNative;
        private GluInterop.ErrorCallback callBackErrorNative;
        private GluInterop.EdgeFlagCallback callBackEdgeFlagNative;
		/// <summary>The primitive type reported by the tesselator.</summary>
        public BeginMode mode;
        /// <summary>
        /// The coordinates of every contour of the polygon to tesselate.
        /// </summary>
        private double[][][] contours;
        /// <summary>
        /// Vertices created by the combine callback, kept pinned until the tesselation ends.
        /// </summary>
        private System.Collections.Generic.List<GCHandle> combinePinned = new System.Collections.Generic.List<GCHandle>();

        #region IDisposable Members

        /// <summary>
        /// Cleanup before reclaiming.
        /// </summary>
        public void Dispose()
        {
            // After this, vertexTess and Contours are null.
            this.vertexTess.Clear();
            this.vertexTess = null;

            this.contours = null;

            GC.Collect();
        }
        #endregion

        /// <summary>
        /// A property to retrieve the array of double precision arrays representing the
        /// coordinates of each contour.
        /// </summary>
        internal double[][][] Contours
        {
            get { return this.contours; }
        }

        /// <summary>
        /// The array of vertices produced by the tesselation.
        /// </summary>
        public CADImport.DynamicArray<OpenGL.Math.Vector3d> vertexTess = new CADImport.DynamicArray<Math.Vector3d>();

        /// <summary>
        /// Constructor that takes a boundary and will create 1 contour representing its shape
        /// in the double[][][] array.
        /// </summary>
        /// <param name="boundary">The array of points describing a complex 2d shape</param>
        public OpenGLTesselator(CADImport.DynamicArray<OpenGL.Math.Vector3d> boundary)
        {
            // The delegates must exist before RegisterCallbacks runs in the finally block.
            InitializeCallbacks();

            // The finally block still sets tessellator state and callbacks if the copy throws; the
            // exception then propagates.
            try
            {
                this.contours = new double[1][][];
                this.contours[0] = new double[boundary.Length][];
                for (int i = 0; i < this.contours[0].Length; i++)
                {
                    // Each vertex gets its own array because GLU keeps the pointer passed to
                    // gluTessVertex until gluTessEndPolygon and hands it back to OnVertex.
                    this.contours[0][i] = new double[3]
                    {
                        boundary[i].X,
                        boundary[i].Y, 
                        boundary[i].Z
                    };
                }
            }
            finally
            {
                //Cleanup the tesselator state.
                this.InitializeState();

                //Initialize the callbacks for the tesselator.
                this.RegisterCallbacks();
            }
        }

        /// <summary>
        /// Constructor that takes a collection of boundaries and will initialize
        /// the contours array with its shape.
        /// </summary>
        /// <param name="boundaries">The collection of collection of CAD2DPoints that represent the polygon</param>
        public OpenGLTesselator(CADImport.CADCollection<CADImport.CADCollection<CADImport.CAD2DPoint>> boundaries)
        {
            InitializeCallbacks();

            try
            {
                this.contours = new double[boundaries.Count][][];
                for (int i = 0; i < this.contours.Length; i++)
                {
                    CADImport.CADCollection<CADImport.CAD2DPoint> boundary = boundaries[i];
                    this.contours[i] = new double[boundary.Count][];
                    for (int j = 0; j < this.contours[i].Length; j++)
                    {
                        // Z is forced to 0, the plane matching the +Z normal set in
                        // InitializeState.
                        this.contours[i][j] = new double[3]
                        {
                            boundary[j].X,
                            boundary[j].Y,
                            0.0
                        };
                    }
                }
            }
            finally
            {
                //Cleanup the tesselator state.
                this.InitializeState();

                //Initialize the callbacks for the tesselator.
                this.RegisterCallbacks();
            }
        }

        /// <summary>
        /// Constructor that takes a precomputed set of boundaries and will initialize the
        /// contours array to include its shape.
        /// </summary>
        /// <param name="intPoints"></param>
        /// <param name="counts"></param>
        public OpenGLTesselator(OpenGL.Math.Vector3d[] intPoints, int[] counts)
        {
            InitializeCallbacks();

            try
            {
                // num walks intPoints across contours, so contour i takes the next counts[i]
                // points. Example: counts {4,3} uses intPoints 0..3, then 4..6. The sum of counts
                // must not exceed intPoints.Length.
                int num = 0;
                this.contours = new double[counts.Length][][];
                for (int i = 0; i < this.contours.Length; i++)
                {
                    this.contours[i] = new double[counts[i]][];
                    for (int j = 0; j < this.contours[i].Length; j++)
                    {
                        this.contours[i][j] = new double[3]
                        {
                            intPoints[num].X,
                            intPoints[num].Y,
                            intPoints[num].Z
                        };
                        
                        num++;
                    }
                }
            }
            finally
            {
                //Cleanup the tesselator state.
                this.InitializeState();

                //Initialize the callbacks for the tesselator.
                this.RegisterCallbacks();
            }
        }

        /// <summary>
        /// Initializes all the callback function wrappers.
        /// </summary>
        private unsafe void InitializeCallbacks()
        {
            this.callBackBeginNative = new GluInterop.BeginCallback(this.OnBegin);
            this.callBackVertexNative = new GluInterop.VertexCallback(this.OnVertex);
            this.callBackCombineNative = new GluInterop.CombineCallback(this.OnCombine);
            this.callBackEndNative = new GluInterop.EndCallback(this.OnEnd);
            this.callBackErrorNative = new GluInterop.ErrorCallback(this.OnError);
            this.callBackEdgeFlagNative = new GluInterop.EdgeFlagCallback(this.OnEdgeFlag);
        }

        /// <summary>
        /// Managed callback function intended to receive the initial begin tesselation notification.
        /// </summary>
        /// <param name="type"></param>
        private void OnBegin(int type)
        {
            // Only the most recent primitive type is kept; vertices from every primitive go to the
            // one vertexTess list.
            this.mode = (BeginMode)type;
        }
        
        /// <summary>
        /// Managed callback function intended to receive the final end tesselation notification.
        /// </summary>
        private void OnEnd()
        {
        }

        /// <summary>
        /// Managed callback function intended to receive a tesselator error.
        /// </summary>
        /// <param name="errorCode">The OpenGl error code in the form of an integral value (GLenum).</param>
        private void OnError(int errorCode)
        {
            Marshal.PtrToStringAnsi(GLU.gluErrorString((GluErrorCode)errorCode));
        }

        /// <summary>
        /// Managed callback function intended to receive the tesselated vertex.
        /// </summary>
        /// <param name="vertexData"></param>
        private void OnVertex(double[] vertexData)
        {
            // The marshaler copies three doubles, so the list does not depend on native memory
            // after the callback.
            this.vertexTess.Add(new OpenGL.Math.Vector3d(vertexData[0], vertexData[1], vertexData[2]));
        }

        /// <summary>
        /// Managed callback function intended to receive edge flag notification.
        /// </summary>
        /// <param name="flag"></param>
        private void OnEdgeFlag(int flag)
        {
        }

        /// <summary>
        /// Managed callback function intended to receive combine notification.
        /// </summary>
        /// <param name="coordinates"></param>
        /// <param name="vertexData"></param>
        /// <param name="weight"></param>
        /// <param name="outData"></param>
        private unsafe void OnCombine(double[] coordinates, double*[] vertexData, float[] weight, double*[] outData)
        {
            // Slots 0..2 hold the new coordinates and 3..5 the weighted blend. OnVertex reads only
            // the first three.
            double[] data = new double[6];
            for (int i = 0; i < 3; i++)
            {
                data[i] = coordinates[i];
            }

            double[][] source = new double[][]
            {
                new double[3],
                new double[3],
                new double[3],
                new double[3]
            };
            double* numPtr = null;
            // GLU may pass fewer than four sources and sets the rest to null; those rows stay
            // zero.
            for (int i = 0; i < vertexData.Length; i++)
            {
                source[i] = new double[3];
                numPtr = vertexData[i];
                if (numPtr == null)
                    continue;
                for (int j = 0; j < source[i].Length; j++)
                {
                    source[i][j] = numPtr[j];
                }
            }

            for (int i = 3; i < 6; i++)
            {
                data[i] = weight[0] * source[0][i - 3] + weight[1] * source[1][i - 3] + weight[2] * source[2][i - 3];
            }

            // Pinned so the address handed to GLU stays valid until it returns the vertex through
            // OnVertex. Tesselate frees these handles in its finally block.
            GCHandle dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            this.combinePinned.Add(dataHandle);
            outData[0] = (double*)dataHandle.AddrOfPinnedObject();
        }

        /// <summary>
        /// (Re)Initializes the state of the tesselator.
        /// </summary>
        private void InitializeState()
        {
            // Non-zero winding fills overlapping contours, and boundary-only off yields triangles.
            // A fixed +Z normal saves GLU from computing one and matches the Z = 0 contours.
            GluInterop.gluTessProperty(GluInterop.tessObj, TessParameter.TessWindingRule, (int)TessWinding.TessWindingNonzero);
            GluInterop.gluTessProperty(GluInterop.tessObj, TessParameter.TessBoundaryOnly, 0.0);
            GluInterop.gluTessNormal(GluInterop.tessObj, 0.0, 0.0, 1.0);
            GL.glShadeModel(ShadingModel.Smooth);
        }

        /// <summary>
        /// The winding rule set to use during the tesselation process.
        /// </summary>
        public TessWinding TessWindingRule { set { GluInterop.gluTessProperty(GluInterop.tessObj, TessParameter.TessWindingRule, (int)value); } }

        /// <summary>
        /// Initializes the callbacks for the tesselator.
        /// </summary>
        private void RegisterCallbacks()
        {
            // Registers on the shared tessObj, creating it if none exists.
            GluInterop.gluTessCallback(GluInterop.tessObj, TessCallback.TessBegin, this.callBackBeginNative);
            GluInterop.gluTessCallback(GluInterop.tessObj, TessCallback.TessVertex, this.callBackVertexNative);
            GluInterop.gluTessCallback(GluInterop.tessObj, TessCallback.TessCombine, this.callBackCombineNative);
            GluInterop.gluTessCallback(GluInterop.tessObj, TessCallback.TessEnd, this.callBackEndNative);
            GluInterop.gluTessCallback(GluInterop.tessObj, TessCallback.TessError, this.callBackErrorNative);
            GluInterop.gluTessCallback(GluInterop.tessObj, TessCallback.TessEdgeFlag, this.callBackEdgeFlagNative);
        }

        /// <summary>
        /// Invoke this function to do the tesselation.
        /// </summary>
        public void Tesselate()
        {
            // GLU keeps the vertex data pointers until gluTessEndPolygon: the arrays must not move meanwhile
            System.Collections.Generic.List<GCHandle> pinned = new System.Collections.Generic.List<GCHandle>();
            try
            {
                // An empty contour list skips the begin and end polygon calls altogether.
                if (this.contours.Length != 0)
                {
                    GluInterop.gluTessBeginPolygon(GluInterop.tessObj, IntPtr.Zero);
                    try
                    {
                        for (int i = 0; i < this.contours.Length; i++)
                        {
                            GluInterop.gluTessBeginContour(GluInterop.tessObj);
                            try
                            {
                                for (int j = 0; j < this.contours[i].Length; j++)
                                {
                                    // Each vertex array stays pinned until gluTessEndPolygon,
                                    // where GLU still reads it.
                                    pinned.Add(GCHandle.Alloc(this.contours[i][j], GCHandleType.Pinned));
                                    GluInterop.gluTessVertex(GluInterop.tessObj, this.contours[i][j], this.contours[i][j]);
                                }
                            }
                            finally
                            {
                                // Ending contour and polygon in finally keeps GLU's begin and end
                                // calls paired when a vertex call throws.
                                GluInterop.gluTessEndContour(GluInterop.tessObj);
                            }
                        }
                    }
                    finally
                    {
                        // The tessellation and all callbacks run inside this call.
                        GluInterop.gluTessEndPolygon(GluInterop.tessObj);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The native tessellator is deleted after every run, and the next read of tessObj
                // creates a new one. Handles are freed only now, after GLU can no longer use the
                // pointers.
                GluInterop.DeleteTessObject();
                foreach (GCHandle handle in pinned)
                    handle.Free();
                foreach (GCHandle handle in this.combinePinned)
                    handle.Free();
                this.combinePinned.Clear();
            }
        }
    }
}
