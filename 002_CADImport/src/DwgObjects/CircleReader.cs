/*
 * Reads a circle's center, with z from the header elevation, its radius, and an extrusion vector
 * when Opts bit 1 is set.
 */
using CADImport;
namespace DwgObjects
{
    class CircleReader : EntityReader
    {
		public override void ReadData() {
			CADCircle cADCircle = (CADCircle)Entity;
			cADCircle.Point = ReadPoint(false);
			cADCircle.Radius = Reader.ReadDouble();
			cADCircle.aiv = true;
			if ((Opts & 1) != 0) {
				cADCircle.Extrusion = ReadPoint(true);
			}
		}
	}
}
