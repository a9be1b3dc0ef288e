/*
 * Reads a generic DWG object holding a list of group-coded items, using a fixed call sequence in
 * ReadData: header and item count, items, owner handle, then a finishing hook. Subclasses replace
 * NumItems, ReadItems or FinalizeObj to read other layouts. ResolveReferences later copies the
 * parsed owner handle, flags, handles and item list onto the HandledObject entity.
 */
using System;
using System.Collections.Generic;
using System.Text;
using App.Registration;
using CADImport;
using G = DwgObjects.DwgReader;

namespace DwgObjects
{
	[Serializable()]
	class ItemListObjectReader : DwgObject
	{
		protected ulong OwnerHandle ;
		protected int ExtraFlags;
		protected int ItemCount;
		protected DxfRecordList Items;

		/// <summary>
		/// Copies the values parsed in ReadData onto the entity; Entity must be a HandledObject.
		/// </summary>
		internal override void ResolveReferences(G r_r)
		{			
			HandledObject obj = (Entity as HandledObject);
			obj.agf = OwnerHandle;
			obj.agh = ExtraFlags;
			obj.agg = ownedHandles;
			obj.ahp = ownerHandle;
			obj.agi = Items;
		}

		internal override void ReadData(G r_r)
		{
			NumItems(r_r);
			ReadItems(r_r);
			ReadOwnerHandle(r_r);
			FinalizeObj(r_r);
		}

		protected virtual void NumItems(G r_r)
		{
			ReadObjHeader(r_r);
			ItemCount = r_r.ReadBL(ref r_r.pointer);
		}

		/// <summary>
		/// The item block has a known size: ItemCount &lt;&lt; 3 is ItemCount × 8, so a count of 5
		/// ends 40 positions past the start. Pairs are read until that end is reached, and then the
		/// position is forced to it, so a pair that overruns or stops short does not shift later
		/// fields.
		/// </summary>
		protected virtual void ReadItems(G r_r)
		{
			long lastadr = r_r.pointer + (ItemCount << 3);
			Items = new DxfRecordList(); 
			while (r_r.pointer < lastadr)
			{
				ExtDictPair(r_r);
			}
			r_r.pointer = lastadr;			
			if (r_r.Version >= DWGVersion.ACR15)
			{
				ExtraFlags = r_r.ReadBS(ref r_r.pointer);				
			}
		}

		protected void ReadOwnerHandle(G r_r)
		{
			byte Vo = 0;
			OwnerHandle = r_r.ReadHandle(ref r_r.pointer, ref Vo, objectHandle, this);
			ReadOwnerHandles(r_r);
		}

		protected virtual void FinalizeObj(G r_r)
		{
		}

