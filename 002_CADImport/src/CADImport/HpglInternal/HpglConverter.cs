/*
 * Converter for HPGL images. After base and section initialization, it registers 17 numbered line
 * types built from CadConstants.LineTypeBase.
 */
using System;
using System.Drawing.Drawing2D;
using CADImport;
using CADImport.HPGL2;
using CADImport.FaceModule;
namespace CADImport.HpglInternal {
	internal class HpglConverter : CADConverter {
		private HpglReader hpReader;
		public HpglReader HPReader {get{return(hpReader);}set{hpReader=value;}}
		
		public HpglConverter() { DefaultLayoutIndex = 0; } // the first page is shown first

		public override void Dispose() {
			CADConst.DisposeObject(hpReader);
			hpReader = null;
			base.Dispose();
		}

		public override void Initialize() {
			base.Initialize();
			InitializeSections();
			// This must come after InitializeSections, because AddLineType reads the LTypes
			// section count to build each name.
			this.InitLTypes();
		}
		
		private void AddLineType(double[] i) {
			CADLineType q = new CADLineType();
			// Names are numbered from the current section count, so an empty section yields
			// "LType_001" through "LType_017".
			q.Name = "LType_" + (this.GetSection(ConvSection.LTypes).Count + 1).ToString("000");
			q.Lines.Initialize(i);
			GetSection(ConvSection.LTypes).AddEntity(q);
        	this.Loads(q);
		}
		
		public void InitLTypes() {
			// The loop count of 17 matches the length of CadConstants.LineTypeBase.
			for (int i = 0; i < 17; i++) {
				double[] q = new double[CadConstants.LineTypeBase[i].Length];
				// For example, a dash of 0.25 becomes 2.5 and a gap of -0.1 becomes -1.
				for (int r = 0; r < CadConstants.LineTypeBase[i].Length; r++) q[r] = CadConstants.LineTypeBase[i][r] * 10;
				this.AddLineType(q);
			}
		}
		internal override String DefaultFontName {get{return("Calibri light");}}
	}
}
