/*
 * Places another structure by name. ToCADEntity builds a CADInsert for the block the converter
 * finds under StructName and returns null when aqe is still null after Block is assigned;
 * otherwise it copies the reference point, mag, angle and layer onto the insert.
 */
using System;

namespace CADImport.GDS
{
	[Serializable]
	public class GDSStructureReference : GDSStransObject
	{
		public GDSStructureReference(double Units) : base(Units)
		{
		}

		public string StructName {
			get { return structname; }
			set { structname = value.TrimEnd(new char[]{'\0'}); }
		}
		string structname;

		public override CADEntity ToCADEntity(CADConverter conv)
		{
			CADInsert insert = new CADInsert();
			insert.Block = conv.BlockByName(structname);
			if (insert.aqe == null)
				return null;
			insert.Point = GetPoint(xy);
			insert.aqf.X = mag;
			// The flip flag only negates the Y component of aqf: mag 2 with bit 15 of Strans set
			// gives (2, -2).
			insert.aqf.Y = yFlipped ? -mag : mag;
			insert.Converter = conv;
			insert.aqg = (float)angle;
			// Layers are looked up by the decimal text of the layer number, e.g. layer 7 as "7".
			insert.Layer = conv.LayerByName(Layer.ToString());

			return insert;
		}

		public override string ToString()
		{
			return "Reference to " + structname;
		}
	}
}
