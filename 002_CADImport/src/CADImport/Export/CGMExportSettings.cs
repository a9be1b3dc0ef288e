using System;

namespace CADImport.Export
{
	/// <summary>
	/// Settings for CGM exporting objects
	/// </summary>
	public class CGMExportSettings : ExportSettings
	{
		protected double curvePrecision;

		/// <summary>
		/// Initializes a new instance of the CGMExportSettings class
		/// </summary>
		public CGMExportSettings()
		{
			this.curvePrecision = 0d;
		}

		/// <summary>
		/// Gets or sets precision in converting curves in metres
		/// </summary>
		public double CurvePrecision { get { return this.curvePrecision; } set { this.curvePrecision = value; } }

		public override void Assign(CADPresenterSettings entity)
		{
			base.Assign(entity);

			// Only another CGMExportSettings supplies a precision; for any other settings object
			// the current value is kept.
			if (entity is CGMExportSettings)
			{
				this.curvePrecision = (entity as CGMExportSettings).curvePrecision;
			}
		}

		/// <summary>
		/// Gets drawing coordinates
		/// </summary>
		/// <returns>Drawing region</returns>
		public override DRect GetExportRect()
		{
			// The default precision of 0, or any negative value, leaves the export rectangle to
			// the base class.
			if (this.curvePrecision > 0)
			{
				double scale = fdq;

				if (fdr > 0)
				{
					// Scales so the larger side of fds becomes fdr times fdq. Example: fdq 1, fdr
					// 1000 and a 200 x 50 extent give a scale of 5.
					scale *= fdr / Math.Max(fds.Width, fds.Height);
				}

				// DRect takes its arguments as left, bottom, right, top.
				return new DRect(fds.left * scale, fds.bottom * scale, fds.right * scale, fds.top * scale);
			}

			return base.GetExportRect();
		}
	}
}
