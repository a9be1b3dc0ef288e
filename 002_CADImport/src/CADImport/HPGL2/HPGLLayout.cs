/*
 * Layout that exposes its internally assigned paper size as read-only.
 */
using CADImport;
namespace CADImport.HPGL2 {
	public class HPGLLayout : CADLayout {
		internal PaperSize paperSize;
		public PaperSize PSize {get{return(this.paperSize);}}
	}
}
