/*
 * Fills a CADViewPort from its records and from positional extended data. While awm equals
 * CADConst.u (set from code 1001), 1040 reals and 1010/1020/1030 coordinates are assigned by their
 * order of arrival, and 1003 handles are added as frozen layers. Apply then copies the shared
 * arrays onto the viewport.
 */
using System;
using CADImport;

namespace CadLoading
{
	internal class ViewPortLoader : EntityLoaderBase
	{
		/// <summary>
		/// Running counts of extended-data coordinates and reals. Nothing in this class resets
		/// them, so a value's position in the sequence decides its target.
		/// </summary>
		private int pointValueCount;

		private int realValueCount;

		public ViewPortLoader()
		{
			// dlt[8], dlt[9] and the Z of dlr[6] all default to 1.
			dlt[8] = 1;
			dlt[9] = 1;
			dlr[6].Z = 1.0;
		}

		internal override void Apply(GroupCode ckj)
		{
			base.Apply(ckj);
			CADViewPort cADViewPort = (CADViewPort)dlp;
			cADViewPort.PSpaceCenter = new DPoint(dlr[0]);
			cADViewPort.MSpaceCenter = new DPoint(dlr[2]);
			cADViewPort.ViewDirection = new DPoint(dlr[6]);
			cADViewPort.ViewTarget = new DPoint(dlr[7]);
			cADViewPort.PSpaceWidth = (float)dls[0];
			cADViewPort.PSpaceHeight = (float)dls[1];
			cADViewPort.FrontClipPlane = (float)dls[3];
			cADViewPort.BackClipPlane = (float)dls[4];
			cADViewPort.MSpaceHeight = (float)dls[5];
			cADViewPort.ViewTwistAngle = (float)dls[11];
			// A Flags value of 32800 sets both awg and awh to 1, whatever dlt[8] and dlt[9] hold.
			cADViewPort.awg = ((cADViewPort.Flags == 32800) ? 1 : dlt[8]);
			cADViewPort.awh = ((cADViewPort.Flags == 32800) ? 1 : dlt[9]);
		}

		/// <summary>
		/// The first real goes to dls[11], the second to dls[5], and the third and fourth to the X
		/// and Y of dlr[2]; any further reals are ignored, and each value is narrowed to float.
		/// </summary>
		private void ReadXdataReal(double value)
		{
			realValueCount++;
			switch (realValueCount)
			{
			case 1:
				dls[11] = (float)value;
				break;
			case 2:
				dls[5] = (float)value;
				break;
			case 3:
				dlr[2].X = (float)value;
				break;
			case 4:
				dlr[2].Y = (float)value;
				break;
			}
		}

		/// <summary>
		/// The first three coordinates fill dlr[7] X, Y and Z, and the next three fill dlr[6]; for
		/// example, the fifth value lands at index 5 - 4 = 1 of dlr[6].
		/// </summary>
		private void ReadXdataPoint(double value)
		{
			pointValueCount++;
			switch (pointValueCount)
			{
			case 1:
			case 2:
			case 3:
				dlr[7][pointValueCount - 1] = (float)value;
				break;
			case 4:
			case 5:
			case 6:
				dlr[6][pointValueCount - 4] = (float)value;
				break;
			}
		}

		protected override void AddRecord(Xdata guy)
		{
			CADViewPort cADViewPort = (CADViewPort)dlp;
			if (cADViewPort.awm == CADConst.u)
			{
				switch (guy.bpq)
				{
				case 1003:
					cADViewPort.FrozenLayers.Add((ulong)guy.bpr);
					break;
				case 1040:
					ReadXdataReal((double)guy.bpr);
					break;
				case 1010:
				case 1020:
				case 1030:
					ReadXdataPoint((double)guy.bpr);
					break;
				}
			}
			base.AddRecord(guy);
		}

		internal override void ReadRecord(GroupCode ckj)
		{
			CADViewPort cADViewPort = (CADViewPort)dlp;
			base.ReadRecord(ckj);
			switch (ckj.Code)
			{
			case 90:
				cADViewPort.Flags = ckj.IntValue;
				break;
			case 340:
				cADViewPort.ClippingBoundaryHandle = ckj.ULongValue;
				// Code 340 also calls awp with the entities of the layout indexed by dma, so
				// Convert.ToInt32(dma) must be a valid index into Layouts.
				cADViewPort.awp(ckj.dkw.Layouts[Convert.ToInt32(dma)].Entities);
				break;
			case 341:
				cADViewPort.FrozenLayers.Add(ckj.ULongValue);
				break;
			case 1001:
				// AddRecord reads positional extended data only while this application name equals
				// CADConst.u.
				cADViewPort.awm = ckj.Value;
				break;
			}
		}
	}
}
