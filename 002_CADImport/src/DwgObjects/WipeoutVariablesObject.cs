/*
 * Reads the drawing-wide wipeout frame setting and passes it to the converter's IsHideWipeouts
 * flag when references are resolved; no entity is created.
 */
using CADImport;
using System;
using DwgHandleReader = DwgObjects.DwgReader;

namespace DwgObjects
{
    [Serializable]
    internal class WipeoutVariablesObject : DwgObject
    {
		/// <summary>
		/// Set in ReadData and copied to the converter in ResolveReferences.
		/// </summary>
		private bool hideWipeouts;

		internal override CADEntity CreateEntity(DwgHandleReader doubleHandleReader)
		{
			return null;
		}

		internal override void ReadData(DwgHandleReader r)
		{
			ReadObjHeader(r);
			// a zero display frame value means wipeout frames are hidden
			hideWipeouts = r.ReadBL(ref r.pointer) == 0;
		}

		internal override void ResolveReferences(DwgHandleReader r)
		{
			r.Converter.IsHideWipeouts = hideWipeouts;
			base.ResolveReferences(r);
		}
    }
}
