/*
 * Reads the four corners of a solid or trace, each with z from the header elevation, plus an
 * extrusion when Opts bit 1 is set.
 */
using CADImport;
namespace DwgObjects
{
    class SolidReader : EntityReader
    {
		public override void ReadData()
		{
			CADSolid cADSolid = (CADSolid)Entity;
			cADSolid.Point = ReadPoint(false);
			cADSolid.Point1 = ReadPoint(false);
			cADSolid.Point2 = ReadPoint(false);
			cADSolid.Point3 = ReadPoint(false);
			if ((Opts & 1) != 0)
			{
				cADSolid.Extrusion = ReadPoint(true);
			}
		}
	}
}
