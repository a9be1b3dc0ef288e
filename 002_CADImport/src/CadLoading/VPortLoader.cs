/*
 * Reads a viewport table record. ReadRecord collects three points from codes 110 to 132 and a view
 * flag from code 65, and Apply copies these values and the shared arrays onto the CADVPort. While
 * ckj.dle is set, the first record whose upper-cased dlq[2] equals CADConst.T becomes the
 * drawing's ActiveVPort and clears dle, so later records with that name do not replace it.
 */
using System;
using CADImport;

namespace CadLoading
{
	internal class VPortLoader : EntityLoaderBase
	{
		internal DPoint PrimaryPoint;

		internal DPoint SecondaryPoint;

		internal DPoint TertiaryPoint;

		internal int ViewFlag;

		public VPortLoader()
		{
			// dlr[6] starts as (0, 0, 1), so a record with no value for it still yields a nonzero
			// vector.
			dlr[6] = new DPoint(0.0, 0.0, 1.0);
			PrimaryPoint = new DPoint(0.0, 0.0, 0.0);
			SecondaryPoint = new DPoint(0.0, 0.0, 0.0);
			TertiaryPoint = new DPoint(0.0, 0.0, 0.0);
		}

		internal override void Apply(GroupCode ckj)
		{
			CADVPort cADVPort = (CADVPort)dlp;
			cADVPort.aur = dlt[12];
			cADVPort.auz = PrimaryPoint;
			cADVPort.avb = SecondaryPoint;
			cADVPort.ava = TertiaryPoint;
			cADVPort.avc = ViewFlag == 1;
			cADVPort.aut = dls[1];
			cADVPort.auu = new DPoint(dlr[2]);
			cADVPort.auv = new DPoint(dlr[6]);
			cADVPort.aux = new DPoint(dlr[7]);
			cADVPort.auw = dls[0];
			cADVPort.auy = (float)dls[11];
			if (ckj.dle && dlq[2].ToUpper() == CADConst.T)
			{
				ckj.dkw.ActiveVPort = cADVPort;
				ckj.dle = false;
			}
		}

		internal override void ReadRecord(GroupCode ckj)
		{
			base.ReadRecord(ckj);
			switch (ckj.Code)
			{
			// Only a code 65 value of exactly 1 makes avc true in Apply.
			case 65:
				ViewFlag = ckj.IntValue;
				break;
			// In codes 110 to 132, the last digit picks the point (0 primary, 1 secondary, 2
			// tertiary) and the tens digit the component, which is filled one at a time.
			case 110:
				PrimaryPoint.X = ckj.FloatValue;
				break;
			case 120:
				PrimaryPoint.Y = ckj.FloatValue;
				break;
			case 130:
				PrimaryPoint.Z = ckj.FloatValue;
				break;
			case 111:
				SecondaryPoint.X = ckj.FloatValue;
				break;
			case 121:
				SecondaryPoint.Y = ckj.FloatValue;
				break;
			case 131:
				SecondaryPoint.Z = ckj.FloatValue;
				break;
			case 112:
				TertiaryPoint.X = ckj.FloatValue;
				break;
			case 122:
				TertiaryPoint.Y = ckj.FloatValue;
				break;
			case 132:
				TertiaryPoint.Z = ckj.FloatValue;
				break;
			}
		}
	}
}
