/*
 * Wraps a native CAD library behind the CADDrawing contract so the web engine can load a drawing,
 * render it into bitmaps, change views and layouts, query layers, snaps and extents, and export to
 * PDF or DXF. A static constructor reads configuration and extends the process PATH. Each instance
 * then picks a 32- or 64-bit import wrapper, and Load creates the native document. Init sizes the
 * viewport and fits the view. Every later call goes through the single wrapper field gi, which
 * Dispose closes and clears. The current draw matrix lives in the native library and is mirrored
 * into base-class state via SetDrawMatrix, while _ViewMode records whether rendering goes through
 * the viewer or the OpenGL path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.Script.Serialization;
using WebCAD.Data;

namespace WebCAD.Engines
{
    public class CADView : CADDrawing, IDisposable
    {
        #region CADView Fields

        /// <summary>
        /// True only when 3D rendering is enabled in configuration and the loaded file's extension
        /// is a configured 3D format; it selects the OpenGL branches in Load, SetViewMode and Draw.
        /// </summary>
        public bool IsUse3DView => _useBimServer && _Is3D;

        #region Private

        /// <summary>
        /// Bitness-specific wrapper chosen in the constructor. Every native call goes through it,
        /// and after Dispose it is null, so the instance must not be used again.
        /// </summary>
        private DLLWinImportBase gi = null;

        // В случае использования 3D контента и 3D рендеринга будет = true
        private bool _Is3D = false;
        // Флаг позволяет использовать в CADDLL l3DView модуль для 3D контента. 
        private static bool _useBimServer = false;

        /// <summary>
        /// Set by the first FitToWindow on layout 0, so that the show-object fit runs only once per
        /// instance.
        /// </summary>
        private bool FirstClip = false;

        /// <summary>
        /// Settings passed to Init; GetSizeF reads the viewport width and height from keys "w" and
        /// "h".
        /// </summary>
        private Dictionary<string, object> Setting;

        /// <summary>
        /// Starts in plain viewer mode. SetViewMode switches aMode to OpenGL and picks vMode from
        /// its index.
        /// </summary>
        private ViewMode _ViewMode
            = new ViewMode
            {
                aMode = ABViewerMode.Viewer,
                vMode = OpenGLMode.SmoothShading
            };

        #endregion

        #endregion

        #region CADView Constructors

        #region static

        /// <summary>
        /// Runs once per application domain before the first CADView is created. Because of the
        /// substring check on PATH, repeated runs add nothing twice.
        /// </summary>
        static CADView()
        {
            // Проверка расширений 3D файлов.                                                                                                                              
            Utils.Init3DFormats(WebConfigurationManager.AppSettings["CADEditorXFormats"]);

            // Флаг использования 3D рендеринга
            _useBimServer = Convert.ToBoolean(WebConfigurationManager.AppSettings["Enable3DInCADDLL"]);

            // Environment Variables
            var path = Environment.GetEnvironmentVariable("PATH");
            // Путь к каталогу - ~/bin
            var dir32dir = HostingEnvironment.MapPath("~/bin");

            // A 4-byte IntPtr means a 32-bit process, so ~/bin is added to PATH, which Windows
            // searches when loading native libraries.
            if (IntPtr.Size == 4 && !path.Contains(dir32dir))
                path += ";" + dir32dir;

            // 64-bit binaries are looked for in the x64 subfolder of ~/bin.
            var dir64dir = dir32dir + "/x64";

            if (IntPtr.Size == 8 && !path.Contains(dir64dir))
                path += ";" + dir64dir;

            Environment.SetEnvironmentVariable("PATH", path);
        }

        #endregion

        /// <summary>
        /// The wrapper is chosen by pointer size: 8 bytes gives the 64-bit import and 4 bytes the
        /// 32-bit import. SHX font options are applied before any document is created.
        /// </summary>
        public CADView()
        {
            gi = null;

            if (IntPtr.Size == 8)
                gi = new DLLWin64ImportBase();

            if (IntPtr.Size == 4)
                gi = new DLLWin32ImportBase();

            gi.SetSHXOptions(DrawingManager.SHXSearchPaths,
                DrawingManager.SHXDefaultPath,
                DrawingManager.SHXDefaultFont,
                DrawingManager.UseSHXFonts, false);
        }

        /// <summary>
        /// Loads the drawing, then turns off the native border so the drawing fills the viewport.
        /// </summary>
        public CADView(Stream stream, string file, string guid, bool create) : this()
        {
            if (Load(stream, file))
            {
                gi.SetCADBorderType((int)BorderType.None);
                gi.SetCADBorderSize(0);
            }
        }

        #endregion

        #region CADView Methods

        #region CADView Overrides
        /// <summary>
        /// Получить размер области вывода из Setting
        /// </summary>
        public override bool GetSizeF(out SizeF size)
        {
            object valWidth = null;
            object valHeight = null;
            // Short-circuit evaluation keeps valHeight unread when "w" is missing. For example,
            // {"w":800,"h":600} yields 800x600 and true; a null Setting or a missing key yields
            // 1024x768 and false.
            var result = Setting != null &&
                         Setting.TryGetValue("w", out valWidth) &&
                         Setting.TryGetValue("h", out valHeight);
            if (result)
            {
                size = new SizeF(Convert.ToSingle(valWidth), Convert.ToSingle(valHeight));
            }
            else
            {
                // размер рабочей области по умолчанию
                size = new SizeF(1024, 768);
            }
            return result;
        }

        /// <summary>
        /// The viewport is resized only when both dimensions are present. FitToWindow runs either
        /// way but does nothing itself unless GetSizeF succeeds.
        /// </summary>
        public override void Init(Dictionary<string, object> data)
        {
            Setting = data;

            if (GetSizeF(out var size))
            {
                gi.CADSetViewPort(0, 0, (int)size.Width, (int)size.Height);
            }

            FitToWindow(true);
        }

        /// <summary>
        /// The standby argument is not used; this overload does the same as a plain Dispose.
        /// </summary>
        public override void Dispose(double standby)
        {
            Dispose();
        }

        /// <summary>
        /// CloseCAD returns 0 without a native call when no document is open.
        /// </summary>
        public override void Dispose() {
            gi.CloseCAD();
            gi = null;
        }

        /// <summary>
        /// Регистрация пользователя
        /// </summary>
        protected override int Register(string name, string email, string key) {
            return gi.StRgW(name, email, key);
        }

        /// <summary>
        /// Проверка на наличие исключений на DLL
        /// </summary>
        private void CheckError()
        {
            // The buffer length is passed in bytes: 1024 chars of 2 bytes each gives 2048. A
            // non-zero result raises CADEngineError with the message, trimmed of trailing NULs and
            // spaces.
            var assemblyError = new char[1024];
            var result = gi.GetLastErrorCAD(assemblyError, Marshal.SizeOf(typeof(char)) * assemblyError.Length);
            if (result != 0)
                throw new CADEngineError(CADEngineError.GetErrorCodeForCADDLL(result), new string(assemblyError).Trim('\0', ' '));
        }

        /// <summary>
        /// Remembers the source stream and file name, then creates the native document from a path
        /// or from memory. A creation failure surfaces only through CheckError; if the DLL reports
        /// no error code, the method still returns true.
        /// </summary>
        public override bool Load(Stream stream, string file)
        {
            m_OriginalStream = stream;
            m_file = file;

            if (stream == null)
            {
                // With no stream, the library opens the file by path itself.
                if (gi.CreateCAD(IntPtr.Zero, file) == IntPtr.Zero) CheckError();
            }
            else
            {
                var ptrFile = IntPtr.Zero;

                try
                {
                    stream.Position = 0;
                    // The whole stream is copied to an unmanaged buffer. The name passed is
                    // "memory" plus the original extension, for example "plan.dxf" gives
                    // "memory.dxf", so the library can still choose a format.
                    var fileArray = new byte[stream.Length];
                    stream.Read(fileArray, 0, fileArray.Length);
                    ptrFile = Marshal.AllocHGlobal(fileArray.Length);
                    Marshal.Copy(fileArray, 0, ptrFile, fileArray.Length);

                    if (gi.CreateCADEx(IntPtr.Zero, ptrFile, "memory" + Path.GetExtension(file)) == IntPtr.Zero) CheckError();
                }
                finally
                {
                    if (ptrFile != IntPtr.Zero)
                    {
                        // The unmanaged copy is freed once CreateCADEx returns, whether or not it
                        // succeeded.
                        Marshal.FreeHGlobal(ptrFile);
                    }
                }
            }

            // 3D mode is decided by file extension against the formats registered in the static
            // constructor. Index 103 maps to SmoothShading in SetViewMode.
            _Is3D = Utils.IsСADEditorXFormat(file);

            if (IsUse3DView)
                SetViewMode(103);

            return true;
        }

        /// <summary>
        /// Exports the current view to PDF by serializing PdfExportParams into XML for the native
        /// save call. The draw matrix is read before the export and written back after it, so the
        /// view that follows matches the one before. ext_opts is a JSON ClientStampInfo that feeds
        /// the plotting scale. Success means the native call returned 0.
        /// </summary>
        public override bool SaveAsPDF(string fileName, int pgWidth, int pgHeight, int margin, RectangleF rect, int mode, string ext_opts)
        {
            var result = string.Empty;
            var exportParams = new PdfExportParams();

            // The number format from Utils formats PrintQuality for the native XML.
            var nfi = Utils.getsgDelphiNFI();

            // Получить текущую матрицу
            var matrix = gi.GetDrawingMatrix();

            exportParams.FileName = fileName;
            exportParams.Format = ".pdf";
            exportParams.ClipMode = mode;
            exportParams.ClipRect.Left = rect.Left;
            exportParams.ClipRect.Top = rect.Top;
            exportParams.ClipRect.Right = rect.Right;
            exportParams.ClipRect.Bottom = rect.Bottom;
            exportParams.PageHeight = pgHeight;
            exportParams.PageWidth = pgWidth;
            exportParams.Margin = margin;
            exportParams.LayoutExportMode = 4;
            exportParams.LayoutNameExportMode = "";
            exportParams.Author = "";
            exportParams.Quality = PrintQuality.ToString(nfi);
            exportParams.LineWeightScale = 1;
            exportParams.UseExtentsFromPlotSettings = "False";
            // LastDrawMode is the black/white mode recorded by the last SetValues call that
            // supplied one.
            exportParams.DrawMode = LastDrawMode;

            var serializer = new JavaScriptSerializer();
            var stampInfo = serializer.Deserialize<ClientStampInfo>(ext_opts);
            exportParams.PlottingScale = new PrintScaleInfo(stampInfo, DocumentName);

            result = exportParams.ToRootNode();
            var res = gi.SaveCADWithXMLParametrs(result);

            gi.SetDrawingMatrix(matrix);

            return res == 0;
        }

        public override bool SaveAsDXF(string fileName)
        {
            // Builds an ExportParams element for a 2004-format DXF and sends it through
            // ProcessXML; any non-empty reply counts as success.
            var xml = new CADXml();
            xml["save"].Name = "ExportParams";
            xml["save"].Attr["Format"] = ".dxf";
            xml["save"].Attr["FileName"] = fileName;
            xml["save"].Value["Version"] = "acR2004";
            xml["save"].Value["IsConvertImageToOLE"] = "True";

            var result = ProcessXML(xml.ToXml());
            return result.Length > 0;
        }

        public override ClientSnapData GetSnapData(Rectangle r, Point p)
        {
            // The snap marker is shown unless the library reports snap type 9. When shown, the
            // screen point is the query point and the CAD point is in UCS coordinates.
            var res = base.GetSnapData(r, p);
            var snap = new SnapData();
            var fp = new FPoint();
            gi.GetSnapPoint(p.X, p.Y, ref fp, ref snap);
            res.isShow = snap.SnapType != 9u;
            if (res.isShow)
            {
                res.SnapType = (ObjectSnapMode)(byte)snap.SnapType;
                res.ImgPoint = new IntPoint(p);
                res.CADPoint = snap.CADPointInUCS;
            }

            return res;
        }

        public override void GetBox(out double[] min, out double[] max)
        {
            var rect = new FRect();
            gi.GetBoxCAD(ref rect);
            rect.GetMinMax(out min, out max);
        }
        /// <summary>
        /// In OpenGL mode the extents come from the base XMLIDEGetBox; otherwise the native extents
        /// call is used.
        /// </summary>
        public override void GetExtents(out double[] min, out double[] max)
        {
            var rect = new FRect();
            if (_ViewMode.aMode == ABViewerMode.OpenGL)
                XMLIDEGetBox(ref rect, false);
            else
                gi.GetExtentsCAD(ref rect);
            rect.GetMinMax(out min, out max);
        }

        public override string GetLayoutName(int index)
        {
            return gi.GetLayoutName(index);
        }

        /// <summary>
        /// Layout handles are plain indexes from 0 to count-1, matching what GetLayoutName and
        /// SetCurrentLayoutInternal expect.
        /// </summary>
        public override List<LayoutData> GetLayouts()
        {
            var res = new List<LayoutData>();
            var count = gi.CADLayoutsCount();
            for (var i = 0; i < count; i++)
            {
                res.Add(new LayoutData { Name = gi.GetLayoutName(i), Handle = (ulong)i });
            }
            return res;
        }

        public override int GetCurrentLayoutInternal()
        {
            return gi.DefaultLayoutIndex();
        }

        public override void SetCurrentLayoutInternal(int index) {
            gi.CurrentLayoutCAD(index, true);
        }

        public override int GetLayoutsCount()
        {
            // Builds the full layout list just to count it.
            return GetLayouts().Count;
        }

        /// <summary>
        /// Layer handles are indexes. A layer counts as visible when bit 1 of Flags is set and bit
        /// 2 is clear: Flags 1 is visible, Flags 3 or 0 is hidden. Colors are converted from Win32
        /// COLORREF to ARGB.
        /// </summary>
        public override List<LayerData> GetLayers()
        {
            var res = new List<LayerData>();
            var count = gi.CADLayerCount();
            for (var i = 0; i < count; i++)
            {
                var layerData = new CADData();
                gi.CADLayer(i, ref layerData);
                var isVisible = ((layerData.Flags & 1) == 1) && ((layerData.Flags & 2) == 0);
                res.Add(new LayerData { Name = Marshal.PtrToStringUni(layerData.Text), Handle = (ulong)i, Color = ColorTranslator.FromWin32(layerData.Color).ToArgb(), Visible = isVisible });
            }
            return res;
        }

        public override int GetLayerColor(int index)
        {
            var cadData = new CADData();
            gi.CADLayer(index, ref cadData);
            return ColorTranslator.FromWin32(cadData.Color).ToArgb();
        }

        public override int GetLayerCount()
        {
            return GetLayers().Count;
        }

        /// <summary>
        /// Linear search by exact name. With duplicate names the first one wins, and an unknown
        /// name returns false.
        /// </summary>
        public override bool GetLayerVisible(string name)
        {
            foreach (var l in GetLayers())
            {
                if (l.Name == name)
                    return l.Visible;
            }
            return false;

        }

        /// <summary>
        /// CADLayer both fills CADData and returns the native layer pointer, which is what the
        /// color and visibility setters take; the handle is the layer index from GetLayers.
        /// </summary>
        public override void SetLayerColor(ulong handle, Color color)
        {
            var CADData = new CADData();
            gi.SetCADLayerColor(gi.CADLayer((int)handle, ref CADData), ColorTranslator.ToWin32(color));
        }

        public override void SetLayerVisible(ulong handle, bool visible)
        {
            var CADData = new CADData();
            gi.CADLayerVisible(gi.CADLayer((int)handle, ref CADData), Convert.ToInt32(visible));
        }

        /// <summary>
        /// Prepares native state before drawing: default color, an optional black/white mode (also
        /// stored in LastDrawMode for later PDF export), a viewport the size of the target bitmap,
        /// and snap flags.
        /// </summary>
        private void SetValues(int w, int h, int color, int? blackWhiteMode)
        {
            gi.SetDefaultColor(color);

            if (blackWhiteMode.HasValue)
            {
                gi.SetBlackWhite(blackWhiteMode.Value);
                LastDrawMode = blackWhiteMode.Value;
            }

            gi.CADSetViewPort(0, 0, w, h);
            gi.SetObjectSnap((uint)SnapFlags);
        }

        /// <summary>
        /// Gets a COM wrapper over the native document. The returned type is null when the wrapper
        /// or its object is unavailable. Each successful call must be matched by the releasing
        /// overload below.
        /// </summary>
        private Type ExporterWrapper(ref IntPtr instance, ref object iDocument)
        {
            Type documentType = null;

            instance = gi.CADWrapInstance(IntPtr.Zero);

            if (instance != IntPtr.Zero) iDocument = Marshal.GetObjectForIUnknown(instance);

            if (iDocument != null) documentType = iDocument.GetType();

            return documentType;
        }

        /// <summary>
        /// Releases both the raw IUnknown reference and the runtime-callable wrapper obtained
        /// above.
        /// </summary>
        private void ExporterWrapper(IntPtr instance, object iDocument)
        {
            if (instance != IntPtr.Zero) Marshal.Release(instance);
            if (iDocument != null) Marshal.ReleaseComObject(iDocument);
        }

        /// <summary>
        /// Draws with the current native matrix into the given rectangle; the viewport is set to
        /// the full bitmap size first.
        /// </summary>
        public override void Draw(ref Bitmap bmp, Rectangle rect, Color fc, Color bc)
        {
            using (var graphics = Graphics.FromImage(bmp))
            {
                var r = new Rect(Rectangle.Round(rect));
                SetValues(bmp.Width, bmp.Height, ColorTranslator.ToWin32(fc), null);
                gi.DrawCAD(graphics.GetHdc(), ref r);
            }
        }

        /// <summary>
        /// Applies the supplied matrix and draw mode, then sets the background color on the COM
        /// document through late binding. The 3D path draws with DrawCADEx (draw mode 3); the 2D
        /// path clears the bitmap to bc and draws with DrawCAD. The rectangle passed is empty in
        /// both paths.
        /// </summary>
        public override void Draw(ref Bitmap bmp, double[,] matrix, Color fc, Color bc, byte mode)
        {
            using (var graphics = Graphics.FromImage(bmp))
            {
                var r = new Rect();
                SetDrawMatrix(matrix);
                SetValues(bmp.Width, bmp.Height, ColorTranslator.ToWin32(fc), mode);

                var instancePointer = IntPtr.Zero;

                object iDocument = null;

                var documentType = ExporterWrapper(ref instancePointer, ref iDocument);

                if (documentType != null)
                {
                    try
                    {
                        var color = ColorTranslator.ToWin32(bc);
                        documentType.InvokeMember("BackgroundColor", System.Reflection.BindingFlags.SetProperty, null, iDocument, new object[] { color });
                    }
                    finally { try { ExporterWrapper(instancePointer, iDocument); } catch { instancePointer = IntPtr.Zero; iDocument = null; } }
                }

                if (IsUse3DView && _ViewMode.aMode == ABViewerMode.OpenGL)
                {
                    var draw = new CADDraw();
                    draw.Size = Marshal.SizeOf(draw);
                    draw.R = r;
                    draw.DrawMode = 3;
                    draw.DC = graphics.GetHdc();
                    try { gi.DrawCADEx(ref draw); } finally { graphics.ReleaseHdc(draw.DC); }
                }
                else
                {
                    graphics.Clear(bc);
                    var dc = graphics.GetHdc();
                    try { gi.DrawCAD(dc, ref r); }
                    finally { graphics.ReleaseHdc(dc); }
                }
            }
        }

        public override ViewMode GetViewMode()
        {
            return _ViewMode;
        }

        /// <summary>
        /// Sends an ApplyViewMode function call as XML. The finally block re-reads the native
        /// matrix into base state even when ProcessXML throws.
        /// </summary>
        public override void ApplyViewMode(int v)
        {
            try
            {
                var xml = new CADXml();
                xml["AppFunction"].Attr["Name"] = "ApplyViewMode";
                xml["AppFunction"].Attr["Value"] = v.ToString();

                ProcessXML(xml.ToXml());
            }
            finally
            {
                var m = GetDrawMatrixInternal();
                SetDrawMatrix(m);
            }
        }

        /// <summary>
        /// Saved matrices are cleared first. Indexes above 100 change only the 3D mode, and only
        /// when 3D is in use, taking the array entry at index - 100: 101 is Wireframe, 102
        /// HiddenLines, 103 SmoothShading, 104 FlatShading. Other indexes rotate the 2D view and
        /// fit it to the viewport.
        /// </summary>
        public override void SetViewMode(int index)
        {
            ClearSavedDrawMatrxes(null);
            if (index > 100)
            {
                if (IsUse3DView)
                {
                    var view = new OpenGLMode[] { OpenGLMode.Wireframe,
                    OpenGLMode.Wireframe,
                    OpenGLMode.HiddenLines,
                    OpenGLMode.SmoothShading,
                    OpenGLMode.FlatShading };

                    _ViewMode.vMode = view[index - 100];
                    _ViewMode.aMode = ABViewerMode.OpenGL;
                }
            }
            else
            {
                _ViewMode.aMode = ABViewerMode.Viewer;
                _ViewMode.vMode = (OpenGLMode)(short)index;
                gi.RotToViewCAD(index);
                // The unit axes are mapped through the rotated view to build a 3x3 basis with zero
                // translation. The Y components are negated, the same Y flip used by the reset
                // matrix in FitToWindow.
                var xAxis = gi.GetPointCAD(new FPoint(1, 0, 0));
                var yAxis = gi.GetPointCAD(new FPoint(0, 1, 0));
                var zAxis = gi.GetPointCAD(new FPoint(0, 0, 1));
                var matrix = new double[] { xAxis.X, -xAxis.Y, xAxis.Z, yAxis.X, -yAxis.Y, yAxis.Z, zAxis.X, -zAxis.Y, zAxis.Z, 0.0, 0.0, 0.0 };
                gi.SetDrawingMatrix(matrix);
                GetSizeF(out SizeF size);
                gi.CADFitTo(0, 0, size.Width, size.Height);
            }
        }

        public override void Rotate(double x, double y, double z)
        {
        }

        /// <summary>
        /// Flattens the first three columns of each row of a 4x4 matrix into the 12-value native
        /// layout, row by row; the fourth column is dropped.
        /// </summary>
        private double[] Matrix2Array(double[,] m)
        {
            var arr = new double[] { m[0, 0], m[0, 1], m[0, 2], m[1, 0], m[1, 1], m[1, 2], m[2, 0], m[2, 1], m[2, 2], m [3, 0], m[3, 1], m[3, 2] };
            return arr;
        }

        /// <summary>
        /// The inverse of Matrix2Array: it restores the fourth column as (0,0,0,1), so the last row
        /// holds the translation.
        /// </summary>
        private double[,] Array2Matrix(double[] arr)
        {
            var m = new double[,] { { arr[0], arr[1], arr[2], 0 }, { arr[3], arr[4], arr[5], 0 }, { arr[6], arr[7], arr[8], 0 }, { arr[9], arr[10], arr[11], 1 } };
            return m;
        }

        public override void SetDrawMatrixInternal(double[,] matrix)
        {
            var arr = Matrix2Array(matrix);
            gi.SetDrawingMatrix(arr);
        }

        /// <summary>
        /// Converts the figure rectangle to drawing scale, finds where the CAD point falls on
        /// screen, and shifts the rectangle by the gap to pos. For example, pos (100,50) with
        /// screen point (40,20) shifts it by (60,30) before scaling again.
        /// </summary>
        internal override void ImportRedlineFigure(CADPoint pointInCad, Point pos, RectangleF orgRect)
        {
            var rect = new Rect(orgRect);
            gi.CADApplyScale(rect);

            var fp = new FPoint(pointInCad);
            var p = new Point();
            gi.GetScreenPoint(fp, ref p);
            p = pos - new Size(p);
            rect.Offset(p);
            gi.CADApplyScale(rect);
        }

        public override double[,] GetDrawMatrixInternal()
        {
            return Array2Matrix(gi.GetDrawingMatrix());
        }

        /// <summary>
        /// Runs only when the viewport size is known, and not on init when saved views are in use.
        /// On the first call for layout 0 it tries the library's show-object fit, falls back to a
        /// plain fit unless that returns 2, and records the result. Other layouts reset to a
        /// Y-flipped identity, then either restore the stored view on init or fit and store. It
        /// ends with one draw into a discarded viewport-sized bitmap.
        /// </summary>
        public override void FitToWindow(bool isInit)
        {
            if (GetSizeF(out var r) && !(UseSaveView && isInit))
            {
                var currentLayout = GetCurrentLayout();

                if (!FirstClip && currentLayout == 0)
                {
                    FirstClip = true;
                    if (gi.CADShowObject(IntPtr.Zero, 0, 0, r.Width, r.Height, out var rect) != 2)
                    {
                        gi.CADFitTo(0, 0, r.Width, r.Height);
                    }

                    SetDrawMatrix(GetDrawMatrixInternal());
                }
                else
                {
                    if (currentLayout != 0) //сброс матрицы
                    {
                        SetDrawMatrixInternal(new double[,] { { 1, 0, 0, 0 }, { 0, -1, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 1 } });
                    }

                    if (isInit && HasStoredView(currentLayout))
                    {
                        TryGetStoredView(currentLayout, out var entry);
                        SetDrawMatrixInternal(entry);
                    }
                    else
                    {
                        gi.CADFitTo(0, 0, r.Width, r.Height);
                        StoreView(currentLayout, GetDrawMatrixInternal());
                    }
                }

                using (var graphics = Graphics.FromImage(new Bitmap((int)r.Width, (int)r.Height)))
                {
                    var dc = graphics.GetHdc();
                    try { var rect = new Rect(); gi.DrawCAD(dc, ref rect); } finally { graphics.ReleaseHdc(dc); }
                }
            }
        }

        public override void UnSelect()
        {
        }

        public override EntityData ZoomToEntityByHandle(ulong handle)
        {
            var data = new EntityData();
            // The ulong handle is passed to the library as a native pointer, and the returned code
            // goes into result alongside the box.
            data.result = gi.GetEntityBox((IntPtr)(long)handle, ref data.box);
            return data;
        }

        public override string ProcessXML(string xml)
        {
            return gi.ProcessXML(xml);
        }

        /// <summary>
        /// Adds another drawing as an external reference. If color parses to a non-empty color,
        /// every entity of that drawing is recolored through an XML iterator first; parse or
        /// recolor errors are ignored. Dots in the name become underscores ("a.dwg" becomes
        /// "a_dwg"), and the shared xref transparency is set before insertion.
        /// </summary>
        public override int AddXRef(CADDrawing drawing, string name, ref FPoint pos, ref FPoint scale, float rotate, IntPtr intPtr, string color)
        {
            var xref = (IntPtr)drawing.GetInstance();

            try
            {
                var c = ColorTranslator.FromHtml(color);
                if (c != Color.Empty)
                {
                    drawing.ProcessXML("<?xml version=\"1.0\" encoding=\"utf-8\"?><bradedor version=\"2\"><Iterator Mode=\"2\"><apply Color=\"" + Utils.ColorCADFromColor(c) + "\"/></Iterator></bradedor>");
                }
            }
            catch 
            { }

            var layoutName = name.Replace('.', '_');
            gi.SetCADXRefTransparency(WebCADConsts.XRefTransparency);
            return gi.AddXRef(xref, layoutName, ref pos, ref scale, rotate, intPtr);
        }

        public override void SetShowLineWeight(bool isShow)
        {
            gi.SetShowLineWeightCAD(isShow ? 1 : 0);
        }


        /// <summary>
        /// Returns the native document handle; AddXRef on another CADView casts it back to IntPtr.
        /// </summary>
        public override object GetInstance() {
            return gi.GetHandle();
        }
        #endregion

        #endregion
    }
}
