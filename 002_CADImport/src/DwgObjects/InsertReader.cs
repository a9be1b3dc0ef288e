/*
 * Reads a block insertion: the block index through FindBlock, the insertion point, then optional X
 * scale, Y scale, rotation in degrees, Z scale and extrusion, each gated by its Opts bit.
 */
using CADImport;
namespace DwgObjects
{
    class InsertReader : EntityReader
    {
		public override void ReadData()
		{
			CADInsert cADInsert = (CADInsert)Entity;
			// Scale factors the record omits stay at 1.
			DPoint scale = new DPoint(1.0, 1.0, 1.0);
			// FindBlock consumes the 16-bit block index, so it must run before the point is read.
			Reader.FindBlock(cADInsert);
			cADInsert.Point = ReadPoint(false);
			if ((Opts & 1) != 0)
			{
				scale.X = Reader.ReadDouble();
			}
			if ((Opts & 2) != 0)
			{
				scale.Y = Reader.ReadDouble();
			}
			if ((Opts & 4) != 0)
			{
				cADInsert.Angle = (float)Reader.ReadAngle();
			}
			if ((Opts & 8) != 0)
			{
				scale.Z = Reader.ReadDouble();
			}
			if ((Opts & 256) != 0)
			{
				cADInsert.Extrusion = ReadPoint(true);
			}
			cADInsert.Scale = scale;
		}
	}
}
