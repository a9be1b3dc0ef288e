/*
 * Reads a line-type control object's handle list and publishes it on the shared reader as LTypes;
 * no entity is created.
 */
using CADImport;
using System;
using DwgHandleReader = DwgObjects.DwgReader;

namespace DwgObjects
{
    [Serializable]
    internal class LineTypeControlObject : DwgObject
    {
		internal override CADEntity CreateEntity(DwgHandleReader doubleHandleReader)
		{
			return null;
		}

		internal override void ReadData(DwgHandleReader r)
		{
			ReadObjHeader(r);
			int count = r.ReadBS(ref r.pointer);
			while (count > 0)
			{
				byte code = 0;
				ulong num = r.ReadHandle(ref r.pointer, ref code, Handle, this);
				// Only handles with reference code 2 count toward the entry total; handles with
				// other codes are read and skipped.
				if (code == 2)
				{
					imageDefLnks.Add(num);
					--count;
				}
			}
		}

		internal override void ResolveReferences(DwgHandleReader doubleHandleReader)
		{
			doubleHandleReader.LTypes = imageDefLnks;
		}

		private CADCollection<ulong> imageDefLnks = new CADCollection<ulong>();
    }
}
