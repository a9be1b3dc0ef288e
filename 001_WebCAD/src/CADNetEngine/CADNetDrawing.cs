/*
 * Adapts a CADImport CADImage to the WebCAD drawing engine. It loads a file or stream, renders it
 * into bitmaps through either a target rectangle or an explicit draw matrix, fits views and
 * layouts to the client size, and exports to PDF and DXF. It also reports extents, layouts,
 * layers, snap hits and selected-entity properties. The constructor writes process-wide font
 * settings before any image exists. Load must run before nearly every other member, since they
 * dereference the image without a null check, and Init supplies the "w"/"h" size that GetSizeF
 * feeds into FitToWindow and SetCurrentLayoutInternal. Static segment and polygon helpers plus a
 * ray-crossing point test back MultiSelect, which selects entities inside a client-drawn outline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Drawing;
using WebCAD;
using WebCAD.Engines;
using CADImport;
using CADImport.Extensions.WinApiModule;

namespace CADNetEngine
{
    class CADNetDrawing : WebCAD.CADDrawing, IDisposable
    {
        /// <summary>
        /// The value -1 cast to SnapMode marks "no snap": ToSnapMode returns it for flags with no
        /// counterpart, and GetSnapData compares SnapCurrent against it.
        /// </summary>
        private const CADImport.FaceModule.SnapModule.SnapMode NoSnap = (CADImport.FaceModule.SnapModule.SnapMode)(-1);

        /// <summary>
        /// Null before Load and after Dispose.
        /// </summary>
        private CADImage cadImage;
        /// <summary>
        /// Set by Init; GetSizeF reads its "w" and "h" entries.
        /// </summary>
        private Dictionary<string, object> initData;

        public CADNetDrawing():base()
        {
            // These are static CADConst defaults, so they apply to every image created afterwards
            // in the process, not just this one. SHX and TrueType fonts are switched as a pair:
            // SHX on turns both TTF flags off, and SHX off turns them on.
            CADConst.DefaultSHXParameters.UseSHXFonts = DrawingManager.UseSHXFonts;
            if (CADImport.CADConst.DefaultSHXParameters.UseSHXFonts)
            {
                CADConst.DefaultSHXParameters.UseTTFFonts = false;
                CADConst.DefaultSHXParameters.UseMultyTTFFonts = false;
            }
            else
            {
                CADConst.DefaultSHXParameters.UseTTFFonts = true;
                CADConst.DefaultSHXParameters.UseMultyTTFFonts = true;
            }
            CADConst.DefaultSHXParameters.SHXDefaultFont = DrawingManager.SHXDefaultFont;
            CADConst.DefaultSHXParameters.SHXSearchPaths = DrawingManager.SHXSearchPaths;
        }
        /// <summary>
        /// Chains to the default constructor so the font defaults are in place before Load creates
        /// the image; guid and create are not used here.
        /// </summary>
        public CADNetDrawing(System.IO.Stream stream, string file, string guid, bool create) : this()
        {
            this.Load(stream, file);
        }
        /// <summary>
        /// Load must already have run, because FitToWindow dereferences the image.
        /// </summary>
        public override void Init(Dictionary<string, object> data)
        {
            initData = data;
            FitToWindow(true);
        }

        /// <summary>
        /// Returns true only when initData exists and holds both "w" and "h". Their values go
        /// through Convert.ToSingle, so a string "800" also works, while a value that cannot
        /// convert throws. Otherwise the size is 1024x768 and the result is false, and callers skip
        /// their fitting work on false.
        /// </summary>
        public override bool GetSizeF(out SizeF size)
        {
            object w = null, h = null;
            bool valid = initData != null && initData.TryGetValue("w", out w) && initData.TryGetValue("h", out h);
            if (valid)
            {
                size = new SizeF(Convert.ToSingle(w), Convert.ToSingle(h));
                return valid;
            }
            size = new SizeF(1024, 768);
            return valid;
        }
        /// <summary>
        /// The image class is chosen from the extension of file even when loading from a stream, so
        /// file must carry the right extension in both cases.
        /// </summary>
        public override bool Load(System.IO.Stream stream, string file)
        {
            this.m_OriginalStream = stream;
            this.m_file = file;
            // The CADEngineError thrown for a null image is itself caught by the catch below and
            // rethrown with code 6 and its message.
            try {
                cadImage = CADImage.CreateImageByExtension(file);
                if (cadImage == null)
                {
                    throw new WebCAD.CADEngineError(6);
                }
            } catch (Exception ex) {
                throw new WebCAD.CADEngineError(6, ex.Message);
            }
            // Selection is enabled so that Select and the Selector used by GetSelectedEntityInfo
            // and MultiSelect can pick entities.
            cadImage.SelectionMode = SelectionEntityMode.Enabled;
            cadImage.BorderType = CADBorderType.BorderNone;
            // A null stream means load from the path in file.
            if (stream == null)
                cadImage.LoadFromFile(file);
            else
                cadImage.LoadFromStream(stream);
            return true;
        }
        /// <summary>
        /// The standby value is ignored; this is the same as Dispose().
        /// </summary>
        public override void Dispose(double standby)
        {
            Dispose();
        }
        public override void Dispose()
        {
            // Nulling the field makes a second Dispose a no-op.
            if (cadImage != null)
            {
                cadImage.Dispose();
                cadImage = null;
            }
        }
        /// <summary>
        /// Maps the library's bool result to 1 for success and 0 for failure.
        /// </summary>
        protected override int Register(string name, string email, string key)
        {
            if (!CADImport.Protection.Register(name, email, key, false))
                return 0;
            else
                return 1;
        }

        /// <summary>
        /// Expects a single flag bit, because the switch compares exact values and any combined
        /// value falls to default. Node, normal, nearest, extension and disabled have no CADImport
        /// counterpart and yield NoSnap.
        /// </summary>
        private CADImport.FaceModule.SnapModule.SnapMode ToSnapMode(ObjectSnapFlags flags)
        {
            switch (flags)
            {
                case ObjectSnapFlags.osInsert:
                    return CADImport.FaceModule.SnapModule.SnapMode.Insertion;
                case ObjectSnapFlags.osEndPt:
                    return CADImport.FaceModule.SnapModule.SnapMode.EndPoint;
                case ObjectSnapFlags.osCenter:
                    return CADImport.FaceModule.SnapModule.SnapMode.Center;
                case ObjectSnapFlags.osNode:
                    return NoSnap;
                case ObjectSnapFlags.osMiddle:
                    return CADImport.FaceModule.SnapModule.SnapMode.MidPoint;
                case ObjectSnapFlags.osNormal:
                    return NoSnap;
                case ObjectSnapFlags.osNearest:
                    return NoSnap;
                case ObjectSnapFlags.osIntersection:
                    return CADImport.FaceModule.SnapModule.SnapMode.Intersection;
                case ObjectSnapFlags.osExtension:
                    return NoSnap;
                case ObjectSnapFlags.osDisabled:
                    return NoSnap;
                default:
                    return NoSnap;
            }
        }
        /// <summary>
        /// Reverse of ToSnapMode; any mode without a WebCAD equivalent, NoSnap included, is
        /// reported as osDisabled.
        /// </summary>
        private WebCAD.ObjectSnapMode ToObjectSnapMode(CADImport.FaceModule.SnapModule.SnapMode mode)
        {
            switch (mode)
            {
                case CADImport.FaceModule.SnapModule.SnapMode.Insertion:
                    return WebCAD.ObjectSnapMode.osInsert;
                case CADImport.FaceModule.SnapModule.SnapMode.EndPoint:
                    return WebCAD.ObjectSnapMode.osEndPt;
                case CADImport.FaceModule.SnapModule.SnapMode.Center:
                    return WebCAD.ObjectSnapMode.osCenter;
                case CADImport.FaceModule.SnapModule.SnapMode.MidPoint:
                    return WebCAD.ObjectSnapMode.osMiddle;
                case CADImport.FaceModule.SnapModule.SnapMode.Intersection:
                    return WebCAD.ObjectSnapMode.osIntersection;
                default:
                    return WebCAD.ObjectSnapMode.osDisabled;
            }
        }
        private void ApplySnapOptions()
        {
            // Setting the osDisabled bit turns snapping off and leaves the option set untouched.
            bool enabled = (SnapFlags & ObjectSnapFlags.osDisabled) == 0;
            cadImage.EnableSnap = enabled;
            // With no flags set, snapping stays enabled with whatever options the image already
            // has.
            if (enabled && SnapFlags != 0)
            {
                uint sf = (uint)SnapFlags;
                uint end = (uint)SnapFlags;

                // Every SnapMode option is switched off first, so the loop below leaves on only
                // the modes whose bits are set.
                foreach (Enum val in Enum.GetValues(typeof(CADImport.FaceModule.SnapModule.SnapMode)).Cast<Enum>())
                    cadImage.SnapOptions.DisableOption((CADImport.FaceModule.SnapModule.SnapMode)val);

                // Walks the single-bit masks 1, 2, 4 and so on up to the flag value, so the
                // highest set bit is the last one tested. Each set bit enables its mapped mode.
                for (uint mask = 0x00000001; mask <= end; mask = mask << 1)
                {
                    var osMode = ToSnapMode((WebCAD.ObjectSnapFlags)mask);
                    if ((sf & mask)>0)
                        cadImage.SnapOptions.EnableOption(osMode);
                }
            }
        }
        /// <summary>
        /// Snap options are reapplied on each draw so the image follows the latest SnapFlags. The
        /// rectangle is passed as left/top/width/height, with width = Right - Left.
        /// </summary>
        public override void Draw(ref Bitmap bmp, Rectangle rect, Color fc, Color bc)
        {
            using (Graphics g = Graphics.FromImage(bmp))
            {
                ApplySnapOptions();
                cadImage.DefaultColor = fc;
                cadImage.BackgroundColor = bc;
                cadImage.Draw(g, new RectangleF(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top));
            }
        }
        /// <summary>
        /// LastDrawMode is kept so SaveAsPDF can export in the same mode as the last matrix draw.
        /// </summary>
        public override void Draw(ref Bitmap bmp, double[,] matrix, Color fc, Color bc, byte mode)
        {
            Graphics g = Graphics.FromImage(bmp);
            using (g)
            {
                ApplySnapOptions();
                this.LastDrawMode = mode;
                cadImage.DefaultColor = fc;
                cadImage.BackgroundColor = bc;
                SetDrawMatrix(matrix);

                // Indices 4 and 8 are the GDI HORZSIZE and HORZRES capabilities, so the value is
                // device width in millimetres divided by width in pixels. The HDC is released
                // before drawing, because the Graphics object cannot be used while its HDC is
                // held.
                IntPtr hdc = g.GetHdc();
                cadImage.MMToPixelX = (double)((float)GDIApi.GetDeviceCaps(hdc, 4) / (float)GDIApi.GetDeviceCaps(hdc, 8));
                g.ReleaseHdc(hdc);

                // With an empty draw rectangle, placement rests on the draw matrix set above.
                cadImage.SkipMMtoPixel = true;
                // The mode byte is cast straight to CADDrawMode, so client values must match that
                // enum.
                cadImage.DrawMode = (CADImport.CADDrawMode)mode;
                cadImage.Draw(g, RectangleF.Empty);
            }
        }
        /// <summary>
        /// Copies a 4x4 row-major matrix into the flat Data array at row*4+col; for example, [3,0]
        /// lands at index 12. A smaller array throws.
        /// </summary>
        public override void SetDrawMatrixInternal(double[,] matrix)
        {
            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 4; col++)
                    cadImage.Painter.DrawMatrix.Data[row * 4 + col] = matrix[row, col];
        }
        /// <summary>
        /// Only the first three columns of each of the four rows are read back; for example,
        /// Data[13] goes to res[3,1]. The fourth column keeps whatever GetDefaultMatrix put there.
        /// </summary>
        public override double[,] GetDrawMatrixInternal()
        {
            double[] matrix = cadImage.Painter.DrawMatrix.Data;
            double[,] res = GetDefaultMatrix();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 3; j++)
                    res[i, j] = matrix[i * 4 + j];
            return res;
        }
        /// <summary>
        /// Starts from a fresh CADMatrix each time, so nothing from the previous matrix carries
        /// over. ApplyScale derives the scale and offset from the window rectangle, and the result
        /// is installed on the GDI painter. When image is null, the drawing's own image is used.
        /// </summary>
        private void ApplyWindow(RectangleF wnd, CADImage image = null)
        {
            CADMatrix m = new CADMatrix();
            if (image == null)
                image = this.cadImage;
            image.GDIPainter.ApplyScale(wnd, ref m);
            image.GDIPainter.DrawMatrix = m;
        }
        /// <summary>
        /// Does nothing here; view direction changes go through SetViewMode.
        /// </summary>
        public override void ApplyViewMode(int v)
        {
        }
        /// <summary>
        /// Applies the window, projects the model point to pixels, then shifts the window by the
        /// gap between the mouse and that projection and applies it again. For example, a point
        /// projected to (100,50) with the mouse at (120,40) gives an offset of (20,-10), so wnd
        /// moves 20 in X and -10 in Y.
        /// </summary>
        internal override void ImportRedlineFigure(WebCAD.Engines.CADPoint point, System.Drawing.Point mousePos, System.Drawing.RectangleF wnd)
        {
            ApplyWindow(wnd, null);
            DPoint fv = new DPoint(point.X, point.Y, point.Z);
            Point offPoint = mousePos - (Size)cadImage.GetPoint(fv);

            wnd.X += offPoint.X;
            wnd.Y += offPoint.Y;

            ApplyWindow(wnd, null);
        }
        public override void FitToWindow(bool isInit)
        {
            SizeF size;
            // Nothing happens when no size was supplied through Init.
            if (GetSizeF(out size))
            {
                // Extents are recalculated before they are read below.
                cadImage.GetExtents();
                // The saved view is used only on the initial fit. A non-zero existing matrix is
                // kept as is. With a zero matrix, the active viewport's extents are fitted, or the
                // identity matrix is used when there is no active viewport.
                if (UseSaveView & isInit)
                {
                    if (cadImage.GDIPainter.DrawMatrix.IsZero())
                    {
                        if (cadImage.Converter.ActiveVPort == null)
                        {
                            cadImage.GDIPainter.DrawMatrix = CADMatrix.Identity;
                            return;
                        }

                        // Viewport extents are computed for the pixel height and rounded to an
                        // integer Rectangle, so fractional pixels are dropped.
                        var res = cadImage.GetVPortExtents((int)size.Height);
                        this.ApplyWindow(Rectangle.Round((RectangleF)res), null);
                    }
                }
                else
                {
                    // Otherwise the whole image's absolute size is fitted into the window
                    // rectangle from GetImageDrawRectangle, after the saved matrix is cleared with
                    // !isInit.
                    ClearSavedDrawMatrx(!isInit);

                    var newrect = GetImageDrawRectangle(new SizeF((float)cadImage.AbsWidth, (float)cadImage.AbsHeight), new Size((int)size.Width, (int)size.Height));
                    this.ApplyWindow(newrect, null);
                }
            }
        }

        public override bool SaveAsPDF(string fileName, int pgWidth, int pgHeight, int margin, RectangleF rect, int mode, string ext_opts)
        {
            CADImport.Export.CADToPDF exporter = new CADImport.Export.CADToPDF(cadImage);
            cadImage.GetExtents();
            // Only r is initialised here: it is the current layout's box, or the model extents
            // when there is no layout.
            CADImport.DRect extents, r = cadImage.CurrentLayout == null ? cadImage.Extents : cadImage.CurrentLayout.Box;
            // A non-empty rect is taken relative to the box's top-left corner, with Y pointing
            // down. For example, box left 0 and top 100 with rect left 10, top 20, right 40,
            // bottom 60 clips X 10..40 and Y 80..40.
            if (rect == RectangleF.Empty)
                extents = r;
            else
                extents = new CADImport.DRect(r.left + rect.Left, r.top - rect.Top, 0, r.left + rect.Right, r.top - rect.Bottom, 0);
            exporter.Settings.ClipRectangle = extents;
            exporter.Settings.Centered = false;
            exporter.Settings.PageHeight = pgHeight;
            exporter.Settings.PageWidth = pgWidth;
            // The same margin is used on all four sides.
            exporter.Settings.Margins = new CADImport.Export.PDFMargins(margin, margin, margin, margin, true);

            // Quality comes from the base PrintQuality, and the draw mode from the last matrix
            // Draw call.
            exporter.Settings.Quality = PrintQuality;
            exporter.Settings.LayoutsExportMode = CADImport.Export.LayoutsExportOption.All;
            exporter.Settings.LineWeightScale = 1;
            exporter.Settings.IsShowLineWeight = true;
            exporter.Settings.DrawMode = (CADImport.CADDrawMode)LastDrawMode;
            // Returns true whenever SaveToFile returns; exporter exceptions propagate to the
            // caller.
            exporter.SaveToFile(fileName);
            return true;
        }

        public override bool SaveAsDXF(string fileName)
        {
            // Writes the image directly to DXF; errors propagate, and success always returns true.
            CADImport.Export.DirectCADtoDXF.CADtoDXF exporter = new CADImport.Export.DirectCADtoDXF.CADtoDXF(cadImage);
            exporter.SaveToFile(fileName);
            return true;
        }

        public override WebCAD.ClientSnapData GetSnapData(Rectangle r, Point p)
        {
            // Starts from the base result and fills in the point and snap type only when the trace
            // at pixel p found a snap point.
            ClientSnapData res = base.GetSnapData(r, p);
            cadImage.DrawSnapTrace(p.X, p.Y);
            if (cadImage.SnapCurrent != NoSnap)
            {
                res.isShow = true;
                res.CADPoint = new FPoint(cadImage.SnapRealPoint.X, cadImage.SnapRealPoint.Y, cadImage.SnapRealPoint.Z);
                res.SnapType = ToObjectSnapMode(cadImage.SnapCurrent);
            }
            return res;
        }


        public override void GetBox(out double[] min, out double[] max)
        {
            // Uses the current layout's box when there is one, otherwise the model extents. Values
            // come back as [x, y, z], with min built from bottom and max from top.
            DRect box = cadImage.CurrentLayout == null ? cadImage.Extents : cadImage.CurrentLayout.Box;
            min = new double[] { box.left, box.bottom, box.z1 };
            max = new double[] { box.right, box.top, box.z2 };
        }
        public override void GetExtents(out double[] min, out double[] max)
        {
            // Always reads the model extents, and does not call cadImage.GetExtents() first as
            // FitToWindow and SaveAsPDF do.
            DRect box = cadImage.Extents;
            min = new double[] { box.left, box.bottom, box.z1 };
            max = new double[] { box.right, box.top, box.z2 };
        }
        /// <summary>
        /// Each handle is the layout's position in cadImage.Layouts, not a drawing handle.
        /// </summary>
        public override List<WebCAD.LayoutData> GetLayouts()
        {
            List<WebCAD.LayoutData> layouts = new List<WebCAD.LayoutData>();
            int count = cadImage.LayoutsCount;
            for (int i = 0; i < count; i++)
            {
                LayoutData dat = new LayoutData();
                dat.Name = cadImage.Layouts[i].Name;
                dat.Handle = (ulong)i;
                layouts.Add(dat);
            }
            return layouts;
        }
        public override int GetCurrentLayoutInternal()
        {
            //Find current layout
            return cadImage.CurrentLayoutIndex;
        }
        public override void SetCurrentLayoutInternal(int index)
        {
            // Switches the layout first; the view matrix is rebuilt only when a saved view is in
            // use and a size is known.
            cadImage.SetCurrentLayout(index);
            SizeF size;
            if (UseSaveView && GetSizeF(out size))
            {
                cadImage.GetExtents();
                DRect ext = cadImage.Extents;
                // The scale is taken from the extents' longer side. For example, extents 200x100
                // in an 800x600 window give dist = 800/200 = 4 and a scale of (4,-4,4), where the
                // negative Y flips the drawing to screen orientation.
                double dist = ext.Width > ext.Height ? size.Width / ext.Width : size.Height / ext.Height;
                var scale = new DPoint(dist, -dist, dist);
                CADMatrix m = cadImage.GetRealImageMatrix().Scale(scale);
                // Offsets the matrix so the image Center maps to the window centre, here
                // (400,300).
                CADMatrix.MatOffset(m, new DPoint(0.5 * size.Width, 0.5 * size.Height, 0) - m.AffinePtXMat(cadImage.Center));
                cadImage.Painter.DrawMatrix = m;
            }
        }
        public override int GetLayoutsCount()
        {
            return cadImage.LayoutsCount;
        }
        /// <summary>
        /// Reads Converter.Layouts rather than the cadImage.Layouts used by GetLayouts, and returns
        /// an empty string for a null entry.
        /// </summary>
        public override string GetLayoutName(int index)
        {
            var layout = cadImage.Converter.Layouts[index];
            return layout != null ? layout.Name : string.Empty;
        }
        public override List<WebCAD.LayerData> GetLayers()
        {
            // As with layouts, each handle is the layer's index in Converter.Layers, which
            // SetLayerColor and SetLayerVisible take back.
            List<WebCAD.LayerData> layers = new List<WebCAD.LayerData>();
            int count = cadImage.LayersCount;
            for (int i = 0; i < count; i++)
            {
                CADLayer e = cadImage.Converter.Layers[i] as CADLayer;
                LayerData dat = new LayerData();
                dat.Name = e.Name;
                dat.Handle = (ulong)i;
                dat.Color = e.Color.ToArgb();
                dat.Visible = e.Visible;
                layers.Add(dat);
            }
            return layers;
        }
        public override int GetLayerColor(int index)
        {
            var layer = cadImage.Converter.Layers[index] as CADLayer;
            // Returns 0 when the entry at index is not a CADLayer.
            return layer != null ? layer.Color.ToArgb() : 0;
        }
        public override int GetLayerCount()
        {
            return cadImage.LayersCount;
        }
        public override bool GetLayerVisible(string name)
        {
            // Builds the full layer list and returns the first name match, so with duplicate names
            // the earliest layer wins. An unknown name gives false.
            foreach (WebCAD.LayerData layer in GetLayers())
                if (layer.Name == name)
                    return layer.Visible;
            return false;
        }
        /// <summary>
        /// handle is the layer index produced by GetLayers.
        /// </summary>
        public override void SetLayerColor(ulong handle, System.Drawing.Color color)
        {
            (cadImage.Converter.Layers[(int)handle] as CADLayer).Color = color;
        }
        public override void SetLayerVisible(ulong handle, bool visible)
        {
            (cadImage.Converter.Layers[(int)handle] as CADLayer).Visible = visible;
        }

        public override WebCAD.ViewMode GetViewMode()
        {
            // Returns fixed values regardless of the loaded image.
            WebCAD.ViewMode viewMode = new WebCAD.ViewMode();
            viewMode.aMode = WebCAD.ABViewerMode.Viewer;
            viewMode.vMode = WebCAD.OpenGLMode.SmoothShading;
            return viewMode;
        }
        /// <summary>
        /// Saved matrices are cleared first. Indices 1 to 10 pick viewDirections[index - 1], so 2
        /// gives cvd_front. Zero, negative or larger indices reset rotation through RotDefault.
        /// </summary>
        public override void SetViewMode(int index)
        {
            ClearSavedDrawMatrxes(null);
            if (index > 0 && index <= viewDirections.Length)
                cadImage.Painter.RotToView(viewDirections[index - 1]);
            else
                cadImage.RotDefault();
        }
        public override void Rotate(double x, double y, double z)
        {
            //Not Implemented
        }
        public override void UnSelect()
        {
            //Not Implemented
        }
        /// <summary>
        /// Scans all entities for the first handle match and reports its box with result 1. It
        /// changes no view state here. With no match, result stays 0 and the box is left at its
        /// defaults.
        /// </summary>
        public override WebCAD.EntityData ZoomToEntityByHandle(ulong handle)
        {
            WebCAD.EntityData res = new EntityData();
            res.result = 0;
            foreach (CADEntity i in cadImage.Converter.Entities)
            {
                if (i.Handle == handle)
                {
                    var box = i.Box;
                    res.box.Left = box.left;
                    res.box.Top = box.top;
                    res.box.Z1 = box.z1;
                    res.box.Right = box.right;
                    res.box.Bottom = box.bottom;
                    res.box.Z2 = box.z2;
                    res.result = 1;
                    return res;
                }
            }
            return res;
        }

        /// <summary>
        /// Returns the live image, not a copy, so it is unusable after Dispose.
        /// </summary>
        public override object GetInstance()
        {
            return this.cadImage;
        }


        /// <summary>
        /// The pixel position is truncated to integers for Select, and isUnselect is not used.
        /// Without a hit the list comes back empty.
        /// </summary>
        public override List<KeyValuePair<string, object>> GetSelectedEntityInfo(float x, float y, bool isUnselect)
        {
            List<KeyValuePair<string, object>> dictionary = new List<KeyValuePair<string, object>>();
            if (cadImage.Select((int)x, (int)y))
            {
                if (cadImage.SelectEntitiesCount > 0)
                {
                    // Only the first selected entity is reported.
                    CADEntity entity = cadImage.SelectedEntities[0];
                    var propertyInfos = entity.GetType().GetProperties();
                    foreach (var item in propertyInfos)
                    {
                        // Only properties whose type is not a class are listed, so value types and
                        // enums appear but strings and object references do not.
                        if (!item.PropertyType.IsClass)
                        {
                            dictionary.Add(new KeyValuePair<string, object>(item.Name, item.GetValue(entity, null)));
                        }
                    }
                    // Insert entities also get their block name, since the Block reference itself
                    // is skipped by the class filter.
                    if (entity.EntType == CADImport.EntityType.Insert)//insert
                    {
                        string blockName = (entity as CADInsert).Block.Name;
                        dictionary.Add(new KeyValuePair<string, object>("Block.Name", blockName));
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// return IntersectionPoint and Result - exist or not
        /// </summary>
        public static bool LineIntersectionPoint(DPoint p1, DPoint p2, DPoint p3, DPoint p4, ref DPoint result)
        {
            // Solves the two segments in parametric form. d is the cross-product denominator, and
            // d = 0 (parallel or collinear, overlapping or not) returns false. ua and ub are the
            // positions along p1p2 and p3p4, and either one outside [0,1] gives false; the negated
            // comparisons also reject NaN. Ends are inclusive and only X/Y are used, with Z set to
            // 0. Example: (0,0)-(2,2) against (0,2)-(2,0) gives d = -8, ua = ub = 0.5 and result
            // (1,1).
            double x1 = p1.X;
            double x2 = p2.X;
            double x3 = p3.X;
            double x4 = p4.X;
            double y1 = p1.Y;
            double y2 = p2.Y;
            double y3 = p3.Y;
            double y4 = p4.Y;
            double d = ((y4 - y3) * (x2 - x1)) - ((x4 - x3) * (y2 - y1));
            if (d == 0)
            {
                return false;
            }

            double ua = (((x4 - x3) * (y1 - y3)) - ((y4 - y3) * (x1 - x3))) / d;
            double ub = (((x2 - x1) * (y1 - y3)) - ((y2 - y1) * (x1 - x3))) / d;

            bool isL13 = !(1 - ua >= 0) || !(ua >= 0);
            bool isL24 = !(1 - ub >= 0) || !(ub >= 0);
            if (isL13 || isL24)
            {
                return false;
            }

            double x = x1 + (ua * (x2 - x1));
            double y = y1 + (ua * (y2 - y1));
            result = new DPoint(x, y, 0);
            return true;
        }
        /// <summary>
        /// return IntersectionPoints and result - exist or not
        /// </summary>
        public static bool LineAndPolyIntersectionPoints(DPoint p1, DPoint p2, CADPolylineBase poly, List<DPoint> result)
        {
            // Replacing a null list only changes the local parameter, so callers passing null, as
            // MultiSelect does, see just the return value.
            if (result == null)
                result = new List<DPoint>();

            DPoint cps;//current point
            DPoint ccp1;//current circle point1
            DPoint ccp2;//current circle point2
            DPoint res = DPoint.Empty;//result intersection point
            // The polygon is treated as closed: the last pass pairs the final vertex with the
            // first. A hit counts only if it lies inside both the edge's and the line's bounding
            // rectangles. A hit at a shared vertex can be added once for each adjacent edge.
            if (poly.PolyPoints.Count > 1)
            {
                var rect = DRect.BadRect;
                rect.Expand(p1);
                rect.Expand(p2);

                cps = poly.PolyPoints[0];
                for (int i = 1; i <= poly.PolyPoints.Count; i++)
                {
                    ccp1 = cps;
                    ccp2 = i < poly.PolyPoints.Count ? poly.PolyPoints[i] : poly.PolyPoints[0];
                    bool isInt = LineIntersectionPoint(ccp1, ccp2, p1, p2, ref res);
                    if (isInt)
                    {
                        DRect chr = DRect.BadRect;
                        chr.Expand(ccp1);
                        chr.Expand(ccp2);
                        if (chr.Contains(res) && rect.Contains(res))
                            result.Add(res);
                    }

                    cps = ccp2;
                }
            }
            return result.Count > 0;
        }
        /// <summary>
        /// return IntersectionPoints and result - exist or not
        /// </summary>
        public static bool PolyIntersectionPoints(CADPolylineBase poly1, CADPolylineBase poly2, List<DPoint> result)
        {
            // Same null rule as LineAndPolyIntersectionPoints; a list that already holds points
            // makes the result true.
            if (result == null)
                result = new List<DPoint>();

            // Walks poly1 as a closed outline, and each edge appends its hits with poly2 into the
            // one list.
            if (poly1.PolyPoints.Count > 1)
            {
                DPoint cps1, cps2;//current point1 and current point2
                cps1 = poly1.PolyPoints[0];
                for (int j = 1; j <= poly1.PolyPoints.Count; j++)
                {
                    cps2 = j < poly1.PolyPoints.Count ? poly1.PolyPoints[j] : poly1.PolyPoints[0];
                    LineAndPolyIntersectionPoints(cps1, cps2, poly2, result);

                    cps1 = cps2;
                }
            }
            return result.Count > 0;
        }
        /// <summary>
        /// Counts the crossings of a horizontal ray from the test point with the polygon edges; an odd count means the point is inside
        /// </summary>
        public bool isPointInPolygon(DPoint ap, CADPolylineBase poly)
        {
            // The ray is a finite segment as long as the image's absolute width, so crossings
            // further out are not counted. Example: a 10x10 square from (0,0) with test point
            // (5,5) crosses only the edge at x = 10, giving a count of 1, so the point is inside.
            DPoint far_ap = new DPoint(ap.X + cadImage.AbsWidth, ap.Y, ap.Z);

            DPoint cps;//current point
            DPoint ccp1;//current circle point1
            DPoint ccp2;//current circle point2
            DPoint res = DPoint.Empty;//result intersection point
            int interCount = 0;//count of intersection points
            if (poly.PolyPoints.Count > 1)
            {
                cps = poly.PolyPoints[0];
                for (int i = 1; i <= poly.PolyPoints.Count; i++)
                {
                    ccp1 = cps;
                    ccp2 = i < poly.PolyPoints.Count ? poly.PolyPoints[i] : poly.PolyPoints[0];
                    bool isInt = LineIntersectionPoint(ccp1, ccp2, ap, far_ap, ref res);
                    if (isInt)
                    {
                        DRect chr = DRect.BadRect;
                        chr.Expand(ccp1);
                        chr.Expand(ccp2);
                        if (chr.Contains(res))
                            ++interCount;
                    }

                    cps = ccp2;
                }
                return 0 != interCount%2;
            }
            return false;
        }

        /// <summary>
        /// Выбор объектов
        /// </summary>
        public override void MultiSelect(SGXMLLWPolyline figure)
        {
            // Vertices are copied with Z set to 0, and the polyline is loaded through the
            // converter before its Box and PolyPoints are read.
            CADLWPolyLine clwp = new CADLWPolyLine();
            foreach (SGXMLVertex vert in figure.SubEntities)
            {
                CADVertex cv = new CADVertex();
                cv.Point = new DPoint(vert.Point.X, vert.Point.Y, 0);
                clwp.AddEntity(cv);
            }

            cadImage.Converter.Loads(clwp);

            DRect clwpRect = clwp.Box;
            CADSelector fqsel = cadImage.Selector;
            CADEntityCollection tcc = new CADEntityCollection();
            // Clears the previous selection and preselects by the outline's bounding rectangle.
            // Each candidate is then refined. A polyline is kept if it crosses the outline or has
            // any vertex inside it, and a line if it crosses or either endpoint is inside. Any
            // other entity is kept if its box centre is inside.
            fqsel.ClearSelectCollection();
            fqsel.MultipleSelect(clwpRect, false, false);
            foreach (CADEntity ce in fqsel.SelectedEntities)
            {
                if (ce is CADPolylineBase)
                {
                    CADPolylineBase cpb = (CADPolylineBase)ce;
                    if (PolyIntersectionPoints(cpb, clwp, null))
                        tcc.Add(ce);
                    else
                        foreach (DPoint item in cpb.PolyPoints)
                        {
                            if (isPointInPolygon(item, clwp))
                            {
                                tcc.Add(ce);
                                break;
                            }
                        }
                }
                else if (ce is CADLine)
                {
                    CADLine cl = (CADLine)ce;
                    if (LineAndPolyIntersectionPoints(cl.Point, cl.Point1, clwp, null) || isPointInPolygon(cl.Point, clwp) || isPointInPolygon(cl.Point1, clwp))
                        tcc.Add(ce);
                }
                else
                    if (isPointInPolygon(ce.Box.Center, clwp))
                        tcc.Add(ce);
            }
            // The refined set becomes the selection.
            fqsel.DoSelectEntities(tcc);
        }

        /// <summary>
        /// The order matters: SetViewMode's index 1 is cvd_axo, and so on through the ten entries.
        /// </summary>
        private static CADViewDirection[] viewDirections = new CADViewDirection[] { CADViewDirection.cvd_axo, CADViewDirection.cvd_front, CADViewDirection.cvd_back, CADViewDirection.cvd_left, CADViewDirection.cvd_right, CADViewDirection.cvd_up, CADViewDirection.cvd_down, CADViewDirection.cvd_axoiso, CADViewDirection.cvd_leftiso, CADViewDirection.cvd_rightiso };

        public override void SetShowLineWeight(bool isShow)
        {
            // Takes effect on the next draw.
            cadImage.IsShowLineWeight = isShow;
        }

        public override string SaveRedline(WebCAD.SGXMLEntitiesSet entities)
        {
            // Writes the redline entities into the loaded image itself, then returns their string
            // form.
            entities.ExportToCADNET(cadImage);
            return entities.ToString();
        }
    }
}
