using System.Drawing;
using System.Drawing.Drawing2D;
using CADImport;

namespace App.Registration
{
    /// <summary>
    /// Вывод в битовую карту выбора (EntityPicker): каждый объект текущего интерфейса рисуется без сглаживания
    /// цветом своего номера в карте, с матрицей отрисовки рисовальщика чертежа
    /// </summary>
    internal class PickerPainter : CADGraphicsGDI
    {
        private EntityPicker picker;

        /// <summary>
        /// Заполняет всю карту picker объектами текущего интерфейса image (вывод на устройство мог обновлять лишь
        /// часть visible его области; карта растет до ее размера); номер объекта в карте равен его номеру в списке
        /// интерфейса (объекты без дескриптора его получают)
        /// </summary>
        internal static void Fill(CADImage image, EntityPicker picker, RectangleF visible)
        {
            if (picker.Size.Width < visible.Right || picker.Size.Height < visible.Bottom)
                picker.Size = new SizeF(System.Math.Max(picker.Size.Width, visible.Right), System.Math.Max(picker.Size.Height, visible.Bottom));
            if (picker.Graph == null)
                return;
            picker.ClearCanvas();
            CADLayout layout = image.CurrentLayout;
            CADConverter conv = image.Converter;
            if (layout == null)
                return;
            using (PickerPainter p = new PickerPainter())
            {
                p.picker = picker;
                p.cbo = image;
                p.cbi = image.Painter.Settings;
                p.cbw.matrix = (CADMatrix)image.CAD2DPainter.DrawMatrix.Clone();
                p.caf = picker.Graph;
                p.viewportRect = new DRect(0.0, picker.Size.Height, picker.Size.Width, 0.0);
                p.SetSpecialparameters();
                p.bgColor = Color.White;
                p.caf.SmoothingMode = SmoothingMode.None;
                p.cbw.insert = null;
                p.cbw.convertor = conv;
                DRect saved = conv.extentsRect;
                conv.extentsRect = p.viewportRect;
                try
                {
                    foreach (CADEntity e in layout.Entities)
                    {
                        conv.SetHandle(e);
                        picker.AddElement(e);
                        if (p.CheckEntityByLayer(e, null, false) && (p.cbi.TextVisible || !(e is CADText || e is CADMText))
                            && (p.cbi.DimensionsVisible || !(e is CADDimension)))
                            p.DrawEntity(e, p.caf);
                    }
                }
                finally
                {
                    conv.extentsRect = saved;
                }
            }
        }

        /// <summary>
        /// Все примитивы объекта - цветом его номера в карте
        /// </summary>
        protected override void ApplyPen(CADEntity sender)
        {
            base.ApplyPen(sender);
            cby = picker.Pen.Color;
        }

        /// <summary>
        /// Выбранные объекты в карте - сплошными линиями
        /// </summary>
        protected override void SetSelectedStyle(CADEntity sender)
        {
            selectedStyle = true;
        }

        protected override void DrawTTFText(CADText vSender, TTFSmoothing smoothing)
        {
            base.DrawTTFText(vSender, TTFSmoothing.None);
        }

        /// <summary>
        /// Изображение - залитый параллелограмм
        /// </summary>
        public override void DrawImage(Image image, Point[] points, bool transparent, Color transparentColor)
        {
            FillPolyline(new Point[] { points[0], points[1], Add_T(points[1], Sub_T(points[2], points[0])), points[2] });
        }

        protected override void DrawGradient(CADGradientPolygon polygon, object[] arr)
        {
            FillPolyPolyLine((Point[])arr[0], (int[])arr[1]);
        }
    }
}
