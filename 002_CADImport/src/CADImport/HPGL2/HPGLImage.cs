/*
 * Loads an HPGL drawing into the image and derives a paper size from it. LoadFromFile and
 * LoadFromStream run the same steps: create an HpglReader, read the input, compute extents, then
 * recompute the paper size. Any exception from these steps is swallowed, and the finally block
 * still disposes the reader. UpdatePaperSize takes each paper dimension either from paperPoint or
 * from the scaled drawing extents. It uses paperPoint only when UsePSInstr is set and that
 * coordinate is neither zero nor the default page size. When margins are used, it then shrinks
 * both dimensions to 80%.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using CADImport;
using CADImport.HpglInternal;
namespace CADImport.HPGL2 {
	public class HPGLImage : CADImage {
		private Pen pen;
		
		private DPoint paperPoint;
		
		private int paperWidth;
		
		private int paperHeight;
		
		private bool usePSInstr;
		/// <summary>
		/// Changing UsePSInstr recomputes the paper size at once, but assigning the value it
		/// already holds does nothing.
		/// </summary>
		internal bool UsePSInstr {get{return(this.usePSInstr);}set
		{if(value!=this.usePSInstr){this.usePSInstr=value;this.UpdatePaperSize();}}}
		
		public HPGLImage() {
			this.pen = new Pen(CADConst.clNone);
			this.paperPoint = new DPoint(CadConstants.defPageWidth, CadConstants.defPageHeight, 0d);
			this.acs = HpglReader.HpglClipboardFormat;
			// These are only starting values, because each load overwrites them through
			// UpdatePaperSize.
			this.paperWidth = 21000;
			this.paperHeight = 29200;
			Converter.SHXSettings.UseSHXFonts = false;
			this.ace = CombineMode.Replace;
		}
		public override void Dispose() {
			pen = null;
			base.Dispose();
		}
		
		public override void LoadFromFile(String path) {
			HpglReader reader = null;
			try {
				reader = new HpglReader(abo);
				if (CADImage.fzw()) abe = true;
				if (path!=null)
					reader.ReadFile(path);
				// Extents must be computed first, because UpdatePaperSize reads GetScaledWidth and
				// GetScaledHeight, which depend on AbsWidth and AbsHeight.
				this.GetExtents();
				this.UpdatePaperSize();
			} catch (System.Exception) {
			} finally {
				CADConst.DisposeObject(reader);
				reader = null;
				this.h();
			}
		}

		public override void LoadFromStream(Stream str) {
			HpglReader reader = null;
			try {
				reader = new HpglReader(abo);
				if (CADImage.fzw()) abe = true;
				if (str!=null)
					reader.ReadStream(str);
				this.GetExtents();
				this.UpdatePaperSize();
			} catch (System.Exception) {
			} finally {
				CADConst.DisposeObject(reader);
				reader = null;
				this.h();
			}
		}
		
		private void UpdatePaperSize() {
			if (UsePSInstr) {
				// The default-size check lets a paperPoint still holding CadConstants.defPageWidth
				// fall back to the extents-based width.
				if ((paperPoint.X != 0)&&(paperPoint.X != CadConstants.defPageWidth)) paperWidth = (int)Math.Abs(Math.Round(paperPoint.X * CADConst.bmj * 100));
				else paperWidth = (int)Math.Round(this.GetScaledWidth() * 100 / 40.0);
				if ((paperPoint.Y != 0)&&(paperPoint.Y != CadConstants.defPageHeight)) paperHeight = (int)Math.Abs(Math.Round(paperPoint.Y * CADConst.bmj * 100));
				else paperHeight = (int)Math.Round(this.GetScaledHeight() * 100 / 40.0);
			} else {
				paperWidth = (int)Math.Round(this.GetScaledWidth() * 100 / 40.0);
				paperHeight = (int)Math.Round(this.GetScaledHeight() * 100 / 40.0);
			}
			if (!IsWithoutMargins) {
				// Continuing the example, 2100 becomes Round(1680.0) = 1680.
				paperWidth = (int)Math.Round(paperWidth * 0.8);
				paperHeight = (int)Math.Round(paperHeight * 0.8);
			}
		}
		
		protected override CADConverter CreateConverter() {
			return new HpglConverter();
		}
		internal int GetScaledHeight() {
			// Adding 0.5 before Math.Round pushes most fractional products upward, so 0.2 becomes
			// Round(0.7) = 1. A zero product gives Round(0.5) = 0 under banker's rounding, and the
			// next line raises that to 1 so the paper size is never zero.
			int i = (int)Math.Round(acc * AbsHeight + 0.5);
			if (i == 0) i = 1;
			return(i);
		}
		internal int GetScaledWidth() {
			int i = (int)Math.Round(acc * AbsWidth + 0.5);
			if (i == 0) i = 1;
			return(i);
		}
		internal override double ahv() {
			CADConst.DoScale2D(ref Painter.cbw);
			return(Painter.cbw.yScale * ach);
		}
		internal override bool a() {return(true);}
	}
}
