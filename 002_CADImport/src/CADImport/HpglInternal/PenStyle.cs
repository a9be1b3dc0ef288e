/*
 * Holds one pen's color and width.
 */
using System.Drawing;
namespace CADImport.HpglInternal {
	internal class PenStyle {
		private Color color;
		public Color Color {get{return(this.color);}set{this.color=value;}}
		
		private double width;
		public double Width {get{return(this.width);}set{this.width=value;}}
	}
}
