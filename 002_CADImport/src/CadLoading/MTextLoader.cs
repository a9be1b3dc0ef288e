/*
 * Loads multiline text. ReadRecord appends the text chunks from codes 1 and 3 and stores
 * background settings directly on the CADMText. Apply puts the code 3 pieces before the code 1
 * text and copies points, angle, height, width and alignment from the shared value arrays.
 * Extended data that follows a 1000 string containing ACAD_MTEXT_COLUMN is diverted: its 1005
 * handles are collected in dmd instead of reaching the base reader, and Attach passes them to the
 * drawing's recomposeHandles before calling aht.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CADImport;

namespace CadLoading
{
	internal class MTextLoader : EntityLoaderBase
	{
		private bool readingColumnData;

		public MTextLoader()
		{
			dlr[1] = new DPoint(-9.382356058112E+13, -9.382356058112E+13, -9.382356058112E+13);
			dls[4] = 1.0;
			dlt[13] = 1;
		}

		internal override void ReadRecord(GroupCode ckj)
		{
			switch (ckj.Code)
			{
			case 3:
				// Code 3 pieces build up separately and are placed before the code 1 text in
				// Apply, whatever order the records came in; for example, 3 "Hello " and 1 "world"
				// give "Hello world".
				dlq[3] += ckj.Value;
				break;
			case 1:
				dlq[1] += ckj.Value;
				break;
			case 44:
				((CADMText)dlp).LineSpacingFactor = ckj.FloatValue;
				break;
			case 45:
				((CADMText)dlp).BackgroundScaleFactor = ckj.FloatValue;
				break;
			case 73:
				((CADMText)dlp).LineSpacingStyle = (byte)ckj.IntValue;
				break;
			case 63:
				((CADMText)dlp).BackgroundColor = new CADColor(CADActiveColor.acIndexColor, ckj.IntValue);
				break;
			case 421:
			{
				// The 421 integer is built as an RGB color and then reordered with SwapRgb before
				// being stored.
				CADColor cADColor = new CADColor(CADActiveColor.acRGBColor, ckj.IntValue);
				cADColor.SwapRgb();
				((CADMText)dlp).BackgroundColor = cADColor;
				break;
			}
			case 441:
				((CADMText)dlp).BackgroundTransparency = ckj.IntValue;
				break;
			case 90:
				((CADMText)dlp).BackgroundFlags = ckj.IntValue;
				break;
			default:
				base.ReadRecord(ckj);
				break;
			}
		}

		internal override void Apply(GroupCode ckj)
		{
			base.Apply(ckj);
			CADMText cADMText = (CADMText)dlp;
			cADMText.Text = dlq[3] + dlq[1];
			cADMText.Style = ckj.dkw.StyleByName(dlq[7]);
			cADMText.Point = new DPoint(dlr[0]);
			cADMText.Point1 = new DPoint(dlr[1]);
			cADMText.Extrusion = dlv;
			cADMText.Angle = (float)dls[10];
			cADMText.Height = dls[0];
			cADMText.RectWidth = (float)dls[1];
			cADMText.Align = (byte)dlt[11];
		}

		protected override void AddRecord(Xdata guy)
		{
			if (guy.bpq == 1000)
			{
				// Each 1000 string toggles column mode: one containing the marker turns it on, and
				// any other turns it off.
				readingColumnData = guy.bpr.ToString().Contains("ACAD_MTEXT_COLUMN");
			}
			if (readingColumnData)
			{
				if (guy.bpq == 1005)
				{
					dmd.Add((ulong)guy.bpr);
				}
			}
			else
			{
				base.AddRecord(guy);
			}
		}

		internal override void Attach(GroupCode ckj, CADEntity cADEntity)
		{
			// The base Attach is not called here; instead the entity's aht runs with the drawing.
			ckj.dkw.recomposeHandles.AddRange(dmd);
			cADEntity.aht(ckj.dkw);
		}
	}
}
