using System;
using System.Drawing;
using System.IO;
using CADImport;
using CADImport.Export;

namespace Cgm
{
    /// <summary>
    /// Base of the vector exporters (CGM, HPGL/2, XAML): the drawing is drawn through the same CADPainter calls as on
    /// the screen, with a matrix that fits the drawing's extents into the output rectangle Settings.GetExportRect().
    /// The output's Y axis goes down from the rectangle's top (as on the screen and in XAML); DirectionalAxis mirrors
    /// an axis inside the rectangle where it is -1, so (1, -1, 1) gives the Y-up output of CGM and HP-GL/2.
    /// Life cycle: BeforeExport(stream, image), Draw, AfterExport(), Dispose().
    /// </summary>
    public abstract class ExportRenderBase<TPoint, TSettings> : CADPainter<TPoint>, IExportRender
        where TSettings : ExportSettings, new()
    {
        /// <summary>Output stream of the export</summary>
        protected Stream Stream;
        /// <summary>Width of a line of zero weight in output units</summary>
        private double hairline = 1.0;

        protected ExportRenderBase()
        {
            cbi = new TSettings();
        }

        public new TSettings Settings
        {
            get { return (TSettings)cbi; }
        }

        public TSettings ExportSettings
        {
            get { return (TSettings)cbi; }
            set { cbi = value; }
        }

        public ExportSettings CADExportSettings
        {
            get { return (ExportSettings)cbi; }
        }

        /// <summary>
        /// The exported interface is the model space
        /// </summary>
        public bool IsModel
        {
            get { return cbo != null && cbo.CurrentLayout != null && cbo.CurrentLayout.IsModel; }
        }

        public bool UseDoubleBuffering { get; set; }

        protected override DPoint DirectionalAxis
        {
            get { return new DPoint(1, 1, 1); }
        }

        /// <summary>
        /// Starts the export of image to stream: the matrix fits the drawing's extents into the export rectangle
        /// </summary>
        public virtual void BeforeExport(Stream stream, CADImage image)
        {
            Stream = stream;
            cbo = image;
            DRect ext = image.Extents;
            CADExportSettings.Extents = ext;
            DRect r = Settings.GetExportRect();
            double w = Math.Abs(r.right - r.left), h = Math.Abs(r.bottom - r.top), size = Math.Max(ext.Width, ext.Height);
            double s = DRect.IsBadRect(ext) || size <= 0 ? 1.0 : Math.Max(w, h) / size;
            DPoint ax = DirectionalAxis;
            cbw.matrix = new CADMatrix(new DPoint(ax.X * s, -ax.Y * s, ax.Z * s), DRect.IsBadRect(ext) ? DPoint.Empty
                : new DPoint((ax.X > 0 ? r.left : r.right) - ax.X * s * ext.left, (ax.Y > 0 ? r.top : r.bottom) + ax.Y * s * ext.top, 0.0));
            viewportRect = new DRect(Math.Min(r.left, r.right), Math.Max(r.top, r.bottom), Math.Max(r.left, r.right), Math.Min(r.top, r.bottom));
            hairline = Math.Max(w, h) / 1000.0;
            DoDrawMatrixChanged(this);
        }

        /// <summary>
        /// Draws the current interface of the image given to BeforeExport with the export matrix
        /// </summary>
        public override void Draw(Graphics e, RectangleF Rect, Region visibleRegion)
        {
            if (cbo == null)
                return;
            SetSpecialparameters();
            BeforeDraw(viewportRect);
            DrawEnt("CAD Import .NET - evaluation only");
            AfterDraw(viewportRect);
        }

        /// <summary>
        /// Ends the export (the exporters write their output here)
        /// </summary>
        public virtual void AfterExport()
        {
        }

        /// <summary>
        /// Line weights in output units (a drawing unit taken as a millimetre); lines of zero weight are a thousandth
        /// of the output's larger side wide
        /// </summary>
        protected override void ApplyPen(CADEntity sender)
        {
            base.ApplyPen(sender);
            double w = cbi.IsShowLineWeight ? EntityLineWeight(sender) * Math.Abs(cbw.matrix.Data[0]) * cbi.LineWeightScale : cbi.NullWidth;
            CurrentDrawingWidth = (float)Math.Max(w, hairline);
        }

        public override void Dispose()
        {
            Stream = null;
            base.Dispose();
        }
    }
}
