/*
 * Stands in as a drawing when a CAD file could not be handled: it holds an exception and paints
 * its message into a bitmap instead of geometry. Setting Error walks the inner-exception chain so
 * that an engine error wrapped inside another exception becomes the stored error. The matrix draw
 * overload then picks its text by that error's type and code. Messages pass through
 * FixExceptionMessage, which cuts the directory part from a trailing path. The other viewer
 * members answer with fixed values (one "Model" layout, one visible layer "0", an inverted empty
 * box) or do nothing.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;

namespace ErrorView
{
    internal class ErrorDrawing : WebCAD.CADDrawing, IDisposable
    {
        #region Constants
        /// <summary>
        /// Marker whose last occurrence splits a message into its text and a trailing path; the
        /// marker itself is dropped along with that tail.
        /// </summary>
        private const string cEngineErrorTok = "in ";
        #endregion

        /// <summary>
        /// Null until Error is set, and then always the result of FixException; the draw routine
        /// shows generic text while it is null.
        /// </summary>
        private Exception m_error = null;

        /// <summary>
        /// Keeps the dictionary handed to Init.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, Object> m_Data;

        public override Exception Error
        {
            get { return this.m_error; }
            set
            {
                // Stores the first engine exception found in the inner chain, so the type checks
                // in Draw see it rather than its wrapper.
                this.m_error = ErrorDrawing.FixException(value);
            }
        }

        public ErrorDrawing()
        {
            this.m_error = null;
        }

        public ErrorDrawing(Stream stream, String file, String guid, bool create)
            : this()
        {
            // Only stream and file reach Load, which records them in inherited fields and always
            // reports success.
            this.Load(stream, file);
        }

        public override void Init(Dictionary<String, Object> data)
        {
            this.m_Data = data;
            // FitToWindow is a no-op here, so Init in effect only stores the data.
            this.FitToWindow(true);
        }

        public override bool Load(Stream stream, String file)
        {
            this.m_OriginalStream = stream;
            this.m_file = file;
            return true;
        }


        public override void Dispose(double standby)
        {
            // The standby value plays no part; both overloads end in the empty Dispose.
            this.Dispose();
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Extract the file name for supporting the the msg of the source,so that we can log it.
        /// </summary>
        /// <returns></returns>
        private static String FixExceptionMessage(String msg)
        {
            String extMsg = msg;
            // LastIndexOf picks the final marker, so earlier "in " text stays. Example with '/' as
            // separator: "Bad header in /data/x/a.dwg" finds the marker at 11 and keeps "Bad
            // header". rightPart is "in /data/x/a.dwg", whose last '/' is at 10. Cutting after it
            // leaves "a.dwg", so the result is "Bad header a.dwg".
            int startIndex = msg.LastIndexOf(cEngineErrorTok);

            // A marker at index 0 is not treated as a split, so such a message comes back
            // unchanged.
            if (startIndex > 0)
            {
                extMsg = msg.Substring(0, startIndex).Trim();

                String rightPart = msg.Substring(startIndex).Trim();
                int startIndexOfBackSlash = rightPart.LastIndexOf(System.IO.Path.DirectorySeparatorChar);

                // With no separator past index 0, or with one as the last character, only the text
                // before the marker is returned and the tail is lost.
                if (startIndexOfBackSlash > 0)
                {
                    startIndexOfBackSlash++;

                    if (startIndexOfBackSlash < rightPart.Length)
                    {
                        //Remover local path.
                        rightPart = rightPart.Substring(startIndexOfBackSlash);

                        extMsg = String.Format("{0} {1}", extMsg, rightPart);
                    }
                }
            }
            return extMsg;
        }

        /// <summary>
        /// Native exceptions need to be parsed to avoid leaking local path.
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        private static Exception FixException(Exception ex)
        {
            Exception fixedException = ex;
            List<Exception> handledExceptionList = new List<Exception>();

            do
            {
                // An engine error anywhere in the chain wins over its wrappers and is returned as
                // it is, even if its own message still carries a path.
                if (fixedException is WebCAD.CADEngineError)
                    return fixedException;

                if (fixedException is WebCAD.EngineException)
                    return fixedException;

                // The visited list ends the walk if an inner exception points back to one already
                // seen, which would otherwise loop forever.
                handledExceptionList.Add(fixedException);
                fixedException = fixedException.InnerException;
            } while (fixedException != null && !handledExceptionList.Contains(fixedException));

            // With no engine error in the chain, the original exception is kept.
            return ex;
        }

        public String GetExtInfo()
        {
            // Needs a non-null Error; the trailing newline separates this text from anything
            // appended after it in a drawn message.
            return String.Format("{0}\n", ErrorDrawing.FixExceptionMessage(this.m_error.Message));
        }

        public override void Draw(ref Bitmap bmp, Rectangle rect, Color fc, Color bc)
        {
            // This overload leaves the bitmap as it was; only the matrix overload paints the
            // error.
            using (Graphics gbmp = Graphics.FromImage(bmp))
            {
            }
        }

        public override void Draw(ref Bitmap bmp, double[,] matrix, Color fc, Color bc, byte mode)
        {
            using (Graphics gbmp = Graphics.FromImage(bmp))
            {
                // Matrix and mode are not used; text is drawn at the fixed point (10, 50) in
                // 16-point Arial on a bitmap cleared to the background color.
                String msg = (this.m_error != null) ? FixExceptionMessage(this.m_error.Message) : String.Empty;
                System.Drawing.Font fnt = new System.Drawing.Font("Arial", 16);
                System.Drawing.PointF ptr = new System.Drawing.PointF(10, 50);

                gbmp.Clear(bc);

                // The engine-error test comes first because an engine error may also carry an
                // inner exception. The last branch covers a null error or one without an inner
                // message, and it draws fixed text in black whatever fc is.
                if ((m_error is WebCAD.CADEngineError))
                {
                    WebCAD.CADEngineError err = m_error as WebCAD.CADEngineError;

                    // Codes 9 and 8 show the cleaned message plus a contact line. Every other
                    // engine code shows a generic heading followed by the cleaned message again
                    // via GetExtInfo.
                    if (err.ErrorCode == 9 || err.ErrorCode == 8)
                        msg = msg + "\r\n\r\nPlease contact us at info@vendor.example";
                    else
                        msg = "Engine error\n\n" + GetExtInfo();

                    gbmp.DrawString("ERROR: " + msg, fnt, new System.Drawing.SolidBrush(fc), ptr); // error
                }
                else if ((m_error != null) && (m_error.InnerException != null) && (m_error.InnerException.Message != null))
                {
                    // Any other exception with an inner message is reported as an unsupported
                    // format, listing the cleaned inner and outer messages.
                    msg = "Format not supported\n\n" + FixExceptionMessage(m_error.InnerException.Message) + "\n\n" + GetExtInfo();
                    gbmp.DrawString("ERROR: " + msg, fnt, new SolidBrush(fc), ptr); // error
                }
                else
                {
                    // Unknow error ..
                    gbmp.DrawString("An error has occurred.\r\nPlease contact us at info@vendor.example", fnt, System.Drawing.Brushes.Black, ptr); // error
                }
            }
        }

        public override void SetDrawMatrixInternal(double[,] matrix)
        {
        }

        public override Double[,] GetDrawMatrixInternal()
        {
            // A new all-zero 4x4 matrix each call; SetDrawMatrixInternal keeps nothing, so this
            // never reflects a set value.
            double[,] matrix = new double[4, 4];
            return matrix;
        }

        public override void FitToWindow(Boolean isInit)
        {
        }

        public override Boolean SaveAsPDF(string fileName, int pgWidth, int pgHeight, int margin, System.Drawing.RectangleF rect, int mode, string ext_opts)
        {
            // Reports success without writing a file, while SaveAsDXF below reports failure.
            return true;
        }

        public override Boolean SaveAsDXF(string fileName)
        {
            return false;
        }

        public override List<WebCAD.LayoutData> GetLayouts()
        {
            List<WebCAD.LayoutData> layouts = new List<WebCAD.LayoutData>();

            // The single layout has handle 0, so GetLayoutsCount is 1 and only index 0 yields a
            // name.
            layouts.Add(new WebCAD.LayoutData { Name = "Model", Handle = 0 });
            return layouts;
        }

        public override int GetCurrentLayoutInternal()
        {
            return 0;
        }

        public override void SetCurrentLayoutInternal(int index)
        {
        }

        public override int GetLayoutsCount()
        {
            return GetLayouts().Count;
        }

        public override string GetLayoutName(int index)
        {
            List<WebCAD.LayoutData> layouts = GetLayouts();
            // Out-of-range indexes give an empty string rather than throwing.
            if (index > -1 && index < layouts.Count)
            {
                return layouts[index].Name;
            }
            return String.Empty;
        }

        public override List<WebCAD.LayerData> GetLayers()
        {
            List<WebCAD.LayerData> result = new List<WebCAD.LayerData>();

            // GetLayerColor, GetLayerCount and GetLayerVisible all rebuild this one-entry list, so
            // the layer setters below cannot change what they report.
            result.Add(new WebCAD.LayerData { Name = "0", Handle = 0, Color = Color.Black.ToArgb(), Visible = true });
            return result;
        }

        public override int GetLayerColor(int index)
        {
            List<WebCAD.LayerData> layers = GetLayers();
            if ((index > -1) && (index < layers.Count))
            {
                return layers[index].Color;
            }
            return 0;
        }

        public override int GetLayerCount()
        {
            return GetLayers().Count;
        }

        public override bool GetLayerVisible(string name)
        {
            foreach (WebCAD.LayerData layer in GetLayers())
            {
                if (layer.Name == name)
                {
                    return layer.Visible;
                }
            }
            // Only the exact name "0" reports true; any other name, including one differing in
            // case, reports false.
            return false;
        }

        public override void SetLayerColor(UInt64 handle, System.Drawing.Color color)
        {
        }

        public override void SetLayerVisible(UInt64 handle, bool visible)
        {
        }

        public override WebCAD.ViewMode GetViewMode()
        {
            return new WebCAD.ViewMode { aMode = WebCAD.ABViewerMode.Viewer, vMode = WebCAD.OpenGLMode.SmoothShading };
        }

        public override void SetViewMode(int index)
        {
        }

        public override void Rotate(double x, double y, double z) {}

        public override void UnSelect() {}

        public override WebCAD.EntityData ZoomToEntityByHandle(UInt64 handle)
        {
            // Returns an entity with result 0 without zooming.
            return new WebCAD.EntityData { result = 0 };
        }

        public override Object GetInstance() { return this; }

        public override List<KeyValuePair<String, Object>> GetSelectedEntityInfo(float x, float y, Boolean isUnselect)
        {
            // Whatever point is picked, the same single pair is returned.
            return new List<KeyValuePair<String, Object>> { new KeyValuePair<String, Object>("Bad", "CAD") };
        }

        public override void SetShowLineWeight(Boolean isShow)
        {
        }

        public override void GetBox(out Double[] min, out Double[] max)
        {
            // Min lies above max on every axis, an inverted box that contains no point; GetExtents
            // returns the same.
            min = new Double[3] { 1e+20, 1e+20, 1e+20 };
            max = new Double[3] { -1e+20, -1e+20, -1e+20 };
        }

        public override void GetExtents(out Double[] min, out Double[] max)
        {
            min = new Double[3] { 1e+20, 1e+20, 1e+20 };
            max = new Double[3] { -1e+20, -1e+20, -1e+20 };
        }

        public override void ApplyViewMode(int v)
        {
        }        
    }
}
