using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using CADImport;
using Cgm;
using XamlExport;


namespace CADImport.Export.Xaml
{
    /// <summary>
    /// Export settings
    /// </summary>
    public class XamlExportSettings : ExportSettings
    {
        #region Construction
        /// <summary>
        /// Empty constructor
        /// </summary>
        public XamlExportSettings()
        {
        }

        #endregion
    }
}

namespace XamlExport
{
    /// <summary>
    /// Exports CAD drawings to XAML
    /// </summary>
    internal class XamlExporter : Cgm.ExportRenderBase<PointF, CADImport.Export.Xaml.XamlExportSettings>
    {
        #region private variables

        // Field to store XAML creator 
        private XamlWriter _xmlConvert;

        #endregion

        /// <summary>
        /// XAML writer used during export
        /// </summary>
        internal XamlWriter XamlConverter
        {
            get
            {
                return _xmlConvert;
            }
        }

        #region XamlExporter constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public XamlExporter()
            : base()
        {
            // Settings start at their defaults; BeforeExport reads BackgroundColor from them for
            // the root Canvas.
            ExportSettings = new CADImport.Export.Xaml.XamlExportSettings();

            UseDoubleBuffering = false;
        }
        #endregion

        /// <summary>
        /// Transpose point in image matrix to window matrix
        /// </summary>
        protected  override PointF CalcPoint(DPoint point, CADMatrix matrix)
        {
            // Transforms the point into output coordinates, then narrows doubles to float, so very
            // large or very precise coordinates lose digits.
            DPoint p1 = matrix.PtXMat(point);
            return new PointF((float)p1.X, (float)p1.Y);
        }

        /// <summary>
        /// Flush content of the writer and release it
        /// </summary>
        public override void Dispose()
        {
            // The writer is flushed and dropped before the base class is disposed. Clearing the
            // field makes a second Dispose skip it.
            if (_xmlConvert != null)
            {
                _xmlConvert.Dispose();
                _xmlConvert = null;
            }

            base.Dispose();
        }

        #region private methods

        /// <summary>
        /// Escape text embedded in XAML 
        /// </summary>
        private string ControlXMLText(string valToEmbed)
        {
            // The ampersand must be replaced first. Otherwise the ampersands added by the later
            // replacements would be escaped again, and "<" would end up as "&amp;lt;".
            string[] origSeq = new string[] { "&", "<", ">", "\"" };
            string[] repSeq = new string[] { "&amp;", "&lt;", "&gt;", "&quot;" };
            string Result = valToEmbed;

            for (int i = 0; i < origSeq.Length; i++)
            {
                Result = Result.Replace(origSeq[i], repSeq[i]);
            }

            return Result;
        }

        /// <summary>
        /// Write solid brush in XAML.
        /// </summary>
        private void WriteColor(int brushToUse)
        {
            _xmlConvert.WriteElement("SolidColorBrush", XamlWriter.FormatStringAttribute("Color", TransformBrushToString(brushToUse)));
        }

        /// <summary>
        /// Wrapper for brushes.
        /// </summary>
        private void WriteBrush(string brushTypeEleemt)
        {
            // Writes a property element such as Path.Fill holding a SolidColorBrush in the current
            // drawing colour. It must be written while the owning element is still open.
            _xmlConvert.BeginContainer(brushTypeEleemt, true);
            this.WriteColor(base.CurrentDrawingColor.ToArgb());
            _xmlConvert.EndContainer(brushTypeEleemt);

        }
        /// <summary>
        /// ColorTranslator.ToHtml yields "#RRGGBB" here and drops alpha, so 0x80FF0000 becomes
        /// "#FF0000".
        /// </summary>
        private string TransformBrushToString(int brushValue)
        {
            return System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(brushValue));
        }

        /// <summary>
        /// This method writes a series of polylines as one path.
        /// In XAML each figure has a starting point and consecutive line segments. The figures are divided by counts.
        /// </summary>
        /// <param name="polyLinePointers">Polyline points</param>
        /// <param name="counts">Counts for polylines</param>
        private void DrawPenFig(PointF[] polyLinePointers, int[] counts)
        {
            // Leaves the Path element open, so the caller can add Path.Fill before writing the
            // closing Path tag.
            _xmlConvert.BeginContainer("Path", true, XamlWriter.FormatNumberAttribute("StrokeThickness", base.CurrentDrawingWidth),
                XamlWriter.FormatStringAttribute("Stroke", this.TransformBrushToString(base.CurrentDrawingColor.ToArgb())));
            _xmlConvert.BeginContainer("Path.Data", true);

            _xmlConvert.BeginContainer("PathGeometry", true);

            // idxOff walks the flat point array. With counts {3, 2}, points 0-2 form the first
            // figure and points 3-4 the second. Each count must be at least 1 and the counts
            // together no more than the array length, or the copy or tmp[0] throws.
            int idxOff = 0;
            PointF[] tmp = null;
            for (int i = 0; i < counts.Length; i++)
            {
                tmp = new PointF[counts[i]];
                Array.Copy(polyLinePointers, idxOff, tmp, 0, tmp.Length);

                //write for XAML
                _xmlConvert.BeginContainer("PathFigure", true, XamlWriter.FormatPointAttribute("StartPoint", tmp[0]));
                // The segment's points include the start point again, so the first segment has
                // zero length.
                _xmlConvert.WriteElement("PolyLineSegment", XamlWriter.FormatPointsAttribute("Points", tmp));
                _xmlConvert.EndContainer("PathFigure");

                idxOff += tmp.Length;
            }

            _xmlConvert.EndContainer("PathGeometry");                  
            _xmlConvert.EndContainer("Path.Data");                  
        }

