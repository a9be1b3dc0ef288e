using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using CADImport.Professional;

namespace CADImport
{
    /// <summary>
    /// Рисовальщик чертежа: матрица отрисовки (точка чертежа * DrawMatrix = точка устройства, ось Y устройства вниз),
    /// поворот вида, параметры вывода, проверка видимости объектов и сохранение изображения.
    /// Вывод объектов по видам - в CADPainter&lt;T&gt;.
    /// </summary>
    public abstract class CADPresenter : IDisposable
    {
        /// <summary>
        /// Выводится ли объект
        /// </summary>
        public enum CADViewMode
        {
            NoDraw,
            Draw
        }

        /// <summary>
        /// Вид знака точки (системная переменная PDMODE): 0-4 - знак, +32 - окружность, +64 - квадрат
        /// </summary>
        internal enum PointMark
        {
            Dot = 0,
            None = 1,
            Plus = 2,
            Cross = 3,
            Tick = 4,
            Circle = 32,
            Square = 64
        }

        /// <summary>Чертеж</summary>
        internal CADImage cbo;
        /// <summary>Параметры вывода</summary>
        internal CADPresenterSettings cbi = new CADPresenterSettings();
        /// <summary>
        /// Параметры обхода объектов при выводе: матрица (вне вывода - матрица отрисовки), текущая вставка.
        /// На время вывода становятся параметрами конвертера (Converter.Params).
        /// </summary>
        internal CADIterate cbw = new CADIterate();
        /// <summary>Границы текущего интерфейса на устройстве</summary>
        internal DRect ccb = DRect.BadRect;
        /// <summary>Выводимая область устройства (top - наибольшая координата Y)</summary>
        internal DRect viewportRect = DRect.BadRect;
        /// <summary>Прямоугольник вывода на устройстве</summary>
        internal Rectangle drawingRect;
        /// <summary>Область вывода OpenGL</summary>
        internal int[] cbl = new int[4];
        /// <summary>Текущий выводимый объект</summary>
        internal CADEntity cbx;
        /// <summary>Текущий цвет вывода</summary>
        internal Color cby;
        /// <summary>Цвет по умолчанию на время вывода (цвет объектов без цвета и цвета фона)</summary>
        internal Color curColor;
        /// <summary>Цвет заливки текущего объекта до замены цвета по умолчанию</summary>
        internal Color fillColor;
        /// <summary>Цвет фона на время вывода</summary>
        internal Color bgColor;
        /// <summary>Матрица отрисовки задана извне: вывод в прямоугольник ее не меняет</summary>
        internal bool cbu;
        /// <summary>Текущий объект выводится как выделенный</summary>
        internal bool selectedStyle;
        /// <summary>Слои, замороженные в выводимом видовом экране (дескрипторы)</summary>
        internal List<ulong> frozenInViewport;
        private CADMatrix rotation = CADMatrix.Identity;

        protected CADPresenter()
        {
            // A zero matrix marks the draw matrix as not yet set. While it stays zero,
            // DoDrawMatrixChanged yields BadRect.
            Array.Clear(cbw.matrix.Data, 0, 16);
            curColor = Color.FromArgb(cbi.DefaultColor);
        }

        public CADImage Image
        {
            get { return cbo; }
            set { cbo = value; }
        }

        public CADPresenterSettings Settings
        {
            get { return cbi; }
            set { cbi = value; }
        }

        internal ref CADIterate DwgContext => ref cbw;

        /// <summary>
        /// Рисовальщик выводит блок через вставку insert (она - текущая вставка вывода)
        /// </summary>
        internal bool IsEqualsBlockEdit(CADInsert insert)
        {
            return cbw.insert == insert;
        }

        /// <summary>
        /// Параметры обхода, по которым проверяется видимость объектов (текущая вставка)
        /// </summary>
        internal CADIterate entityFilter
        {
            get { return cbw; }
        }

        /// <summary>
        /// Матрица отрисовки. Пока она не задана, она нулевая (IsZero); массив матрицы общий с возвращаемой копией,
        /// поэтому запись в DrawMatrix.Data меняет матрицу рисовальщика.
        /// </summary>
        public CADMatrix DrawMatrix
        {
            get
            {
                double[] data = cbw.matrix.Data;
                return cbw.matrix;
            }
            set
            {
                cbw.matrix = value;
                // Every assignment recomputes the drawing bounds on the device, ccb.
                DoDrawMatrixChanged(this);
            }
        }

        /// <summary>
        /// Объекты выводятся и в битовую карту выбора
        /// </summary>
        public bool IsDrawOnBitMap { get; set; }

