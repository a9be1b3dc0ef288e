/*
 * Reads an object context data record, which stores no item list. NumItems reads only the header
 * and ReadItems does nothing, so ItemCount keeps its existing value. After the owner handle,
 * FinalizeObj rebuilds Items from scratch: fixed subclass markers, code 70 from a short, 290 from
 * a bit and 340 from a handle, then ReadEmbeddedData appends the rest.
 */
using System;
using System.Collections.Generic;

using App.Registration;
using CADImport;
using G = DwgObjects.DwgReader;

namespace DwgObjects
{
	[Serializable()]
	class ObjectContextDataReader : ItemListObjectReader
	{
		protected override void ReadItems(G r_r)
		{
		}

		protected override void FinalizeObj(G r_r)
		{
			byte _ = 0;
			Items = new DxfRecordList();
			Items.Add(new KeyValuePair<int, object>(100, "AcDbObjectContextData"));
			Items.Add(new KeyValuePair<int, object>(70, r_r.ReadBS(ref r_r.pointer)));
			Items.Add(new KeyValuePair<int, object>(290, r_r.ReadBit(ref r_r.pointer)));
			Items.Add(new KeyValuePair<int, object>(100, "AcDbAnnotScaleObjectContextData"));
			Items.Add(new KeyValuePair<int, object>(340, r_r.ReadHandle(ref r_r.pointer, ref _, Handle, this)));
			ReadEmbeddedData(r_r, ref Items);
		}

		protected override void NumItems(G r_r)
		{
			ReadObjHeader(r_r);
		}

	}
}
