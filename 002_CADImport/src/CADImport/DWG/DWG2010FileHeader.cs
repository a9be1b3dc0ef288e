/*
 * Reads the leading fixed-size fields of a DWG 2010 file header from a byte array. The
 * MemoryStream serves only as a cursor: its Position marks where each field starts and is moved
 * past it.
 */
namespace CADImport.DWG
{
    using System;
    using System.IO;

    internal struct DWG2010FileHeader
    {
		internal int GpsRtId;
		internal int GpsLeftId;			// Unknown
		internal int GpsRightId;		// Unknown
		internal int GpsUnknown;		// Unknown
		internal int LastPageId;		// Last page of file
		internal ulong LastPageEndOffset;	// End of last page address
		internal ulong Hdr2Offset;		// Address of second header
		internal uint GapsAmount;		// Number of gaps in file
		internal uint PagesAmount;		// Number of pages in file
		internal uint PagesMapId;
		internal ulong PagesMapOffset;
		internal uint SectionsMapId;
		internal uint PagesMaxId;
		internal uint GapsMaxId;

		/// <summary>
		/// Reads nine fields (44 bytes) in order from stream.Position and leaves Position just past
		/// them. PagesMapId and the later fields are not set here. The buffer must hold 44 bytes
		/// from that offset, or BitConverter throws.
		/// </summary>
		public void Parse(byte[] buffer, MemoryStream stream)
		{
			GpsRtId = BitConverter.ToInt32(buffer, (int)stream.Position);
			stream.Position += 4;
			GpsLeftId = BitConverter.ToInt32(buffer, (int)stream.Position);
			stream.Position += 4;
			GpsRightId = BitConverter.ToInt32(buffer, (int)stream.Position);
			stream.Position += 4;
			GpsUnknown = BitConverter.ToInt32(buffer, (int)stream.Position);
			stream.Position += 4;
			LastPageId = BitConverter.ToInt32(buffer, (int)stream.Position);
			stream.Position += 4;
			LastPageEndOffset = BitConverter.ToUInt64(buffer, (int)stream.Position);
			stream.Position += 8;
			Hdr2Offset = BitConverter.ToUInt64(buffer, (int)stream.Position);
			stream.Position += 8;
			GapsAmount = BitConverter.ToUInt32(buffer, (int)stream.Position);
			stream.Position += 4;
			PagesAmount = BitConverter.ToUInt32(buffer, (int)stream.Position);
			stream.Position += 4;
		}
    }
}