        public Color CurrentDrawingColor
        {
            get { return cby; }
            set { cby = value; }
        }

        /// <summary>
        /// Толщина линий текущего объекта в единицах устройства
        /// </summary>
        public float CurrentDrawingWidth { get; set; }

        /// <summary>
        /// Направления осей устройства относительно осей вида (знаки масштаба матрицы отрисовки)
        /// </summary>
        protected virtual DPoint DirectionalAxis
        {
            // The negative Y flips the drawing's upward Y to the device's downward Y.
            get { return new DPoint(1, -1, 1); }
        }

        /// <summary>
        /// Точка устройства (дробная) для точки чертежа
        /// </summary>
        internal DPoint cck(DPoint point)
        {
            return cbw.matrix.AffinePtXMat(point);
        }

        #region view
        /// <summary>
        /// Матрица поворота вида (из системы чертежа в систему вида)
        /// </summary>
        internal CADMatrix RotMatrix
        {
            get { return rotation; }
        }

        /// <summary>
        /// Вписывает текущий интерфейс чертежа (повернутый видом) в точки устройства прямоугольника rect (от левой верхней
        /// до правой нижней точки внутри него) с учетом полей; 0 - чертеж пуст, m не меняется
        /// </summary>
        public int ApplyScale(RectangleF rect, ref CADMatrix m)
        {
            // With no image, 0 is returned and m is left as it was.
            if (cbo == null)
                return 0;
            // Removes the last pixel, so a 100x50 rect spans 99x49 and its right and bottom edges
            // stay inside. Each side is kept at 1 or more.
            rect = Inner(rect);
            // BorderGlobal is a fixed size converted through MMToPixelX. Any other non-none type
            // is a fraction of the smaller side: 0.05 on 200x100 gives 5.
            double b = cbi.BorderType == CADBorderType.BorderNone ? 0.0 : cbi.BorderType == CADBorderType.BorderGlobal
                ? cbi.BorderSize * 10.0 / cbo.MMToPixelX : cbi.BorderSize * Math.Min(rect.Width, rect.Height);
            // The border is applied only if it leaves a positive size. With a smaller side of 100,
            // a border of 50 or more is ignored.
            if (b > 0.0 && 2 * b < Math.Min(rect.Width, rect.Height))
                rect.Inflate((float)-b, (float)-b);
            return Fit(cbo.Extents, rect, ref m) ? 1 : 0;
        }

        /// <summary>
        /// Прямоугольник от левой верхней до правой нижней точки устройства внутри rect
        /// </summary>
        internal static RectangleF Inner(RectangleF rect)
        {
            return new RectangleF(rect.X, rect.Y, Math.Max(rect.Width - 1f, 1f), Math.Max(rect.Height - 1f, 1f));
        }

        /// <summary>
        /// Матрица, вписывающая прямоугольник чертежа box (повернутый видом) в прямоугольник устройства rect по центру
        /// </summary>
        internal bool Fit(DRect box, RectangleF rect, ref CADMatrix m)
        {
            // Returns false, leaving m unchanged, for a bad box or an empty device rect.
            if (DRect.IsBadRect(box) || rect.Width <= 0 || rect.Height <= 0)
                return false;
            // The box is measured after rotation, so the fit matches what the view shows.
            box = DRect.GetRealBox(box, rotation);
            double w = box.Width, h = box.Height;
            // Uniform scale from the tighter side: box 200x100 in rect 400x400 gives k = min(2, 4)
            // = 2. A box flat in one direction uses the other side, and a single point uses 1.
            double k = w > 0 && h > 0 ? Math.Min(rect.Width / w, rect.Height / h) : w > 0 ? rect.Width / w : h > 0 ? rect.Height / h : 1.0;
            DPoint ax = DirectionalAxis;
            // Points are multiplied as row vectors, so rotation applies first, then the signed
            // scale.
            CADMatrix scale = CADMatrix.MatByScales(k * ax.X, k * ax.Y, k * ax.Z), res = rotation * scale;
            DPoint c = scale.AffinePtXMat(box.Center);
            // Moves the scaled box centre onto the rect centre and brings its depth to 0. For
            // example, centre (100, -50) in rect (0,0,400,400) gives offset (100, 250).
            CADMatrix.MatOffset(res, new DPoint(rect.X + rect.Width / 2.0 - c.X, rect.Y + rect.Height / 2.0 - c.Y, -c.Z));
            m = res;
            return true;
        }

