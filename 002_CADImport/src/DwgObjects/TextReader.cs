/*
 * Reads single-line text records; AttdefReader reuses ApplyTextStyle for its own layout. Fields
 * after the base point, height and string are optional, each gated by one Opts bit and read in a
 * fixed order, so a field present but not read would shift every later one.
 */
using CADImport;
using System;
using FaceModule = CADImport.FaceModule;

namespace DwgObjects
{
    class TextReader : EntityReader
    {
		public override void ReadData() {
			CADText cADText = (CADText)Entity;
			cADText.Point = ReadPoint(false);
			cADText.BaseHeight = Reader.ReadDouble();
			cADText.Text = ReadLengthPrefixedString();
			// Angles are stored in radians and converted to degrees by ReadAngle.
			if ((Opts & 1) != 0) {
				cADText.RotationAngle = (float)Reader.ReadAngle();
			}
			if ((Opts & 2) != 0) {
				cADText.WidthScale = (float)Reader.ReadDouble();
			}
			if ((Opts & 4) != 0) {
				cADText.SkewAngle = (float)Reader.ReadAngle();
			}
			ApplyTextStyle((Opts & 8) != 0);
			if ((Opts & 16) != 0) {
				Reader.fStream.ReadByte();
			}
			if ((Opts & 32) != 0) {
				cADText.HAlign = (byte)Reader.fStream.ReadByte();
			}
			if ((Opts & 64) != 0) {
				cADText.InsertionPoint = ReadPoint(false);
			}
			// The extrusion is read only for versions above 1; for others bit 128 consumes
			// nothing.
			if ((int)Reader.Version > 1 && (Opts & 128) != 0) {
				cADText.Extrusion = ReadPoint(true);
			}
			if ((Opts & 256) != 0) {
				cADText.VAlignCode = (byte)Reader.fStream.ReadByte();
			}
		}
		/// <summary>
		/// When is12Format is true a one-byte index picks a style from the Styles section, e.g.
		/// byte 2 picks the third style if at least three exist; an out-of-range index, or no
		/// index, falls back to the style named by CADConst.bmo, and the index byte is consumed
		/// either way.
		/// </summary>
		protected void ApplyTextStyle(bool is12Format) {
			CADText cADText = Entity as CADText;
			if (is12Format) {
				int num = Reader.fStream.ReadByte();
				CADEntityCollection styles = Reader.Converter.GetSection(FaceModule.ConvSection.Styles).aik;
				if (styles.Count > num) {
					cADText.AppliedStyle = (CADStyle)styles[num];
					return;
				}
			}
			cADText.AppliedStyle = Reader.Converter.StyleByName(CADConst.bmo);
		}
	}
}
