/*
 * Loads single-line text. Code 1 and 3 values are appended to dlq slots across records. Apply
 * copies the text, the style found by name, both points, extrusion, height, width scale, angles
 * and alignment flags onto the CADText, and calls SyncInsertPoint last so that it sees every
 * copied value.
 */
using CADImport;

namespace CadLoading
{
	internal class TextLoader : EntityLoaderBase
	{
		public TextLoader()
		{
			dlr[1] = new DPoint(-9.382356058112E+13, -9.382356058112E+13, -9.382356058112E+13);
			// Width scale is 1 when no record sets dls[1].
			dls[1] = 1.0;
		}

		internal override void Apply(GroupCode ckj)
		{
			base.Apply(ckj);
			CADText cADText = (CADText)dlp;
			cADText.Text = dlq[1];
			cADText.Style = ckj.dkw.StyleByName(dlq[7]);
			cADText.Point = new DPoint(dlr[0]);
			cADText.Point1 = new DPoint(dlr[1]);
			cADText.Extrusion = dlv;
			cADText.Height = dls[0];
			cADText.WidthScale = (float)dls[1];
			cADText.Rotation = (float)dls[10];
			cADText.ObliqueAngle = (float)dls[11];
			cADText.Generation = (byte)dlt[11];
			cADText.HAlign = (byte)dlt[12];
			cADText.VAlign = (byte)dlt[13];
			cADText.SyncInsertPoint();
		}

		internal override void ReadRecord(GroupCode ckj)
		{
			switch (ckj.Code)
			{
			case 1:
				dlq[1] += ckj.Value;
				break;
			case 3:
				dlq[3] += ckj.Value;
				break;
			default:
				base.ReadRecord(ckj);
				break;
			}
		}
	}
}
