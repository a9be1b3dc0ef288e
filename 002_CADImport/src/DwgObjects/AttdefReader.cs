/*
 * Reads attribute definitions, and through AttribReader attribute entities, in a text-like layout:
 * base point, height, the strings chosen by ReadAttributeFields, a flags byte, then optional
 * fields each gated by one Opts bit.
 */
using CADImport;
using System;
namespace DwgObjects
{
    class AttdefReader : TextReader
    {
		public override void ReadData()
		{
			CADAttdef cADAttdef = (CADAttdef)Entity;
			cADAttdef.Point = ReadPoint(false);
			cADAttdef.BaseHeight = Reader.ReadDouble();
			ReadAttributeFields(cADAttdef);
			cADAttdef.Flags = (byte)Reader.fStream.ReadByte();
			// These Opts bits sit one place higher than in TextReader because bit 1 guards an
			// extra byte that is only skipped.
			if ((Opts & 1) != 0)
			{
				Reader.fStream.ReadByte();
			}
			if ((Opts & 2) != 0)
			{
				cADAttdef.RotationAngle = (float)Reader.ReadAngle();
			}
			if ((Opts & 4) != 0)
			{
				cADAttdef.WidthScale = (float)Reader.ReadDouble();
			}
			if ((Opts & 8) != 0)
			{
				Reader.ReadDouble();
			}
			ApplyTextStyle((Opts & 16) != 0);
			if ((Opts & 32) != 0)
			{
				Reader.fStream.ReadByte();
			}
			if ((Opts & 64) != 0)
			{
				cADAttdef.HAlign = (byte)Reader.fStream.ReadByte();
			}
			if ((Opts & 128) != 0)
			{
				cADAttdef.InsertionPoint = ReadPoint(false);
			}
			if ((int)Reader.Version > 1 && (Opts & 256) != 0)
			{
				cADAttdef.Extrusion = ReadPoint(true);
			}
		}
		/// <summary>
		/// Attribute definitions store three strings: the text, a second string read only to
		/// advance the stream, and the tag; AttribReader overrides this for its two-string layout.
		/// </summary>
		internal virtual void ReadAttributeFields(CADEntity attrEnt)
		{
			(attrEnt as CADAttdef).Text = ReadLengthPrefixedString();
			CADAttdef cADAttdef = attrEnt as CADAttdef;
			ReadLengthPrefixedString();
			cADAttdef.Tag = ReadLengthPrefixedString();
		}
	}
}
