using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using CADImport;
using CADImport.Export;

namespace Cgm
{
    /// <summary>Represents a presentation of writing in the HPGL format.</summary>
    class HpglPainter : ExportRenderBase<Point, HPGLExportSettings>
    {
        /// <summary>
        /// Buffered HPGL commands, written to the stream only in AfterExport.
        /// </summary>
        private List<string> GraphicsList;
        private List<string> TotalGraphicsList;
        private int CurrentColor;
        /// <summary>
        /// First point of the last run, which CloseFigure draws back to.
        /// </summary>
        private Point cursorPoint;
        private double penwidth;
        private StreamWriter haSw;
        private List<HPGLCmd> ignoreCmdList;

        /// <summary>Creates the lists of HPGL commands.</summary>
        public HpglPainter()
        {
            GraphicsList = new List<string>();
            TotalGraphicsList = new List<string>();
        }

        /// <summary>Closes the output writer and releases resources.</summary>
        public override void Dispose()
        {
            // Assumes BeforeExport created haSw. Closing the writer also closes the stream passed
            // to BeforeExport.
            haSw.Close();
            base.Dispose();
        }

        /// <summary> Gets additional vector for <see cref="ExportRenderBase{T, TSettings}"/> class.</summary>
        protected override DPoint DirectionalAxis
        {
            get { return new DPoint(1, -1, 1); }
        }

        protected override Point CalcPoint(DPoint point, CADMatrix matrix)
        {
            double x = 0, y = 0;
            CADMath.TransformPoint(point, matrix, ref x, ref y);
            // The cast truncates toward zero, so -2.7 becomes -2. ConvertTo_T rounds through
            // CADConst.ToInt instead.
            return new Point((int)x, (int)y);
        }

        private void AddPoints(Point[] points, int start, int cnt)
        {
            // Runs outside the array are skipped without output.
            if (points == null || start < 0 || start + cnt > points.Length) return;
            var move = "PU";
            cursorPoint.X = points[start].X;
            cursorPoint.Y = points[start].Y;
            for (int i = start; i < start + cnt; i++)
            {
                // The first point moves pen-up and the rest draw pen-down, for example "PU10,20;"
                // then "PD30,40;".
                GraphicsList.Add(string.Format("{0}{1},{2};", move, points[i].X, points[i].Y));
                move = "PD";
            }
        }

        private void SetColor(int color)
        {
            if (!ignoreCmdList.Contains(HPGLCmd.PW))
            {
                // ".0" is appended so the split always has a fraction. For example, 0.25 gives
                // "PW0.25;" and 1 gives "PW1.0;".
                var w = (Math.Round(penwidth, 3).ToString(CADConst.bno) + ".0").Split('.');
                GraphicsList.Add("PW" + w[0] + "." + w[1] + ";");
            }
            // Pen width is written on every call; the colour is written only when it changes.
            // CurrentColor starts at 0.
            if (color == CurrentColor) return;
            CurrentColor = color;
            var col = Color.FromArgb(color);
            // Alpha is ignored, and pure black is written as 1,1,1.
            if (col.R == 0 && col.G == 0 && col.B == 0)
                GraphicsList.Add(string.Format("PC1,{0},{1},{2};", 1, 1, 1));
            else GraphicsList.Add(string.Format("PC1,{0},{1},{2};", col.R, col.G, col.B));
        }

        /// <summary>Converts the original point to the formatted point.</summary>
        /// <param name="point">Original point.</param>
        /// <returns>Formatted point.</returns>
        protected override Point GetAdditionalPoint(Point point)
        {
            return point;
        }

        /// <summary>Draw a polyline/polygon on the canvas using a foreground pen.</summary>
        /// <param name="points">point coordinates.</param>
        /// <param name="closed">Flag indicating that the polyline is closed.</param>
        public override void DrawPolyline(Point[] points, bool closed)
        {
            SetColor(CurrentDrawingColor.ToArgb());
            AddPoints(points, 0, points.Length);
        }

        /// <summary>Draws and fills a polygon on the canvas using a foreground pen and brush.</summary>
        /// <param name="points">array of points defining a polygon.</param>
        public override void FillPolyline(Point[] points)
        {
            SetColor(CurrentDrawingColor.ToArgb());
            // PU to the start, PM0 opens polygon mode, the outline is recorded, then PM2 closes it
            // and FP fills.
            AddPoints(points, 0, 1);
            GraphicsList.Add("PM0;");
            AddPoints(points, 0, points.Length);
            GraphicsList.Add("PM2;FP;");
        }