        /// <summary>
        /// Writes the opening tag of a polyline with its stroke and points.
        /// </summary>
        /// <param name="points">Polyline points</param>
        private void DrawPenPolyline(PointF[] points)
        {
            //start to write polyline
            _xmlConvert.BeginContainer("Polyline", true, XamlWriter.FormatNumberAttribute("StrokeThickness", base.CurrentDrawingWidth),
                XamlWriter.FormatStringAttribute("Stroke", this.TransformBrushToString(base.CurrentDrawingColor.ToArgb())),
                XamlWriter.FormatPointsAttribute("Points", points));
        }

        #endregion

        /// <summary>
        /// All entities are drawn
        /// </summary>
        protected override CADPresenter.CADViewMode IsInViewVolume(CADEntity Ent)
        {
            // Every entity is reported as drawable, so nothing is culled against the view.
            return CADPresenter.CADViewMode.Draw;
        }

        #region Derived funcitons from CADPresenter SimAbsDrawObject

        /// <summary>
        ///  Images are not written
        /// </summary>
        public override void DrawImage(Image image, PointF[] points, bool transparent, System.Drawing.Color transparentColor)
        {

        }

        /// <summary>
        /// Method to write a PolyLine given PointF array and 'closed' parameter.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="closed"></param>
        public override void DrawPolyline(PointF[] points, bool closed)
        {
            // A closed polyline repeats its first point at the end, so 4 points become 5 with the
            // last equal to the first.
            if (closed && points.Length > 0)
            {
                PointF[] closedPts = new PointF[points.Length + 1];
                Array.Copy(points, closedPts, points.Length);
                closedPts[points.Length] = points[0];
                points = closedPts;
            }
            DrawPenPolyline(points);

            //write polyline closing tag
            _xmlConvert.EndContainer("Polyline");
        }

        /// <summary>
        /// Method to write in line
        /// </summary>
        /// <param name="p1">p1 coordinate</param>
        /// <param name="p2">p2 coordinate</param>
        public override void DrawLine(PointF p1, PointF p2)
        {
            //write line data 
            _xmlConvert.WriteElement("Line", XamlWriter.FormatStringAttribute("Stroke", this.TransformBrushToString(base.CurrentDrawingColor.ToArgb())),
                            XamlWriter.FormatNumberAttribute("X1", p1.X), XamlWriter.FormatNumberAttribute("Y1", p1.Y),
                            XamlWriter.FormatNumberAttribute("X2", p2.X), XamlWriter.FormatNumberAttribute("Y2", p2.Y),
                            XamlWriter.FormatNumberAttribute("StrokeThickness", base.CurrentDrawingWidth));
        }

        /// <summary>
        /// Writes the outlines of the CAD objects as a path
        /// </summary>
        /// <param name="intPoints">Pointer array</param>
        /// <param name="counts">Counts for the pointer array</param>
        /// <param name="allClosed">Determine whether all the figures in the pointer array is closed</param>
        public override void DrawPolyPolyLine(PointF[] intPoints, int[] counts, bool allClosed)
        {
            if (allClosed)
            {
                // Each figure gains one closing point, so the array grows by counts.Length. Counts
                // {3, 2} over 5 points become {4, 3} over 7.
                PointF[] closedPts = new PointF[intPoints.Length + counts.Length];
                int[] closedCounts = new int[counts.Length];
                int src = 0, dst = 0;
                for (int i = 0; i < counts.Length; i++)
                {
                    Array.Copy(intPoints, src, closedPts, dst, counts[i]);
                    // dst + counts[i] is the slot just past the copied figure, and src still
                    // points at that figure's first point.
                    closedPts[dst + counts[i]] = intPoints[src];
                    closedCounts[i] = counts[i] + 1;
                    src += counts[i];
                    dst += counts[i] + 1;
                }
                intPoints = closedPts;
                counts = closedCounts;
            }
            this.DrawPenFig(intPoints, counts);

            //write path closing tag
            _xmlConvert.EndContainer("Path");
        }

