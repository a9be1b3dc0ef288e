/*
 * Reads a point entity; z comes from the record when Flag bit 4 is set and from Z otherwise, and
 * Opts bit 1 adds an extrusion.
 */
using CADImport;
namespace DwgObjects
{
    class PointReader : EntityReader
    {
		public override void ReadData()
		{
			CADPoint cADPoint = (CADPoint)Entity;
			cADPoint.Point = ReadPoint((Flag & 4) != 0);
			if ((Opts & 1) != 0)
			{
				cADPoint.Extrusion = ReadPoint(true);
			}
		}
	}
}