        /// <summary>Draws one or more serised polylines/polylines on the canvas using a foreground pen.</summary>
        /// <param name="intPoints">Points coordinates for any number of polylines/polygons.</param>
        /// <param name="counts">
        /// Defines the line segments - polylines can be unconnecting or connceting.</param>
        /// <param name="allClosed">flag indicating whether the bounding polylines are closed.</param>
        public override void DrawPolyPolyLine(Point[] intPoints, int[] counts, bool allClosed)
        {
            SetColor(CurrentDrawingColor.ToArgb());
            int p = 0;
            for (int i = 0; i < counts.Length; i++)
            {
                // Counts are consumed in order from the start of intPoints, so their sum must not
                // exceed its length.
                AddPoints(intPoints, p, counts[i]);
                p = p + counts[i];
            }
        }

        /// <summary>Draws and fills an area bounded by several serialsed polylines/polygons on the canvas using a foreground pen and brush.</summary>
        /// <param name="intPoints">Points coordinates for any number of polylines/polygons.</param>
        /// <param name="counts">
        /// Defines the line segments - polylines can be unconnecting or connceting.</param>
        public override void FillPolyPolyLine(Point[] intPoints, int[] counts)
        {
            SetColor(CurrentDrawingColor.ToArgb());
            AddPoints(intPoints, 0, 1);
            int p = 0;
            GraphicsList.Add("PM0;");
            for (int i = 0; i < counts.Length; i++)
            {
                AddPoints(intPoints, p, counts[i]);
                // PM1 closes each subpolygon before the next one starts.
                GraphicsList.Add("PM1;");
                p = p + counts[i];
            }
            GraphicsList.Add("PM2;FP;");
        }

        /// <summary>Images are not written to HPGL output.</summary>
        /// <param name="image">Inserting image.</param>
        /// <param name="points">Points coordinates for inserting image.</param>
        /// <param name="transparent">Draw a transparency of image.</param>
        /// <param name="transparentColor">Color transparencies of image.</param>
        public override void DrawImage(Image image, Point[] points, bool transparent, Color transparentColor)
        {
        }

        /// <summary>Closes a current figure.</summary>
        public override void CloseFigure()
        {
            GraphicsList.Add(string.Format("PD{0},{1};", cursorPoint.X, cursorPoint.Y));
        }

        /// <summary>Called before produce of a output bitmap.</summary>
        /// <param name="stream">Output stream.</param>
        /// <param name="image">Your image is displayed.</param>
        public override void BeforeExport(Stream stream, CADImage image)
        {
            // CADExportSettings must be HPGLExportSettings. Sorting reorders the settings' own
            // list.
            ignoreCmdList = (CADExportSettings as HPGLExportSettings).IgnoreCmd;
            ignoreCmdList.Sort();
            base.BeforeExport(stream, image);
            haSw = new StreamWriter(stream);
            GraphicsList.Clear();
            // The UEL escape and PJL lines open a printer job; the same escape in AfterExport ends
            // it.
            if (!ignoreCmdList.Contains(HPGLCmd.PJL))
            {
                GraphicsList.Add("\u001B%-12345X@PJL SET RESOLUTION = 300");
                GraphicsList.Add("@PJL SET ORIENTATION = LANDSCAPE");
            }
            // IN resets the plotter and SP1 selects pen 1.
            GraphicsList.Add("IN;SP1;");
        }

        /// <summary>Writes the commands, then lifts the pen, stores it and ends the PJL job.</summary>
        public override void AfterExport()
        {
            // PU lifts the pen and SP0 puts it away before the buffer is written.
            GraphicsList.Add("PU;SP0;");
            if (!ignoreCmdList.Contains(HPGLCmd.PJL))
                GraphicsList.Add("\u001B%-12345X");
            foreach (var line in GraphicsList)
                haSw.WriteLine(line);
            haSw.Flush();
            base.AfterExport();
        }

        /// <summary>Used pen for the object.</summary>
        /// <param name="sender">Object for which to find a an destination pen.</param>
        /// <see cref="CADImport.CADPresenterPenBrushCache"/>
        protected override void ApplyPen(CADEntity sender)
        {
            base.ApplyPen(sender);
            // The width is stored per entity and written by the next SetColor.
            penwidth = EntityLineWeight(sender);
        }

        /// <summary>
        /// Draws the drawing space.
        /// </summary>
        /// <param name="backColor">Gets background color.</param>
        /// <param name="rect">Current extents.</param>
        protected override void DrawBackground(int backColor, DRect rect)
        {
        }

        /// <summary>Addition operation.</summary>
        public override Point Add_T(Point p1, Point p2)
        {
            return new Point(p1.X + p2.X, p1.Y + p2.Y);
        }
        /// <summary>Subtraction operation.</summary>
        public override Point Sub_T(Point p1, Point p2)
        {
            return new Point(p1.X - p2.X, p1.Y - p2.Y);
        }
        /// <summary>Equality comparison.</summary>
        public override bool IsEqual_T(Point p1, Point p2)
        {
            return p1.X == p2.X && p1.Y == p2.Y;
        }
        /// <summary>Convert from <see cref="DPoint"/>.</summary>
        public override Point ConvertTo_T(DPoint p) { return new Point(CADConst.ToInt(p.X), CADConst.ToInt(p.Y)); }
    }
}
