/*
 * Renders an interface of a drawing as the content of a PDF page. DrawPage sets up the page's
 * flip, fit and clip, runs the shared CADPainter drawing, and hands the operator text and the
 * images it used to PdfDocument. The primitive overrides append path operators to content. Stroke
 * and Fill write colour and width only when these differ from the last values written, and
 * ResetState forgets those values wherever the graphics state may have changed. Numbers are
 * printed with a precision taken from the export quality.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using CADImport;
using CADImport.Export;

namespace Cgm
{
    /// <summary>
    /// Рисовальщик страниц PDF: примитивы CADPainter становятся операторами путей потока содержимого
    /// (m l h re S f* W n q Q cm w RG rg). Точки устройства - точки PDF с осью Y вниз от левого верхнего угла
    /// страницы (поток начинается с переворота cm).
    /// </summary>
    internal class PdfPainter : CADPainter<PointF>
    {
        /// <summary>
        /// Receives the images and the finished page of each DrawPage.
        /// </summary>
        private readonly PdfDocument document;
        /// <summary>
        /// Operator text of the page being drawn; cleared at the start of each DrawPage.
        /// </summary>
        private readonly StringBuilder content = new StringBuilder();
        /// <summary>
        /// Object numbers of the images on the current page, listed in its XObject resources.
        /// </summary>
        private readonly List<int> images = new List<int>();
        /// <summary>
        /// Number format for coordinates and widths, fixed in the constructor.
        /// </summary>
        private readonly string format;
        /// <summary>
        /// Last stroke and fill colours written to content; Stroke and Fill compare with them to
        /// skip repeated RG and rg.
        /// </summary>
        private Color stroke, fill;
        /// <summary>
        /// Last line width written; -1 after ResetState.
        /// </summary>
        private float width;

        public PdfPainter(PDFExportSettings settings, PdfDocument document)
        {
            cbi = settings;
            this.document = document;
            // Quality 0.01 mm is 0.0283 points, -log10 gives 1.55, rounded up to 2 digits, so
            // "0.##". Quality 1 mm is 2.83 points and gives 0 digits. The count is clamped to 0-4
            // and is 3 when quality is zero or less.
            double step = settings.Quality * PdfDocument.PointsPerMM;
            int digits = step > 0 ? Math.Max(0, Math.Min(4, (int)Math.Ceiling(-Math.Log10(step)))) : 3;
            format = digits == 0 ? "0" : "0." + new string('#', digits);
        }

        /// <summary>
        /// Страница width x height точек с частью area текущего интерфейса, вписанной в rect (по центру или в левый
        /// верхний угол) и ограниченной ею
        /// </summary>
        internal void DrawPage(DRect area, double width, double height, RectangleF rect, bool centered)
        {
            content.Length = 0;
            images.Clear();
            // The cm flips Y and moves the origin to the page top, so device points have Y going
            // down; 1 J and 1 j set round caps and joins.
            Append("1 0 0 -1 0 " + N(height) + " cm 1 J 1 j");
            // No colour or width has been written yet on this page.
            ResetState();
            // When Fit fails, the page is still added, holding only the flip and no drawing.
            if (Fit(area, rect, ref cbw.matrix))
            {
                DRect box = DRect.GetRealBox(area, cbw.matrix);
                if (!centered)
                {
                    // For a page that is not centered, the box's (left, bottom) corner is moved
                    // onto (rect.X, rect.Y), and the box is then recomputed under the new matrix.
                    cbw.matrix = cbw.matrix * new CADMatrix(DPoint.One, new DPoint(rect.X - box.left, rect.Y - box.bottom, 0.0));
                    box = DRect.GetRealBox(area, cbw.matrix);
                }
                DoDrawMatrixChanged(this);
                viewportRect = box;
                // q saves the state before clipping to the box; EndClip(this) after AfterDraw
                // writes the matching Q and resets the tracked state.
                Append("q " + P(box.left, box.bottom) + " " + P(box.Width, box.Height) + " re W n");
                SetSpecialparameters();
                BeforeDraw(box);
                DrawEnt("CAD Import .NET - evaluation only");
                AfterDraw(box);
                EndClip(this);
            }
            // Called even when nothing was drawn, so each DrawPage adds exactly one page.
            document.AddPage(width, height, content.ToString(), images);
        }

        /// <summary>
        /// Страница размером до правого нижнего угла Rect с текущим интерфейсом, вписанным в Rect
        /// </summary>
        public override void Draw(Graphics e, RectangleF Rect, Region visibleRegion)
        {
            // The page measures Rect.Right by Rect.Bottom, so Rect's X and Y become blank space on
            // the left and top.
            if (cbo != null)
                DrawPage(cbo.Extents, Rect.Right, Rect.Bottom, Rect, true);
        }

        #region content
        private string N(double v)
        {
            // InvariantCulture keeps the decimal separator a point whatever the current culture.
            return v.ToString(format, CultureInfo.InvariantCulture);
        }

        private string P(double x, double y)
        {
            return N(x) + " " + N(y);
        }

        private void Append(string s)
        {
            content.Append(s).Append('\n');
        }

        private static string Rgb(Color c)
        {
            // Each channel is scaled to 0-1 with at most three decimals: 128 gives 0.502.
            return string.Format(CultureInfo.InvariantCulture, "{0:0.###} {1:0.###} {2:0.###}", c.R / 255.0, c.G / 255.0, c.B / 255.0);
        }

        /// <summary>
        /// Состояние графики после Q неизвестно: цвета и толщина задаются заново
        /// </summary>
        private void ResetState()
        {
            // Color.Empty and a width of -1 differ from the values in use, so the next Stroke or
            // Fill writes colour and width again.
            stroke = fill = Color.Empty;
            width = -1f;
        }

        /// <summary>
        /// The first point gets m and the rest l; h closes the subpath back to its start.
        /// </summary>
        private void Path(PointF[] points, int start, int count, bool closed)
        {
            for (int i = 0; i < count; i++)
                Append(P(points[start + i].X, points[start + i].Y) + (i == 0 ? " m" : " l"));
            if (closed)
                Append("h");
        }

        /// <summary>
        /// Подпути из частей points по counts (части из одной точки пропускаются); false - путь пуст
        /// </summary>
        private bool Paths(PointF[] points, int[] counts, bool closed)
        {
            // k moves on by every count, skipped parts included, so later parts stay aligned:
            // counts {3, 1, 2} give subpaths from points 0-2 and 4-5, and point 3 is dropped.
            int k = 0;
            bool any = false;
            foreach (int n in counts)
            {
                // A part of fewer than two points, or one running past the array, adds no path.
                if (n > 1 && k + n <= points.Length)
                {
                    Path(points, k, n, closed);
                    any = true;
                }
                k += n;
            }
            return any;
        }

        private void Stroke()
        {
            // Stroke colour and width use the current colour cby and CurrentDrawingWidth.
            if (stroke != cby)
                Append(Rgb(stroke = cby) + " RG");
            if (width != CurrentDrawingWidth)
                Append(N(width = CurrentDrawingWidth) + " w");
            Append("S");
        }

        private void Fill()
        {
            if (fill != cby)
                Append(Rgb(fill = cby) + " rg");
            // f* fills with the even-odd rule, so nested subpaths leave holes.
            Append("f*");
        }
        #endregion

        #region primitives
        public override void DrawPolyline(PointF[] points, bool closed)
        {
            // A single point becomes a filled 1 by 1 square at that point; an empty array draws
            // nothing.
            if (points.Length == 1)
            {
                Append(P(points[0].X, points[0].Y) + " 1 1 re");
                Fill();
            }
            else if (points.Length > 1)
            {
                Path(points, 0, points.Length, closed);
                Stroke();
            }
        }

        public override void DrawPolyPolyLine(PointF[] intPoints, int[] counts, bool allClosed)
        {
            if (Paths(intPoints, counts, allClosed))
                Stroke();
        }

        public override void FillPolyPolyLine(PointF[] intPoints, int[] counts)
        {
            if (Paths(intPoints, counts, true))
                Fill();
        }

        public override void FillPolyline(PointF[] points)
        {
            // Fewer than three points enclose no area, so they are drawn as an open polyline.
            if (points.Length > 2)
                base.FillPolyline(points);
            else
                DrawPolyline(points, false);
        }

        /// <summary>
        /// Изображение в параллелограмм (левый верхний, правый верхний, левый нижний углы): единичный квадрат
        /// изображения переводится в него матрицей cm
        /// </summary>
        public override void DrawImage(Image image, PointF[] points, bool transparent, Color transparentColor)
        {
            // Images are stored in gray whenever the draw mode is not Normal. Each call stores a
            // new image object, even for an image drawn before.
            int n = document.AddImage(image, cbi.DrawMode != CADDrawMode.Normal, transparent, transparentColor);
            images.Add(n);
            // a is the top edge, upper right minus upper left, and b runs from lower left up to
            // upper left. With the lower left as the offset, the cm maps (0, 0) of the image's
            // unit square to points[2], (1, 0) to points[2] + a, and (0, 1) to points[0].
            PointF a = Sub_T(points[1], points[0]), b = Sub_T(points[0], points[2]);
            // q and Q keep the image's cm from affecting later drawing; the tracked colours stay
            // valid because Q restores the state q saved.
            Append("q " + P(a.X, a.Y) + " " + P(b.X, b.Y) + " " + P(points[2].X, points[2].Y) + " cm /Im" + n + " Do Q");
        }

        protected override object BeginClip(DynamicArray<PointF> points)
        {
            // Fewer than three points give no clip area; null makes the matching EndClip write
            // nothing.
            if (points.Length < 3)
                return null;
            Append("q");
            Path(points.GetBuffer(), 0, points.Length, true);
            Append("W n");
            // Returning this marks that a q was written, so EndClip writes its Q.
            return this;
        }

        protected override void EndClip(object sender)
        {
            if (sender == null)
                return;
            Append("Q");
            // After Q the colours and width revert to the saved state, which may differ from the
            // tracked values, so these are reset.
            ResetState();
        }

        /// <summary>
        /// Толщина линий в точках: миллиметры веса линии, умноженные на LineWeightScale
        /// </summary>
        protected override void ApplyPen(CADEntity sender)
        {
            base.ApplyPen(sender);
            // Widths are in points: a weight of 0.5 mm with scale 1 gives 0.5 × 72 / 25.4 ≈ 1.42.
            // With no weight, or when cbo.a() returns true, the width set by base.ApplyPen stays.
            double w = cbi.IsShowLineWeight ? EntityLineWeight(sender) : 0.0;
            if (w > 0.0 && !cbo.a())
                CurrentDrawingWidth = (float)(w * PdfDocument.PointsPerMM * cbi.LineWeightScale);
        }

        protected override PointF CalcPoint(DPoint point, CADMatrix matrix)
        {
            DPoint p = matrix.AffinePtXMat(point);
            // The affine result is narrowed to float.
            return new PointF((float)p.X, (float)p.Y);
        }

        public override PointF Add_T(PointF p1, PointF p2)
        {
            return new PointF(p1.X + p2.X, p1.Y + p2.Y);
        }

        public override PointF Sub_T(PointF p1, PointF p2)
        {
            return new PointF(p1.X - p2.X, p1.Y - p2.Y);
        }

        public override bool IsEqual_T(PointF p1, PointF p2)
        {
            // Exact float comparison.
            return p1 == p2;
        }

        public override PointF ConvertTo_T(DPoint p)
        {
            return new PointF((float)p.X, (float)p.Y);
        }
        #endregion
    }
}
