/*
 * Renders a drawing through System.Drawing. Draw saves the Graphics state, clips to the optional
 * region and records the viewport and drawing rectangles. When a target rectangle is given it
 * refits the draw matrix, then runs the drawing sequence between BeforeDraw and AfterDraw and
 * restores the state. The primitive overrides all paint on caf with one reused pen and brush, and
 * each access resyncs their colour to cby. Bitmaps and metafiles are made by fitting the matrix to
 * an area, drawing into an offscreen Graphics, and restoring the matrix and ccb afterwards. Nested
 * clipping works by returning the previous Region from BeginClip and putting it back in EndClip.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using b;

namespace CADImport
{
    /// <summary>
    /// Рисовальщик GDI+: выводит чертеж на System.Drawing.Graphics (экран, изображение, принтер, метафайл)
    /// </summary>
    public class CADGraphicsGDI : CAD2DPainter
    {
        /// <summary>Устройство вывода</summary>
        internal Graphics caf;
        private readonly Pen pen = new Pen(Color.Black);
        private readonly SolidBrush brush = new SolidBrush(Color.Black);

        public CADGraphicsGDI()
        {
            // Round joins and caps keep thick polylines from showing gaps or spikes at their
            // vertices.
            pen.LineJoin = LineJoin.Round;
            pen.StartCap = LineCap.Round;
            pen.EndCap = LineCap.Round;
            // With the default of 1, TrueType text whose mapped height is under one device unit is
            // skipped by IsInViewVolume.
            HBase = 1;
        }

        /// <summary>
        /// Устройство, на которое выводится чертеж
        /// </summary>
        public Graphics DrawTarget
        {
            get { return caf; }
            set { caf = value; }
        }

        /// <summary>
        /// Наименьшая высота текста на устройстве, при которой текст выводится
        /// </summary>
        public int HBase { get; set; }

        internal virtual bool ShouldDisposeInsert(CADInsert l, CADInsert m)
        {
            // Returns false for every pair of inserts.
            return false;
        }

        public override void Draw(Graphics e, RectangleF Rect, Region visibleRegion)
        {
            // Nothing is drawn without a drawing in cbo or a target Graphics, and caf keeps its
            // old value.
            if (cbo == null || e == null)
                return;
            caf = e;
            // The state is saved so that the clip and the smoothing set during drawing are undone
            // in finally, even if drawing throws.
            GraphicsState state = e.Save();
            try
            {
                if (visibleRegion != null)
                    e.SetClip(visibleRegion, CombineMode.Intersect);
                // VisibleClipBounds already reflects the intersection with visibleRegion, so the
                // viewport is the area that is actually visible.
                RectangleF visible = e.VisibleClipBounds;
                viewportRect = new DRect(visible.Left, visible.Bottom, visible.Right, visible.Top);
                // An empty Rect means the visible area; for example, an empty Rect on an 800x600
                // clip gives a drawingRect of (0, 0, 800, 600).
                drawingRect = Rectangle.Round(Rect.IsEmpty ? visible : Rect);
                DRect drawRect = (DRect)(Rect.IsEmpty ? visible : Rect);
                // The matrix is refitted only when a rectangle is given and cbu is false;
                // otherwise the current matrix is kept, which is how DrawArea draws with a matrix
                // it has already fitted.
                if (!Rect.IsEmpty && !cbu)
                {
                    cbw.additional = ApplyScale(Rect, ref cbw.matrix);
                    // Listeners are notified after ApplyScale has changed the matrix.
                    DoDrawMatrixChanged(this);
                }
                SetSpecialparameters();
                BeforeDraw(drawRect);
                DrawEnt("CAD Import .NET - evaluation only");
                AfterDraw(drawRect);
            }
            finally
            {
                e.Restore(state);
            }
        }

        protected override void BeforeDraw(DRect rect)
        {
            // Antialiasing is set before the base setup so that every primitive uses it;
            // DrawTTFText may override it for one text.
            caf.SmoothingMode = SmoothingMode.AntiAlias;
            base.BeforeDraw(rect);
        }

        protected override void DrawEntity(CADEntity Ent, Graphics graph)
        {
            // Later primitives for this entity paint on graph.
            caf = graph;
            base.DrawEntity(Ent, graph);
        }

        /// <summary>
        /// Текст ниже HBase точек устройства не выводится
        /// </summary>
        protected override CADViewMode IsInViewVolume(CADEntity Ent)
        {
            // Only TrueType text is filtered; SHX text and all other entities go straight to the
            // base test.
            CADText text = Ent as CADText;
            if (text != null && !text.UsesShxFont)
            {
                // The text point and a point one text height above it are both mapped with cck,
                // and the planar length of their difference is the on-device height; for example,
                // a difference of (3, 4) gives 5, which is drawn with HBase 1 but culled with
                // HBase 6.
                DPoint up = cck(text.Point + new DPoint(0, text.Height, 0)) - cck(text.Point);
                if (Math.Sqrt(up.X * up.X + up.Y * up.Y) < HBase)
                    return CADViewMode.NoDraw;
            }
            return base.IsInViewVolume(Ent);
        }

        protected override void ApplyPen(CADEntity sender)
        {
            base.ApplyPen(sender);
            // The dash is reset here so that the dashed selection style does not carry over to the
            // next entity.
            pen.Width = CurrentDrawingWidth;
            pen.DashStyle = DashStyle.Solid;
        }

        protected override void SetSelectedStyle(CADEntity sender)
        {
            base.SetSelectedStyle(sender);
            // Selected entities are outlined with dashes until ApplyPen resets the pen.
            pen.DashStyle = DashStyle.Dash;
        }

        private Pen Pen
        {
            get
            {
                // The colour is reassigned only when cby has changed, so the shared pen always
                // carries the current entity colour.
                if (pen.Color != cby)
                    pen.Color = cby;
                return pen;
            }
        }

        private Brush Brush
        {
            get
            {
                // The brush follows the same lazy colour sync as Pen.
                if (brush.Color != cby)
                    brush.Color = cby;
                return brush;
            }
        }

        /// <summary>
        /// Splits the flat points array into consecutive runs whose lengths come from counts and
        /// adds each run as its own figure; for example, 7 points with counts {3, 4} give figures
        /// from indices 0–2 and 3–6.
        /// </summary>
        private static GraphicsPath Path(Point[] points, int[] counts, bool closed)
        {
            // Alternate fill makes figures nested inside others act as holes.
            GraphicsPath path = new GraphicsPath(FillMode.Alternate);
            int k = 0;
            foreach (int n in counts)
            {
                // A run of one point, or one that would read past the end of the array, is
                // skipped, but its length still advances k so that later runs stay aligned.
                if (n > 1 && k + n <= points.Length)
                {
                    Point[] part = new Point[n];
                    Array.Copy(points, k, part, 0, n);
                    path.StartFigure();
                    path.AddLines(part);
                    if (closed)
                        path.CloseFigure();
                }
                k += n;
            }
            return path;
        }

        #region primitives
        /// <summary>
        /// Draws a polyline; a single point is filled as a 1x1 square because drawing lines needs
        /// at least two points.
        /// </summary>
        public override void DrawPolyline(Point[] points, bool closed)
        {
            if (points.Length == 1)
                caf.FillRectangle(Brush, points[0].X, points[0].Y, 1, 1);
            else if (closed)
                caf.DrawPolygon(Pen, points);
            else if (points.Length > 1)
                caf.DrawLines(Pen, points);
        }

        public override void DrawPolyPolyLine(Point[] intPoints, int[] counts, bool allClosed)
        {
            // All runs go into one path, so they are stroked in a single call.
            using (GraphicsPath path = Path(intPoints, counts, allClosed))
                caf.DrawPath(Pen, path);
        }

        public override void FillPolyPolyLine(Point[] intPoints, int[] counts)
        {
            // The figures are closed for filling, and overlapping runs cancel out under Alternate
            // mode.
            using (GraphicsPath path = Path(intPoints, counts, true))
                caf.FillPath(Brush, path);
        }

        public override void FillPolyline(Point[] points)
        {
            // Fewer than three points enclose no area, so they are stroked as a line or a point
            // instead.
            if (points.Length > 2)
                caf.FillPolygon(Brush, points);
            else
                DrawPolyline(points, false);
        }

        public override void DrawLine(Point p1, Point p2)
        {
            caf.DrawLine(Pen, p1, p2);
        }

        /// <summary>
        /// Изображение в параллелограмм: прозрачный цвет и режим вывода (черно-белый и серый - в оттенках серого)
        /// </summary>
        public override void DrawImage(Image image, Point[] points, bool transparent, Color transparentColor)
        {
            using (ImageAttributes attributes = new ImageAttributes())
            {
                // Using the same low and high colour in SetColorKey makes exactly that colour
                // transparent.
                if (transparent)
                    attributes.SetColorKey(transparentColor, transparentColor);
                if (cbi.DrawMode != CADDrawMode.Normal)
                {
                    // With these luma weights each output channel becomes 0.299R + 0.587G +
                    // 0.114B; for example, pure red (255, 0, 0) becomes about (76, 76, 76), and
                    // alpha passes through unchanged.
                    float r = 0.299f, g = 0.587f, b = 0.114f;
                    attributes.SetColorMatrix(new ColorMatrix(new float[][] { new float[] { r, r, r, 0, 0 }, new float[] { g, g, g, 0, 0 },
                        new float[] { b, b, b, 0, 0 }, new float[] { 0, 0, 0, 1, 0 }, new float[] { 0, 0, 0, 0, 1 } }));
                }
                // The whole image is mapped onto the parallelogram given by the three device
                // points.
                caf.DrawImage(image, points, new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel, attributes);
            }
        }

        /// <summary>
        /// Градиент от цвета объекта к второму цвету: линейный под углом градиента или от центра (сферические)
        /// </summary>
        protected override void DrawGradient(CADGradientPolygon polygon, object[] arr)
        {
            // arr holds the flattened points at index 0 and the run counts at index 1, in the form
            // Path expects.
            using (GraphicsPath path = Path((Point[])arr[0], (int[])arr[1], true))
            {
                RectangleF bounds = path.GetBounds();
                // Paths under one device unit wide or tall are passed to the base implementation,
                // so no gradient brush is built over a degenerate rectangle.
                if (bounds.Width < 1 || bounds.Height < 1)
                {
                    base.DrawGradient(polygon, arr);
                    return;
                }
                // A missing second colour defaults to white and goes through DeviceColor like the
                // others.
                Color second = DeviceColor(polygon.GradientColor.IsEmpty ? Color.White : polygon.GradientColor);
                CADGradientType kind = polygon.ParseGradientType();
                bool inverse = kind == CADGradientType.gtInvCylinder || kind == CADGradientType.gtInvSpherical
                    || kind == CADGradientType.gtInvHemiSpherical || kind == CADGradientType.gtInvCurved;
                // Inverse kinds swap the ends; for example, gtInvSpherical puts the second colour
                // at the centre and cby at the edge.
                Color c1 = inverse ? second : cby, c2 = inverse ? cby : second;
                // The four spherical kinds fill radially from the path's centre outward; every
                // other kind, including gtNone, gtCurved and gtOther, uses a linear brush at the
                // negated GradientValue angle.
                if (kind == CADGradientType.gtSpherical || kind == CADGradientType.gtInvSpherical
                    || kind == CADGradientType.gtHemiSpherical || kind == CADGradientType.gtInvHemiSpherical)
                {
                    using (PathGradientBrush fill = new PathGradientBrush(path))
                    {
                        fill.CenterColor = c1;
                        fill.SurroundColors = new Color[] { c2 };
                        caf.FillPath(fill, path);
                    }
                }
                else
                    using (LinearGradientBrush fill = new LinearGradientBrush(bounds, c1, c2, -(float)polygon.GradientValue))
                    {
                        // With a triangular blend at 0.5, cylinder kinds run from c1 at both edges
                        // to c2 in the middle.
                        if (kind == CADGradientType.gtCylinder || kind == CADGradientType.gtInvCylinder)
                            fill.SetBlendTriangularShape(0.5f);
                        caf.FillPath(fill, path);
                    }
            }
        }

        /// <summary>
        /// Контуры символов в дробных координатах устройства (сглаживание - по настройке TTFSmoothing)
        /// </summary>
        protected override void DrawTTFText(CADText vSender, TTFSmoothing smoothing)
        {
            string s = vSender.UniSymbols;
            // Nothing is drawn when UniSymbols is null or empty.
            if (string.IsNullOrEmpty(s))
                return;
            CADCollection<CADCollection<DPoint>> list = new CADCollection<CADCollection<DPoint>>();
            // The outlines come back transformed by the glyph transform combined with cbw.matrix,
            // so list holds device coordinates.
            TextGlyphContainer.containerOfTextGlyphs[vSender.FontNameRaw, vSender.TextStyle].GetPolyPolyline(s, vSender.GlyphTransform * cbw.matrix, list);
            // The current smoothing is saved and restored after the fill, so the setting applies
            // only to this text.
            SmoothingMode mode = caf.SmoothingMode;
            // Standard keeps the painter's antialiasing, None turns it off, and any other value
            // forces it on.
            if (smoothing != TTFSmoothing.Standard)
                caf.SmoothingMode = smoothing == TTFSmoothing.None ? SmoothingMode.None : SmoothingMode.AntiAlias;
            using (GraphicsPath path = new GraphicsPath(FillMode.Alternate))
            {
                foreach (CADCollection<DPoint> poly in list)
                {
                    // Float points keep the sub-pixel precision that small glyphs need, unlike the
                    // integer points the other primitives use.
                    PointF[] pts = new PointF[poly.Count];
                    for (int i = 0; i < pts.Length; i++)
                        pts[i] = new PointF((float)poly[i].X, (float)poly[i].Y);
                    // All contours share one Alternate-mode path, so inner contours are cut out of
                    // the outer ones.
                    path.AddPolygon(pts);
                }
                caf.FillPath(Brush, path);
            }
            caf.SmoothingMode = mode;
        }

        /// <summary>
        /// Внедренный объект OLE: его метафайл (если он получен) в рамке
        /// </summary>
        protected override void DrawOle2Frame(object sender)
        {
            CADOLE2Frame ole = (CADOLE2Frame)sender;
            // Without a metafile the base implementation handles the frame.
            if (ole.metafile == null)
            {
                base.DrawOle2Frame(sender);
                return;
            }
            // Both corners are mapped and then normalised with Min and Max; for example, corners
            // (10, 90) and (50, 20) give left 10, top 20, right 50 and bottom 90.
            Point a = GetPoint(ole.Point), c = GetPoint(ole.Point1);
            caf.DrawImage(ole.metafile, Rectangle.FromLTRB(Math.Min(a.X, c.X), Math.Min(a.Y, c.Y), Math.Max(a.X, c.X), Math.Max(a.Y, c.Y)));
        }

        protected override object BeginClip(DynamicArray<Point> points)
        {
            // The Region read from Clip is the token that the matching EndClip puts back.
            Region saved = caf.Clip;
            // Two points or fewer leave the clip unchanged, but the saved region is still returned
            // so that EndClip stays paired.
            if (points.Length > 2)
                using (GraphicsPath path = new GraphicsPath())
                {
                    path.AddPolygon(points.GetBuffer());
                    // Intersect narrows the existing clip, so nested clips shrink step by step.
                    caf.SetClip(path, CombineMode.Intersect);
                }
            return saved;
        }

        protected override void EndClip(object sender)
        {
            // The clip saved by BeginClip is restored and the saved Region is then disposed, so
            // each token can be passed to EndClip only once.
            Region saved = sender as Region;
            if (saved != null)
            {
                caf.Clip = saved;
                saved.Dispose();
            }
        }

        internal override void SetClipRectangle(DRect rect, RectangleF clipRect)
        {
            base.SetClipRectangle(rect, clipRect);
            // caf may be null before the first Draw; in that case only the base state is updated.
            if (caf != null)
                caf.SetClip(clipRect);
        }
        #endregion

        #region pictures
        /// <summary>
        /// Изображение части чертежа area (пустая или BadRect - весь интерфейс) размером size
        /// (пустой - размер части в текущей матрице отрисовки); матрица отрисовки не меняется
        /// </summary>
        internal Bitmap GetBitmap(DRect area, Rectangle size, PixelFormat format)
        {
            // Area fills in a missing area and size; the matrix is changed only inside DrawArea.
            area = Area(area, ref size);
            // Drawing is always done in 32bpp ARGB, and Max(1, ...) keeps both sides at least one
            // pixel.
            Bitmap bmp = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height), PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bmp))
                DrawArea(g, area, new RectangleF(0, 0, bmp.Width, bmp.Height));
            // DontCare and Undefined mean no conversion is needed, so the ARGB bitmap is returned
            // as it is.
            if (format == PixelFormat.Format32bppArgb || format == PixelFormat.DontCare || format == PixelFormat.Undefined)
                return bmp;
            // Any other format is produced by Clone with conversion, and the intermediate bitmap
            // is then disposed.
            Bitmap res = bmp.Clone(new Rectangle(0, 0, bmp.Width, bmp.Height), format);
            bmp.Dispose();
            return res;
        }

        /// <summary>
        /// Записывает метафайл EMF с частью чертежа area размером size
        /// </summary>
        internal void WriteMetafile(string name, DRect area, Rectangle size, bool callGetExtents)
        {
            area = Area(area, ref size);
            // A 1x1 bitmap supplies the reference device context that the Metafile constructor
            // requires.
            using (Bitmap reference = new Bitmap(1, 1))
            using (Graphics rg = Graphics.FromImage(reference))
            {
                IntPtr hdc = rg.GetHdc();
                try
                {
                    // The frame is measured in pixels of size; when callGetExtents is true, the
                    // metafile Graphics' visible bounds become the target rectangle instead of
                    // size.
                    using (Metafile mf = new Metafile(name, hdc, new RectangleF(0, 0, size.Width, size.Height), MetafileFrameUnit.Pixel, EmfType.EmfPlusDual))
                    using (Graphics g = Graphics.FromImage(mf))
                        DrawArea(g, area, callGetExtents ? g.VisibleClipBounds : new RectangleF(0, 0, size.Width, size.Height));
                }
                finally
                {
                    // The hdc is released even if drawing fails, because rg cannot be used while
                    // the handle is held.
                    rg.ReleaseHdc(hdc);
                }
            }
        }

        /// <summary>
        /// Часть чертежа (пустая - весь интерфейс); пустой size - ее размер в матрице отрисовки (или в единицах чертежа)
        /// </summary>
        private DRect Area(DRect area, ref Rectangle size)
        {
            // A bad area, or one with both sides zero, means the whole drawing extents.
            if (DRect.IsBadRect(area) || area.Width == 0 && area.Height == 0)
                area = cbo.Extents;
            if (size.Width <= 0 || size.Height <= 0)
            {
                // A missing size becomes the area's box under DrawMatrix, or in drawing units when
                // the matrix is zero; for example, a 100x50 area at scale 2 gives 200x100, and
                // 10.2 x 0.3 rounds up to 11 x 1.
                DRect s = DRect.GetRealBox(area, DrawMatrix.IsZero() ? CADMatrix.Identity : DrawMatrix);
                size = new Rectangle(0, 0, Math.Max(1, (int)Math.Ceiling(s.Width)), Math.Max(1, (int)Math.Ceiling(s.Height)));
            }
            return area;
        }

        private void DrawArea(Graphics g, DRect area, RectangleF rect)
        {
            // The matrix and ccb are restored in finally, so the caller's view is unchanged after
            // offscreen rendering.
            CADMatrix keep = cbw.matrix;
            DRect keepBox = ccb;
            try
            {
                // Drawing happens only when Fit succeeds; the empty Rect then makes Draw keep the
                // fitted matrix.
                if (Fit(area, Inner(rect), ref cbw.matrix))
                    Draw(g, RectangleF.Empty, null);
            }
            finally
            {
                cbw.matrix = keep;
                ccb = keepBox;
            }
        }
        #endregion

        public override void Dispose()
        {
            // The pen and brush belong to this painter; caf is cleared but not disposed, since it
            // came from Draw or DrawTarget.
            pen.Dispose();
            brush.Dispose();
            caf = null;
            base.Dispose();
        }
    }
}
