/*
 * Reads a record of five values in place of an item list, with no count after the header.
 * ResolveReferences copies them onto the TextValueData entity after the base copy.
 */
using System;
using App.Registration;
using CADImport;
using G = DwgObjects.DwgReader;

namespace DwgObjects
{
	[Serializable()]
	class TextValueObjectReader : ItemListObjectReader
	{
		string _mS1;
		int _mTextHeightAcadVar;
		double _mDistPrecAcadVar;
		double _mAngPrecAcadVar;
		bool _mShowRelAcadVar;
		protected override void ReadItems(G r_r)
		{
			_mTextHeightAcadVar = r_r.ReadBS(ref r_r.pointer);
			_mS1 = r_r.ReadText(this, ref r_r.pointer);								
			_mDistPrecAcadVar = r_r.ReadBD(ref r_r.pointer);
			_mAngPrecAcadVar = r_r.ReadBD(ref r_r.pointer);
			// The flag is true only when the bit reads exactly 1.
			_mShowRelAcadVar = r_r.ReadBit(ref r_r.pointer) == 1;
		}

		internal override void ResolveReferences(G r_r)
		{
			base.ResolveReferences(r_r);
			TextValueData m = (Entity as TextValueData);

			m.ahd = _mS1;
			m.ahe = _mTextHeightAcadVar;
			m.ahf = _mShowRelAcadVar;
			m.ahh = _mAngPrecAcadVar;
			m.ahg = _mDistPrecAcadVar;
		}
		protected override void NumItems(G r_r)
		{
			ReadObjHeader(r_r);
		}

	}
}
