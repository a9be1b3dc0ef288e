/*
 * Reads a paper-space viewport entity in two passes. ReadEntityFields reads geometry and view
 * values, including the frozen-layer count, and skips many version-dependent fields. ReadData
 * first runs the base read and then reads the handles at the end of the stream. Entities that are
 * not CADViewPort get no viewport fields read in either pass.
 */
using System;

using CADImport;
using G = DwgObjects.DwgReader;

namespace DwgObjects
{
	[Serializable()]
	class ViewportObjectReader : EntityObject
	{
		/// <summary>
		/// Filled only for files older than ACR15, which have a single clipping handle and no
		/// frozen-layer list.
		/// </summary>
		protected ulong LegacyClippingHandle;
		/// <summary>
		/// Set by ReadEntityFields and used by ReadData, so the fields must be read before the
		/// handles.
		/// </summary>
		protected int FrozenLayerCount;


		internal override void ReadData(G r_r)
		{
			base.ReadData(r_r);
			CADViewPort viewport = Entity as CADViewPort;
			if (viewport != null)
			{
				byte flag = 0;

				if (Version >= DWGVersion.ACR15)
				{
					// A count of 0 reads no frozen-layer handles; the loop would also run zero
					// times.
					if (FrozenLayerCount != 0)
					{
						for (int i = 0; i < FrozenLayerCount; i++)
						{
							viewport.FrozenLayers.Add(r_r.ReadHandle(ref r_r.pointer, ref flag, Handle, this));
						}
					}

					// The clipping boundary handle comes first, and the three handles after it are
					// read only to move past them.
					viewport.ClippingBoundaryHandle = r_r.ReadHandle(ref r_r.pointer, ref flag, Handle, this);
					r_r.ReadHandle(ref r_r.pointer, ref flag, Handle, this);
					r_r.ReadHandle(ref r_r.pointer, ref flag, Handle, this);
					r_r.ReadHandle(ref r_r.pointer, ref flag, Handle, this);
				}
				else
				{
					LegacyClippingHandle = r_r.ReadHandle(ref r_r.pointer, ref flag, Handle, this);
				}
			}
		}

		internal override void ReadEntityFields(G r_r)
		{
			CADViewPort viewport = Entity as CADViewPort;
			if (viewport != null)
			{
				viewport.PSpaceCenter = r_r.Read3D(ref r_r.pointer);
				viewport.PSpaceWidth = r_r.ReadBD(ref r_r.pointer);
				viewport.PSpaceHeight = r_r.ReadBD(ref r_r.pointer);
				// Before ACR15, only center, width and height are present. In newer files the
				// twist angle is converted to degrees, the clip planes are narrowed to float, and
				// the values not stored are still read in order. AC1021 adds one short and AC1018
				// adds a final two-bit value.
				if (Version >= DWGVersion.ACR15)
				{
					viewport.ViewTarget = r_r.Read3D(ref r_r.pointer);
					viewport.ViewDirection = r_r.Read3D(ref r_r.pointer);
					viewport.ViewTwistAngle = (float)((r_r.ReadBD(ref r_r.pointer)*180)/Math.PI);
					viewport.MSpaceHeight = r_r.ReadBD(ref r_r.pointer);
					r_r.ReadBD(ref r_r.pointer);
					viewport.FrontClipPlane = (float)r_r.ReadBD(ref r_r.pointer);
					viewport.BackClipPlane = (float)r_r.ReadBD(ref r_r.pointer);
					r_r.ReadBD(ref r_r.pointer);
					viewport.MSpaceCenter = r_r.Read2RD(ref r_r.pointer);
					r_r.Read2RD(ref r_r.pointer);
					r_r.Read2RD(ref r_r.pointer);
					r_r.Read2RD(ref r_r.pointer);
					r_r.ReadBS(ref r_r.pointer);
					if (Version >= DWGVersion.AC1021)
					{
						r_r.ReadBS(ref r_r.pointer);
					}
					FrozenLayerCount = r_r.ReadBL(ref r_r.pointer);
					viewport.Flags = r_r.ReadBL(ref r_r.pointer);
					r_r.ReadText(this, ref r_r.pointer);
					r_r.ReadRC(ref r_r.pointer);
					r_r.ReadBB(ref r_r.pointer);
					r_r.Read3D(ref r_r.pointer);
					r_r.Read3D(ref r_r.pointer);
					r_r.Read3D(ref r_r.pointer);
					r_r.ReadBD(ref r_r.pointer);
					r_r.ReadBS(ref r_r.pointer);
					if (Version >= DWGVersion.AC1018)
					{
						r_r.ReadBB(ref r_r.pointer);
					}
				}
			}
		}
	}
}