		/// <summary>
		/// Reads a raw short group code and picks the value type from its range. Earlier tests win,
		/// so 1005 is read as 8 bytes and 1004 as binary even though both also fall in the string
		/// range. Codes in no range consume only the code.
		/// </summary>
		void ExtDictPair(G r_r)
		{
			int base_cad_code = r_r.ReadRS(ref r_r.pointer);	
			if ((base_cad_code >= 160 && base_cad_code <= 169)
				|| (base_cad_code >= 320 && base_cad_code <= 369)
				|| (base_cad_code >= 390 && base_cad_code <= 399)
				|| (base_cad_code >= 450 && base_cad_code <= 459)
				|| base_cad_code == 480 || base_cad_code == 481
				|| base_cad_code == 1005
				)
			{
				// Eight raw bytes become a UInt64 built with BitConverter.
				Items.Add(new KeyValuePair<int, object>(base_cad_code, BitConverter.ToUInt64(r_r.ReadBytes(ref r_r.pointer, 8), 0)));
				return;
			}
			if ((base_cad_code >= 310 && base_cad_code <= 319)
				|| base_cad_code == 1004)
			{
				Items.Add(new KeyValuePair<int, object>(base_cad_code, ReadBinaryChunk(r_r)));
				return;
			}
			if ((base_cad_code > 0 && base_cad_code <= 9)
				|| (base_cad_code >= 100 && base_cad_code <= 109)
				|| (base_cad_code >= 300 && base_cad_code <= 309)
				|| (base_cad_code >= 410 && base_cad_code <= 419)
				|| (base_cad_code >= 430 && base_cad_code <= 439)
				|| (base_cad_code >= 470 && base_cad_code <= 479)
				|| (base_cad_code >= 999 && base_cad_code <= 1009))
			{
				Items.Add(new KeyValuePair<int, object>(base_cad_code, ReadString(r_r)));
				return;
			}
			// A point is stored as three entries, code, code+10 and code+20; code 10 yields 10, 20
			// and 30 for X, Y and Z.
			if (base_cad_code >= 10 && base_cad_code <= 19)
			{
				DPoint p = r_r.Read3RD(ref r_r.pointer);
				Items.Add(new KeyValuePair<int, object>(base_cad_code, p.X));
				Items.Add(new KeyValuePair<int, object>(base_cad_code + 10, p.Y));
				Items.Add(new KeyValuePair<int, object>(base_cad_code + 20, p.Z));
				return;
			}
			if ((base_cad_code >= 40 && base_cad_code <= 59)
				|| (base_cad_code >= 110 && base_cad_code <= 149)
				|| (base_cad_code >= 210 && base_cad_code <= 239)
				|| (base_cad_code >= 460 && base_cad_code <= 469)
				|| (base_cad_code >= 1010 && base_cad_code <= 1059))
			{
				Items.Add(new KeyValuePair<int, object>(base_cad_code, r_r.ReadRD(ref r_r.pointer)));
				return;
			}
			if (base_cad_code >= 280 && base_cad_code <= 299)
			{
				Items.Add(new KeyValuePair<int, object>(base_cad_code, r_r.ReadRC(ref r_r.pointer)));
				return;
			}
			if ((base_cad_code >= 60 && base_cad_code <= 79)
				|| (base_cad_code >= 170 && base_cad_code <= 179)
				|| (base_cad_code >= 270 && base_cad_code <= 279)
				|| (base_cad_code >= 370 && base_cad_code <= 389)
				|| (base_cad_code >= 400 && base_cad_code <= 409)
				|| (base_cad_code >= 1060 && base_cad_code <= 1070))
			{
				Items.Add(new KeyValuePair<int, object>(base_cad_code, r_r.ReadRS(ref r_r.pointer)));
				return;
			}
			if ((base_cad_code >= 90 && base_cad_code <= 99)
				|| (base_cad_code >= 420 && base_cad_code <= 429)
				|| (base_cad_code >= 440 && base_cad_code <= 449)
				|| base_cad_code == 1071)
			{
				Items.Add(new KeyValuePair<int, object>(base_cad_code, r_r.ReadRL(ref r_r.pointer)));
			}
        }

		/// <summary>
		/// The short is a character count. Before AC1021, one byte is skipped and the bytes are
		/// decoded with the converter's code page, or Encoding.Default when that is 0. From AC1021
		/// the string takes count × 2 bytes, one UTF-16 char each, so 3 chars read 6 bytes.
		/// </summary>
		string ReadString(G r_r)
		{
			string s_1 = string.Empty;
			int bit_len  = r_r.ReadRS(ref r_r.pointer);							
			if (Version < DWGVersion.AC1021)
			{
				r_r.ReadRC(ref r_r.pointer);
				System.Text.Encoding enc = CADConverter.codePageValue == 0 ? Encoding.Default : Encoding.GetEncoding(CADConverter.codePageValue);
				if (bit_len > 0)
				{                   
					s_1 = enc.GetString(r_r.ReadBytes(ref r_r.pointer, bit_len));
				}
			}
			else
			{
				byte[] data = r_r.ReadBytes(ref r_r.pointer, bit_len*2);
				for (int i = 0; i < bit_len; ++i)
				{					
					s_1 += BitConverter.ToChar(data, 2*i).ToString();


				}
			};
			return s_1;
		}

		/// <summary>
		/// The length is a single byte, so one chunk holds at most 255 bytes.
		/// </summary>
		byte[] ReadBinaryChunk(G r_r)
		{
			int i = r_r.ReadRC(ref r_r.pointer);
			return r_r.ReadBytes(ref r_r.pointer, i);
		}
	}
}
