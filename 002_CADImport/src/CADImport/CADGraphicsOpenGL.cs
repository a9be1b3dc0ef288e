/*
 * Renders CAD drawings through OpenGL on a Windows Forms control, implementing the painter's
 * drawing hooks with three-dimensional vectors instead of device points. The constructor gets the
 * control's device context, picks a double-buffered pixel format and makes a WGL rendering context
 * current. Each Draw call sets the viewport and clear colour in BeforeDraw, rebuilds the
 * orthographic projection and three lights when the viewport has changed, draws entities and then
 * selection grips, and swaps buffers in a finally block. Geometry goes through pinned arrays
 * handed to glDrawArrays or glDrawElements, while clipping tessellates a contour into the stencil
 * buffer. Three cached flags mirror OpenGL client and lighting state, so repeated draws skip
 * redundant enable and disable calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using OpenGL;
using OpenGL.Math;
using OpenGL.Tesselator;

namespace CADImport
{
    /// <summary>
    /// This class is a twin for the CADGraphics class, but uses OpenGL instead of GDI.
    /// It doesn't support drawing gradient polygons.
    /// </summary>
    public class CADGraphicsOpenGL : CADPainter<Vector3d>, IDisposable
    {
        /// <summary>
        /// Wraps the control given to the constructor; its Viewport supplies viewportRect at
        /// construction and again on every resize of the control.
        /// </summary>
        internal ad.RenderSurface Host;
        /// <summary>
        /// Handle of the control, kept so CreateRenderingContext can ask Windows for its device
        /// context.
        /// </summary>
        private IntPtr windowHandle;
        /// <summary>
        /// Device context from GetDC; the rendering context is created on it, and wglSwapBuffers
        /// presents every finished frame through it.
        /// </summary>
        private IntPtr deviceContext;
        /// <summary>
        /// Background colour, rebuilt in every BeforeDraw from the painter settings before it is
        /// passed to glClearColor.
        /// </summary>
        private OpenGL.Color4 clearColor;
        /// <summary>
        /// Turns on lighting together with the three lights configured in SetupProjection; it is
        /// called only through the LightStatus setter, which keeps the cached flag in step with
        /// OpenGL.
        /// </summary>
        private void EnableLights()
        {
            GL.glEnable(EnableCap.Lighting);

            GL.glEnable(EnableCap.Light0);
            GL.glEnable(EnableCap.Light1);
            GL.glEnable(EnableCap.Light2);
        }

        /// <summary>
        /// Counterpart of EnableLights, also reached only through LightStatus, switching off
        /// lighting and all three lights at once.
        /// </summary>
        private void DisableLights()
        {
            GL.glDisable(EnableCap.Lighting);

            GL.glDisable(EnableCap.Light0);
            GL.glDisable(EnableCap.Light1);
            GL.glDisable(EnableCap.Light2);
        }

        /// <summary>
        /// Layout material, assigned in Draw only when cbo.acf is true and then read by
        /// ApplyMaterial in the same frame.
        /// </summary>
        private App.Registration.Material material;
        private bool vertexArrayEnabled;
        /// <summary>
        /// Caches the vertex-array client state; the setter calls glEnableClientState or
        /// glDisableClientState only on a real change. State changed directly through GL instead of
        /// this property would leave the cached flag out of step.
        /// </summary>
        internal bool VertexArrayStatus
        {
            get
            {
                return vertexArrayEnabled;
            }
            set
            {
                // Returning early on an unchanged value avoids a driver call for every array drawn
                // in a frame.
                if (value == vertexArrayEnabled)
                    return;

                if (value)
                    GL.glEnableClientState(EnableCap.VertexArray);
                else
                    GL.glDisableClientState(EnableCap.VertexArray);
                // The flag is recorded after the GL call, so it reflects the last state set
                // through this property.
                vertexArrayEnabled = value;
            }
        }

        private bool normalArrayEnabled;
        /// <summary>
        /// Same caching as VertexArrayStatus for normals; the plain vertex drawing paths set it
        /// false so a normal pointer left by an earlier lit draw is not read for their vertices.
        /// </summary>
        internal bool NormalArrayStatus
        {
            get
            {
                return normalArrayEnabled;
            }
            set
            {
                if (value == normalArrayEnabled)
                    return;

                if (value)
                    GL.glEnableClientState(EnableCap.NormalArray);
                else
                    GL.glDisableClientState(EnableCap.NormalArray);
                normalArrayEnabled = value;
            }
        }

        private bool lightEnabled;
        /// <summary>
        /// Switches the lighting flag and Light0 to Light2 together; within this class only
        /// SetupProjection sets it, and always to true.
        /// </summary>
        internal bool LightStatus
        {
            get
            {
                return lightEnabled;
            }
            set
            {
                if (value == lightEnabled)
                    return;

                if (value)
                    EnableLights();
                else
                    DisableLights();
                lightEnabled = value;
            }
        }

        /// <summary>
        /// Running stencil reference; TesselateClipContour increments it once per clip contour and
        /// nothing in this class resets it.
        /// </summary>
        private int stencilLevel;

        /// <summary>
        /// Every line will have an angle of 45 degrees.
        /// </summary>
        protected override DPoint DirectionalAxis
        {
            // Equal X and Y components give the 45 degree slope in the XY plane; the Z component
            // is negative.
            get
            {
                return new DPoint(1, 1, -1);
            }
        }

        protected DynamicArray<int> Indices;
        /// <summary>
        /// Set by ResizeViewport and cleared at the end of SetupProjection, so the projection and
        /// lights are rebuilt only after a resize or when cbu is true.
        /// </summary>
        private bool projectionChanged;
        /// <summary>
        /// RGBA light intensities filled in the constructor and passed to glLightfv and
        /// glLightModelfv whenever SetupProjection rebuilds the lights.
        /// </summary>
        private float[] secondaryDiffuseLight;
        private float[] diffuseLight; //diffuse light
        private float[] specularLight; //specular light
        private float[] ambientLight;
        private float[] globalAmbientLight;
        /// <summary>
        /// Releases OpenGL rendering context
        /// </summary>
        public override void Dispose()
        {
            // One cleared frame is presented before the handles are released, so the control shows
            // the clear colour instead of the last drawing.
            GL.glClear(ClearBufferMask.DepthBufferBit | ClearBufferMask.ColorBufferBit);
            GL.glLoadIdentity();
            WGL.wglSwapBuffers(deviceContext);
            CADConst.DisposeObject(ref deviceContext);
            CADConst.DisposeObject(ref windowHandle);
            Indices = null;
            ambientLight = null;
            secondaryDiffuseLight = null;
            globalAmbientLight = null;
            // Base disposal runs last, after the GL calls that still rely on the current context.
            base.Dispose();
        }

        /// <summary>
        /// Maps a window point to model coordinates by reading the current viewport, projection and
        /// modelview matrices and passing them to gluUnProject with window depth 0, the near end of
        /// the depth range. The result therefore depends on whatever matrix state the last draw or
        /// transform left behind.
        /// </summary>
        internal Vector3d UnprojectPoint(PointF point)
        {
            double x = 0;
            double y = 0;
            double z = 0;
            double[] modelview = new double[16];
            double[] projection = new double[16];
            int[] viewport = new int[4];
            GL.glGetIntegerv(OpenGL.GetPName.Viewport, viewport);
            GL.glGetDoublev(OpenGL.GetPName.ProjectionMatrix, projection);
            GL.glGetDoublev(OpenGL.GetPName.ModelviewMatrix, modelview);
            // OpenGL counts window rows from the bottom while Windows counts from the top; with a
            // viewport 400 high, a mouse point at Y = 100 becomes window Y = 300.
            point.Y = (float)(viewportRect.Height - point.Y);
            GLU.gluUnProject((double)point.X, (double)point.Y, z, modelview, projection, viewport, out x, out y, out z);
            return new Vector3d(x, y, z);
        }

        /// <summary>
        /// Pans by the difference of the two unprojected points, X and Y as computed and Z with its
        /// sign reversed. glTranslated multiplies onto the current modelview, so repeated calls
        /// accumulate until SetupProjection resets the modelview.
        /// </summary>
        internal void TranslateBetweenPoints(PointF from, PointF to)
        {
            Vector3d start = UnprojectPoint(from);
            Vector3d end = UnprojectPoint(to);
            GL.glMatrixMode(OpenGL.MatrixMode.Modelview);
            GL.glTranslated(end.X - start.X, end.Y - start.Y, -(end.Z - start.Z));
        }
        /// <summary>
        /// Zooms about a window point: after glScaled the same window point unprojects to another
        /// model point, and translating by the difference brings the original model point back
        /// under it. Example, starting from an identity modelview: scale 2 about a point at model
        /// (10, 0, 0) makes it unproject to (5, 0, 0); the offset (-5, 0, 0) applied after the
        /// scale maps model (10, 0, 0) to the same window point again.
        /// </summary>
        internal void ScaleAndTranslate(double scale, PointF center)
        {
            Vector3d before = UnprojectPoint(center);
            GL.glMatrixMode(OpenGL.MatrixMode.Modelview);
            GL.glScaled(scale, scale, scale);
            // The difference is measured in the already scaled model space, which is why the
            // translation follows glScaled instead of preceding it.
            Vector3d offset = UnprojectPoint(center) - before;
            GL.glTranslated(offset.X, offset.Y, offset.Z);
        }

        /// <summary>
        /// Creates the OpenGL rendering context on the window of the control; the client area of the control is the viewport
        /// </summary>
        /// <param name="control">Control to draw on</param>
        public CADGraphicsOpenGL(System.Windows.Forms.Control control)
        {
            // The viewport is read before the context is created because CreateRenderingContext
            // passes viewportRect to glViewport.
            Host = new ad.RenderSurface(control);
            windowHandle = control.Handle;
            // Light colours are RGBA values between 0 and 1, with alpha fixed at 1.
            globalAmbientLight = new float[] { 0.2f, 0.2f, 0.2f, 1f };
            ambientLight = new float[] { 0.1f, 0.1f, 0.1f, 1f };
            diffuseLight = new float[] { 0.6f, 0.6f, 0.6f, 1f };
            secondaryDiffuseLight = new float[] { 0.2f, 0.2f, 0.2f, 1f };
            specularLight = new float[] { 0.3f, 0.3f, 0.3f, 1f };
            ResizeViewport();
            CreateRenderingContext();
            // Captures the context just made current; the Paint handler makes it current again
            // before each paint, which matters when several OpenGL contexts exist in one process.
            IntPtr context = WGL.GetCurrentContext();
            // A resize only flags the projection as stale; the new projection is built during the
            // next Draw.
            control.Resize += (sender, e) => ResizeViewport();
            control.Paint += (sender, e) => WGL.MakeCurrent(deviceContext, context);
        }

        /// <summary>
        /// The viewport follows the client area of the control; the projection is set up anew at the next drawing
        /// </summary>
        private void ResizeViewport()
        {
            viewportRect = Host.Viewport;
            // Nothing is sent to OpenGL here; BeforeDraw applies glViewport and SetupProjection
            // rebuilds the matrices because of this flag.
            projectionChanged = true;
        }

        /// <summary>
        /// Sets up WGL on the control: gets the window's device context, describes a
        /// double-buffered RGBA format with 24 depth bits and 8 stencil bits, lets Windows choose
        /// the closest format, sets it, then creates and activates the rendering context. The
        /// stencil bits are what the clipping in TesselateClipContour writes to, and the depth bits
        /// serve the depth test enabled in SetupProjection.
        /// </summary>
        private void CreateRenderingContext()
        {
            deviceContext = WindowsFunctions.GetDC(windowHandle);
            PixelFormatDescriptor descriptor;
            descriptor = new PixelFormatDescriptor();
            // Win32 expects Size to hold the structure size before it accepts the descriptor.
            descriptor.Size = (short)Marshal.SizeOf(typeof(PixelFormatDescriptor));
            descriptor.Flags = PixelFormatDescriptorFlags.DOUBLEBUFFER | PixelFormatDescriptorFlags.DRAW_TO_WINDOW | PixelFormatDescriptorFlags.SUPPORT_OPENGL;
            descriptor.PixelType = PixelType1.RGBA;
            descriptor.ColorBits = 128;
            descriptor.StencilBits = 8;
            descriptor.DepthBits = 24;
            descriptor.Version = 1;
            Rectangle viewport = (Rectangle)viewportRect;
            GL.glViewport(viewport.Left, viewport.Top, viewport.Width, viewport.Height);
            // ChoosePixelFormat returns the nearest supported format, which may differ from the
            // request in any of the bit counts.
            int pixelFormat = WindowsFunctions.ChoosePixelFormat(deviceContext, ref descriptor);
            // Windows lets a window's pixel format be set only once, and it must be set before
            // wglCreateContext is called on the device context.
            WindowsFunctions.SetPixelFormat(deviceContext, pixelFormat, ref descriptor);
            IntPtr context = WGL.CreateContext(deviceContext);
            WGL.MakeCurrent(deviceContext, context);
            // Extension entry points such as glMultiDrawArrays can be loaded only once a context
            // is current; DrawMultiArrays checks the entry point for null before using it.
            GL.InitializeExtensions();
        }

        /// <summary>
        /// Prepares a frame: applies the viewport, clears colour, depth, accumulation and stencil
        /// buffers to the background colour, and then rebuilds the projection if needed.
        /// </summary>
        protected override void BeforeDraw(DRect rect)
        {
            // The viewport currently set in OpenGL is read into cbl before the new one is applied.
            GL.glGetIntegerv(OpenGL.GetPName.Viewport, cbl);
            Rectangle viewport = (Rectangle)viewportRect;
            GL.glViewport(viewport.Left, viewport.Top, viewport.Width, viewport.Height);
            // The background colour is converted from its ARGB integer on each frame, so a
            // settings change appears on the next draw.
            clearColor = new Color4(Color.FromArgb(cbo.Painter.Settings.BackgroundColor));
            GL.glClearColor(clearColor.R, clearColor.G, clearColor.B, clearColor.A);
            // Clearing the stencil buffer here removes any clip mask left over from the previous
            // frame.
            GL.glClear(ClearBufferMask.DepthBufferBit | ClearBufferMask.AccumBufferBit | ClearBufferMask.StencilBufferBit | ClearBufferMask.ColorBufferBit);
            SetupProjection();
        }

        /// <summary>
        /// Called by Draw after entities and grips, before the buffers are swapped in Draw's
        /// finally block.
        /// </summary>
        protected override void AfterDraw(DRect rect)
        {
            cdh(rect);
            GL.glGetIntegerv(OpenGL.GetPName.Viewport, cbl);
            GL.glViewport(cbl[0], cbl[1], cbl[2], cbl[3]);
        }

        protected override void DrawGradient(CADGradientPolygon polygon, object[] arr)
        {
        }

        /// <summary>
        /// Draws a raster image entity as a textured quad: uploads the bitmap into a temporary
        /// texture, emits the corners Point2, Point3, Point1 and Point, and then deletes the
        /// texture, so every call uploads the picture again. Nothing is drawn when the entity or
        /// its picture is missing.
        /// </summary>
        protected override void DrawImage(object sender)
        {
            CADImageEnt img = sender as CADImageEnt;
            if ((img != null) && (img.Picture != null))
            {
                GL.glEnable(EnableCap.Texture2D);
                // With the colour array off, the current colour applies to the whole quad.
                GL.glDisableClientState(EnableCap.ColorArray);

                uint[] textureNames = new uint[1]; //texture name
                GL.glGenTextures(1, textureNames);    //create texture object
                GL.glBindTexture(TextureTarget.Texture2D, textureNames[0]);
                GL.glTexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, 9729f);
                GL.glTexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, 9729f);

                Bitmap bmp = img.Picture as Bitmap;
                Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);

                // Locking as 24 bits per pixel makes GDI+ hand over 3-byte BGR rows, matching the
                // Bgr and UnsignedByte upload that follows.
                BitmapData bitmapData = bmp.LockBits(rect, ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

                // Level 0 with no border, read from Scan0; GDI+ pads each row to a multiple of 4
                // bytes, which agrees with OpenGL's default unpack alignment of 4.
                GL.glTexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgb8, bitmapData.Width, bitmapData.Height, 0,
                    OpenGL.PixelFormat.Bgr, OpenGL.PixelType.UnsignedByte, bitmapData.Scan0);

                Vector3d resPt = Vector3d.Zero;
                // Every corner goes through GetPoint, so the image follows the same transform as
                // the other entities.
                GL.glBegin(BeginMode.Quads);
                resPt = GetPoint(img.Point2);
                GL.glVertex3d(resPt.X, resPt.Y, resPt.Z);
                GL.glTexCoord2d(1.0, 0.0);
                resPt = GetPoint(img.Point3);
                GL.glVertex3d(resPt.X, resPt.Y, resPt.Z);
                GL.glTexCoord2d(1.0, 1.0);
                resPt = GetPoint(img.Point1);
                GL.glVertex3d(resPt.X, resPt.Y, resPt.Z);
                GL.glTexCoord2d(0.0, 1.0);
                resPt = GetPoint(img.Point);
                GL.glVertex3d(resPt.X, resPt.Y, resPt.Z);
                GL.glTexCoord2d(0.0, 0.0);
                GL.glEnd();
                // The bits are unlocked only after glTexImage2D has copied the pixels into the
                // texture.
                bmp.UnlockBits(bitmapData);
                // The quad has already been submitted by glEnd, so deleting the texture here does
                // not affect it.
                GL.glDeleteTextures(1, textureNames);
                GL.glDisable(EnableCap.Texture2D);
            }
        }

        protected override void DrawOle2Frame(object sender)
        {
            // In OpenGL we can't display OLE object
        }

        /// <summary>
        /// Builds NumberOfPartsInCircle points on a full circle and draws them as a line loop. Each
        /// point is computed in window coordinates and passed through UnprojectPoint, so centre and
        /// radius are in pixels and the outcome depends on the matrices current at the call.
        /// Example: 4 parts give a 90 degree step, and radius 10 around (100, 50) yields (110, 50),
        /// (100, 60), (90, 50), (100, 40).
        /// </summary>
        private void DrawCircle(double centerX, double centerY, double centerZ, double radius, Color color)
        {
            int parts = cbo.Converter.NumberOfPartsInCircle;
            double radiusX = radius;
            double radiusY = radius;
            double angle = 0;
            double endDegrees = 360;
            // Rotation is fixed at zero: sine 0 and cosine 1 leave dx and dy unchanged in the
            // formulas below.
            double rotationSin = 0;
            double rotationCos = 1;
            angle = CADMath.Radian(angle);
            double endAngle = CADMath.Radian(endDegrees);
            double sin, cos, dx, dy;
            DynamicArray<Vector3d> points = new DynamicArray<Vector3d>(parts);
            // The loop stops one step short of 360 degrees, so the first point is not repeated and
            // LineLoop closes the shape; with 0 parts nothing is added and DrawVertexArray returns
            // without drawing.
            double step = (endAngle - angle) / parts;
            for (int i = 0; i < parts; i++)
            {
                sin = Math.Sin(angle);
                cos = Math.Cos(angle);
                PointF point;
                point = new PointF();
                dx = radiusX * cos;
                dy = radiusY * sin;
                point.X = (float)(centerX + dx * rotationCos - dy * rotationSin);
                point.Y = (float)(centerY + dx * rotationSin + dy * rotationCos);
                points.Add(UnprojectPoint(point));
                angle += step;
            }
            //outer line
            DrawVertexArray(points, BeginMode.LineLoop, BeginMode.Undefined, new Color4(color));
            points = null;
        }

        /// <summary>
        /// Converts a 3-dimensional point by the way of multiplication by a matrix
        /// </summary>
        /// <param name="point">Point</param>
        /// <param name="matrix">Matrix</param>
        /// <returns>Converted Point</returns>
        protected override Vector3d CalcPoint(DPoint point, CADMatrix matrix)
        {
            Vector3d result;
            result = new Vector3d();
            // TransformPoint3D writes the three coordinates straight into result through its ref
            // parameters.
            CADMath.TransformPoint3D(point, matrix, ref result.X, ref result.Y, ref result.Z);
            return result;
        }

        /// <summary>
        /// Draws one segment between two model points in the colour cbx.Color; both ends go through
        /// GetPoint like every other drawn point.
        /// </summary>
        protected override void Edge(DPoint F1, DPoint F2)
        {
            DynamicArray<Vector3d> points = new DynamicArray<Vector3d>(2);
            points.Add(GetPoint(F1));
            points.Add(GetPoint(F2));
            DrawVertexArray(points, BeginMode.Lines, BeginMode.Undefined, new Color4(cbx.Color));
        }

        /// <summary>
        /// Scales paint matrix using specified scale factor relative to the specified scene center
        /// </summary>
        /// <param name="center">Scene center</param>
        /// <param name="scale">Scale factor</param>
        public override void Scale(DPoint center, double scale)
        {
        }

        internal override void SetViewportOffset(PointF from, PointF to)
        {
        }

        /// <summary>
        /// OpenGL does not support this operation.
        /// </summary>
        /// <param name="str">Stream for saving</param>
        /// <param name="ImgFormat">Image format</param>
        /// <param name="aCurRect">Indicates area to save</param>
        /// <param name="clipRect">Clip rectangle (may be empty)</param>
        /// <param name="format">Pixel format</param>
        public override void SaveToStream(Stream str, ImageFormat ImgFormat, DRect aCurRect, Rectangle clipRect,
            System.Drawing.Imaging.PixelFormat format)
        {
            // Throws on every call, unlike the SaveToStream overload further down that only
            // reports a message and returns.
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// OpenGL does not support this operation.
        /// </summary>
        /// <param name="str">Stream for saving</param>
        /// <param name="ImgFormat">Image format</param>
        /// <param name="aCurRect">Indicates area to save</param>
        /// <param name="clipRect">Clip rectangle (may be empty)</param>
        public override void SaveToStream(Stream str, ImageFormat ImgFormat, DRect aCurRect, Rectangle clipRect)
        {
            throw new Exception("The method or operation is not implemented.");
        }


        /// <summary>
        /// Tesselates the specified contour into the stencil buffer
        /// </summary>
        /// <param name="points">Contour vertexes</param>
        /// <returns>nesting depth (stencil buffer) of the contour</returns>
        private int TesselateClipContour(DynamicArray<Vector3d> points)
        {
            // The mask triangles also reach the colour buffer, painted in the background colour.
            OpenGL.Color4 color = new Color4(Color.FromArgb(cbo.Painter.Settings.BackgroundColor));
            OpenGLTesselator tesselator = new OpenGLTesselator(points);
            try
            {
                //Tesselate
                tesselator.TessWindingRule = TessWinding.TessWindingOdd;
                tesselator.Tesselate();
                // Stencil and depth are cleared for every clip contour, so only the latest
                // contour's mask is kept; turning the depth test off keeps mask triangles from
                // being rejected by earlier geometry.
                GL.glClearStencil(0);
                GL.glClear(ClearBufferMask.DepthBufferBit | ClearBufferMask.StencilBufferBit);
                GL.glDisable(EnableCap.DepthTest);
                GL.glEnable(EnableCap.StencilTest);
                /* Take the next stencil value so that all points of the polygon
                 * will be stored with it */
                stencilLevel++;
                // Always passes and Replace on depth pass writes stencilLevel into every covered
                // pixel; the mask 0xFF compares all 8 stencil bits requested in
                // CreateRenderingContext.
                GL.glStencilFunc(StencilFunction.Always, stencilLevel, 0xFF);
                GL.glStencilOp(StencilOp.Keep, StencilOp.Keep, StencilOp.Replace);
                /* Draw all triangles forming the polygon into
                 * stencil buffer */
                if (tesselator.vertexTess.Length > 0)
                {
                    DrawVertexArray(tesselator.vertexTess, tesselator.mode, BeginMode.Undefined, color);
                }

                /* Now we set the stencil buffer as drawing mask.
                 * Only pixels for which the value in stencil
                 * equals to current value will be drawn
                 * */
                GL.glStencilFunc(StencilFunction.Equal, stencilLevel, 0xFF);
                GL.glStencilOp(StencilOp.Keep, StencilOp.Keep, StencilOp.Keep);
            }
            catch
            {
                // A tessellation failure is reported through ShowInformation instead of
                // propagating to the caller.
                ShowInformation("Tesselate error!");
            }
            finally
            {
                // The tesselator is disposed on every path, including after a failure.
                tesselator.Dispose();
                tesselator = null;
            }
            // The value stencilLevel - 1 is what BeginClip hands back and what EndClip later
            // receives as its sender.
            return stencilLevel - 1;
        }

        /// <summary>
        ///  Initializes OpenGL stencil buffer for clipping
        /// </summary>
        protected override object BeginClip(DynamicArray<Vector3d> points)
        {
            // The level comes back boxed as an object, so the base painter can hand it to EndClip
            // without knowing its type.
            return TesselateClipContour(points);
        }

        protected override void EndClip(object sender)
        {
            // Unboxes the value returned by BeginClip; after setting the stencil function, the
            // stencil test is disabled, so drawing after EndClip is no longer masked.
            GL.glStencilFunc(StencilFunction.Equal, (int)sender, 0xFF);
            GL.glDisable(EnableCap.StencilTest);
        }

        protected override void DisableClip(object restore)
        {
            // Base logic runs first; then the stencil test is switched off and depth, accumulation
            // and stencil buffers are cleared, removing any mask for the rest of the frame.
            base.DisableClip(restore);
            GL.glDisable(EnableCap.StencilTest);
            GL.glClear(ClearBufferMask.DepthBufferBit | ClearBufferMask.AccumBufferBit | ClearBufferMask.StencilBufferBit);
        }


        /// <summary>
        /// Calculates a normal for the specified triangle using the indexes in the array as vertex indexes
        /// </summary>
        /// <param name="start">Position of the triangle in the indexes array</param>
        /// <param name="indices">Indexes array</param>
        /// <param name="points">Vertexes</param>
        /// <returns>Normal</returns>
        protected Vector3d ComputeFaceNormal(int start, DynamicArray<int> indices, DynamicArray<Vector3d> points)
        {
            // Unnormalized cross product of two edges from the first vertex; its length is twice
            // the triangle's area, so larger faces weigh more when summed in
            // AccumulateVertexNormals. Example: (0,0,0), (1,0,0), (0,1,0) give (0,0,1).
            Vector3d first = points[indices[start + 1]] - points[indices[start]];
            Vector3d second = points[indices[start + 2]] - points[indices[start]];
            return Vector3d.Cross(first, second);
        }

        /// <summary>
        /// Calcutates normals to all points of the triangles using indexes as vertex array as points
        /// </summary>
        /// <param name="indices">Indexes array</param>
        /// <param name="points">Vertexes</param>
        /// <param name="normals">Array of normals</param>
        private void AccumulateVertexNormals(DynamicArray<int> indices, DynamicArray<Vector3d> points, Vector3d[] normals)
        {
            // indices is read as flat triples, and trailing entries that do not complete a triple
            // are ignored. normals must have at least points.Length entries and start at zero,
            // because each face normal is added to its three vertices before normalization.
            for (int triangle = 0; triangle < indices.Length / 3; triangle++)
            {
                int start = 3 * triangle;
                Vector3d normal = ComputeFaceNormal(start, indices, points);
                normals[indices[start]] += normal;
                normals[indices[start + 1]] += normal;
                normals[indices[start + 2]] += normal;
            }
            // Normalizing only after every sum gives each vertex the area-weighted average
            // direction of its adjacent faces.
            for (int i = 0; i < points.Length; i++)
            {
                normals[i].Normalize();
            }
        }

        /// <summary>
        /// Builds triangle-list indices for a grid of rows by columns vertices stored row by row:
        /// each cell index, index+1, index+columns, index+columns+1 becomes two triangles, and the
        /// close flags add cells that wrap the last column to the first or the last row to the
        /// first. Example: rows 2 and columns 3 without wrapping give 12 indices: 0,1,4, 0,4,3,
        /// 1,2,5, 1,5,4.
        /// </summary>
        private DynamicArray<int> BuildMeshTriangleIndices(int rows, int columns, bool closeRows, bool closeColumns)
        {

            // Six indices per cell; the capacity is only the initial size of the dynamic array.
            int capacity = 6 * (rows - 1) * (columns - 1);
            if (closeRows)
            {
                capacity += 6 * (rows - 1);
            }
            if (closeColumns)
            {
                capacity += 6 * (columns - 1);
            }

            DynamicArray<int> indices = new DynamicArray<int>(capacity);
            for (int row = 0; row < rows - 1; row++)
            {
                int index = row * columns;
                for (int column = 0; column < columns - 1; column++)
                {
                    indices.Add(index);
                    indices.Add(index + 1);
                    indices.Add(index + 1 + columns);
                    indices.Add(index);
                    indices.Add(index + columns + 1);
                    indices.Add(index + columns);
                    index++;
                }
                // The wrap cell joins this row's last vertex, this row's first, the next row's
                // first and the next row's last, which is (row + 2) * columns - 1.
                if (closeRows)
                {
                    indices.Add(index);
                    indices.Add(row * columns);
                    indices.Add((row + 1) * columns);
                    indices.Add(index);
                    indices.Add((row + 1) * columns);
                    indices.Add((row + 2) * columns - 1);
                }
            }
            // Column wrapping joins row 0 with the last row, one column at a time.
            if (closeColumns)
            {
                for (int column = 0; column < columns - 1; column++)
                {
                    indices.Add(column);
                    indices.Add((rows - 1) * columns + column);
                    indices.Add((rows - 1) * columns + column + 1);
                    indices.Add(column);
                    indices.Add((rows - 1) * columns + column + 1);
                    indices.Add(column + 1);
                }
            }
            return indices;
        }

        /// <summary>
        /// Expands the array of coordinates of poly line vertexes to draw a dotted line.
        /// </summary>
        private DynamicArray<Vector3d> ExpandDottedPoints(CADPolylineBase polyline, DynamicArray<Vector3d> points, int rowCount)
        {
            // Integer division happens before the cast, so 10 dotted points over 3 rows give a row
            // length of 3.
            int rowLength = (int)System.Math.Round((float)(polyline.DottedSingPoints.Count / rowCount));
            // Capacity reserves two extra points per column for every row after the first.
            DynamicArray<Vector3d> result = new DynamicArray<Vector3d>(points.Length + 2 * (rowCount - 1)
                * rowLength);
            // Starts with a copy of the original points; extra pairs are written after them only
            // for meshes closed in N or polylines with Z thickness.
            result.AddRange(points.GetBuffer());
            if (polyline.IsMeshNClosed || polyline.IsPolyZThickness)
            {
                // target starts at the last original index and is pre-incremented before each
                // write. Each pair links a point of one row to the same column in the previous
                // row, so drawing as a strip also produces the connecting segments. Example:
                // rowLength 3, row 1, column 0 copies point 3 and then point 0.
                int target = points.Length - 1;
                int source = 0;
                for (int row = 1; row < rowCount; row++)
                {
                    for (int column = 0; column < rowLength; column++)
                    {
                        source = rowLength * row + column;
                        result[target = target + 1] = result[source];
                        source -= rowLength;
                        result[target = target + 1] = result[source];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Generates the array of indexes to draw a geometrical net using vertex buffer
        /// </summary>
        /// <param name="rows">Quantity of rows of vertices</param>
        /// <param name="columns">Quantity of vertices in each row</param>
        /// <param name="closeRows">True if we should draw lines connecting the first vertexes in each row
        /// with the last vertexes in each row</param>
        /// <param name="closeColumns">True if we should draw lines connecting the first vertexes in each column
        /// with the last vertexes in each column</param>
        /// <returns>The array of vertex indexes</returns>
        private DynamicArray<int> BuildMeshLineIndices(int rows, int columns, bool closeRows, bool closeColumns)
        {
            // Two indices per segment: rows*(columns-1) horizontal plus (rows-1)*columns vertical
            // segments, times 2, equals 4*rows*columns - 2*(columns+rows). Example: 2 rows of 3
            // give 24 - 10 = 14 indices, that is 4 horizontal and 3 vertical segments.
            int capacity = 4 * rows * columns - 2 * (columns + rows);
            if(closeRows)
                capacity += 2 * rows; 
            if(closeColumns)
                capacity += 2 * columns;

            DynamicArray<int> indices = new DynamicArray<int>(capacity);
            // Indices come in pairs for a line-list draw, not a strip.
            for (int row = 0; row < rows; row++) //x_axis
            {
                int index = row * columns;
                for (int column = 0; column < columns - 1; column++) //y_axis
                {
                    indices.Add(index);
                    index++;
                    indices.Add(index);
                }
                // Row wrapping adds the segment from the row's last vertex, where index now
                // stands, back to its first vertex.
                if (closeRows)
                {
                    indices.Add(index);
                    indices.Add(row * columns);
                }

                // Vertical segments run from each vertex to the one directly below it, except in
                // the last row, which has nothing below.
                if (row < rows - 1)
                {
                    index = row * columns;
                    for (int column = 0; column < columns; column++)
                    {
                        indices.Add(index);
                        indices.Add(index + columns);
                        index++;
                    }
                }
            }
            // Column wrapping links each vertex of row 0 to the same column of the last row.
            if (closeColumns)
            {
                for (int column = 0; column < columns; column++)
                {
                    indices.Add(column);
                    indices.Add((rows - 1)* columns + column);
                }
            }

            return indices;
        }

        /// <summary>
        /// Draws an array of vertexes
        /// </summary>
        private void DrawVertexArray(DynamicArray<Vector3d> points, BeginMode mode, BeginMode markerMode, OpenGL.Color4 color)
        {
            // An empty dynamic array returns before GetBuffer is called.
            if (points.Length > 0)
            {
                DrawVertexArray(points.GetBuffer(), mode, markerMode, color);
            }
        }

        /// <summary>
        /// Draws an array of vertexes using VertexArray method
        /// </summary>
        /// <param name="points">Vertex array</param>
        /// <param name="mode">Mode for using rendering 
        /// (GL_TRIANGLES, GL_POINTS, GL_LINE_STRIP, GL_POLYGON, GL_QUADS, GL_QUAD_STRIP, 
        /// GL_TRIANGLE_STRIP, GL_TRIANGLE_FAN, GL_POLYGON)</param>
        /// <param name="markerMode">Mode for using rendering</param>
        /// <param name="color">Color</param>
        private void DrawVertexArray(Vector3d[] points, BeginMode mode, BeginMode markerMode, Color4 color)
        {
            if (points.Length == 0)
                return;
            GL.glColor4f(color.R, color.G, color.B, color.A);
            // Vertex array on and normal array off through the cached properties, so a normal
            // pointer left by an earlier lit draw is not used here.
            VertexArrayStatus = true;
            NormalArrayStatus = false;
            // Pinning keeps the garbage collector from moving the array while GL reads from its
            // address; the handle is freed only after both draw calls, because glDrawArrays reads
            // client arrays during the call.
            GCHandle pointsHandle = GCHandle.Alloc(points, GCHandleType.Pinned);
            // Three doubles per vertex, with stride 0 meaning the triples are read as tightly
            // packed.
            GL.glVertexPointer(3, VertexPointerType.Double, 0, pointsHandle.AddrOfPinnedObject());
            //Contour drawing
            GL.glDrawArrays(mode, 0, points.Length);
            //Rectangles such as mesh node markers
            if (markerMode != BeginMode.Undefined)
            {
                GL.glDrawArrays(markerMode, 0, points.Length);
            }
            pointsHandle.Free();
        }

        /// <summary>
        /// Draws consecutive runs of one vertex array, with counts giving each run's length in
        /// order: one glMultiDrawArrays call when the extension was loaded, otherwise one
        /// glDrawArrays per run. It leaves VertexArrayStatus and NormalArrayStatus as they are, so
        /// it draws with the client state left by earlier calls.
        /// </summary>
        private void DrawMultiArrays(Vector3d[] points, int[] counts, BeginMode mode, Color4 color)
        {
            if (points.Length == 0)
                return;
            GL.glColor4f(color.R, color.G, color.B, color.A);
            GCHandle pointsHandle = GCHandle.Alloc(points, GCHandleType.Pinned);
            GL.glVertexPointer(3, VertexPointerType.Double, 0, pointsHandle.AddrOfPinnedObject());
            if (GL.Extensions.glMultiDrawArrays != null)
            {
                // firsts holds the running sum of earlier counts, the start of each run in points.
                // Example: counts {3, 4} give firsts {0, 3}.
                int[] firsts = new int[counts.Length];
                int offset = 0;
                for (int i = 0; i < counts.Length; i++)
                {
                    firsts[i] = offset;
                    offset += counts[i];
                }
                GCHandle firstsHandle = GCHandle.Alloc(firsts, GCHandleType.Pinned);
                GCHandle countsHandle = GCHandle.Alloc(counts, GCHandleType.Pinned);
                GL.Extensions.glMultiDrawArrays(mode, firstsHandle.AddrOfPinnedObject(), countsHandle.AddrOfPinnedObject(), firsts.Length);
                firstsHandle.Free();
                countsHandle.Free();
            }
            else
            {
                int start = 0;
                for (int i = 0; i < counts.Length; i++)
                {
                    // The fallback stops at the first count that is zero or negative, so runs
                    // after it are not drawn.
                    if (counts[i] <= 0)
                        break;
                    GL.glDrawArrays(mode, start, counts[i]);
                    start += counts[i];
                }
            }
            pointsHandle.Free();
        }

        /// <summary>
        /// Draws the vertexes selected by the indexes array using the specified color (alpha-channel represents opacity)
        /// </summary>
        /// <param name="points">Vertex array</param>
        /// <param name="indices">Indexes array</param>
        /// <param name="mode">Mode for using rendering (GL_TRIANGLES, GL_POINTS, etc.)</param>
        /// <param name="color">Color</param>
        private void DrawElements(DynamicArray<Vector3d> points, DynamicArray<int> indices, BeginMode mode, Color4 color)
        {
            DrawElements(points.GetBuffer(), indices.GetBuffer(), mode, color);
        }

        /// <summary>
        /// Draws the points picked by indices, read as 32-bit unsigned values, with both arrays
        /// pinned for the duration of glDrawElements. NormalArrayStatus is left as it is, so
        /// DrawElementsWithNormals can enable normals before calling this.
        /// </summary>
        private void DrawElements(Vector3d[] points, int[] indices, BeginMode mode, Color4 color)
        {
            GCHandle indicesHandle = GCHandle.Alloc(indices, GCHandleType.Pinned);
            GCHandle pointsHandle = GCHandle.Alloc(points, GCHandleType.Pinned);
            VertexArrayStatus = true;
            GL.glColor4f(color.R, color.G, color.B, color.A);
            GL.glVertexPointer(3, VertexPointerType.Double, 0, pointsHandle.AddrOfPinnedObject());
            GL.glDrawElements(mode, indices.Length, IndexElementsType.UnsignedInt, indicesHandle.AddrOfPinnedObject());
            indicesHandle.Free();
            pointsHandle.Free();
        }

        /// <summary>
        /// Draws an array of vertexes with the specified normals
        /// </summary>
        /// <param name="points">Array of vertexes</param>
        /// <param name="normals">Array of normals</param>
        /// <param name="mode">Draw mode (for example point, line or fill)</param>
        /// <param name="color">Color</param>
        private void DrawVertexArrayWithNormals(DynamicArray<Vector3d> points, DynamicArray<Vector3d> normals, BeginMode mode, Color4 color)
        {
            if (points.Length == 0)
                return;
            // normals must hold one vector per point; both buffers stay pinned until glDrawArrays
            // returns.
            GCHandle normalsHandle = GCHandle.Alloc(normals.GetBuffer(), GCHandleType.Pinned);
            GCHandle pointsHandle = GCHandle.Alloc(points.GetBuffer(), GCHandleType.Pinned);
            NormalArrayStatus = true;
            VertexArrayStatus = true;
            GL.glColor4f(color.R, color.G, color.B, color.A);
            GL.glNormalPointer(NormalPointerType.Double, 0, normalsHandle.AddrOfPinnedObject());
            GL.glVertexPointer(3, VertexPointerType.Double, 0, pointsHandle.AddrOfPinnedObject());
            GL.glDrawArrays(mode, 0, points.Length);
            pointsHandle.Free();
            normalsHandle.Free();
        }

        /// <summary>
        /// Draws the vertexes selected by the indexes array with the specified normals
        /// </summary>
        /// <param name="points">Vertex array</param>
        /// <param name="indices">Indexes array</param>
        /// <param name="normals">Normals array</param>
        /// <param name="mode">Mode for using rendering (GL_TRIANGLES, GL_POINTS, etc.)</param>
        /// <param name="color">Color</param>
        private void DrawElementsWithNormals(DynamicArray<Vector3d> points, DynamicArray<int> indices, DynamicArray<Vector3d> normals, BeginMode mode, Color4 color)
        {
            // The normal pointer is in place before DrawElements calls glDrawElements, and the
            // normals stay pinned until that call returns. NormalArrayStatus stays true afterwards
            // until a plain vertex draw switches it off.
            GCHandle normalsHandle = GCHandle.Alloc(normals.GetBuffer(), GCHandleType.Pinned);
            NormalArrayStatus = true;
            GL.glNormalPointer(NormalPointerType.Double, 0, normalsHandle.AddrOfPinnedObject());
            DrawElements(points,indices, mode, color);
            normalsHandle.Free();
        }

        protected DRect EmptyBounds()
        {
            return DRect.Empty;
        }
       
        protected override CADPresenter.CADViewMode IsInViewVolume(CADEntity Ent)
        {
            // No culling takes place: the drawing colour is set from the entity and the current
            // insert, and every entity is reported as drawable.
            CurrentDrawingColor = CADConst.EntColor(Ent, cbw.insert);
            return CADPresenter.CADViewMode.Draw;
        }

        /// <param name="Ent">Entity</param>
        /// <param name="graph">The object Graphics on which displays given entity</param>
        protected override void DrawEntity(CADEntity Ent, Graphics graph)
        {
            // Throws on every call; drawing a single entity onto a GDI+ Graphics is not provided
            // by this painter.
            throw new Exception("The method or operation is not implemented.");
        }

        protected override void SetSelectedStyle(CADEntity sender)
        {
        }

        /// <summary>
        /// Transfers drawing model coordinates to virtual screen
        /// </summary>
        /// <param name="size">Size of rectangle to draw</param>
        /// <returns>New drawing model coordinates</returns>
        internal DRect FitViewportToSize(Size size)
        {
            // Widens the current layout box around its centre to the aspect ratio of size and
            // records size as the visible area. A box wider than high keeps its width and gets a
            // new height, otherwise it keeps its height and gets a new width. Example: a box 200
            // by 100 and size 400 by 400 give sizeRatio 1, so the height becomes 200 about the old
            // centre.
            DRect box = cbo.CurrentLayout.Box;
            double Ratio = (box.Width / box.Height);
            double sizeRatio = (double)size.Width / (double)size.Height;
            if (Ratio > 1)
            {
                double centerY = (box.top + box.bottom) / 2;
                box.top = centerY + box.Width / sizeRatio / 2;
                box.bottom = centerY - box.Width / sizeRatio / 2;
            }
            else
            {
                double centerX = (box.right + box.left) / 2;
                box.left = centerX - box.Height * sizeRatio / 2;
                box.right = centerX + box.Height * sizeRatio / 2;
            }
            SizeF visibleSize;
            visibleSize = new SizeF(size.Width, size.Height);
            cbo.visibleArea = visibleSize;
            return box;
        }

        /// <summary>
        /// Sends the layout material for front faces. When both ambient and diffuse arrays are
        /// present, ColorMaterial is switched off so glColor no longer overrides them; specular and
        /// shininess are always set. It has to run after SetupProjection in a frame, because a
        /// rebuild there enables ColorMaterial again.
        /// </summary>
        private void ApplyMaterial()
        {
            if (material.AmbientLight != null && material.DiffuseReflection != null)
            {
                GL.glDisable(EnableCap.ColorMaterial);
                GL.glMaterialfv(MaterialFace.Front, MaterialParameter.Diffuse, material.DiffuseReflection);
                GL.glMaterialfv(MaterialFace.Front, MaterialParameter.Ambient, material.AmbientLight);
            }
            GL.glMaterialfv(MaterialFace.Front, MaterialParameter.Specular, material.SpecularHighlight);
            GL.glMaterialf(MaterialFace.Front, MaterialParameter.Shininess, material.Shininess);
        }

        /// <summary>
        /// We specify OpenGL options to pass some CAD-options here
        /// </summary>
        private void SetupProjection()
        {
            // Skipped unless a resize flagged the projection or cbu is true; only then are
            // projection, depth and lighting state rebuilt.
            if (projectionChanged || cbu)
            {
                // The layout box is transformed by the current drawing matrix, so the depth range
                // and light positions follow the transformed extents.
                DRect box = cbo.CurrentLayout.Box;
                box.TransRectCorners(cbw.matrix);

                double aspect = (viewportRect.Width / viewportRect.Height);
                double scaleFactor, left, right, top, bottom, near, far;

                // radius is half the diagonal of the transformed box; it widens the depth range
                // and places the lights.
                double radius = DPoint.Distance(box.Center, box.TopLeft);
                // The ortho volume is in pixels and centred on zero: a portrait viewport fixes the
                // width and derives the height, otherwise the height is fixed and the width
                // derived, so either way it spans the viewport. Example: 800 by 400 gives aspect
                // 2, top 200, bottom -200, left -400, right 400.
                if (aspect < 1)
                {
                    // scaleFactor compares the viewport with the box along the fixed axis; it is
                    // used only to scale radius in the depth range.
                    scaleFactor = ((2 * viewportRect.Height) / box.Height);
                    left = -0.5 * viewportRect.Width;
                    right = -left; 
                    top = right / aspect;
                    bottom = left / aspect;
                }
                else
                {
                    scaleFactor = ((2 * viewportRect.Width) / box.Width);
                    top = 0.5 * viewportRect.Height;
                    bottom = -top;
                    left = bottom * aspect;
                    right = top * aspect;
                }

                double minZ = Math.Min(box.z1, box.z2);
                double maxZ = Math.Max(box.z1, box.z2);
                // near and far are the negated minimum and maximum Z, widened by 1 and by radius
                // times scaleFactor, twice as much on the far side. Example: Z from 0 to 10,
                // radius 5 and scaleFactor 2 give near 11 and far -31.
                near = -(minZ - 1 - radius * scaleFactor);
                far = -(maxZ + 1 + 2 * radius * scaleFactor);
                
                //set up a transformation from WCS to NDCS
                //left, right, bottom, top
                GL.glMatrixMode(MatrixMode.Projection);
                GL.glLoadIdentity();
                GL.glOrtho(left, right, bottom, top, near, far);
                // Translating by minus the viewport centre puts a point at viewportRect.Center in
                // the middle of the view.
                GL.glTranslated(-viewportRect.Center.X, -viewportRect.Center.Y, 0.0);

                //define the way we get from WCS to CCS
                GL.glMatrixMode(MatrixMode.Modelview);
                // The modelview is reset here, so pans and zooms applied by TranslateBetweenPoints
                // and ScaleAndTranslate are discarded whenever the projection is rebuilt.
                GL.glLoadIdentity();

                GL.glEnable(EnableCap.DepthTest);
                // Lequal lets a fragment at the same depth as an earlier one pass, so overlapping
                // geometry drawn at equal depth still shows.
                GL.glDepthFunc(DepthFunction.Lequal);
                // Clockwise winding counts as front-facing, which is what the Front material faces
                // in ApplyMaterial and the winding in BuildQuadIndices rely on.
                GL.glFrontFace(FrontFaceDirection.Cw);
                LightStatus = true;
                projectionChanged = false;
                GL.glLightModelfv(LightModelParameter.LightModelAmbient, globalAmbientLight);
                // Local viewer is a boolean setting, so any non-zero value such as 0.3 switches it
                // on.
                GL.glLightModelf(LightModelParameter.LightModelLocalViewer, 0.3f);
                // Lights 1 and 2 sit at lower X, higher Y and 2 * radius lower Z than cbo.abd;
                // light 1 is offset by two thirds of radius in X and Y, light 2 by the full
                // radius. W = 1 makes them positional, and since the identity modelview was just
                // loaded they stay fixed in eye space until the next rebuild.
                float[] light1Position = new float[4] { (float)(cbo.abd.X - ((2 * radius) / 3.0)), (float)(cbo.abd.Y + ((2 * radius) / 3.0)), (float)(cbo.abd.Z - 2 * radius), 1f };
                float[] light2Position = new float[4] { (float)(cbo.abd.X - radius), (float)(cbo.abd.Y + radius), (float)(cbo.abd.Z - 2 * radius), 1f };
                //ambient, diffuse and specular coefficients of the light
                GL.glLightfv(LightName.Light0, LightParameter.Ambient, ambientLight);
                GL.glLightfv(LightName.Light0, LightParameter.Specular, specularLight);
                GL.glLightfv(LightName.Light0, LightParameter.Diffuse, diffuseLight);

                GL.glLightfv(LightName.Light1, LightParameter.Position, light1Position);
                GL.glLightfv(LightName.Light1, LightParameter.Ambient, ambientLight);
                GL.glLightfv(LightName.Light1, LightParameter.Specular, ambientLight);
                GL.glLightfv(LightName.Light1, LightParameter.Diffuse, secondaryDiffuseLight);

                GL.glLightfv(LightName.Light2, LightParameter.Position, light2Position);
                GL.glLightfv(LightName.Light2, LightParameter.Ambient, ambientLight);
                GL.glLightfv(LightName.Light2, LightParameter.Specular, specularLight);
                GL.glLightfv(LightName.Light2, LightParameter.Diffuse, ambientLight);
                // ColorMaterial lets glColor drive material colours while lighting is on;
                // ApplyMaterial may switch it off later in the frame.
                GL.glEnable(EnableCap.ColorMaterial);
            }
        }

        /// <summary>
        /// Splits a four-point face into two triangles, or keeps a single triangle when the fourth
        /// point equals the third. Cross-product Z signs decide whether a triangle's last two
        /// indices are swapped, leaving every triangle clockwise in the XY plane to match
        /// glFrontFace(Cw) in SetupProjection. At least four points are required.
        /// </summary>
        protected DynamicArray<int> BuildQuadIndices(DynamicArray<Vector3d> points)
        {
            DynamicArray<int> indices = null;
            if (points[3] != points[2]) //quadrirateral
            {
                indices = new DynamicArray<int>(6);
                indices.AddRange(
                    new int[] {0, 1, 3, 
			    1, 3, 2});
                // Example: the unit square (0,0), (1,0), (1,1), (0,1) gives Z 1 for triangle
                // 0,1,3, so it becomes 0,3,1.
                if (Vector3d.Cross(points[1] - points[0], points[3] - points[0]).Z > 0)
                {
                    int temp = indices[1];
                    indices[1] = indices[2];
                    indices[2] = temp;
                }
                // The cross of (p3 - p1) and (p2 - p3) has the same Z as that of (p3 - p1) and (p2
                // - p1), which is the orientation of triangle 1,3,2.
                if (Vector3d.Cross(points[3] - points[1], points[2] - points[3]).Z > 0)
                {
                    int temp = indices[4];
                    indices[4] = indices[5];
                    indices[5] = temp;
                }
            }
            else //triangle
            {
                indices = new DynamicArray<int>(3);
                indices.AddRange(
                    new int[] {0, 1, 2});
                // The operands are reversed compared with the quad case, so testing for a negative
                // Z applies the same clockwise rule.
                if (Vector3d.Cross(points[2] - points[0], points[1] - points[0]).Z < 0)
                {
                    int temp = indices[1];
                    indices[1] = indices[2];
                    indices[2] = temp;
                }
            }
            return indices;
        }

        /// <summary>
        /// Adds one unit normal, taken from the first triangle in indices, to every entry of
        /// normals; with fewer than three indices nothing changes. The normal follows the winding
        /// chosen by BuildQuadIndices.
        /// </summary>
        protected void AccumulateQuadNormal(DynamicArray<int> indices, DynamicArray<Vector3d> points, Vector3d[] normals)
        {
            if (indices.Length > 2)
            {
                Vector3d normal = Vector3d.Cross(points[indices[1]] - points[indices[0]], points[indices[2]] - points[indices[0]]);
                normal.Normalize();
                for (int i = 0; i < normals.Length; i++)
                {
                    normals[i] += normal;
                }
            }
        }

        /// <summary>
        /// Renders one frame: applies scaling for the given rectangle, prepares buffers and
        /// projection, applies the layout material when requested, draws entities and then grips,
        /// and swaps buffers in finally, even after an early return or an error.
        /// </summary>
        public override void Draw(Graphics e, RectangleF Rect, Region visibleRegion)
        {
            ccb = (DRect)Rect;
            try
            {
                // Returning here still swaps buffers through finally, presenting whatever the back
                // buffer holds.
                if (cbo.abc) return;
                DRect drawRect = (DRect)Rect;
                if (ccb != drawRect)
                {
                    ccb = drawRect;
                }
                // A failure while computing the scale ends the frame without a report, again
                // followed by the swap.
                try
                {
                    if (!Rect.IsEmpty && (!cbu))
                    {
                        cbw.additional = ApplyScale((RectangleF)drawRect, ref cbw.matrix);
                    }
                }
                catch
                {
                    return;
                }
                SetSpecialparameters();
                // BeforeDraw clears the buffers and sets the projection, so it must come before
                // ApplyMaterial and all entity drawing.
                BeforeDraw(drawRect);
                if (cbo.acf)
                {
                    // The material is taken from the first entry of the current layout's atp
                    // collection.
                    material = cbo.CurrentLayout.atp[0].ati;
                    ApplyMaterial();
                }
                DrawEnt("CAD Import .NET - evaluation only");
                // Grips are drawn after the entities so they appear on top of them.
                DrawMarkers();
                AfterDraw(drawRect);

            }
            catch (Exception ex)
            {
                // Errors are reported through CADConst.bnx instead of propagating to the paint
                // caller.
                CADConst.bnx(ex.Message, "Error in Draw method",
               CADConst.MsgBoxIconEx.Hand);
            }
            finally
            {
                // Swapping in finally presents exactly one frame per Draw call.
                WGL.wglSwapBuffers(deviceContext);
            }
        }

        internal override void SetClipRectangle(DRect rect, RectangleF clipRect)
        {
        }

        /// <summary>
        /// Grips of the selected entities over the drawing: squares of 8 device points, as Marker.Paint draws them with GDI+
        /// (its picture lies under the OpenGL window)
        /// </summary>
        private void DrawMarkers()
        {
            // The depth test is off so grips are never hidden by geometry; it is turned back on
            // afterwards because SetupProjection enables it only when it rebuilds.
            GL.glDisable(EnableCap.DepthTest);
            foreach (CADCollection<Professional.Marker> markers in cbo.Selector.Markers.Values)
                foreach (Professional.Marker marker in markers)
                {
                    // The square spans from -4 to +4 around the transformed point in X and Y, at
                    // the point's own depth.
                    Vector3d p = GetPoint(marker.Point);
                    Vector3d[] square = { new Vector3d(p.X - 4, p.Y - 4, p.Z), new Vector3d(p.X + 4, p.Y - 4, p.Z),
                        new Vector3d(p.X + 4, p.Y + 4, p.Z), new Vector3d(p.X - 4, p.Y + 4, p.Z) };
                    // Fill first and outline second, so the blue border stays visible over the
                    // fill; selected grips are Tomato and the others Yellow.
                    DrawVertexArray(square, BeginMode.Quads, BeginMode.Undefined, new Color4(marker.Selected ? Color.Tomato : Color.Yellow));
                    DrawVertexArray(square, BeginMode.LineLoop, BeginMode.Undefined, new Color4(Color.Blue));
                }
            GL.glEnable(EnableCap.DepthTest);
        }

        /// <summary>
        /// Calcultates normal of the triangle along the indexes of three vertexes
        /// </summary>
        /// <param name="triangle">Triangle vertexes indexes</param>
        /// <param name="points">Vertexes</param>
        /// <returns>Normal</returns>
        protected Vector3d ComputeTriangleNormal(int[] triangle, DynamicArray<Vector3d> points)
        {
            // Only the first three indices are read, so for a six-index quad the normal comes from
            // its first triangle; the result is not normalized.
            Vector3d first = points[triangle[1]] - points[triangle[0]];
            Vector3d second = points[triangle[2]] - points[triangle[0]];
            return Vector3d.Cross(first, second);
        }

        /// <summary>
        /// Adds a normal vector to the normals of all vertexes of the face.
        /// </summary>
        protected void AccumulateFaceNormal(int start, bool isQuad, List<int> faces, DynamicArray<Vector3d> normals, Vector3d normal)
        {
            // faces holds signed, 1-based vertex numbers; dropping the sign and subtracting one
            // gives the slot, so entry -5 adds the normal to normals[4].
            int count = 3;
            if (isQuad)
                count++;
            for (int i = 0; i < count; i++)
            {
                normals[Math.Abs(faces[start + i]) - 1] += normal;
            }
        }

        /// <summary>
        /// Adds the triangle indexes of the face and accumulates its normal to the vertex normals
        /// </summary>
        protected void ProcessFaceNormals(List<int> faces, int faceIndex, DynamicArray<int> indices, DynamicArray<Vector3d> points, DynamicArray<Vector3d> normals)
        {
            int[] triangles = null;
            // faces holds four entries per face; a face is a quad only when its fourth entry is
            // non-zero and differs from the first. Example: faces (1, 2, 3, 0) and (1, 2, 3, 1)
            // each give a single triangle.
            bool isQuad = faces[4 * faceIndex + 3] != 0 && (faces[4 * faceIndex + 3] != faces[4 * faceIndex]);
            int start = 4 * faceIndex;
            if (isQuad)
            {
                triangles = new int[6];
            }
            else triangles = new int[3];
            // Entries are signed and 1-based; the sign is dropped and 1 subtracted to index
            // points.
            triangles[0] = Math.Abs(faces[start]) - 1;
            triangles[1] = Math.Abs(faces[start + 1]) - 1;
            triangles[2] = Math.Abs(faces[start + 2]) - 1;
            if (isQuad)
            {
                // The second triangle of a quad uses face corners 0, 2 and 3, sharing the 0-2
                // diagonal with the first.
                triangles[3] = Math.Abs(faces[start]) - 1;
                triangles[4] = Math.Abs(faces[start + 2]) - 1;
                triangles[5] = Math.Abs(faces[start + 3]) - 1;
            }
            // A single unit normal from the first triangle serves the whole face and is added to
            // all three or four of its vertices.
            Vector3d normal = ComputeTriangleNormal(triangles, points);
            normal.Normalize();
            AccumulateFaceNormal(start, isQuad, faces, normals, normal);
            // The indices are appended for a later indexed triangle draw; the summed vertex
            // normals are not normalized here.
            indices.AddRange(triangles);
            triangles = null;
        }

        private void NormalizeAll(Vector3d[] vectors)
        {
            for (int i = 0; i < vectors.Length; i++)
			{
			    vectors[i].Normalize();
			}
        }

        /// <summary>
        /// Adds an edge to the list of boundaries to tesselate area edges for clipping
        /// </summary>
        protected override void AddEdge(int first, int last, int maxIndex, object indexList)
        {
            // The edge is stored only when indexList is an int dynamic array, first is a positive
            // 1-based index within maxIndex, and last is non-zero with magnitude within maxIndex;
            // anything else is ignored. Example: first 3, last -7 and maxIndex 10 add 2 and 6.
            DynamicArray<int> list = indexList as DynamicArray<int>;
            if (list != null && first > 0 && last != 0 &&
                first <= maxIndex && Math.Abs(last) <= maxIndex)
            {
                list.Add(first - 1);
                list.Add(Math.Abs(last) - 1);
            }
        }

        private void ShowInformation(string message)
        {
            // Shared by the unavailable export and save methods and by the tessellation error
            // path, all with the title Information.
            CADConst.bnx(message, "Information", CADConst.MsgBoxIconEx.Asterisk);
        }

        /// <summary>
        /// In OpenGL we can't export to file, so this method is not available for this template.
        /// </summary>
        /// <param name="aName">Name of metafile to save</param>
        /// <param name="aCurRect">Indicates a rectangular sub area to save</param>
        public override void ExportToMetafile(string aName, DRect aCurRect)
        {
            ShowInformation("This function is not available in the current drawing system");
        }

        /// <summary>
        /// In OpenGL we can't export to file, so this method is not available for this template.
        /// </summary>
        /// <param name="aName">Name of metafile to save</param>
        /// <param name="aCurRect">Indicates a rectangular sub area to save</param>
        /// <param name="clipRect">Clip rectangle (may be empty)</param>
        public override void ExportToMetafile(string aName, DRect aCurRect, Rectangle clipRect)
        {
            ShowInformation("This function is not available in the current drawing system");
        }

        /// <summary>
        /// In OpenGL we can't export to file, so this method is not available for this template.
        /// </summary>
        /// <param name="aName">Name of metafile to save</param>
        /// <param name="aCurRect">Indicates a rectangular sub area to save</param>
        /// <param name="clipRect">Clip rectangle (may be empty)</param>
        /// <param name="callGetExtents">Whether we should pass to GDI+ graphics.VisibleClipBounds instead of specified rectangle.</param>
        public override void ExportToMetafile(string aName, DRect aCurRect, Rectangle clipRect, bool callGetExtents)
        {
            ShowInformation("This function is not available in the current drawing system");
        }

        protected override void DrawAxis(string AName, DPoint AAxis, Vector3d PtCntr, Graphics graph, Pen aPen,
            Brush aBrush)
        {
            // The Graphics, Pen and Brush arguments are ignored; only the message is shown.
            ShowInformation("This function is not available in the current drawing system");
        }

        public override void SaveToStream(Stream aSt, ImageFormat ImgFormat, DRect curRect)
        {
            // Unlike the SaveToStream overloads that take a clip rectangle, this one returns
            // normally after the message without writing to the stream.
            ShowInformation("This function is not available in the current drawing system");
        }


        public override void SaveToStream(Stream aSt, ImageFormat ImgFormat, DRect curRect, System.Drawing.Imaging.PixelFormat pixelFormat)
        {
            ShowInformation("This function is not available in the current drawing system");
        }

        public override void SaveImageToClipboard(DRect curRect)
        {
            // Nothing is placed on the clipboard; the call returns after the message.
            ShowInformation("This function is not available in the current drawing system");
        }

        public override void SaveImageToClipboard(DRect curRect, System.Drawing.Imaging.PixelFormat pixelFormat)
        {
            ShowInformation("This function is not available in the current drawing system");
        }

        public override void SaveImageToClipboard(DRect curRect, Rectangle clipRect)
        {
            ShowInformation("This function is not available in the current drawing system");
        }

        public override void SaveImageToClipboard(DRect curRect, Rectangle clipRect, System.Drawing.Imaging.PixelFormat pixelFormat)
        {
            ShowInformation("This function is not available in the current drawing system");
        }


        public override void SaveToFile(string FileName, ImageFormat ImgFormat, DRect curRect, RectangleF rect, Graphics e)
        {
            // The Graphics argument is ignored and no file is written.
            ShowInformation("This function is not available in the current drawing system");
        }

        public override void SaveToFile(string FileName, ImageFormat ImgFormat, DRect curRect,
            System.Drawing.Imaging.PixelFormat pixelFormat, RectangleF rect, Graphics e)
        {
            ShowInformation("This function is not available in the current drawing system");
        }

        /// <summary>
        /// Calculates virtual screen coordinates (group of model coordinates) using a transformation matrix
        /// </summary>
        /// <param name="rect">Virtual screen coordinates</param>
        /// <param name="matrix">Transformation matrix</param>
        private void TransformViewRect(ref DRect rect, CADMatrix matrix)
        {
            rect.TransRectCorners(matrix);
            // Both Z bounds take the matrix entry at row 3, column 2, leaving the rectangle with
            // zero depth at that value.
            rect.z1 = matrix[3, 2];
            rect.z2 = matrix[3, 2];
        }

        public override void DrawPolyPolyLine(Vector3d[] intPoints, int[] counts, bool allClosed)
        {
            // Draws every polyline stored back to back in intPoints with one multi-draw in colour
            // cby; allClosed picks LineLoop, so each run closes on its own first point.
            BeginMode mode = BeginMode.LineStrip;
            if (allClosed)
            {
                mode = BeginMode.LineLoop;
            }
            DrawMultiArrays(intPoints, counts, mode, (Color4)cby);
        }

        public override void DrawPolyline(Vector3d[] points, bool closed)
        {
            // closed picks LineLoop, which joins the last point back to the first without the
            // first point being repeated in the array.
            DrawVertexArray(points, closed ? BeginMode.LineLoop : BeginMode.LineStrip, BeginMode.Undefined, (Color4)cby);
        }

        public override void FillPolyPolyLine(Vector3d[] intPoints, int[] counts)
        {
            // Fills several contours as one area: the tesselator turns them into triangles under
            // the odd winding rule, so a contour inside another cuts a hole, and the result is
            // drawn in colour cby. An empty result draws nothing, and on an exception the
            // tesselator is disposed before it propagates.
            OpenGLTesselator tesselator = new OpenGLTesselator(intPoints, counts);
            try
            {
                //Tesselate
                tesselator.TessWindingRule = TessWinding.TessWindingOdd;
                tesselator.Tesselate();

                if (tesselator.vertexTess.Length > 0)
                    DrawVertexArray(tesselator.vertexTess, tesselator.mode, BeginMode.Undefined, (Color4)cby);
            }
            finally
            {
                tesselator.Dispose();
                tesselator = null;
            }
        }

        internal override void DrawTriangles(DynamicArray<Vector3d> points, DynamicArray<int> counts, DynamicArray<Vector3d> triangles)
        {
            // Without precomputed triangles everything is handed to base.cde; otherwise the
            // triangles are filled in cbx.Color and the contours from points and counts are
            // outlined as closed loops on top.
            if (triangles == null || triangles.Length == 0)
            {
                base.cde(points, counts, triangles);
                return;
            }
            DrawVertexArray(triangles, BeginMode.Triangles, BeginMode.Undefined, new Color4(cbx.Color));
            DrawPolyPolyLine(points.GetBuffer(), counts.GetBuffer(), true);
        }

        protected override void DoDrawMatrixChanged(object Sender)
        {
            // Only forwards to the base handler.
            base.DoDrawMatrixChanged(Sender);
        }

        #region [T] Implementation

        /// <summary>
        /// Point arithmetic required by the generic painter base, mapped onto the Vector3d
        /// operators.
        /// </summary>
        public override Vector3d Add_T(Vector3d p1, Vector3d p2)
        {
            return p1 + p2;
        }

        public override Vector3d Sub_T(Vector3d p1, Vector3d p2)
        {
            return p1 - p2;
        }

        public override bool IsEqual_T(Vector3d p1, Vector3d p2)
        {
            return p1.Equals(p2);
        }

        public override Vector3d ConvertTo_T(DPoint p)
        {
            // Model points become vectors with Z forced to 0, so any Z carried by p is dropped.
            return new Vector3d(p.X, p.Y, 0.0);
        }
        #endregion
    }
}
