/*
 * Reads a single-line text entity into a CADText. The fields come from the entity body in two
 * layouts: every field is stored before R2000, while from R2000 a leading byte marks which
 * optional fields follow. The style handle is read after the common handles, and the style and
 * text string are applied during reference resolution.
 */
using System;
using CADImport;

namespace DwgObjects
{
	[Serializable]
	internal class TextObject : EntityObject
	{
		protected ulong styleHandle;
		internal string textValue;

		internal virtual void ApplyText()
		{
		  ((CADText)Entity).Text = textValue; 
		}

		/// <summary>
		/// base.ReadData reads the common header, calls ReadEntityFields and reads the common
		/// handles, so the style handle comes from the bits after those.
		/// </summary>
		internal override void ReadData(DwgReader r_r)
		{
		  byte ind = 0;
		  base.ReadData(r_r);
		  styleHandle = r_r.ReadHandle(ref r_r.pointer, ref ind, Handle, this);
		}

		internal override void ReadEntityFields(DwgReader r_r)
		{
		  double zs;

		  CADText txt = (CADText)Entity;
		  if(Version < DWGVersion.R2000)
		  {
			r_r.ReadBD(ref r_r.pointer);
			txt.Point = r_r.Read2RD(ref r_r.pointer);
			txt.InsertionPoint = r_r.Read2RD(ref r_r.pointer);
			txt.Extrusion = r_r.Read3D(ref r_r.pointer);
			r_r.ReadBD(ref r_r.pointer);
			// Angles are stored in radians and kept in degrees, e.g. π/2 becomes 90.
			txt.SkewAngle = (float)(r_r.ReadBD(ref r_r.pointer) * 180 / Math.PI);
			txt.RotationAngle = (float)(r_r.ReadBD(ref r_r.pointer) * 180 / Math.PI);
			txt.BaseHeight = r_r.ReadBD(ref r_r.pointer);
			txt.WidthScale = (float)r_r.ReadBD(ref r_r.pointer);
			textValue = r_r.ReadText(this, ref r_r.pointer, false);
			txt.Generation = (byte)r_r.ReadBS(ref r_r.pointer);
			txt.HAlign = (byte)r_r.ReadBS(ref r_r.pointer);
			txt.VAlignCode = (byte)r_r.ReadBS(ref r_r.pointer);
		  }
		  else
		  {
			zs = 0;
			// The byte is complemented, so a field is present when its stored bit is clear; a
			// missing field keeps the entity's existing value, and elevation defaults to 0.
			int datFlags = ~r_r.ReadRC(ref r_r.pointer);
			if((datFlags & 0x01) != 0) zs = r_r.ReadRD(ref r_r.pointer);
			DPoint pnt = r_r.Read2RD(ref r_r.pointer);
			pnt.Z = zs;
			txt.Point = pnt;
			if((datFlags & 0x02) != 0) 
			{
			  // The insertion point is read with the alignment point's X and Y as defaults.
			  pnt.X = r_r.ReadDD(ref r_r.pointer, pnt.X);
			  pnt.Y = r_r.ReadDD(ref r_r.pointer, pnt.Y);
			  txt.InsertionPoint = pnt;
			}

			txt.Extrusion = r_r.ReadBE(ref r_r.pointer, Version);
			r_r.ReadBT(ref r_r.pointer, Version);
			if((datFlags & 0x04) != 0)
				txt.SkewAngle = (float)(r_r.ReadRD(ref r_r.pointer) * 180 / Math.PI);

			if((datFlags & 0x08) != 0)
				txt.RotationAngle = (float)(r_r.ReadRD(ref r_r.pointer) * 180 / Math.PI);

			txt.BaseHeight = (float)r_r.ReadRD(ref r_r.pointer);
			if((datFlags & 0x10) != 0)
				txt.WidthScale = (float)r_r.ReadRD(ref r_r.pointer);

			textValue = r_r.ReadText(this, ref r_r.pointer, false);
			if((datFlags & 0x20) != 0)
				txt.Generation = (byte)r_r.ReadBS(ref r_r.pointer);

			if((datFlags & 0x40) != 0)
				txt.HAlign = (byte)r_r.ReadBS(ref r_r.pointer);

			if((datFlags & 0x80) != 0)
				txt.VAlignCode = (byte)r_r.ReadBS(ref r_r.pointer);
		  }
		  txt.SyncInsertPoint();
		}

		/// <summary>
		/// The style is set before base resolution and ApplyText runs last, after layer, linetype
		/// and color are applied.
		/// </summary>
		internal override void ResolveReferences(DwgReader r_r )
		{
		  if(styleHandle != 0) 
			((CADText)Entity).Style = r_r.ObjByHandle<CADStyle>(styleHandle);
		  base.ResolveReferences(r_r);
		  ApplyText();
		}
	}
}
