/*
 * Reads a shape entity's insertion point, height, scale, shape number and extrusion, converting
 * the rotation and oblique angles from radians to degrees, so π/2 gives 90.
 */
using CADImport;
using System;
using DwgHandleReader = DwgObjects.DwgReader;

namespace DwgObjects
{
    [Serializable]
    internal class ShapeObject : TextObject
	{
		internal override void ReadEntityFields(DwgHandleReader r)
		{
			CADShape shape = this.Entity as CADShape;
			if (shape != null)
			{
				shape.Point = r.Read3D(ref r.pointer);
				shape.Height = r.ReadBD(ref r.pointer);
				shape.Rotation = (float)(r.ReadBD(ref r.pointer) * 180.0 / Math.PI);
				shape.Scale = (float)r.ReadBD(ref r.pointer);
				shape.ObliqueAngle = (float)(r.ReadBD(ref r.pointer) * 180.0 / Math.PI);
				// This value is read only to advance the pointer and is not used.
				r.ReadBD(ref r.pointer);
				shape.ShapeNumber = (ushort)r.ReadBS(ref r.pointer);
				shape.Extrusion = r.Read3D(ref r.pointer);
			}
		}
	}
}