        /// <summary>
        /// Изменяет масштаб вида в scale раз относительно точки устройства center
        /// </summary>
        public virtual void Scale(DPoint center, double scale)
        {
            // Applied after the current matrix: shift center to the origin, scale, shift back. The
            // point at center stays put and scale 2 doubles distances from it.
            DrawMatrix = DrawMatrix * new CADMatrix(DPoint.One, center * -1.0) * CADMatrix.MatByScales(scale, scale, scale) * new CADMatrix(DPoint.One, center);
        }

        /// <summary>
        /// Сдвигает вид так, что точка устройства from переходит в to
        /// </summary>
        internal virtual void SetViewportOffset(PointF from, PointF to)
        {
            // Appended after the draw matrix, so the offset is in device units.
            DrawMatrix = DrawMatrix * new CADMatrix(DPoint.One, new DPoint(to.X - from.X, to.Y - from.Y, 0.0));
        }

        /// <summary>
        /// Поворачивает вид в стандартное направление, сохраняя область устройства, занятую чертежом
        /// </summary>
        public void RotToView(CADViewDirection direction)
        {
            // Indexed by (int)direction, so this order must follow CADViewDirection. A value
            // outside 0-9 throws.
            DPoint[] dirs = { new DPoint(-1, -1, 1), new DPoint(0, -1, 0), new DPoint(0, 1, 0), new DPoint(-1, 0, 0), new DPoint(1, 0, 0),
                new DPoint(0, 0, 1), new DPoint(0, 0, -1), new DPoint(1, -1, 1), new DPoint(-1, 1, 1), new DPoint(1, 1, 1) };
            SetRotation(CADExtrusion.GetViewTwistMatrix(dirs[(int)direction], 0f));
        }

        /// <summary>
        /// Вид сверху (план)
        /// </summary>
        public void RotDefault()
        {
            SetRotation(CADMatrix.Identity);
        }

        private void SetRotation(CADMatrix value)
        {
            rotation = value;
            // The current device bounds of the drawing are the target, so after rotating it refits
            // into the same place.
            DRect area = ccb;
            double side = Math.Max(area.Width, area.Height);
            // плоский вид (ребром) не занимает области: берется квадрат с его стороной
            if (Math.Min(area.Width, area.Height) < 1.0)
                area.Inflate((side - area.Width) / 2.0, (side - area.Height) / 2.0);
            // With no earlier bounds, only the rotation is stored and the matrix is left
            // unchanged.
            if (!DRect.IsBadRect(area))
                ApplyScale((RectangleF)area, ref cbw.matrix);
            DoDrawMatrixChanged(this);
        }

        /// <summary>
        /// Матрица отрисовки изменена: пересчитываются границы чертежа на устройстве
        /// </summary>
        protected virtual void DoDrawMatrixChanged(object Sender)
        {
            DRect box = cbo == null ? DRect.BadRect : cbo.Extents;
            // A missing image, an empty extents box or an unset matrix all give BadRect.
            ccb = DRect.IsBadRect(box) || cbw.matrix.IsZero() ? DRect.BadRect : DRect.GetRealBox(box, cbw.matrix);
        }

        /// <summary>
        /// Задает выводимую область устройства
        /// </summary>
        internal virtual void SetClipRectangle(DRect rect, RectangleF clipRect)
        {
            // RectangleF.Bottom is the largest device Y, which viewportRect keeps as its top.
            viewportRect = new DRect(clipRect.Left, clipRect.Bottom, clipRect.Right, clipRect.Top);
            // The bounds are taken as given and not recomputed from the matrix.
            ccb = rect;
        }
        #endregion

        #region visibility and colors
        private static bool IsLayer0(CADLayer layer)
        {
            // Exact, case-sensitive match on the name "0".
            return layer != null && layer.Name == "0";
        }

        /// <summary>
        /// Виден ли объект по своим слою и видимости (layerOnly - только по слою); объект слоя 0 в блоке
        /// берет слой вставки
        /// </summary>
        internal bool CheckEntityByLayer(CADEntity entity, CADInsert insert, bool layerOnly)
        {
            // layerOnly skips the entity's own visibility and checks only the layer.
            if (!layerOnly && !entity.Visibility)
                return false;
            CADLayer layer = entity.Layer;
            // A layer 0 entity keeps its own layer when the insert has no layer.
            if (insert != null && IsLayer0(layer) && insert.Layer != null)
                layer = insert.Layer;
            // An entity with no layer is always visible.
            if (layer == null)
                return true;
            // When printing, layers that are not plotted are hidden even if visible.
            if (!layer.Visibility || cbo != null && cbo.printDraw && !layer.IsPlotting)
                return false;
            // A null list means nothing is frozen in the viewport. Layers are matched by handle.
            return frozenInViewport == null || !frozenInViewport.Contains(layer.Handle);
        }

