/*
 * Reads an arc's center, with z from the header elevation, its radius and its start and end angles
 * in degrees, plus an extrusion vector when Opts bit 1 is set.
 */
using CADImport;
namespace DwgObjects
{
    class ArcReader : EntityReader
    {
		public override void ReadData()
		{
			CADArc cADArc = (CADArc)Entity;
			cADArc.Point = ReadPoint(false);
			cADArc.Radius = Reader.ReadDouble();
			cADArc.StartParam = Reader.ReadAngle();
			cADArc.EndParam = Reader.ReadAngle();
			cADArc.aiv = true;
			if ((Opts & 1) != 0)
			{
				cADArc.Extrusion = ReadPoint(true);
			}
		}
	}
}
