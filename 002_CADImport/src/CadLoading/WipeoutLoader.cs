/*
 * Reads a wipeout. Each code 24 record appends the current X and Y of dlr[4] as a boundary point,
 * code 280 turns clipping on or off, and Apply copies flags, boundary type, insertion point, U and
 * V vectors and size.
 */
using System;
using CADImport;

namespace CadLoading
{
	internal class WipeoutLoader : EntityLoaderBase
	{
		internal override void ReadRecord(GroupCode ckj)
		{
			base.ReadRecord(ckj);
			switch (ckj.Code)
			{
			// The point is added when code 24 arrives, after the base reader has run, so both
			// coordinates must already be in dlr[4] at that moment.
			case 24:
				((CADWipeout)dlp).AddPoint(dlr[4].X, dlr[4].Y);
				break;
			case 280:
				((CADWipeout)dlp).IsUseClipping = Convert.ToBoolean(ckj.IntValue);
				break;
			}
		}

		internal override void Apply(GroupCode ckj)
		{
			base.Apply(ckj);
			CADWipeout cADWipeout = (CADWipeout)dlp;
			cADWipeout.Flags = dlt[10];
			cADWipeout.ClippingBoundaryType = (byte)dlt[11];
			cADWipeout.Point = new DPoint(dlr[0]);
			cADWipeout.UVector = new DPoint(dlr[1]);
			cADWipeout.VVector = new DPoint(dlr[2]);
			cADWipeout.Size = new DPoint(dlr[3]);
		}
	}
}
