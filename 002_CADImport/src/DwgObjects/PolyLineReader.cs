/*
 * Reads the header of a polyline whose vertices follow as separate records. Delay stops
 * ReadEntities from loading it at once; the inherited GetOwner makes it LastOwner so VertexReader
 * can attach vertices, and SeqendReader loads it when the sequence ends. Each optional field is
 * gated by one Opts bit.
 */
using CADImport;
using System;
namespace DwgObjects
{
    class PolyLineReader : EntityReader
    {
		public override void ReadData()
		{
			Delay = true;
			CADPolyLine cADPolyLine = (CADPolyLine)Entity;
			cADPolyLine.aiv = true;
			// Bit 1 of the flags byte marks the polyline closed.
			if ((Opts & 1) != 0)
			{
				cADPolyLine.Flags = Reader.fStream.ReadByte();
				cADPolyLine.Closed = ((cADPolyLine.Flags & 1) != 0);
			}
			if ((Opts & 2) != 0)
			{
				cADPolyLine.defaultStartWidth = (float)Reader.ReadDouble();
			}
			if ((Opts & 4) != 0)
			{
				cADPolyLine.defaultEndWidth = (float)Reader.ReadDouble();
			}
			if ((Opts & 8) != 0)
			{
				cADPolyLine.Extrusion = ReadPoint(true);
			}
			if ((Opts & 16) != 0)
			{
				cADPolyLine.MeshM = Reader.ReadUShort(Reader.fStream);
			}
			if ((Opts & 32) != 0)
			{
				cADPolyLine.MeshN = Reader.ReadUShort(Reader.fStream);
			}
			// Opts bit 64 supplies both mesh counts and overrides values read under bits 16 and
			// 32.
			if ((Opts & 64) != 0)
			{
				cADPolyLine.MeshM = Reader.ReadUShort(Reader.fStream);
				cADPolyLine.MeshN = Reader.ReadUShort(Reader.fStream);
			}
		}
	}
}
