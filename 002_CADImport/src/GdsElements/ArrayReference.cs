/*
 * Array of references to one structure, converted into a CADMInsert. The XY record supplies up to
 * three points kept in colrow: the origin, the point reached after all columns and the point
 * reached after all rows. ColRow supplies the counts. ToCADEntity places the base insert at the
 * origin and gets each spacing by projecting a displacement onto the rotated axis and dividing by
 * its count.
 */
using System;
using System.Collections.Generic;
using CADImport;
using CADImport.GDS;
using System.Drawing;

namespace GdsElements
{
    [Serializable]
	class ArrayReference : GDSStructureReference
	{
		List<Point> colrow = new List<Point>(3);
		short columns;
		short rows;

        public ArrayReference(double Units)
			: base(Units)
		{
		}

		public short Columns {
			get { return columns; }
			set { columns = value; }
		}

		public short Rows {
			get { return rows; }
			set { rows = value; }
		}

		public override CADEntity ToCADEntity(CADConverter conv)
		{
			// The base insert takes its position from xy, so the origin has to be set before
			// base.ToCADEntity runs.
			xy = colrow[0];
			CADMInsert res = new CADMInsert();
			res.AssignEntity(base.ToCADEntity(conv));
			res.NumCols = (ushort)columns;
			res.NumRows = (ushort)rows;
			double a = CADMath.Radian(angle);
			// Example: angle 90, origin (0, 0), colrow[1] = (0, 5000), 5 columns, units 0.001
			// gives (0·cos + 5000·sin) / 5 · 0.001 = 1.0.
			res.ColSpacing = units * ((colrow[1].X - xy.X) * Math.Cos(a) + (colrow[1].Y - xy.Y) * Math.Sin(a)) / columns;
			res.RowSpacing = units * ((colrow[2].Y - xy.Y) * Math.Cos(a) - (colrow[2].X - xy.X) * Math.Sin(a)) / rows;
			// Under the flip flag, rows run the opposite way, alongside the negated Y component of
			// aqf set in the base class.
			if (yFlipped)
				res.RowSpacing = -res.RowSpacing;
			res.Loaded(conv);

			return res;
		}
		
		public override string ToString()
		{
			return "Array of " + StructName;
		}

		/// <summary>
		/// Appends rather than overwrites, so the three XY points accumulate in order; returns the
		/// new point's index.
		/// </summary>
		public override int AddPt(int x, int y)
		{
			colrow.Add(new Point(x, y));
			return colrow.Count - 1;
		}
	}
}
