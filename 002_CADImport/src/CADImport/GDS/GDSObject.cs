/*
 * Common base for elements read from a GDSII stream. Each element keeps a layer number, a data
 * type, a width and the units factor it was created with. It takes integer coordinates through
 * AddPt and converts itself with ToCADEntity, which yields null by default here.
 */
using System;

namespace CADImport.GDS
{
	[Serializable]
	public abstract class GDSObject
	{
		public GDSObject(double Units)
		{
			this.units = Units;
		}

		public byte Layer {
			get { return layer; }
			set { layer = value; }
		}
		byte layer;

		public short DataType {
			get { return dataType; }
			set { dataType = value; }
		}
		short dataType;

		public virtual double Width {
			get { return width; }
			set { width = value; }
		}
		double width;

		public virtual double Units {
			get { return units; }
			set { units = value; }
		}
		protected double units;

		public virtual int AddPt(int x, int y)
		{
			return 0;
		}

		public virtual CADEntity ToCADEntity(CADConverter conv)
		{
			return null;
		}

		/// <summary>
		/// Scales integer database coordinates by units into a point on z = 0; with units 0.001,
		/// (1000, -250) becomes (1.0, -0.25, 0).
		/// </summary>
		public virtual DPoint GetPoint(System.Drawing.Point point)
		{
			return new DPoint(point.X * units, point.Y * units, 0.0);
		}
	}
}
