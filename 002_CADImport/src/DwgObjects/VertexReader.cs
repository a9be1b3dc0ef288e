/*
 * Reads polyline vertices and attaches each to the polyline in LastOwner. Position, widths, bulge
 * and flags are optional; flags equal to 128 mean three or four 16-bit face indices follow.
 */
using CADImport;
using System;
namespace DwgObjects
{
    class VertexReader : EntityReader
    {
		/// <summary>
		/// LastOwner is left unchanged, so every vertex up to the sequence end joins the same
		/// polyline; with no polyline there the vertex is dropped.
		/// </summary>
		public override CADEntity GetOwner()
		{
			CADEntity cADEntity = Reader.LastOwner;
			if (!(cADEntity is CADPolyLine))
			{
				cADEntity = null;
			}
			return cADEntity;
		}
		public override void ReadData()
		{
			CADVertex cADVertex = (CADVertex)Entity;
			// Opts bit 32 means the vertex carries no position.
			if ((Opts & 32) == 0)
			{
				cADVertex.Point = ReadPoint(false);
			}
			if ((Opts & 1) != 0)
			{
				cADVertex.StartWidth = (float)Reader.ReadDouble();
			}
			if ((Opts & 2) != 0)
			{
				cADVertex.EndWidth = (float)Reader.ReadDouble();
			}
			if ((Opts & 4) != 0)
			{
				cADVertex.Bulge = Reader.ReadDouble();
			}
			if ((Opts & 8) != 0)
			{
				cADVertex.Flags = (byte)Reader.fStream.ReadByte();
			}
			// The test is on the whole flags byte, so 128 with other bits set reads no indices; a
			// fourth index needs Opts bit 256.
			if (cADVertex.Flags == 128)
			{
				cADVertex.PolyFaceVertexIndex1 = (short)Reader.ReadUShort(Reader.fStream);
				cADVertex.PolyFaceVertexIndex2 = (short)Reader.ReadUShort(Reader.fStream);
				cADVertex.PolyFaceVertexIndex3 = (short)Reader.ReadUShort(Reader.fStream);
				if ((Opts & 256) != 0)
				{
					cADVertex.PolyFaceVertexIndex4 = (short)Reader.ReadUShort(Reader.fStream);
				}
			}
			// Either of bits 64 or 128 clears the widths read above.
			if ((cADVertex.Flags & 192) != 0)
			{
				cADVertex.StartWidth = 0f;
				cADVertex.EndWidth = 0f;
			}
		}
	}
}
