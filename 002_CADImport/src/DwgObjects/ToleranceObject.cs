/*
 * Decodes a tolerance entity. ReadEntityFields reads geometry and text, ReadData then reads the
 * dimension-style handle, and AddRecord gathers extended-data overrides. ResolveReferences applies
 * the style, text style, colour and legacy height and gap afterwards.
 */
using CADImport;
using System;
using DwgHandleReader = DwgObjects.DwgReader;

namespace DwgObjects
{
    [Serializable]
    internal class ToleranceObject : EntityObject
    {
		internal override void ReadData(DwgHandleReader r)
		{
			byte handleCode = 0;
			base.ReadData(r);
			hDimStyle = r.ReadHandle(ref r.pointer, ref handleCode, Handle, this);
		}

		internal override void ReadEntityFields(DwgHandleReader r)
		{
			CADTolerance tolerance = this.Entity as CADTolerance;
			if (tolerance != null)
			{
				// Before ACR2000, height and gap are stored in the entity data; they are kept
				// aside here and scaled in ResolveReferences.
				if (Version < DWGVersion.ACR2000)
				{
					r.ReadBS(ref r.pointer);
					_oldHeight = r.ReadBD(ref r.pointer);
					_oldGaP = r.ReadBD(ref r.pointer);
				}
				tolerance.Point = r.Read3D(ref r.pointer);
				tolerance.Point1 = r.Read3D(ref r.pointer);
				tolerance.Extrusion = r.Read3D(ref r.pointer);
				string newVal = r.ReadText(this, ref r.pointer, false);
				// Tab (9) and line feed (10) become the caret pairs "^I" and "^J", so "A\tB" is
				// stored as "A^IB".
				ReplaseContolInformation(ref newVal, 9, "^I");
				ReplaseContolInformation(ref newVal, 10, "^J");
				tolerance.Text = newVal;
			}
		}

		private void ReplaseContolInformation(ref string checkeingText, byte oldValue, string newValue)
		{
			string oldVal = new string((char)oldValue, 1);
			checkeingText = checkeingText.Replace(oldVal, newValue);
		}
		
		internal override void ResolveReferences(DwgHandleReader r)
		{
			CADTolerance tolerance = this.Entity as CADTolerance;
			if (tolerance != null)
			{
				if (this.hDimStyle != 0UL)
				{
					tolerance.DimStyle = r.ObjByHandle<CADDimensionStyle>(this.hDimStyle);
				}
				if (_oldHeight != 0.0)
				{
					// Legacy values are divided by the overall dimension scale; for example, a
					// height of 5 with a scale of 2 gives 2.5.
					tolerance.Height = _oldHeight / tolerance.DimScaleOverall;
				}
				if (_oldGaP != 0.0)
				{
					tolerance.GAP = _oldGaP / tolerance.DimScaleOverall;
				}
				if (hStyle != 0UL)
				{
					tolerance.Style = r.ObjByHandle<CADStyle>(this.hStyle);
				}
				if (dimlinecolor != 0)
				{
					tolerance.DimlineColor = CADConverter.IntToColor(dimlinecolor);
				}
			}
			base.ResolveReferences(r);
		}

		protected override void AddRecord(int code, object data, ref int cVal)
		{
			// Extended data arrives as pairs: a 1070 integer names a dimension code in cVal, and
			// the next 1040 or 1070 value is routed by it. For example, 1070 140 followed by 1040
			// 2.5 sets Height to 2.5.
			switch (code)
			{
				case 1005:
					hStyle = (ulong)data;
					break;
				case 1040:
					this.setCachValue(cVal, (double)data);
					break;
				case 1070:
					// After code 176 the integer is a colour, and cVal is reset to 0 so the colour
					// is not taken as a code.
					if (cVal == 176)
					{
						dimlinecolor = Convert.ToInt32(data);
						cVal = 0;
					}
					else
					{
						cVal = Convert.ToInt32(data);
					}
					break;
			}
			base.AddRecord(code, data, ref cVal);
		}

		private void setCachValue(int CodeValue, double RealValue)
		{
			CADTolerance tolerance = this.Entity as CADTolerance;
			if (tolerance != null)
			{
				switch (CodeValue)
				{
					case 40:
						tolerance.DimScaleOverall = (float)RealValue;
						break;
					case 140:
						tolerance.Height = RealValue;
						break;
					case 147:
						tolerance.GAP = RealValue;
						break;
				}
			}
		}

		private ulong hDimStyle;
		private ulong hStyle;
		private int dimlinecolor;
		private double _oldHeight;
		private double _oldGaP;
	}
}
