using CADImport;
namespace DwgObjects
{
    /// <summary>
    /// Размер (DIMENSION) файла R10-R12: блок, точки 10, 11, по битам Opts 12, тип, текст, точки 13-16, длина выноски, углы
    /// </summary>
    class DimensionEntityReader : EntityReader
    {
		/// <summary>
		/// Only the first two points are always present. Each further field is read only when its
		/// Opts bit is set, and in this order.
		/// </summary>
		public override void ReadData()
		{
			CADDimension dim = (CADDimension)Entity;
			Reader.FindBlock(dim);
			dim.Style = Reader.Converter.DimensionStyleByName(CADConst.StrStandart);
			dim.Scale = DPoint.One;
			dim.DefPoint = ReadPoint(true);
			dim.MiddlePoint = ReadPoint(false);
			if ((Opts & 1) != 0)
			{
				dim.Point = ReadPoint(false);
			}
			if ((Opts & 2) != 0)
			{
				// The whole byte replaces Flags. Bit 32 is added at the end.
				dim.Flags = (byte)Reader.fStream.ReadByte();
			}
			if ((Opts & 4) != 0)
			{
				dim.TextOverride = ReadLengthPrefixedString();
			}
			if ((Opts & 8) != 0)
			{
				dim.LinDefPoint1 = ReadPoint(true);
			}
			if ((Opts & 16) != 0)
			{
				dim.LinDefPoint2 = ReadPoint(true);
			}
			if ((Opts & 32) != 0)
			{
				dim.RadDefPoint = ReadPoint(true);
			}
			if ((Opts & 64) != 0)
			{
				dim.ArcDefPoint = ReadPoint(false);
			}
			if ((Opts & 128) != 0)
			{
				dim.LeaderLength = Reader.ReadDouble();
			}
			if ((Opts & 256) != 0)
			{
				dim.dimAngle = Reader.ReadAngle();
			}
			if ((Opts & 512) != 0)
			{
				// These values are read only to advance the stream.
				Reader.ReadDouble();
			}
			if ((Opts & 1024) != 0)
			{
				Reader.ReadDouble();
			}
			if ((Opts & 2048) != 0)
			{
				dim.TextRotation = Reader.ReadAngle();
			}
			// блок размера есть в файле: размер выводится им (32), а не строится заново
			if (dim.Block != null)
			{
				dim.Flags |= 32;
			}
		}
	}
}
