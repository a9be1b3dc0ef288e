/*
 * Loads a text style. The constructor presets default font names and sizes, extended data can
 * supply a font family and italic or bold bits, and Apply copies the collected values onto the
 * CADStyle.
 */
using System;
using System.Drawing;
using CADImport;

namespace CadLoading
{
	internal class TextStyleLoader : StyleLoaderBase
	{
		public TextStyleLoader()
		{
			dlq[2] = CADConst.bmo;
			dlq[3] = FontsParameters.sDefaultSHXFont;
			dls[1] = 1.0;
			dls[2] = 2.5;
		}

		protected override void AddRecord(Xdata guy)
		{
			CADStyle cADStyle = dlp as CADStyle;
			switch (guy.bpq)
			{
			case 1000:
				cADStyle.FontName = ((string)guy.bpr).Trim();
				// A 1000 font name empties dlq[3], so Apply stores an empty PrimaryFont instead of
				// the preset default SHX font.
				dlq[3] = string.Empty;
				break;
			case 1071:
			{
				// Bit 0x1000000 adds italic and bit 0x2000000 adds bold; for example, 0x3000000
				// sets both. The bits are OR-ed in, so style bits already set stay set.
				int num = (int)guy.bpr;
				if ((num & 0x1000000) != 0)
				{
					cADStyle.FontStyle |= FontStyle.Italic;
				}
				if ((num & 0x2000000) != 0)
				{
					cADStyle.FontStyle |= FontStyle.Bold;
				}
				break;
			}
			}
			base.AddRecord(guy);
		}

		internal override void Apply(GroupCode ckj)
		{
			base.Apply(ckj);
			CADStyle cADStyle = (CADStyle)dlp;
			cADStyle.FixedHeight = (float)dls[0];
			cADStyle.WidthFactor = (float)dls[1];
			cADStyle.LastHeightUsed = (float)dls[2];
			cADStyle.ObliqueAngle = (float)dls[10];
			cADStyle.Flags = (byte)dlt[10];
			cADStyle.TextGenFlags = (byte)dlt[11];
			cADStyle.PrimaryFont = dlq[3].Trim();
			cADStyle.BigFont = dlq[4].Trim();
			if (cADStyle.PrimaryFont == null)
			{
				cADStyle.PrimaryFont = FontsParameters.sDefaultSHXFont;
			}
		}
	}
}