        /// <summary>
        /// Выводится ли объект: виден по слою и имеет границы
        /// </summary>
        internal bool CkeckRect(CADEntity entity, CADInsert insert, bool layerOnly)
        {
            // An entity without a valid box is never drawn, even when visible.
            return CheckEntityByLayer(entity, insert, layerOnly) && !DRect.IsBadRect(entity.Box);
        }

        /// <summary>
        /// Цвет вывода объекта: цвета "по слою" и "по блоку" (объект слоя 0 в блоке берет цвет вставки),
        /// режим вывода и цвет фона
        /// </summary>
        internal Color EntityColor(CADEntity entity)
        {
            CADInsert insert = cbw.insert;
            Color c = entity.Color;
            // Reads as ByBlock, or (ByLayer and on layer 0). Either case takes the insert's
            // colour.
            if (insert != null && (c == CADConst.clByBlock || c == CADConst.clByLayer && IsLayer0(entity.Layer)))
                c = CADConst.EntColor(insert, null);
            else
                c = CADConst.EntColor(entity, insert);
            return DeviceColor(c);
        }

        /// <summary>
        /// Цвет на устройстве: цвет по умолчанию вместо отсутствующего и совпадающего с фоном, режим вывода
        /// </summary>
        internal Color DeviceColor(Color c)
        {
            // The colour is recorded before any replacement with the default or the mode.
            fillColor = c;
            // The image's pen colour takes precedence over curColor.
            Color pen = cbo != null ? cbo.PenColor : curColor;
            if (c == CADConst.defaultColor || c == CADConst.clNone || c == CADConst.clByLayer || c == CADConst.clByBlock
                || (c.ToArgb() & 0xFFFFFF) == (bgColor.ToArgb() & 0xFFFFFF))
                c = pen;
            // Black mode draws everything with the pen colour, including already-substituted
            // colours.
            if (cbi.DrawMode == CADDrawMode.Black)
                c = pen;
            else if (cbi.DrawMode == CADDrawMode.Gray)
            {
                // Luma weights: pure red (255,0,0) becomes grey 76. Alpha is kept.
                int y = (int)Math.Round(0.299 * c.R + 0.587 * c.G + 0.114 * c.B);
                c = Color.FromArgb(c.A, y, y, y);
            }
            return c;
        }

        /// <summary>
        /// Толщина линий объекта в миллиметрах: "по слою" (объект слоя 0 в блоке - слой вставки), "по блоку"; 0 - по умолчанию
        /// </summary>
        internal double EntityLineWeight(CADEntity entity)
        {
            CADInsert insert = cbw.insert;
            double w = entity.LineWeight;
            // -2, or -1 on layer 0 inside an insert, takes the insert's weight. Without an insert,
            // -2 becomes -3 and ends as 0.
            if (w == -2.0 || w == -1.0 && insert != null && IsLayer0(entity.Layer))
                w = insert != null ? insert.LineWeight : -3.0;
            // An insert weight of -1 falls through to here. The layer is the insert's only for
            // layer 0 entities.
            if (w == -1.0)
            {
                CADLayer layer = insert != null && IsLayer0(entity.Layer) ? insert.Layer : entity.Layer;
                w = layer != null ? layer.LineWeight : 0.0;
            }
            // Any remaining negative value means the default and is returned as 0.
            return w > 0.0 ? w : 0.0;
        }

        /// <summary>
        /// Следующие объекты без цвета выводятся цветом c
        /// </summary>
        internal void SetNextColor(Color c)
        {
            curColor = c;
        }

        /// <summary>
        /// Маркер выводится в битовую карту выбора: текущим объектом становится объект маркера
        /// </summary>
        internal void ProcessMarker(Marker marker)
        {
            // Hit testing attributes the marker's pixels to the marked entity.
            cbx = marker.markedEntity;
        }
        #endregion

        /// <summary>
        /// Выводит текущий интерфейс чертежа на e: в прямоугольник Rect (вписывая) или, если он пуст, с текущей
        /// матрицей отрисовки; visibleRegion (если задана) ограничивает вывод
        /// </summary>
        public abstract void Draw(Graphics e, RectangleF Rect, Region visibleRegion);

