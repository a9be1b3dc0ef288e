/*
 * Builds outlines of TrueType characters at a fixed em size, with Y pointing up and the baseline
 * at y = 0, and caches them per character; a string is laid out by adding each character's advance
 * to a running pen position. GetGlyph alone fills the cache. The constructor calls it for 'H' to
 * get the capital height that sets edj. edo measures a string and turns its bounds into FontParams
 * using the scales taken from a matrix. eds gives the font's line box, and GetPolyPolyline outputs
 * the outlines transformed by a matrix.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using CADImport;

namespace b
{
    /// <summary>
    /// Контуры символов TrueType шрифта (GraphicsPath.AddString) размером em = EmSize
    /// в системе с осью Y вверх и базовой линией y = 0; символы кэшируются
    /// </summary>
    [Serializable]
    public class GlyphRenderer
    {
        internal const float EmSize = 5472f;

        /// <summary>
        /// Static, so glyph building is serialized across every renderer instance, not just within
        /// one.
        /// </summary>
        private static readonly object sync = new object();

        private class Glyph
        {
            internal List<DPoint[]> figures = new List<DPoint[]>();
            internal double advance;
            internal DRect bounds = DRect.BadRect;
        }

        private readonly FontFamily family;
        private readonly FontStyle style;
        private readonly StringFormat format;
        private readonly double ascent;
        private readonly double descent;
        private readonly double capHeight;
        private readonly Dictionary<char, Glyph> glyphs = new Dictionary<char, Glyph>();

        /// <summary>
        /// Отношение EmSize к высоте прописных букв: текст высотой h масштабируется на h * edj / EmSize
        /// </summary>
        internal readonly double edj;

        internal GlyphRenderer(string fontName, FontStyle fontStyle)
        {
            family = CADConst.DefaultSHXParameters.GetFontFamilyByFontName(fontName).FontFamily;
            // If the requested style is not available for the family, Regular is used, so cached
            // outlines may lack bold or italic.
            style = family.IsStyleAvailable(fontStyle) ? fontStyle : FontStyle.Regular;
            format = (StringFormat)StringFormat.GenericTypographic.Clone();
            format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
            double em = family.GetEmHeight(style);
            // Ascent and descent are converted from the family's design units to EmSize units so
            // they match the GraphicsPath coordinates.
            ascent = EmSize * family.GetCellAscent(style) / em;
            descent = EmSize * family.GetCellDescent(style) / em;
            // The capital height is the top of the 'H' outline; if that is not positive, or not a
            // number, the cell ascent is used instead, so edj is never a division by zero or NaN.
            capHeight = GetGlyph('H').bounds.top;
            if (!(capHeight > 0.0))
                capHeight = ascent;
            edj = EmSize / capHeight;
        }

        private Glyph GetGlyph(char c)
        {
            lock (sync)
            {
                Glyph g;
                if (glyphs.TryGetValue(c, out g))
                    return g;
                g = new Glyph();
                string s = c.ToString();
                using (GraphicsPath path = new GraphicsPath())
                using (Font font = new Font(family, EmSize, style, GraphicsUnit.Pixel))
                {
                    path.AddString(s, family, (int)style, EmSize, PointF.Empty, format);
                    g.advance = CADConst.Graph.MeasureString(s, font, PointF.Empty, format).Width;
                    if (path.PointCount > 0)
                    {
                        // The flattening tolerance comes from TessellationContext.ecz when
                        // positive, otherwise EmSize / 500 = 10.944 units, which is about 0.2 % of
                        // the em.
                        path.Flatten(new Matrix(), TessellationContext.ecz > 0.0 ? (float)TessellationContext.ecz : EmSize / 500f);
                        PointF[] pts = path.PathPoints;
                        byte[] types = path.PathTypes;
                        List<DPoint> figure = new List<DPoint>();
                        for (int i = 0; i < pts.Length; i++)
                        {
                            // A point type with low three bits 0 marks the start of a subpath, so
                            // the figure gathered so far is flushed before the new one begins.
                            if ((types[i] & 7) == 0)
                                AddFigure(g, figure);
                            // GDI+ puts Y downward from the top of the cell; ascent - Y moves the
                            // baseline to 0 and points Y up. For example, a point at Y = ascent
                            // lands at y = 0.
                            DPoint p = new DPoint(pts[i].X, ascent - pts[i].Y, 0.0);
                            figure.Add(p);
                            g.bounds.Expand(p);
                            // The 0x80 flag closes the subpath: the first point is repeated so the
                            // polyline is closed, and the figure is then flushed.
                            if ((types[i] & 0x80) != 0)
                            {
                                figure.Add(figure[0]);
                                AddFigure(g, figure);
                            }
                        }
                        AddFigure(g, figure);
                    }
                }
                glyphs.Add(c, g);
                return g;
            }
        }

        /// <summary>
        /// A figure with fewer than two points is dropped; the buffer is cleared either way for
        /// reuse.
        /// </summary>
        private static void AddFigure(Glyph g, List<DPoint> figure)
        {
            if (figure.Count > 1)
                g.figures.Add(figure.ToArray());
            figure.Clear();
        }

        /// <summary>
        /// Готовит контуры символов строки
        /// </summary>
        public void Loaded(string text)
        {
            foreach (char c in text)
                GetGlyph(c);
        }

        /// <summary>
        /// Границы строки в единицах контуров: от начала базовой линии до положения пера после
        /// последнего символа и по контурам символов. Заполняет метрики в единицах, заданных масштабом матрицы.
        /// </summary>
        internal DRect edo(string text, CADMatrix matrix, ref FontParams metrics)
        {
            DRect r = DRect.BadRect;
            // The origin is included, so an empty string or a string of spaces still gives a valid
            // rectangle.
            r.Expand(DPoint.Empty);
            double x = 0.0;
            foreach (char c in text)
            {
                Glyph g = GetGlyph(c);
                if (!DRect.IsBadRect(g.bounds))
                {
                    r.Expand(new DPoint(x + g.bounds.left, g.bounds.top, 0.0));
                    r.Expand(new DPoint(x + g.bounds.right, g.bounds.bottom, 0.0));
                }
                x += g.advance;
            }
            r.Expand(new DPoint(x, 0.0, 0.0));
            DPoint ax = matrix[0];
            DPoint ay = matrix[4];
            double sx = ax.Length;
            // sx is the length of the matrix X axis. When sx is zero, sy falls back to the Y axis
            // length.
            double sy = sx > 0.0 ? CADExtrusion.Vector(ax, ay).Length / sx : ay.Length;
            metrics.above = capHeight * sy;
            metrics.below = descent * sy;
            metrics.height = metrics.above + metrics.below;
            metrics.left = r.left * sx;
            metrics.right = r.right * sx;
            metrics.top = r.top * sy;
            metrics.bottom = r.bottom * sy;
            metrics.width = metrics.right - metrics.left;
            metrics.after = x * sx;
            // dx is positive when the pen ends past the outlines, for example after trailing
            // spaces; dy below CADMath.accuracy is clamped to 0.
            metrics.dx = metrics.after - metrics.right;
            metrics.dy = metrics.top - metrics.above;
            if (metrics.dy < CADMath.accuracy)
                metrics.dy = 0.0;
            return r;
        }

        /// <summary>
        /// Строка шрифта (от низа подстрочных до высоты прописных) в пределах по X заданных границ
        /// </summary>
        internal DRect eds(DRect bounds)
        {
            // The line box runs from -descent up to capHeight, whatever the outlines in bounds
            // reach.
            return new DRect(bounds.left, capHeight, bounds.right, -descent);
        }

        /// <summary>
        /// Контуры символов строки, преобразованные матрицей, как замкнутые полилинии
        /// </summary>
        public void GetPolyPolyline(string text, CADMatrix matrix, CADCollection<CADCollection<DPoint>> list)
        {
            double x = 0.0;
            foreach (char c in text)
            {
                Glyph g = GetGlyph(c);
                foreach (DPoint[] figure in g.figures)
                {
                    CADCollection<DPoint> poly = new CADCollection<DPoint>(figure.Length);
                    foreach (DPoint p in figure)
                        poly.Add(matrix.AffinePtXMat(new DPoint(p.X + x, p.Y, 0.0)));
                    list.Add(poly);
                }
                x += g.advance;
            }
        }
    }
}
