/*
 * Adds the placement shared by structure references and text: a single reference point, a
 * magnification starting at 1, an angle starting at 0 and the STRANS flag word.
 */
using System;
using System.Drawing;

namespace CADImport.GDS
{
	[Serializable]
	public abstract class GDSStransObject : GDSObject
	{
		public GDSStransObject(double Units) : base(Units)
		{
		}

		protected Point xy;

		public double Mag {
			get { return mag; }
			set { mag = value; }
		}
		protected double mag = 1.0;

		public double Angle {
			get { return angle; }
			set { angle = value; }
		}
		protected double angle = 0;

		public short Strans {
			get { return strans; }
			// Bit 15 (0x8000) of the value is cached in yFlipped each time Strans is set, so the
			// mirror flag is fixed at read time.
			set { strans = value; yFlipped = ((value >> 15) & 1) == 1; }
		}
		protected short strans;

		protected bool yFlipped;

		/// <summary>
		/// Keeps only the latest point: each call overwrites xy, and the returned index is always
		/// 0.
		/// </summary>
		public override int AddPt(int x, int y)
		{
			xy = new Point(x, y);
			return 0;
		}
	}
}
