using System;

namespace CADImport.Export
{
    /// <summary>
    /// Settings shared by the vector exporters (CGM, HPGL/2, XAML): the presenter settings plus the size of the output.
    /// The drawing's extents are fitted into the rectangle of output units that GetExportRect returns.
    /// </summary>
    public class ExportSettings : CADPresenterSettings
    {
        /// <summary>Output units per drawing unit</summary>
        protected double fdq = 1.0;
        /// <summary>Largest side of the output in output units (0 - no limit: fdq alone gives the size)</summary>
        protected double fdr;
        /// <summary>Extents of the exported drawing</summary>
        protected DRect fds = DRect.BadRect;

        /// <summary>
        /// Sets the scale (output units per drawing unit) and the largest side of the output (0 - none)
        /// </summary>
        internal void SetOutputSize(double scale, double maxSize)
        {
            fdq = scale;
            fdr = maxSize;
        }

        /// <summary>
        /// Extents of the exported drawing (set when the export starts)
        /// </summary>
        internal DRect Extents
        {
            get { return fds; }
            set { fds = value; }
        }

        public override void Assign(CADPresenterSettings entity)
        {
            base.Assign(entity);
            ExportSettings source = entity as ExportSettings;
            if (source != null)
            {
                fdq = source.fdq;
                fdr = source.fdr;
                fds = source.fds;
            }
        }

        /// <summary>
        /// Rectangle of output units the drawing is fitted into (left, top - the smaller Y, right, bottom): from (0, 0),
        /// scaled by fdq and, with fdr set, so that its larger side is fdq * fdr
        /// </summary>
        public virtual DRect GetExportRect()
        {
            double size = Math.Max(fds.Width, fds.Height), scale = fdq;
            if (fdr > 0 && size > 0)
                scale *= fdr / size;
            return new DRect(0.0, 0.0, fds.Width * scale, fds.Height * scale);
        }
    }
}
