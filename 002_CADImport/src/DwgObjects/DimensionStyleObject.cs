using CADImport;
using System;
using DwgHandleReader = DwgObjects.DwgReader;
using FaceModule = CADImport.FaceModule;

namespace DwgObjects
{
    /// <summary>
    /// Reads a dimension style record from a sequential bit stream. Every read below, including
    /// values that are thrown away, moves the pointer, so removing one shifts every later field.
    /// </summary>
    [Serializable]
    internal class DimensionStyleObject : DwgObject
	{
		internal override CADEntity CreateEntity(DwgHandleReader doubleHandleReader)
		{
			// The entity is taken from the converter's DimStyles section instead of being created
			// here.
			return doubleHandleReader.Converter.GetSection(FaceModule.ConvSection.DimStyles);
		}

		internal override void ResolveReferences(DwgHandleReader r)
		{
			base.ResolveReferences(r);
			// A zero handle means no text style was read, so TextStyle is left as it is.
			if (hTextStyle != 0UL)
				(Entity as CADDimensionStyle).TextStyle = r.ObjByHandle<CADStyle>(hTextStyle);
		}

		internal override void ReadData(DwgHandleReader r)
		{
			CADDimensionStyle dimstyle = this.Entity as CADDimensionStyle;
			// If the entity is not a CADDimensionStyle, nothing is read, and hTextStyle stays
			// zero.
			if (dimstyle != null)
			{
				int bitPos = 0;

				dimstyle.Name = r.ReadObjectName(this, ref bitPos, Version);

				// Files older than ACR2000 use a different order and field widths: the flags come
				// first, and several values are bytes rather than shorts.
				if (Version < DWGVersion.ACR2000)
				{
					//dimpost
					r.ReadBit(ref r.pointer);
					//dimapost
					r.ReadBit(ref r.pointer);
					dimstyle.DIMTIH = r.ReadBit(ref r.pointer) == 1;
					dimstyle.DIMTOH = r.ReadBit(ref r.pointer) == 1;

					dimstyle.DIMSE1 = r.ReadBit(ref r.pointer) == 1;
					dimstyle.DIMSE2 = r.ReadBit(ref r.pointer) == 1;

					//dimlfac
					r.ReadBit(ref r.pointer);
					//dimtvp
					r.ReadBit(ref r.pointer);
					//dimtfac
					r.ReadBit(ref r.pointer);
					dimstyle.DIMTIX = r.ReadBit(ref r.pointer);
					//dimsoxd
					r.ReadBit(ref r.pointer);
					//Alternate Unit Dimensioning Suffix
					r.ReadRC(ref r.pointer);
					//dimaltd
					r.ReadRC(ref r.pointer);
					dimstyle.DIMSD1 = r.ReadBit(ref r.pointer) == 1;
					dimstyle.DIMSD2 = r.ReadBit(ref r.pointer) == 1;
					//Text Above Dimension Line
					r.ReadRC(ref r.pointer);
					//Unit Decimal Separator
					r.ReadRC(ref r.pointer);
					//Dimension Separator Character
					r.ReadRC(ref r.pointer);
					//dimtmove
					r.ReadBit(ref r.pointer);
					//Dimension Units Format
					r.ReadRC(ref r.pointer);
					//Decimal Places for Tolerance Values
					r.ReadRC(ref r.pointer);
					//Dimension Suppression of Leading Zeros
					r.ReadRC(ref r.pointer);
					// Here this is a single byte, but in the newer layout it is a BS that is
					// narrowed through byte.
					dimstyle.TextPosVert = (DimTextPosVert)r.ReadRC(ref r.pointer);
					//Dimension Maximum Tolerance Value
					r.ReadBS(ref r.pointer);
					//dimaltz
					r.ReadBS(ref r.pointer);
					//dimdec
					dimstyle.DIMDEC = r.ReadBS(ref r.pointer);
					//dimadec
					r.ReadBS(ref r.pointer);
					//dimaltu
					r.ReadBS(ref r.pointer);
					//dimalttd
					r.ReadBS(ref r.pointer);
					dimstyle.Scale = r.ReadBD(ref r.pointer);
					dimstyle.ArrowSize = r.ReadBD(ref r.pointer);
					dimstyle.ExtLineOffset = r.ReadBD(ref r.pointer);
					//dimdli
					r.ReadBD(ref r.pointer);
					dimstyle.ExtLineExt = r.ReadBD(ref r.pointer);
					//dimrnd
					r.ReadBD(ref r.pointer);
					//dimdle
					r.ReadBD(ref r.pointer);
					//dimtp
					r.ReadBD(ref r.pointer);
					//dimtm
					r.ReadBD(ref r.pointer);
					dimstyle.TextHeight = r.ReadBD(ref r.pointer);
					dimstyle.SizeCenterMark = r.ReadBD(ref r.pointer);
					//Dimension Tick Size (See DIMTSZ)
					r.ReadBD(ref r.pointer);
					//Dimension Gap Width (See DIMGAP)
					r.ReadBD(ref r.pointer);
					dimstyle.DIMLFAC = r.ReadBD(ref r.pointer);
					//dimtvp
					r.ReadBD(ref r.pointer);
					//dimtfac
					r.ReadBD(ref r.pointer);
					dimstyle.TextOffset = r.ReadBD(ref r.pointer);
					// Five strings are read only to move past them.
					for (int index = 0; index < 5; ++index)
					{
						r.ReadText(this, ref r.pointer); //prefix + postfix + altname + alt postfix + arrow-block
					}

					dimstyle.DIMCLRD = r.ReadCMC(this, ref r.pointer);
					dimstyle.DIMCLRE = r.ReadCMC(this, ref r.pointer);
					dimstyle.DIMCLRT = r.ReadCMC(this, ref r.pointer);
				}
				else
				{
					r.ReadText(this, ref r.pointer);
					r.ReadText(this, ref r.pointer);
					dimstyle.Scale = r.ReadBD(ref r.pointer);
					dimstyle.ArrowSize = r.ReadBD(ref r.pointer);
					dimstyle.ExtLineOffset = r.ReadBD(ref r.pointer);
					//DIMDLI - Dimension line increment
					r.ReadBD(ref r.pointer);
					dimstyle.ExtLineExt = r.ReadBD(ref r.pointer);
					//Rounding value for dimension distances
					r.ReadBD(ref r.pointer);
					//Dimension line extension
					r.ReadBD(ref r.pointer);
					//Plus tolerance
					r.ReadBD(ref r.pointer);
					//Minus tolerance
					r.ReadBD(ref r.pointer);

					// These four fields exist only in ACR2007 and later. Reading them for older
					// files would misalign everything after them.
					if (Version >= DWGVersion.ACR2007)
					{
						//dimfxl
						r.ReadBD(ref r.pointer);
						//dimfxlon
						r.ReadBD(ref r.pointer);
						//DIMJOGANG
						r.ReadBS(ref r.pointer);

						//dimtFILL color
						r.ReadCMC(this, ref r.pointer);
					}
					//point to dimsah
					r.ReadBit(ref r.pointer);
					//point to dimseep
					r.ReadBit(ref r.pointer);
					dimstyle.DIMTIH = r.ReadBit(ref r.pointer) == 1;
					dimstyle.DIMTOH = r.ReadBit(ref r.pointer) == 1;
					dimstyle.DIMSE1 = r.ReadBit(ref r.pointer) == 1;
					dimstyle.DIMSE2 = r.ReadBit(ref r.pointer) == 1;

					dimstyle.TextPosVert = (DimTextPosVert)(byte)r.ReadBS(ref r.pointer);
					//dimaltD
					r.ReadBS(ref r.pointer);
					//dimzin
					r.ReadBS(ref r.pointer);
					if (Version >= DWGVersion.ACR2007)
					{
						//dimzin2
						r.ReadBS(ref r.pointer);
					}
					dimstyle.TextHeight = r.ReadBD(ref r.pointer);
					dimstyle.SizeCenterMark = r.ReadBD(ref r.pointer);
					//Dimension Extension Line Extension (See DIMEXE)
					r.ReadBD(ref r.pointer);
					//Dimension Dimension Line Extension (See DIMDLE)
					r.ReadBD(ref r.pointer);
					dimstyle.DIMLFAC = r.ReadBD(ref r.pointer);
					//dimtvp
					r.ReadBD(ref r.pointer);
					//dimtfac
					r.ReadBD(ref r.pointer);
					dimstyle.TextOffset = r.ReadBD(ref r.pointer);
					//dimaltf
					r.ReadBD(ref r.pointer);
					//dimalt
					r.ReadBit(ref r.pointer);
					//dimaltd
					r.ReadBS(ref r.pointer);
					// Two bits without labels are read and dropped to keep alignment.
					r.ReadBit(ref r.pointer);
					r.ReadBit(ref r.pointer);
					dimstyle.DIMTIX = r.ReadBit(ref r.pointer);
					//dimsoxd
					r.ReadBit(ref r.pointer);
					dimstyle.DIMCLRD = r.ReadCMC(this, ref r.pointer);
					dimstyle.DIMCLRE = r.ReadCMC(this, ref r.pointer);
					dimstyle.DIMCLRT = r.ReadCMC(this, ref r.pointer);
					//dimadec
					r.ReadBS(ref r.pointer);
					dimstyle.DIMDEC = r.ReadBS(ref r.pointer);
					//dimtdec
					r.ReadBS(ref r.pointer);
					//dimaltU
					r.ReadBS(ref r.pointer);
					//dimalttd
					r.ReadBS(ref r.pointer);
					//dimaunit
					r.ReadBS(ref r.pointer);
					//dimfrac
					r.ReadBS(ref r.pointer);
					//dimlunit
					r.ReadBS(ref r.pointer);
					//dimdsep
					r.ReadBS(ref r.pointer);
					//dimtmove
					r.ReadBS(ref r.pointer);
					//dimjust
					r.ReadBS(ref r.pointer);
					dimstyle.DIMSD1 = r.ReadBit(ref r.pointer) == 1;
					dimstyle.DIMSD2 = r.ReadBit(ref r.pointer) == 1;
					//dimtolj
					r.ReadBS(ref r.pointer);
					//dimtzin
					r.ReadBS(ref r.pointer);
					//dimaltz
					r.ReadBS(ref r.pointer);
					//dimalttz
					r.ReadBS(ref r.pointer);
					//dimfit - obsolete as of 2000, moved to DIMATFIT & DIMTMOVE
					r.ReadBit(ref r.pointer);
					//dimupt obsolete as of 2002, moved to DIMTOFL
					r.ReadBS(ref r.pointer);
					if (Version >= DWGVersion.ACR2007)
					{
						//dimateg
						r.ReadBit(ref r.pointer);
					}
					//dimlwd
					dimstyle.DIMLWD = r.ReadBS(ref r.pointer);
					//dimlwe
					dimstyle.DIMLWE = r.ReadBS(ref r.pointer);
				}
				//point to dimtxsty
				r.ReadBit(ref r.pointer);

				// The first handle is read and discarded. Each ReadHandle call updates handleCode.
				byte handleCode = 0;
				r.ReadHandle(ref r.pointer, ref handleCode, Handle, this);
				// The number of linetype handles varies, so handles are read until one with code 5
				// arrives. Because this is a do-while, at least one handle is read here even if
				// the first handle already had code 5.
				do
				{
					//dimltype
					r.ReadHandle(ref r.pointer, ref handleCode, Handle, this);
					//dimltex1
					//dimltex2
				}
				while (handleCode != 5);
				// The handle after the code-5 handle is the text style. It is resolved later in
				// ResolveReferences.
				hTextStyle = r.ReadHandle(ref r.pointer, ref handleCode, Handle, this);
			}
		}

		private ulong hTextStyle;
    }
}
