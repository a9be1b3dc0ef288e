/*
 * Reads a dictionary-style object, where ItemCount comes from the base NumItems. ReadItems reads
 * version-dependent flags and then ItemCount names, each paired with a placeholder handle of 0.
 * FinalizeObj fills those handles in the same order after the owner handle is read.
 * ExtendedTextItemListReader reads the same layout.
 */
using System;
using System.Collections.Generic;
using App.Registration;
using CADImport;
using G = DwgObjects.DwgReader;

namespace DwgObjects
{
	[Serializable()]
	class TextItemListReader : ItemListObjectReader
	{
		List<HandleTextItem> _mDictEntries;
		byte _mCloningFlag;

		internal override void ResolveReferences(G r_r)
		{
			base.ResolveReferences(r_r);
			EntityRecord m = (Entity as EntityRecord);

			m.ahb = _mDictEntries;
			m.ahc = _mCloningFlag;
		}

		protected override void ReadItems(G r_r)
		{
			if (r_r.Version >= DWGVersion.ACR15)
			{
				ExtraFlags = r_r.ReadBS(ref r_r.pointer);
				_mCloningFlag = r_r.ReadRC(ref r_r.pointer);
			}
			else if (r_r.Version == DWGVersion.ACR14)
			{
				// ACR14 files hold one byte here that is skipped.
				r_r.ReadRC(ref r_r.pointer);
			}
			_mDictEntries = new List<HandleTextItem>();
			for (int i = 0; i < ItemCount; i++)
			{
				_mDictEntries.Add(new HandleTextItem(r_r.ReadText(this, ref r_r.pointer, false), 0ul));
			}
		}

		protected override void FinalizeObj(G r_r)
		{
			byte Vo = 0;
			for (int i = 0; i < ItemCount; i++)
			{
				// Entry i gets the i-th handle, so names and handles stay paired by position.
				_mDictEntries[i].adj = r_r.ReadHandle(ref r_r.pointer, ref Vo, objectHandle, this);
			}
		}
    }

	[Serializable()]
	class ExtendedTextItemListReader : TextItemListReader
	{
	}
}