        /// <summary>
        /// Render filled figures - PolyPoly line with simple XAML extension.
        /// </summary>
        public override void FillPolyPolyLine(PointF[] intPoints, int[] counts)
        {
            // Order matters here: Path.Data, then Path.Fill, then the closing tag, all inside the
            // Path opened by DrawPenFig.
            this.DrawPenFig(intPoints, counts);

            this.WriteBrush("Path.Fill");

            //write path closing tag
            _xmlConvert.EndContainer("Path");
        }
        
        /// <summary>
        /// Render filled figures - PolyLine with simple XAML extension.
        /// </summary>
        public override void FillPolyline(PointF[] points)
        {
            // The fill goes inside the still-open Polyline element, before its closing tag.
            this.DrawPenPolyline(points);

            this.WriteBrush("Polyline.Fill");

            //write path closing tag
            _xmlConvert.EndContainer("Polyline");
        }

        /// <summary>
        /// Method to write text to XAML
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="font">Font</param>
        /// <param name="color">Color</param>
        /// <param name="point">Position</param>
        /// <param name="align">Alignment</param>
        public override void DrawString(string text, Font font, int color, PointF point, CADTextHorizontalAlign align)
        {
            // Only Bold and Italic are mapped; every other style writes Normal.
            string stylnow = "Normal";
            string weightnow = "Normal";
            if ((font.Style & FontStyle.Bold) != 0) weightnow = "Bold";
            if ((font.Style & FontStyle.Italic) != 0) stylnow = "Italic";

            // isInner false makes BeginContainer add the presentation namespace to the TextBlock.
            // The text is escaped because FormatStringAttribute inserts values unchanged.
            _xmlConvert.BeginContainer("TextBlock", false, XamlWriter.FormatStringAttribute("FontFamily", font.FontFamily.Name),
                        XamlWriter.FormatNumberAttribute("FontSize", font.Size), XamlWriter.FormatStringAttribute("Text", ControlXMLText(text)),
                        XamlWriter.FormatStringAttribute("FontStyle", stylnow), XamlWriter.FormatStringAttribute("FontWeight", weightnow),
                        XamlWriter.FormatNumberAttribute("Canvas.Left", point.X), XamlWriter.FormatNumberAttribute("Canvas.Top", point.Y),
                        XamlWriter.FormatStringAttribute("Foreground", TransformBrushToString(color)));
            _xmlConvert.EndContainer("TextBlock");
        }
        #endregion

        #region Export methods

        /// <summary>
        /// Preparation for the export.
        /// </summary>
        /// <param name="stream">Stream where to export</param>
        /// <param name="image">Image</param>
        public override void BeforeExport(Stream stream, CADImage image)
        {
            // The writer wraps the same stream given to the base. The root Canvas carries the
            // namespace and stays open until AfterExport.
            base.BeforeExport(stream, image);
            _xmlConvert = new XamlWriter(stream);

            //write header
            _xmlConvert.BeginContainer("Canvas", false, XamlWriter.FormatStringAttribute("Background", this.TransformBrushToString(ExportSettings.BackgroundColor))
                ,XamlWriter.FormatStringAttribute("Name", "CADImage"), 
                XamlWriter.FormatNumberAttribute("Height", image.AbsHeight),
                XamlWriter.FormatNumberAttribute("Width", image.AbsWidth));
        }

        /// <summary>
        /// The background is written with the canvas
        /// </summary>
        protected override void DrawBackground(int backColor, DRect rect)
        {

        }

        /// <summary>
        /// Terminating header information.
        /// </summary>
        public override void AfterExport()
        {
            // Closes the root Canvas. Every element opened since BeforeExport must already be
            // closed, because EndContainer does not check nesting.
            _xmlConvert.EndContainer("Canvas");                    
            base.AfterExport();
        }

        /// <summary>
        /// Adds two points.
        /// </summary>
        public override PointF Add_T(PointF p1, PointF p2)
        {
            return new PointF(p1.X + p2.X, p1.Y + p2.Y);
        }

        /// <summary>
        /// Subtracts two points.
        /// </summary>
        public override PointF Sub_T(PointF p1, PointF p2)
        {
            return new PointF(p1.X - p2.X, p1.Y - p2.Y);
        }

        /// <summary>
        /// Compares two points.
        /// </summary>
        public override bool IsEqual_T(PointF p1, PointF p2)
        {
            return ((p1.X == p2.X) && (p1.Y == p2.Y));
        }

        /// <summary>
        /// Converts a CAD point to a rounded PointF.
        /// </summary>
        public override PointF ConvertTo_T(DPoint p)
        {
            // Coordinates become integer values, unlike CalcPoint, which keeps fractional float
            // values.
            return new PointF(CADConst.ToInt(p.X), CADConst.ToInt(p.Y));
        }
        #endregion
    }
}
