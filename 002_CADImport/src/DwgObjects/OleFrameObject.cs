/*
 * Parses an OLE2 frame body into a CADOLE2Frame: flags, up to 128 leading data bytes kept as
 * stored bytes, two points, aspect, then the remaining data as raw bytes.
 */
using System;
using System.Collections.Generic;
using CADImport;

namespace DwgObjects
{
	[Serializable]
	internal class OleFrameObject : EntityObject
	{
		internal override void ReadEntityFields(DwgReader r_r)
		{
			CADOLE2Frame ole = (CADOLE2Frame)Entity;
			ole.extraFlags = (byte)r_r.ReadBS(ref r_r.pointer);
			if (Version >= DWGVersion.R2000) r_r.ReadBS(ref r_r.pointer);
			int len = r_r.ReadBL(ref r_r.pointer);
			if (len >= 128)
			{
				ole.storedBytes.AddRange(r_r.ReadBytes(ref r_r.pointer, 128));
				len = len - 128;
				// The pointer counts bits; after rewinding, the skips and reads below consume
				// 16+4*192+176+8+56 = 1024 bits, exactly those 128 bytes.
				r_r.pointer -= 128 * 8;				//already read 128 bytes.
			}

			r_r.pointer = r_r.pointer + 16;
			ole.Point = r_r.Read3RD(ref r_r.pointer);
			r_r.Read3RD(ref r_r.pointer);
			ole.Point1 = r_r.Read3RD(ref r_r.pointer);
			r_r.Read3RD(ref r_r.pointer);

			r_r.pointer = r_r.pointer + 176;
			ole.Aspect = r_r.ReadRC(ref r_r.pointer);
			r_r.pointer = r_r.pointer + 56;
			if (len > 0) ole.rawBytes.AddRange(r_r.ReadBytes(ref r_r.pointer, len));
			if (Version >= DWGVersion.R2000) r_r.pointer = r_r.pointer + 8;
		}
	}
}
