/*
 * Draws drawing entities through a small set of device primitives, generic over the device point
 * type T. A subclass supplies the point arithmetic, CalcPoint and the polyline and fill
 * primitives; every other method is built on them. DrawEnt picks the layout to show, puts the
 * painter's CADIterate (cbw) into converter.Params and walks the entities with DrawEntityProc as
 * the callback. Inserts and viewports change the matrix in that shared object while they are
 * walked. DrawEntityProc filters each entity, sets pen and colour, and DrawPrimitive sends it by
 * type to a helper that maps its points with GetPoint. State kept between calls: cbw, the current
 * colour cby, clipping, and the last polyline's endpoints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using b;

namespace CADImport
{
    /// <summary>
    /// Вывод объектов чертежа через примитивы с точками устройства типа T (ломаные, заливки, изображения, строки).
    /// Объекты обходятся протоколом модели (IterateEntity с матрицей в Converter.Params), каждый примитив
    /// переводится в точки устройства матрицей cbw.matrix.
    /// </summary>
    public abstract class CADPainter<T> : CADPresenter
    {
        /// <summary>
        /// One delegate instance is created and passed to every IterateEntity call, so nested walks
        /// reach the same handler.
        /// </summary>
        private CADEntityProc entityProc;
        /// <summary>
        /// Clip state opened by DrawViewPort; DrawEnt's finally releases it if it is still set
        /// there.
        /// </summary>
        private object clipRestore;
        /// <summary>
        /// First and last device points of the most recent polyline, read by CloseFigure.
        /// </summary>
        private T figureFirst, figureLast;
        /// <summary>Конвертер, объекты которого выводятся (конвертер чертежа или добавленного чертежа)</summary>
        private CADConverter drawConverter;

        protected CADPainter()
        {
            entityProc = DrawEntityProc;
        }

        #region primitives of the device
        public abstract void DrawPolyline(T[] points, bool closed);

        public abstract void DrawPolyPolyLine(T[] intPoints, int[] counts, bool allClosed);

        public abstract void FillPolyPolyLine(T[] intPoints, int[] counts);

        /// <summary>
        /// The whole array counts as one loop, e.g. 4 points become counts {4}.
        /// </summary>
        public virtual void FillPolyline(T[] points)
        {
            FillPolyPolyLine(points, new int[] { points.Length });
        }

        public virtual void DrawLine(T p1, T p2)
        {
            DrawPolyline(new T[] { p1, p2 }, false);
        }

        /// <summary>
        /// Замыкает последнюю выведенную ломаную отрезком от ее конца к началу
        /// </summary>
        public virtual void CloseFigure()
        {
            // If the figure already ends where it began, no zero-length closing segment is drawn.
            if (!IsEqual_T(figureFirst, figureLast))
                DrawLine(figureLast, figureFirst);
        }

        /// <summary>
        /// Выводит изображение в параллелограмм points (левый верхний, правый верхний, левый нижний углы);
        /// по умолчанию - его рамку
        /// </summary>
        public virtual void DrawImage(Image image, T[] points, bool transparent, Color transparentColor)
        {
            // Fourth corner of the parallelogram = points[1] + (points[2] - points[0]); for
            // example (0,0), (10,0), (0,5) give (10,5). The outline then goes corner 0, 1, fourth,
            // 2 and back to 0.
            T last = Add_T(points[1], Sub_T(points[2], points[0]));
            DrawPolyline(new T[] { points[0], points[1], last, points[2], points[0] }, false);
        }

        /// <summary>
        /// Выводит строку шрифтом font (размер - в единицах устройства) от точки point (базовая линия)
        /// контурами символов TrueType
        /// </summary>
        public virtual void DrawString(string text, Font font, int color, T point, CADTextHorizontalAlign align)
        {
            // Glyph outlines are looked up by font name and style; metrics.after, filled by this
            // call, is used below as the text's advance width in glyph units.
            GlyphRenderer glyphs = TextGlyphContainer.containerOfTextGlyphs[font.Name, font.Style];
            FontParams metrics = default(FontParams);
            glyphs.edo(text, CADMatrix.Identity, ref metrics);
            // k turns glyph units into device units: pixel fonts use Size, other units use points
            // at 96 dpi. A 12 pt font is 16 device units, divided by EmSize.
            double k = (font.Unit == GraphicsUnit.Pixel ? font.Size : font.SizeInPoints * 96f / 72f) / GlyphRenderer.EmSize;
            // The text shifts left by align's numeric value times half the width: 0 keeps the
            // start at point, 1 centres it, 2 ends it at point.
            double dx = -metrics.after * k * (int)align / 2.0;
            CADCollection<CADCollection<DPoint>> list = new CADCollection<CADCollection<DPoint>>();
            double[] m = cbw.matrix.Data;
            // The test is the sign of the determinant of the upper-left 2×2 part of the device
            // matrix.
            double ky = m[0] * m[5] - m[1] * m[4] > 0.0 ? k : -k; // glyphs upright whichever way the device's Y axis goes
            glyphs.GetPolyPolyline(text, new CADMatrix(new DPoint(k, ky, 1.0), new DPoint(dx, 0.0, 0.0)), list);
            List<T> pts = new List<T>();
            List<int> counts = new List<int>();
            foreach (CADCollection<DPoint> poly in list)
            {
                foreach (DPoint p in poly)
                    pts.Add(Add_T(point, ConvertTo_T(p)));
                counts.Add(poly.Count);
            }
            // The text colour replaces cby only for this fill, and the previous colour is put back
            // afterwards.
            Color old = cby;
            cby = Color.FromArgb(color);
            if (pts.Count > 0)
                FillPolyPolyLine(pts.ToArray(), counts.ToArray());
            cby = old;
        }

        protected abstract T CalcPoint(DPoint point, CADMatrix matrix);

        protected virtual T GetAdditionalPoint(T point)
        {
            return point;
        }

        /// <summary>
        /// Точка устройства для точки чертежа (с текущей матрицей обхода)
        /// </summary>
        public T GetPoint(DPoint point)
        {
            // The point goes through the current walk matrix, then through the GetAdditionalPoint
            // hook, which returns it unchanged in this class.
            return GetAdditionalPoint(CalcPoint(point, cbw.matrix));
        }

        public abstract T Add_T(T p1, T p2);

        public abstract T Sub_T(T p1, T p2);

        public abstract bool IsEqual_T(T p1, T p2);

        /// <summary>
        /// Точка устройства из координат устройства
        /// </summary>
        public abstract T ConvertTo_T(DPoint p);

        /// <summary>
        /// Ограничивает вывод многоугольником points; возвращает то, что нужно для EndClip (null - не ограничено)
        /// </summary>
        protected virtual object BeginClip(DynamicArray<T> points)
        {
            // Returning null means no clip was set, and callers such as DrawImage then skip
            // EndClip.
            return null;
        }

        protected virtual void EndClip(object sender)
        {
        }

        /// <summary>
        /// Снимает все ограничения вывода, возвращаясь к состоянию restore
        /// </summary>
        protected virtual void DisableClip(object restore)
        {
            EndClip(restore);
        }

        protected virtual void Edge(DPoint F1, DPoint F2)
        {
            DrawLine(GetPoint(F1), GetPoint(F2));
        }

        /// <summary>
        /// Добавляет в indexList (DynamicArray&lt;int&gt;) видимое ребро грани сети (индексы с 1, отрицательный - невидимое)
        /// </summary>
        protected virtual void AddEdge(int first, int last, int maxIndex, object indexList)
        {
            // Indices are 1-based. An edge is added only when first is positive and both ends are
            // within maxIndex; the sign of last is dropped. So (2, -3) adds 0-based 1 and 2, and
            // (-2, 3) adds nothing.
            DynamicArray<int> list = indexList as DynamicArray<int>;
            if (list != null && first > 0 && last != 0 && first <= maxIndex && Math.Abs(last) <= maxIndex)
            {
                list.Add(first - 1);
                list.Add(Math.Abs(last) - 1);
            }
        }

        /// <summary>
        /// Заливает области с границами points/counts (triangles - разбиение на треугольники, если есть)
        /// </summary>
        internal virtual void DrawTriangles(DynamicArray<T> points, DynamicArray<int> counts, DynamicArray<T> triangles)
        {
            // The base version ignores triangles and fills the loops through cde.
            cde(points, counts, triangles);
        }

        internal void cde(DynamicArray<T> points, DynamicArray<int> counts, DynamicArray<T> triangles)
        {
            // Nothing is sent to the device for an empty point list.
            if (points.Length > 0)
                FillPolyPolyLine(points.GetBuffer(), counts.GetBuffer());
        }

        protected virtual void DrawAxis(string AName, DPoint AAxis, T PtCntr, Graphics graph, Pen aPen, Brush aBrush)
        {
            // The axis and its label are drawn in the pen's colour; cby is put back afterwards.
            Color old = cby;
            cby = aPen.Color;
            T end = Add_T(PtCntr, ConvertTo_T(AAxis));
            DrawLine(PtCntr, end);
            // The label is 12 device units high and starts at the tip of the axis.
            using (Font font = new Font("Arial", 12f, GraphicsUnit.Pixel))
                DrawString(AName, font, aPen.Color.ToArgb(), end, CADTextHorizontalAlign.Left);
            cby = old;
        }
        #endregion

        #region drawing
        /// <summary>
        /// Параметры, действующие на время вывода: цвета по умолчанию и фона, масштабы матрицы
        /// </summary>
        internal void SetSpecialparameters()
        {
            // Default and background colours for the whole pass: the background comes from the
            // image (cbo) when there is one, otherwise from the drawing settings (cbi).
            curColor = Color.FromArgb(cbi.DefaultColor);
            bgColor = Color.FromArgb(cbo != null ? cbo.BckColor : cbi.BackgroundColor);
            CADConst.DoScale2D(ref cbw);
            selectedStyle = false;
        }

        protected virtual void BeforeDraw(DRect rect)
        {
            // The background is filled only when the settings ask for it.
            if (cbi.IsShowBackground)
                DrawBackground(bgColor.ToArgb(), rect);
        }

        protected virtual void AfterDraw(DRect rect)
        {
            // The axes are drawn after the entities, so they sit on top.
            cdh(rect);
        }

        /// <summary>
        /// Закрашивает выводимую область цветом фона
        /// </summary>
        protected virtual void DrawBackground(int backColor, DRect rect)
        {
            // The viewport rectangle is preferred; rect is used only when the viewport is not
            // valid. Its corners are already device coordinates, so they go straight to
            // ConvertTo_T.
            DRect r = DRect.IsBadRect(viewportRect) ? rect : viewportRect;
            Color old = cby;
            cby = Color.FromArgb(backColor);
            FillPolyline(new T[] { ConvertTo_T(new DPoint(r.left, r.bottom, 0)), ConvertTo_T(new DPoint(r.right, r.bottom, 0)),
                ConvertTo_T(new DPoint(r.right, r.top, 0)), ConvertTo_T(new DPoint(r.left, r.top, 0)) });
            cby = old;
        }

        /// <summary>
        /// Оси X, Y, Z вида в левом нижнем углу области вывода (если включены)
        /// </summary>
        internal void cdh(DRect rect)
        {
            // Nothing is drawn when axes are switched off or there is no valid viewport.
            if (!cbi.IsDraw3DAxes || DRect.IsBadRect(viewportRect))
                return;
            DPoint ax = DirectionalAxis;
            // The origin sits 40 units in from the left and 40 units from the top or bottom edge,
            // depending on the sign of DirectionalAxis.Y; each axis is 30 units long, with the
            // same signs applied.
            T center = ConvertTo_T(new DPoint(viewportRect.left + 40, ax.Y < 0 ? viewportRect.top - 40 : viewportRect.bottom + 40, 0));
            string[] names = { "X", "Y", "Z" };
            Color[] colors = { Color.Red, Color.Green, Color.Blue };
            for (int i = 0; i < 3; i++)
            {
                DPoint v = RotMatrix[i * 4];
                using (Pen pen = new Pen(colors[i]))
                using (Brush brush = new SolidBrush(colors[i]))
                    DrawAxis(names[i], new DPoint(v.X * 30 * ax.X, v.Y * 30 * ax.Y, 0), center, null, pen, brush);
            }
        }

        /// <summary>
        /// Выводит объекты текущего интерфейса; незарегистрированная библиотека выводит поверх текст watermark
        /// </summary>
        protected void DrawEnt(string watermark)
        {
            // A layout that holds an added CADImage is drawn from that image's current layout and
            // converter; with no converter or layout, nothing is drawn.
            CADLayout layout = cbo == null ? null : cbo.CurrentLayout;
            CADImage added = layout == null ? null : layout.ImageObject as CADImage;
            if (added != null)
                layout = added.CurrentLayout;
            CADConverter conv = added != null ? added.Converter : cbo == null ? null : cbo.Converter;
            if (conv == null || layout == null)
                return;
            drawConverter = conv;
            // The converter's own Params and extentsRect are saved so that the finally block can
            // restore them after the walk.
            CADIterate own = cbw, saved = conv.Params;
            CADMatrix top = cbw.matrix;
            DRect savedRect = conv.extentsRect;
            // While drawing, the converter walks with the painter's cbw, so matrix changes by
            // inserts and viewports appear in cbw.
            conv.Params = cbw;
            cbw.insert = null;
            cbw.convertor = conv;
            cbw.ViewPort = (Rectangle)viewportRect;
            conv.extentsRect = viewportRect;
            try
            {
                if (layout.LayoutBlock != null)
                    DrawEntities(conv, layout.LayoutBlock.Entities);
            }
            finally
            {
                // Any clip still recorded is released, and matrix, insert and viewport-frozen
                // layers are reset, even if drawing threw.
                if (clipRestore != null)
                    DisableClip(clipRestore);
                clipRestore = null;
                cbw = own;
                cbw.matrix = top;
                cbw.insert = null;
                frozenInViewport = null;
                conv.Params = saved;
                conv.extentsRect = savedRect;
            }
            // The watermark is drawn only when the library is not registered, a watermark text is
            // given and the viewport is valid.
            if (!Protection.Registered && !string.IsNullOrEmpty(watermark) && !DRect.IsBadRect(viewportRect))
            {
                // Height = max(12, min(width/24, height/10)); a 1200×600 viewport gives min(50,
                // 60) = 50.
                float h = (float)Math.Max(12.0, Math.Min(viewportRect.Width / 24.0, viewportRect.Height / 10.0));
                DPoint ax = DirectionalAxis;
                // Centred horizontally, 0.6 of its height from the bottom or top edge, in
                // half-transparent grey.
                DPoint p = new DPoint(viewportRect.Center.X, ax.Y < 0 ? viewportRect.top - h * 0.6 : viewportRect.bottom + h * 0.6, 0);
                using (Font font = new Font("Arial", h, GraphicsUnit.Pixel))
                    DrawString(watermark, font, Color.FromArgb(160, 128, 128, 128).ToArgb(), ConvertTo_T(p), CADTextHorizontalAlign.Center);
            }
        }

        /// <summary>
        /// Выводит объекты списка верхнего уровня: скрытые (слой выключен, заморожен), тексты и размеры,
        /// если они скрыты, пропускаются целиком
        /// </summary>
        private void DrawEntities(CADConverter conv, CADEntityCollection list)
        {
            // The loop stops as soon as the converter's sortedFlag is set.
            for (int i = 0; i < list.Count && !conv.sortedFlag; i++)
            {
                CADEntity e = list[i];
                // At the top level, hidden text also covers CADMText, and a hidden dimension is
                // tested on the entity itself; DrawEntityProc tests nested entities differently.
                if (!CheckEntityByLayer(e, null, false) || !cbi.TextVisible && (e is CADText || e is CADMText)
                    || !cbi.DimensionsVisible && e is CADDimension)
                    continue;
                e.IterateEntity(conv, entityProc, null);
            }
        }

        /// <summary>
        /// Выводит один объект (с вложенными) текущей матрицей отрисовки на graph
        /// </summary>
        protected virtual void DrawEntity(CADEntity Ent, Graphics graph)
        {
            // Always uses the image's own converter, not the converter of an added drawing.
            CADConverter conv = drawConverter = cbo.Converter;
            CADIterate saved = conv.Params, own = cbw;
            conv.Params = cbw;
            try
            {
                // No finishProc is passed, so only the entity callback runs.
                Ent.IterateEntity(conv, entityProc, null);
            }
            finally
            {
                cbw = own;
                conv.Params = saved;
            }
        }

        /// <summary>
        /// Обработчик обхода: примитив с текущими параметрами обхода conv.Params
        /// </summary>
        private void DrawEntityProc(CADEntity e)
        {
            CADConverter conv = drawConverter;
            // cbw is reloaded on every call, so GetPoint uses the matrix and insert that the
            // enclosing insert or viewport has just set.
            cbw = conv.Params;
            // Inside blocks, only CADText is hidden with text, and dimension parts are hidden
            // through the enclosing insert being a CADDimension.
            if (!CheckEntityByLayer(e, cbw.insert, false) || !cbi.TextVisible && e is CADText
                || !cbi.DimensionsVisible && cbw.insert is CADDimension)
                return;
            // Groups and proxies are not drawn themselves; their members are walked one by one
            // with the same callback.
            if (e is CADGroup)
            {
                e.Iterate(conv, entityProc, null);
                return;
            }
            if (e is CADProxy)
            {
                for (int i = 0; i < e.Count; i++)
                    e.Entities[i].IterateEntity(conv, entityProc, null);
                return;
            }
            // Entities whose device box falls outside the viewport are culled.
            if (IsInViewVolume(e) == CADViewMode.NoDraw)
                return;
            // The current entity is recorded before pen and style are set for it.
            cbx = e;
            ApplyPen(e);
            if (e.Selected)
                SetSelectedStyle(e);
            DrawPrimitive(e);
        }

        /// <summary>
        /// Выводится ли объект: его границы на устройстве пересекают выводимую область
        /// </summary>
        protected virtual CADViewMode IsInViewVolume(CADEntity Ent)
        {
            DRect box = Ent.Box;
            // An invalid box or viewport cannot be tested, so the entity is drawn.
            if (DRect.IsBadRect(box) || DRect.IsBadRect(viewportRect))
                return CADViewMode.Draw;
            // Intersect returning -1 is the no-overlap case.
            return DRect.GetRealBox(box, cbw.matrix).Intersect(viewportRect) == -1 ? CADViewMode.NoDraw : CADViewMode.Draw;
        }

        /// <summary>
        /// Цвет и толщина линий объекта
        /// </summary>
        protected virtual void ApplyPen(CADEntity sender)
        {
            // selectedStyle is cleared for every entity; DrawEntityProc sets it again only for
            // selected ones.
            cby = EntityColor(sender);
            selectedStyle = false;
            double w = cbi.IsShowLineWeight ? EntityLineWeight(sender) : 0.0;
            // A positive lineweight is scaled one of two ways depending on cbo.a(): multiplied by
            // cbo.ahv(), or converted by MMToPixelX and LineWeightScale. Otherwise NullWidth is
            // used.
            if (w > 0.0 && cbo != null)
                CurrentDrawingWidth = (float)(cbo.a() ? w * cbo.ahv() : w / cbo.MMToPixelX * cbi.LineWeightScale);
            else
                CurrentDrawingWidth = cbi.NullWidth;
        }

        /// <summary>
        /// Выделенный объект выводится штриховой линией
        /// </summary>
        protected virtual void SetSelectedStyle(CADEntity sender)
        {
            selectedStyle = true;
        }

        private void DrawPrimitive(CADEntity e)
        {
            // The first matching branch wins, so a type tested earlier takes priority over any
            // base class tested later, and CADPenLine is the last fallback.
            if (e is CADImageEnt)
                DrawImage(e);
            else if (e is CADWipeout)
                FillPoints(((CADWipeout)e).BoundaryPoints(), bgColor);
            else if (e is CADText)
            {
                CADText text = (CADText)e;
                if (text.UsesShxFont)
                    DrawSHXText(text);
                else
                    DrawTTFText(text, cbi.TTFSmoothing);
            }
            else if (e is CADOLE2Frame)
                DrawOle2Frame(e);
            else if (e is CADViewPort)
                DrawViewPort((CADViewPort)e);
            else if (e is CADSpline)
            {
                DrawSpline(e);
                CADLeader leader = e as CADLeader;
                // A leader with an arrowhead also walks its insert, drawing the arrow block with
                // the walk's matrix.
                if (leader != null && leader.Arrowhead && leader.Insert.Block != null)
                    leader.Insert.IterateEntity(drawConverter, entityProc, null);
            }
            else if (e is CADPolylineBase)
                DrawPolyLine(e);
            else if (e is CAD3dFace)
            {
                DPoint[] c = ((CAD3dFace)e).Corners();
                // Bit i of flags hides the edge from corner i to corner i+1 (mod 4); flags 5 hides
                // edges 0 and 2 and draws 1 and 3.
                for (int i = 0; i < 4; i++)
                    if ((e.flags & (1 << i)) == 0)
                        Edge(c[i], c[(i + 1) % 4]);
            }
            else if (e is CADSolid)
            {
                // A solid is filled in the current colour; with a thickness, its outline and
                // raised copy are drawn as well.
                FillPoints(((CADSolid)e).Corners(), cby);
                if (((CADSolid)e).ZThick != 0f)
                    DrawPenPoints((CADPenLine)e, true);
            }
            else if (e is CADRay)
                DrawRay((CADRay)e);
            else if (e is CADLine)
                DrawPenPoints((CADLine)e, false);
            else if (e is CADPoint)
            {
                CADCollection<DPoint> p = new CADCollection<DPoint>();
                p.Add(((CADPoint)e).Point);
                // The point style is read from the drawing header.
                DrawPoints(p, (PointMark)drawConverter.HeadStruct.PointDisplayMode);
            }
            else if (e is CADPolyPolygon)
                DrawPolyPolygon((CADPolyPolygon)e);
            else if (e is FlatEntity)
                DrawFlat((FlatEntity)e);
            else if (e is CADPenLine)
                DrawPenPoints((CADPenLine)e, false);
        }

        #region kinds of entities
        /// <summary>
        /// Consecutive points that land on the same device point are merged, so a tiny segment
        /// collapses; empty input gives an empty array.
        /// </summary>
        private T[] ToDevice(IList<DPoint> points)
        {
            List<T> res = new List<T>(points.Count);
            foreach (DPoint p in points)
            {
                T t = GetPoint(p);
                if (res.Count == 0 || !IsEqual_T(res[res.Count - 1], t))
                    res.Add(t);
            }
            return res.ToArray();
        }

        private void Polyline(IList<DPoint> points, bool closed)
        {
            T[] pts = ToDevice(points);
            if (pts.Length == 0)
                return;
            // The polyline is always drawn open; closing is left to CloseFigure, which uses the
            // endpoints stored next.
            DrawPolyline(pts, false);
            figureFirst = pts[0];
            figureLast = pts[pts.Length - 1];
            // Two points are never closed, which would only double the segment back.
            if (closed && pts.Length > 2)
                CloseFigure();
        }

        /// <summary>
        /// Выводит отрезки, заданные парами точек
        /// </summary>
        private void Pairs(IList<DPoint> points)
        {
            // A trailing odd point is ignored; 5 points give 2 segments.
            int n = points.Count / 2;
            if (n == 0)
                return;
            T[] pts = new T[n * 2];
            int[] counts = new int[n];
            for (int i = 0; i < n * 2; i++)
                pts[i] = GetPoint(points[i]);
            for (int i = 0; i < n; i++)
                counts[i] = 2;
            DrawPolyPolyLine(pts, counts, false);
        }

        /// <summary>
        /// Заливает многоугольники loops (правило чет-нечет)
        /// </summary>
        private void Fill<P>(IList<P> loops, Func<P, IList<DPoint>> points)
        {
            DynamicArray<T> pts = new DynamicArray<T>();
            DynamicArray<int> counts = new DynamicArray<int>();
            foreach (P loop in loops)
            {
                T[] dev = ToDevice(points(loop));
                // Loops with fewer than two device points are skipped; every remaining loop goes
                // to the device in one call.
                if (dev.Length < 2)
                    continue;
                pts.AddRange(dev);
                counts.Add(dev.Length);
            }
            DrawTriangles(pts, counts, null);
        }

        private void FillPoints(IList<DPoint> points, Color color)
        {
            T[] pts = ToDevice(points);
            // Fewer than two device points are not filled.
            if (pts.Length < 2)
                return;
            Color old = cby;
            cby = color;
            FillPolyline(pts);
            cby = old;
        }

        private static IList<DPoint> Points2D(CADCollection<CAD2DPoint> loop)
        {
            DPoint[] res = new DPoint[loop.Count];
            for (int i = 0; i < res.Length; i++)
                res[i] = (DPoint)loop[i];
            return res;
        }

        /// <summary>
        /// Линии объекта с учетом типа линии: сплошные - ломаная, штриховые - пары точек; с высотой (ZThick) -
        /// еще верхний контур и вертикальные ребра
        /// </summary>
        private void DrawPenPoints(CADPenLine e, bool closed)
        {
            // Nothing is drawn for a null entity or an invisible linetype.
            if (e == null || e.Lines.Invisible)
                return;
            CADCollection<DPoint> pts = e.DottedSingPoints;
            // DottedSingPoints is read as pairs of segment ends unless the linetype is solid, in
            // which case it is one path.
            bool pairs = !e.Lines.IsSolid();
            // Polylines with no pattern points fall back to their own vertices as one solid path.
            if ((pts == null || pts.Count == 0) && e is CADPolylineBase)
            {
                pts = ((CADPolylineBase)e).PolyPoints;
                pairs = false;
            }
            if (pts == null || pts.Count == 0)
                return;
            if (pairs)
                Pairs(pts);
            else
                Polyline(pts, closed);
            // For a thickness, the raised outline uses the same pairs-or-path form, and the
            // vertical edges join each point to its raised copy.
            if (e.ZThick == 0f)
                return;
            CADCollection<DPoint> up = new CADCollection<DPoint>(pts.Count), edges = new CADCollection<DPoint>(pts.Count * 2);
            foreach (DPoint p in pts)
            {
                DPoint q = e.Thick(p);
                up.Add(q);
                edges.Add(p);
                edges.Add(q);
            }
            if (pairs)
                Pairs(up);
            else
                Polyline(up, closed);
            Pairs(edges);
        }

        protected virtual void DrawPolyLine(object sender)
        {
            CADPolylineBase poly = (CADPolylineBase)sender;
            CADPolyLine pl = poly as CADPolyLine;
            // Polyface mesh: four index slots per face, and a zero fourth slot makes a triangle.
            // (1,2,3,0) gives edges 1-2, 2-3 and 3-1, then looked up 0-based.
            if (pl != null && pl.IsPolyFaceMesh && pl.polyFaceIndexList != null)
            {
                DynamicArray<int> edges = new DynamicArray<int>();
                List<int> f = pl.polyFaceIndexList;
                int max = pl.PolyPoints.Count;
                // A trailing group of fewer than four indices is skipped.
                for (int i = 0; i + 3 < f.Count; i += 4)
                {
                    int n = f[i + 3] == 0 ? 3 : 4;
                    for (int j = 0; j < n; j++)
                        AddEdge(f[i + j], f[i + (j + 1) % n], max, edges);
                }
                CADCollection<DPoint> pts = new CADCollection<DPoint>(edges.Length);
                for (int i = 0; i < edges.Length; i++)
                    pts.Add(pl.PolyPoints[edges[i]]);
                Pairs(pts);
            }
            else if (pl != null && pl.IsPolygonMesh)
            {
                // Polygon mesh: M rows of N vertices stored row by row (index i*n+j); rows close
                // with IsMeshNClosed and columns with IsMeshMClosed. With M=2 and N=3, rows are
                // 0-1-2 and 3-4-5, and columns are 0-3, 1-4 and 2-5.
                int m = pl.MeshM, n = pl.MeshN;
                CADCollection<DPoint> line = new CADCollection<DPoint>();
                for (int i = 0; i < m; i++)
                {
                    line.Clear();
                    for (int j = 0; j < n; j++)
                        line.Add(pl.PolyPoints[i * n + j]);
                    // line can be cleared and reused after this call, because Polyline has already
                    // turned it into a device array.
                    Polyline(line, pl.IsMeshNClosed);
                }
                for (int j = 0; j < n; j++)
                {
                    line.Clear();
                    for (int i = 0; i < m; i++)
                        line.Add(pl.PolyPoints[i * n + j]);
                    Polyline(line, pl.IsMeshMClosed);
                }
            }
            else if (pl != null && HasWidth(pl))
                DrawWidePolyline(pl);
            else
                DrawPenPoints(poly, poly.Closed);
        }

        protected virtual void DrawSpline(object sender)
        {
            DrawPolyLine(sender);
        }

        private static bool HasWidth(CADPolyLine pl)
        {
            // Any non-zero global, default or per-vertex width sends the polyline to
            // DrawWidePolyline.
            if (pl.GlobalWidth != 0f || pl.defaultStartWidth != 0f || pl.defaultEndWidth != 0f)
                return true;
            foreach (CADEntity v in pl.Vertexes)
                if (v is CADVertex && (((CADVertex)v).startWidth != 0f || ((CADVertex)v).endWidth != 0f))
                    return true;
            return false;
        }

        /// <summary>
        /// Полилиния с шириной: каждый сегмент (отрезок или дуга по выпуклости) - залитая полоса,
        /// ширина которой меняется от начальной к конечной ширине вершины
        /// </summary>
        private void DrawWidePolyline(CADPolyLine pl)
        {
            CADEntityCollection vs = pl.Vertexes;
            // Arcs are split into max(4, CircleParts/4) steps; CircleParts 64 gives 16.
            int count = vs.Count, parts = Math.Max(4, pl.CircleParts / 4);
            // The polyline's elevation is added only when the first vertex's Z is close to zero.
            double elevation = count > 0 && Math.Abs(((CADVertex)vs[0]).Point.Z) < CADMath.accuracy ? pl.elevation : 0.0;
            DPoint[] join = null, first = null;
            // An open polyline has count-1 segments; a closed one also joins the last vertex back
            // to the first.
            for (int i = 0; i < (pl.Closed ? count : count - 1); i++)
            {
                CADVertex v = vs[i] as CADVertex, w = vs[(i + 1) % count] as CADVertex;
                if (v == null || w == null)
                    continue;
                double sw = v.startWidth, ew = v.endWidth;
                if (sw == 0.0 && ew == 0.0)
                {
                    // A vertex without its own widths takes the default start and end widths if
                    // either is non-zero, otherwise the global width.
                    sw = pl.defaultStartWidth != 0f || pl.defaultEndWidth != 0f ? pl.defaultStartWidth : pl.GlobalWidth;
                    ew = pl.defaultStartWidth != 0f || pl.defaultEndWidth != 0f ? pl.defaultEndWidth : pl.GlobalWidth;
                }
                DPoint a = v.Point, c = w.Point;
                a.Z += elevation;
                c.Z += elevation;
                double bulge = v.Bulge, len = DPoint.Distance(a, c);
                // A zero-length segment is skipped and clears join, so no filler quad links across
                // it.
                if (len == 0.0)
                {
                    join = null;
                    continue;
                }
                int n = bulge == 0.0 ? 1 : parts;
                // theta is the arc's included angle, and r its signed radius: bulge 1 gives theta
                // = π (a half circle) and r = len/2.
                double theta = 4.0 * Math.Atan(bulge), r = bulge == 0.0 ? 0.0 : len / (2.0 * Math.Sin(theta / 2.0));
                // start is the tangent direction at a; at t=1 the point formula lands exactly on
                // c.
                double chord = Math.Atan2(c.Y - a.Y, c.X - a.X), start = chord - theta / 2.0;
                CADCollection<DPoint> left = new CADCollection<DPoint>(), right = new CADCollection<DPoint>();
                for (int j = 0; j <= n; j++)
                {
                    double t = (double)j / n, dir = start + theta * t;
                    DPoint p = bulge == 0.0 ? a + (c - a) * t
                        : a + new DPoint(r * (Math.Sin(dir) - Math.Sin(start)), -r * (Math.Cos(dir) - Math.Cos(start)), (c.Z - a.Z) * t);
                    // Half width changes linearly from sw to ew along the segment, offset square
                    // to the tangent direction on both sides.
                    double half = (sw + (ew - sw) * t) / 2.0;
                    DPoint off = new DPoint(-Math.Sin(dir) * half, Math.Cos(dir) * half, 0.0);
                    DPoint l = p + off, q = p - off;
                    // Both edge points go through CADConst.RotateZ with the polyline's extrusion.
                    CADConst.RotateZ(ref l, pl.Extrusion);
                    CADConst.RotateZ(ref q, pl.Extrusion);
                    left.Add(l);
                    // The right edge is built in reverse, so left followed by right forms one
                    // closed outline.
                    right.Insert(0, q);
                }
                // A quad between the previous segment's end and this one's start fills the gap at
                // the vertex.
                if (join != null)
                    FillPoints(new DPoint[] { join[0], left[0], right[right.Count - 1], join[1] }, cby);
                if (i == 0)
                    first = new DPoint[] { left[0], right[right.Count - 1] };
                join = new DPoint[] { left[left.Count - 1], right[0] };
                left.AddRange(right);
                FillPoints(left, cby);
            }
            // For a closed polyline, the same gap filler joins the last segment back to the first.
            if (pl.Closed && join != null && first != null)
                FillPoints(new DPoint[] { join[0], first[0], first[1], join[1] }, cby);
        }

        private void DrawRay(CADRay ray)
        {
            DPoint a = cck(ray.Point), d = cck(ray.Point + ray.Direction) - a;
            // A direction shorter than 1e-12, or no valid viewport, draws nothing.
            double len = Math.Sqrt(d.X * d.X + d.Y * d.Y);
            if (len < 1E-12 || DRect.IsBadRect(viewportRect))
                return;
            // far is large enough to go past the viewport from a. With a at the centre of an
            // 800×600 viewport and len 10, far = 140, which reaches 1400 units.
            double far = (Math.Abs(a.X - viewportRect.Center.X) + Math.Abs(a.Y - viewportRect.Center.Y) + viewportRect.Width + viewportRect.Height) / len;
            // An xline also extends backwards; a ray starts at its base point.
            DPoint start = ray is CADXLine ? a - d * far : a;
            DrawLine(ConvertTo_T(start), ConvertTo_T(a + d * far));
        }

        /// <summary>
        /// Знаки точек вида mode (PDMODE) размером PDSIZE (0 - 5% высоты области вывода, меньше 0 - процент от нее)
        /// </summary>
        internal virtual void DrawPoints(CADCollection<DPoint> points, CADPresenter.PointMark mode)
        {
            // The low three bits pick the mark: 0 a one-unit filled square, 2 a plus, 3 an X, 4 a
            // tick from the point; 1 draws nothing. The Circle and Square flags add shapes around
            // it.
            int kind = (int)mode & 7;
            double size = (drawConverter ?? cbo.Converter).HeadStruct.PointDisplaySize, h = DRect.IsBadRect(viewportRect) ? 100.0 : viewportRect.Height;
            // s is half the mark size. A positive PDSIZE is scaled by |yScale|, a negative one is
            // a percentage of the viewport height, and zero means 5% of it: height 600 gives 30,
            // so s = 15.
            double s = (size > 0 ? size * Math.Abs(cbw.yScale) : size < 0 ? -size * h / 100.0 : h * 0.05) / 2.0;
            foreach (DPoint point in points)
            {
                T p = GetPoint(point);
                Func<double, double, T> at = (x, y) => Add_T(p, ConvertTo_T(new DPoint(x, y, 0)));
                if (kind == 0)
                    FillPolyline(new T[] { p, at(1, 0), at(1, 1), at(0, 1) });
                if (kind == 2 || kind == 4)
                    DrawLine(kind == 2 ? at(0, s) : p, at(0, -s));
                if (kind == 2 || kind == 3)
                {
                    DrawLine(at(-s, kind == 2 ? 0 : -s), at(s, kind == 2 ? 0 : s));
                    if (kind == 3)
                        DrawLine(at(-s, s), at(s, -s));
                }
                if (((int)mode & (int)PointMark.Circle) != 0)
                {
                    // The circle is 24 points at 15° steps, closed through the stored figure
                    // endpoints.
                    T[] circle = new T[24];
                    for (int i = 0; i < circle.Length; i++)
                        circle[i] = at(s * Math.Cos(i * Math.PI / 12), s * Math.Sin(i * Math.PI / 12));
                    DrawPolyline(circle, false);
                    figureFirst = circle[0];
                    figureLast = circle[circle.Length - 1];
                    CloseFigure();
                }
                if (((int)mode & (int)PointMark.Square) != 0)
                    DrawPolyline(new T[] { at(-s, -s), at(s, -s), at(s, s), at(-s, s), at(-s, -s) }, false);
            }
        }

        /// <summary>
        /// Штриховка: сплошная заливка (градиентная - DrawGradient) или линии образца; многоугольник - заливка
        /// или контуры
        /// </summary>
        private void DrawPolyPolygon(CADPolyPolygon pp)
        {
            CADHatch hatch = pp as CADHatch;
            CADGradientPolygon gradient = pp as CADGradientPolygon;
            CADMPolygon mpolygon = pp as CADMPolygon;
            // An MPolygon with a fill colour is filled first, and its outline or hatch is drawn on
            // top.
            if (mpolygon != null && !mpolygon.FillColor.IsEmpty && mpolygon.FillColor != CADConst.clNone)
            {
                Color old = cby;
                cby = DeviceColor(mpolygon.FillColor);
                Fill(pp.Boundaries, Points2D);
                cby = old;
            }
            // A patterned hatch draws only its precomputed line pairs and stops here.
            if (hatch != null && hatch.HatchStyle != CADHatchStyle.SolidFill)
            {
                if (hatch.ParsedLines != null)
                    Pairs(hatch.ParsedLines);
                return;
            }
            if (gradient != null && gradient.GradientName != null && gradient.ParseGradientType() != CADGradientType.gtNone)
            {
                DynamicArray<T> pts = new DynamicArray<T>();
                DynamicArray<int> counts = new DynamicArray<int>();
                foreach (CADCollection<CAD2DPoint> loop in pp.Boundaries)
                {
                    T[] dev = ToDevice(Points2D(loop));
                    pts.AddRange(dev);
                    counts.Add(dev.Length);
                }
                // The gradient gets all loops packed in one array, with a parallel array of point
                // counts.
                DrawGradient(gradient, new object[] { pts.GetBuffer(), counts.GetBuffer() });
            }
            else if (pp.Filled)
                Fill(pp.Boundaries, Points2D);
            else
                foreach (CADCollection<CAD2DPoint> loop in pp.Boundaries)
                    Polyline(Points2D(loop), true);
        }

        /// <summary>
        /// Градиентная заливка; по умолчанию - сплошная заливка первым цветом. arr: T[] точки границ, int[] их количества
        /// </summary>
        protected virtual void DrawGradient(CADGradientPolygon polygon, object[] arr)
        {
            // The base version fills with the current colour and uses no gradient data.
            T[] pts = (T[])arr[0];
            if (pts.Length > 0)
                FillPolyPolyLine(pts, (int[])arr[1]);
        }

        /// <summary>
        /// Набор ломаных (FlatPoly) или залитых многоугольников (FlatHatch) в плоских координатах
        /// </summary>
        private void DrawFlat(FlatEntity flat)
        {
            List<CADCollection<DPoint>> loops = flat.Loops();
            if (flat.IsFilled())
                Fill(loops, l => l);
            else
                foreach (CADCollection<DPoint> l in loops)
                    Polyline(l, false);
        }

        /// <summary>
        /// Текст SHX: штрихи символов ломаными
        /// </summary>
        private void DrawSHXText(CADText text)
        {
            CADCollection<CADCollection<DPoint>> list = new CADCollection<CADCollection<DPoint>>();
            // Outlines are built with the identity matrix, so Polyline's GetPoint alone maps them
            // to the device. The text's own converter is preferred for SHX fonts.
            text.BuildOutlines((text.Converter ?? drawConverter).SHXFonts, list, CADMatrix.Identity, null);
            foreach (CADCollection<DPoint> poly in list)
                Polyline(poly, false);
        }

        /// <summary>
        /// Текст TrueType: контуры символов (GlyphRenderer) заливаются
        /// </summary>
        protected virtual void DrawTTFText(CADText vSender, TTFSmoothing smoothing)
        {
            string s = vSender.UniSymbols;
            if (string.IsNullOrEmpty(s))
                return;
            CADCollection<CADCollection<DPoint>> list = new CADCollection<CADCollection<DPoint>>();
            // The glyph outlines are placed by the text's GlyphTransform and filled together as
            // one set of loops.
            TextGlyphContainer.containerOfTextGlyphs[vSender.FontNameRaw, vSender.TextStyle].GetPolyPolyline(s, vSender.GlyphTransform, list);
            Fill(list, l => l);
        }

        /// <summary>
        /// Изображение в параллелограмме вставки, ограниченное контуром подрезки
        /// </summary>
        protected virtual void DrawImage(object sender)
        {
            CADImageEnt img = (CADImageEnt)sender;
            // Without a loaded picture, only the image's closed boundary is drawn.
            if (img.Picture == null)
            {
                Polyline(img.BoundaryPoints(), true);
                return;
            }
            object clip = null;
            // Clipping is set only when the image asks for it, and released only if BeginClip
            // returned a value.
            if (img.IsUseClipping)
            {
                DynamicArray<T> border = new DynamicArray<T>();
                border.AddRange(ToDevice(img.BoundaryPoints()));
                clip = BeginClip(border);
            }
            // Point2, Point3 and Point become corners 0, 1 and 2 of the target parallelogram.
            DrawImage(img.Picture, new T[] { GetPoint(img.Point2), GetPoint(img.Point3), GetPoint(img.Point) }, img.Transparency, img.TransparentColor);
            if (clip != null)
                EndClip(clip);
        }

        /// <summary>
        /// Внедренный объект OLE: рамка
        /// </summary>
        protected virtual void DrawOle2Frame(object sender)
        {
            CADOLE2Frame ole = (CADOLE2Frame)sender;
            DPoint a = ole.Point, c = ole.Point1;
            // The frame is an axis-aligned rectangle between the two corners, at the first
            // corner's Z.
            Polyline(new DPoint[] { a, new DPoint(c.X, a.Y, a.Z), c, new DPoint(a.X, c.Y, a.Z) }, true);
        }

        /// <summary>
        /// Видовой экран листа: рамка и пространство модели в ней (вид из ViewTarget по ViewDirection, центр MSpaceCenter,
        /// высота MSpaceHeight в высоту PSpaceHeight), ограниченное рамкой; замороженные в экране слои не выводятся
        /// </summary>
        private void DrawViewPort(CADViewPort vp)
        {
            DPoint c = vp.PSpaceCenter;
            double w = vp.PSpaceWidth / 2.0, h = vp.PSpaceHeight / 2.0;
            DPoint[] frame = { new DPoint(c.X - w, c.Y - h, 0), new DPoint(c.X + w, c.Y - h, 0), new DPoint(c.X + w, c.Y + h, 0), new DPoint(c.X - w, c.Y + h, 0) };
            Polyline(frame, true);
            CADConverter conv = drawConverter;
            CADLayout model = conv.ModelLayout;
            // The model is not drawn into the viewport if any of these holds, including when the
            // model is itself the layout being drawn.
            if (vp.awh == 1 || vp.awg == 0 || vp.MSpaceHeight <= 0f || model == null || model == cbo.CurrentLayout || model.LayoutBlock == null)
                return;
            // Paper units per model unit: a 100-unit-high viewport showing 500 model units gives
            // 0.2.
            double k = vp.PSpaceHeight / vp.MSpaceHeight;
            // Move ViewTarget to the origin, apply the view direction and twist, centre on
            // MSpaceCenter, then scale by k and move to the viewport's paper centre.
            CADMatrix m = new CADMatrix(DPoint.One, vp.ViewTarget * -1.0) * CADExtrusion.GetViewTwistMatrix(vp.ViewDirection, vp.ViewTwistAngle)
                * new CADMatrix(DPoint.One, new DPoint(-vp.MSpaceCenter.X, -vp.MSpaceCenter.Y, 0)) * new CADMatrix(new DPoint(k, k, k), c);
            CADPolylineBase boundary = vp.ClippingBoundary as CADPolylineBase;
            DynamicArray<T> border = new DynamicArray<T>();
            // The clip boundary has priority when it has more than two points; otherwise the frame
            // rectangle is used.
            border.AddRange(ToDevice(boundary != null && boundary.PolyPoints.Count > 2 ? (IList<DPoint>)boundary.PolyPoints : frame));
            object clip = BeginClip(border);
            // Recorded so that DrawEnt can release the clip if drawing fails before the finally
            // block below.
            clipRestore = clip;
            CADIterate p = conv.Params;
            CADMatrix matrix = p.matrix;
            CADInsert insert = p.insert;
            // Model entities are drawn with this matrix ahead of the current one, and with no
            // enclosing insert.
            p.matrix = m * matrix;
            p.insert = null;
            // Layers frozen in this viewport are active only while the model entities are drawn.
            frozenInViewport = vp.FrozenLayers;
            try
            {
                DrawEntities(conv, model.LayoutBlock.Entities);
            }
            finally
            {
                frozenInViewport = null;
                p.matrix = matrix;
                p.insert = insert;
                // Puts the restored walk state back into both cbw and the converter, because
                // nested calls may have reassigned them.
                cbw = p;
                conv.Params = p;
                if (clip != null)
                    EndClip(clip);
                clipRestore = null;
            }
        }
        #endregion
        #endregion
    }
}
