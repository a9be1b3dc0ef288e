/*
 * Reads an MPolygon by reusing the hatch reader with its layout changes: a leading long before the
 * hatch fields, no associative value, boundaries that are all polylines, and a fill color with an
 * offset after the pattern data.
 */
using System;
using CADImport;
using G = DwgObjects.DwgReader;

namespace DwgObjects
{
	[Serializable()]
	class MPolygonObjectReader : HatchObjectReader
	{
		protected override void ReadAssociative()
		{
			// no thing here
		}

		/// <summary>
		/// Each path adds a list with BoundaryType 7 before ReadPolylineBoundary appends to the
		/// last list. The result is always false, so the base reader skips its bulge double.
		/// </summary>
		protected override bool ReadBoundaryData()
		{
			// for mpolygon
			bool hasbulges = false;
			
			CADMPolygon m = (CADMPolygon)Entity;
			long num_of_paths = Reader.ReadBL(ref Reader.pointer); // count of polylines
			for (int i = 0; i < num_of_paths; i++)
			{
				CAD2DBoundaryList list = new CAD2DBoundaryList();
				list.BoundaryType = (byte)7;
				m.BoundaryData.Add(list);
				ReadPolylineBoundary();
			}

			Reader.ReadBS(ref Reader.pointer);
			return hasbulges;
		}

		/// <summary>
		/// Entity must be a CADMPolygon, or the cast throws.
		/// </summary>
		protected override void ReadFillColorAndOffset()
		{
			CADMPolygon m = (CADMPolygon)Entity;
			m.FillColor = Reader.ReadCMC(this, ref Reader.pointer); 
			m.Offset = (CAD2DPoint)Reader.Read2RD(ref Reader.pointer);
		}

		internal override void ReadEntityFields(G r_r)
		{
			r_r.ReadBL(ref r_r.pointer);
			base.ReadEntityFields(r_r);
		}
	}
}