        #region saving pictures
        private CADGraphicsGDI GDI()
        {
            // A GDI presenter draws with its own state. Otherwise a new one shares the image and
            // settings objects.
            CADGraphicsGDI res = this as CADGraphicsGDI;
            if (res == null)
            {
                res = new CADGraphicsGDI();
                res.cbo = cbo;
                res.cbi = cbi;
                res.rotation = rotation;
                // Cloned because DrawMatrix shares its array, so exporting never alters this
                // presenter's matrix.
                res.cbw.matrix = (CADMatrix)DrawMatrix.Clone();
            }
            return res;
        }

        /// <summary>
        /// Сохраняет изображение части чертежа aCurRect (в единицах чертежа; пустой или BadRect - весь интерфейс)
        /// размером clipRect.Size пикселей (пустой - размер части в текущей матрице отрисовки)
        /// </summary>
        public virtual void SaveToStream(Stream str, ImageFormat ImgFormat, DRect aCurRect, Rectangle clipRect, PixelFormat format)
        {
            // The bitmap is disposed once it has been written to the stream.
            using (Bitmap bmp = GDI().GetBitmap(aCurRect, clipRect, format))
                bmp.Save(str, ImgFormat);
        }

        public virtual void SaveToStream(Stream str, ImageFormat ImgFormat, DRect aCurRect, Rectangle clipRect)
        {
            SaveToStream(str, ImgFormat, aCurRect, clipRect, PixelFormat.Format32bppArgb);
        }

        public virtual void SaveToStream(Stream aSt, ImageFormat ImgFormat, DRect curRect)
        {
            SaveToStream(aSt, ImgFormat, curRect, Rectangle.Empty, PixelFormat.Format32bppArgb);
        }

        public virtual void SaveToStream(Stream aSt, ImageFormat ImgFormat, DRect curRect, PixelFormat pixelFormat)
        {
            SaveToStream(aSt, ImgFormat, curRect, Rectangle.Empty, pixelFormat);
        }

        /// <summary>
        /// Сохраняет изображение в файл; rect - размер в пикселях (пустой - как в текущей матрице), e - устройство,
        /// разрешение которого записывается в изображение
        /// </summary>
        public virtual void SaveToFile(string FileName, ImageFormat ImgFormat, DRect curRect, PixelFormat pixelFormat, RectangleF rect, Graphics e)
        {
            using (Bitmap bmp = GDI().GetBitmap(curRect, Rectangle.Round(rect), pixelFormat))
            {
                // The resolution is written only when a device is given; otherwise the bitmap
                // keeps its default.
                if (e != null)
                    bmp.SetResolution(e.DpiX, e.DpiY);
                bmp.Save(FileName, ImgFormat);
            }
        }

        public virtual void SaveToFile(string FileName, ImageFormat ImgFormat, DRect curRect, RectangleF rect, Graphics e)
        {
            SaveToFile(FileName, ImgFormat, curRect, PixelFormat.Format32bppArgb, rect, e);
        }

        public virtual void SaveImageToClipboard(DRect curRect, Rectangle clipRect, PixelFormat pixelFormat)
        {
            using (Bitmap bmp = GDI().GetBitmap(curRect, clipRect, pixelFormat))
                Clipboard.SetImage(bmp);
        }

        public virtual void SaveImageToClipboard(DRect curRect)
        {
            SaveImageToClipboard(curRect, Rectangle.Empty, PixelFormat.Format32bppArgb);
        }

        public virtual void SaveImageToClipboard(DRect curRect, PixelFormat pixelFormat)
        {
            SaveImageToClipboard(curRect, Rectangle.Empty, pixelFormat);
        }

        public virtual void SaveImageToClipboard(DRect curRect, Rectangle clipRect)
        {
            SaveImageToClipboard(curRect, clipRect, PixelFormat.Format32bppArgb);
        }

        /// <summary>
        /// Записывает часть чертежа aCurRect в метафайл EMF размером clipRect.Size; callGetExtents - вписывать
        /// в видимую область метафайла
        /// </summary>
        public virtual void ExportToMetafile(string aName, DRect aCurRect, Rectangle clipRect, bool callGetExtents)
        {
            GDI().WriteMetafile(aName, aCurRect, clipRect, callGetExtents);
        }

        public virtual void ExportToMetafile(string aName, DRect aCurRect, Rectangle clipRect)
        {
            ExportToMetafile(aName, aCurRect, clipRect, false);
        }

        public virtual void ExportToMetafile(string aName, DRect aCurRect)
        {
            ExportToMetafile(aName, aCurRect, Rectangle.Empty, false);
        }
        #endregion

        public virtual void Dispose()
        {
            // Only drops references. The image itself is not disposed here.
            cbo = null;
            cbx = null;
        }
    }
}
