/*
 * Reads a viewport table record into the CADVPort taken from the converter's VPorts section. It
 * stores the name upper-cased along with the view size, center, target, direction and twist. It
 * moves past many version-dependent values it does not keep and, from ACR15 on, reads the UCS
 * settings. ResolveReferences then makes the first record whose name equals CADConst.T the active
 * viewport.
 */
using System;
using CADImport;
using CADImport.FaceModule;
using G = DwgObjects.DwgReader;

namespace DwgObjects
{
	[Serializable()]
	class VPortObjectReader : DwgObject
	{
		internal override CADEntity CreateEntity(G r_r)
		{
			return r_r.Converter.GetSection(ConvSection.VPorts);            
		}

		internal override void ReadData(G r_r)
		{
			int tempflags = 0;
			byte Vo = 0;

			CADVPort vport = Entity as CADVPort;

			vport.aus = r_r.ReadObjectName(this, ref tempflags, Version).ToUpper();
			vport.ViewHeight = r_r.ReadBD(ref r_r.pointer);
			vport.aut = r_r.ReadBD(ref r_r.pointer);
			// The division is skipped when ViewHeight is 0, so no division by zero happens.
			if (vport.ViewHeight != 0)
				vport.ViewAspectRatio = vport.ViewAspectRatio / vport.ViewHeight;
			vport.ViewCenterPoint = r_r.Read2RD(ref r_r.pointer);
			vport.ViewTarget = r_r.Read3D(ref r_r.pointer);
			vport.ViewDirection = r_r.Read3D(ref r_r.pointer);
			// The angle is converted from radians to degrees.
			vport.auy = (float)((r_r.ReadBD(ref r_r.pointer) * 180) / Math.PI);
			// The values from here up to the short read into aur are stepped over. The offsets
			// grow with version: 4 positions always, 8 more from ACR15, and from AC1021 three
			// handles, 9 positions and several numbers.
			r_r.Read3D(ref r_r.pointer);
			r_r.pointer += 4;
			if (Version >= DWGVersion.ACR15)
				r_r.pointer += 8;
			if (Version >= DWGVersion.AC1021)
			{
				r_r.ReadHandle(ref r_r.pointer, ref Vo, Handle, this);
				r_r.ReadHandle(ref r_r.pointer, ref Vo, Handle, this);
				r_r.pointer += 9;
				r_r.ReadBD(ref r_r.pointer);
				r_r.ReadBD(ref r_r.pointer);
				r_r.ReadBS(ref r_r.pointer);
				r_r.ReadBL(ref r_r.pointer);
				r_r.ReadRC(ref r_r.pointer);
				r_r.ReadHandle(ref r_r.pointer, ref Vo, Handle, this);
			}
			r_r.Read2RD(ref r_r.pointer);
			r_r.Read2RD(ref r_r.pointer);
			r_r.pointer++;
			vport.aur = r_r.ReadBS(ref r_r.pointer);

			// Files older than ACR15 end here and have no UCS data.
			if (Version < DWGVersion.ACR15)
				return;

			r_r.pointer += 4;

			r_r.Read2RD(ref r_r.pointer);
			r_r.pointer += 2;
			r_r.ReadBS(ref r_r.pointer);
			r_r.ReadBD(ref r_r.pointer);
			r_r.Read2RD(ref r_r.pointer);
			r_r.Read2RD(ref r_r.pointer);
			r_r.pointer++;
			vport.UCSVP = r_r.ReadBit(ref r_r.pointer) != 0;
			vport.UCSOrigin = r_r.Read3D(ref r_r.pointer);
			vport.UCSXDir = r_r.Read3D(ref r_r.pointer);
			vport.UCSYDir = r_r.Read3D(ref r_r.pointer);
		}

		internal override void ResolveReferences(G r_r)
		{
			// Only the first matching record becomes active, because HasActiveVPort then blocks
			// later ones.
			if (!r_r.Converter.HasActiveVPort && (Entity as CADVPort).aus == CADConst.T)
			{
				r_r.Converter.ActiveVPort = Entity as CADVPort;
				r_r.Converter.HasActiveVPort = true;
			}
		}
	}
}
