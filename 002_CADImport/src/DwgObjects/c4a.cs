/*
 * Reads a color object into the reader's shared DbColors entity rather than a new one: object
 * header, one color stored as ARGB, then owner handles.
 */
using System;
using CADImport;

namespace DwgObjects
{
	internal class ColorTableItem : CADPenTableItem
	{
	}

	[Serializable]
	internal class ColorTableObject : DwgObject
	{
	internal override CADEntity CreateEntity(DwgReader r_r)
	{
	 return r_r.DbColors;
	}

	internal override void ReadData(DwgReader r_r)
	{
	  ReadObjHeader(r_r);
	  // Color
	  CADColor cadc = r_r.ReadCADColor(this, ref r_r.pointer);
	  Entity.Color = cadc.ToArgb();
	  ReadOwnerHandles(r_r);
	}

	internal override void ResolveReferences(DwgReader r_r)
	{
	}
	}
}
