/*
 * Reads layout records into a CADLayout, and on Apply links the layout to its paper-space block
 * and adds it to the drawing or replaces an existing one. A code 100 record compared with
 * CADConst.y switches ReadRecord between two modes. While InPlotSettings is set, codes 70, 72, 75,
 * 142 and 143 go to the layout's plot settings; otherwise codes go to the layout itself. Because
 * the switch is checked again at each code 100, the order of subclass markers decides which object
 * a code lands on.
 */
using System;
using CADImport;

namespace CadLoading
{
	internal class LayoutLoader : EntityLoaderBase
	{
		/// <summary>
		/// Handle from code 330. Apply turns it into a block record name, trims it and looks up the
		/// block used as PaperSpaceBlock.
		/// </summary>
		internal ulong PlotLayoutHandle;

		internal bool InPlotSettings;

		public LayoutLoader()
		{
			dlt[7] = -1;
		}

		internal override void Apply(GroupCode ckj)
		{
			CADLayout cADLayout = (CADLayout)dlp;
			base.Apply(ckj);
			cADLayout.PaperSpaceBlock = ckj.dkw.BlockByName(ckj.dkw.GetBlockRecordName(PlotLayoutHandle).Trim());
			ckj.dkw.AddOrReplaceLayout(cADLayout);
		}

		internal override void ReadRecord(GroupCode ckj)
		{
			CADLayout cADLayout = (CADLayout)dlp;
			DPoint dPoint = default(DPoint);
			base.ReadRecord(ckj);
			// Inside plot settings, ReadRecord returns after this switch, so codes such as 1 or 13
			// are not applied to the layout while that mode lasts.
			if (InPlotSettings)
			{
				App.Registration.PlotSettings plotSettings = cADLayout.PlotSettings;
				switch (ckj.Code)
				{
				case 70:
					plotSettings.bob = dlt[10];
					break;
				case 72:
					plotSettings.boc = dlt[12];
					break;
				case 75:
					plotSettings.bod = (byte)dlt[15];
					break;
				case 100:
					InPlotSettings = (ckj.Value == CADConst.y);
					break;
				case 142:
					plotSettings.boe = ckj.FloatValue;
					break;
				case 143:
					plotSettings.bof = ckj.FloatValue;
					break;
				}
				return;
			}
			switch (ckj.Code)
			{
			case 1:
				cADLayout.Name = dlq[1];
				break;
			// Each UCS component arrives in its own record. The point is read, one component is
			// changed and the whole point is assigned back, so the other two components keep their
			// earlier values.
			case 13:
				dPoint = cADLayout.UCSOrigin;
				dPoint.X = ckj.FloatValue;
				cADLayout.UCSOrigin = dPoint;
				break;
			case 23:
				dPoint = cADLayout.UCSOrigin;
				dPoint.Y = ckj.FloatValue;
				cADLayout.UCSOrigin = dPoint;
				break;
			case 33:
				dPoint = cADLayout.UCSOrigin;
				dPoint.Z = ckj.FloatValue;
				cADLayout.UCSOrigin = dPoint;
				break;
			case 16:
				dPoint = cADLayout.UCSXDir;
				dPoint.X = ckj.FloatValue;
				cADLayout.UCSXDir = dPoint;
				break;
			case 26:
				dPoint = cADLayout.UCSXDir;
				dPoint.Y = ckj.FloatValue;
				cADLayout.UCSXDir = dPoint;
				break;
			case 36:
				dPoint = cADLayout.UCSXDir;
				dPoint.Z = ckj.FloatValue;
				cADLayout.UCSXDir = dPoint;
				break;
			case 17:
				dPoint = cADLayout.UCSYDir;
				dPoint.X = ckj.FloatValue;
				cADLayout.UCSYDir = dPoint;
				break;
			case 27:
				dPoint = cADLayout.UCSYDir;
				dPoint.Y = ckj.FloatValue;
				cADLayout.UCSYDir = dPoint;
				break;
			case 37:
				dPoint = cADLayout.UCSYDir;
				dPoint.Z = ckj.FloatValue;
				cADLayout.UCSYDir = dPoint;
				break;
			case 70:
				cADLayout.atj = dlt[10];
				break;
			case 72:
				cADLayout.PlotPaperUnits = dlt[12];
				break;
			case 100:
				InPlotSettings = (ckj.Value == CADConst.y);
				break;
			case 330:
				PlotLayoutHandle = ckj.ULongValue;
				break;
			}
		}
	}
}
