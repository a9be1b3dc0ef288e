/*
 * Reads a text style table record into the CADStyle taken from the converter's Styles section. It
 * reads the name and flags, the size and angle values, and both font names, then moves past
 * trailing handles. When extended data belongs to an application named ACAD, AddRecord also sets
 * the font name and the italic and bold style bits.
 */
using System;
using System.Drawing;
using CADImport;
using CADImport.FaceModule;
using G = DwgObjects.DwgReader;

namespace DwgObjects
{
	[Serializable()]
	class StyleObjectReader : EntityObject
	{
		internal override CADEntity CreateEntity(G r_r)
		{
			return r_r.Converter.GetSection(ConvSection.Styles);
		}

		internal override void ReadData(G r_r)
		{
			int tempflags = 0;
			byte Vo = 0;
			CADStyle dgstyle = Entity as CADStyle;
			dgstyle.Name = r_r.ReadObjectName(this, ref tempflags, Version);            
			// The two flag bits are OR'd into the flags from ReadObjectName at bit 0 and bit 2;
			// both set adds 5.
			tempflags |= (r_r.ReadBit(ref r_r.pointer));
			tempflags |= (r_r.ReadBit(ref r_r.pointer) << 2);
			dgstyle.Flags = (byte)tempflags;
			dgstyle.FixedHeight = (float)r_r.ReadBD(ref r_r.pointer);
			dgstyle.WidthFactor = (float)r_r.ReadBD(ref r_r.pointer);
			dgstyle.ObliqueAngle = (float)((r_r.ReadBD(ref r_r.pointer)*180)/Math.PI);
			dgstyle.TextGenFlags = r_r.ReadRC(ref r_r.pointer);
			dgstyle.LastHeightUsed = (float)r_r.ReadBD(ref r_r.pointer);
			dgstyle.PrimaryFont = r_r.ReadText(this, ref r_r.pointer);
			dgstyle.BigFont = r_r.ReadText(this, ref r_r.pointer);
			r_r.ReadHandle(ref r_r.pointer, ref Vo, Handle, this);

			// AC1018 and later have one more handle. Older files are read handle by handle until a
			// handle code of 3 appears.
			if (Version >= DWGVersion.AC1018)
			{
				r_r.ReadHandle(ref r_r.pointer, ref Vo, Handle, this);
			}
			else
			{
				do
				{
					r_r.ReadHandle(ref r_r.pointer, ref Vo, Handle, this);
				}
				while (Vo != 3);
			}


		}

		bool hasAcadFontData = false;

		/// <summary>
		/// Returns false when the handle does not resolve to a CADPenTableItem. Otherwise it
		/// attaches the item's name to the entity and records whether its EntName, compared
		/// upper-case, is ACAD; that choice stays until the next call.
		/// </summary>
		public override bool CanApplyED(G r_r, ulong AHandle)
		{
			CADPenTableItem reg = r_r.ObjByHandle<CADPenTableItem>(AHandle);
			if (reg == null)
				return false;

			Entity.ahs.bpl(new Xtome(reg.Name, false));
			hasAcadFontData = reg.EntName.ToUpper() == "ACAD";
			return true;
		}

		protected override void AddRecord(int code, object data, ref int cVal)
		{
			base.AddRecord(code, data, ref cVal);
			if (!hasAcadFontData) return;
			switch (code)
			{
				case 1000:
					(Entity as CADStyle).FontName = (string)data;
					break;
				case 1071:
					{
						// Bit 0x01000000 sets Italic and bit 0x02000000 sets Bold, independently.
						if (((int)data & 0x01000000) != 0)
							(Entity as CADStyle).FontStyle |= FontStyle.Italic;
						if (((int)data & 0x02000000) != 0)
							(Entity as CADStyle).FontStyle |= FontStyle.Bold;

						break;
					}
			}
		}
	}
}
