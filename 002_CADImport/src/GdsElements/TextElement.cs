/*
 * Text label with one anchor point, converted to a CADText whose height is Width times mag.
 * Setting Presentation decodes the alignment into hAlign and vAlign.
 */
using System;
using CADImport;
using CADImport.GDS;

namespace GdsElements
{
	[Serializable]
	class TextElement : GDSStransObject
	{
		string text;
		short textType;
		short presentation;
		byte hAlign;
		byte vAlign;

        public TextElement(double Units)
			: base(Units)
		{
		}

        void ApplyAlignment(short value)
		{
			// Bits 2–3 give vAlign: 4 gives 1, 8 gives 2, and 0 or 12 leave the previous value.
			// The low two bits give hAlign, so presentation 6 yields vAlign 1 and hAlign 2.
			if ((value & 12) == 8)
				vAlign = 2;
			else if ((value & 12) == 4)
				vAlign = 1;
			hAlign = (byte)(value % 4);
		}

		public string Text {
			get { return text; }
			set { text = value; }
		}

		public short TextType {
			get { return textType; }
			set { textType = value; }
		}

		public short Presentation {
			get { return presentation; }
			set {
				presentation = value;
				ApplyAlignment(value);
			}
		}

        public override CADEntity ToCADEntity(CADConverter conv)
        {
			CADText text = new CADText();
			text.Text = this.text;
			// Width was already scaled by DbUnits when read, so only mag is applied here.
			text.BaseHeight = Width * mag;
			text.HAlign = hAlign;
			// vAlign is inverted on output: 0, 1, 2 become 3, 2, 1.
			text.VAlign = (byte)(3 - vAlign);
			text.Point = GetPoint(xy);
			text.Point1 = text.Point;
			conv.Loads(text);
			return text;
		}

	}
}
