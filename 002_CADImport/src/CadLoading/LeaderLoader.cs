/*
 * Extends the spline reader for leaders. ReadGroup ignores codes 40 and 41 and turns 211 into the
 * insert angle. AddRecord reads extended data in which each 1070 value decides what the next 1040
 * or 1005 value sets. FinishGroup then resolves the arrow block handle to a name, maps that name
 * to an ArrowType index and attaches the block to the leader's insert.
 */
using System;
using CADImport;

namespace CadLoading
{
	internal class LeaderLoader : SplineReader
	{
		/// <summary>
		/// Last 1070 value. It decides whether a following 1040 is arrow scale (40) or arrow size
		/// (41), and whether a 1005 is the arrow block handle (341).
		/// </summary>
		private int xdataCode;

		private ulong arrowBlockHandle;

		public LeaderLoader()
		{
			// Arrowhead stays on unless a record sets dlt[11] to zero.
			dlt[11] = 1;
		}

		internal override void SetDegree()
		{
			((CADLeader)dlp).Arrowhead = Convert.ToBoolean(dlt[11] != 0);
		}

		internal override void FinishGroup(GroupCode ckj)
		{
			base.FinishGroup(ckj);
			CADLeader cADLeader = (CADLeader)dlp;
			string text = ckj.dkw.GetBlockRecordName(arrowBlockHandle).Trim();
			// A name not found in CADConst.bnd maps to its last index. Matching compares each
			// entry with the upper-cased block name, so a name that matches no entry yields
			// bnd.Length - 1.
			int num = CADConst.bnd.Length - 1;
			for (int i = 0; i < CADConst.bnd.Length; i++)
			{
				if (CADConst.bnd[i] == text.ToUpper())
				{
					num = i;
					break;
				}
			}
			cADLeader.ArrowType = (byte)num;
			cADLeader.IsSpline = Convert.ToBoolean(dlt[12] == 1);
			cADLeader.Insert.Block = ckj.dkw.BlockByName(text);
		}

		protected override void AddRecord(Xdata guy)
		{
			CADLeader cADLeader = (CADLeader)dlp;
			switch (guy.bpq)
			{
			case 1005:
				cADLeader.aox = guy.bpr.ToString();
				if (xdataCode == 341)
				{
					arrowBlockHandle = (ulong)guy.bpr;
				}
				break;
			case 1040:
				switch (xdataCode)
				{
				case 40:
					cADLeader.ArrowScale = (float)Math.Abs((double)guy.bpr);
					break;
				case 41:
					cADLeader.ArrowSize = (float)Math.Abs((double)guy.bpr);
					break;
				}
				break;
			case 1070:
				xdataCode = Convert.ToInt32(guy.bpr);
				break;
			}
			base.AddRecord(guy);
		}

		internal override void ReadGroup(GroupCode ckj)
		{
			CADLeader cADLeader = (CADLeader)dlp;
			switch (ckj.Code)
			{
			// Arrow scale and size are taken only from extended data, so these group codes are
			// dropped here.
			case 40:
			case 41:
				break;
			case 211:
				cADLeader.Insert.Angle = (float)CADConst.bnx(CADConst.SGArcCos(ckj.FloatValue));
				break;
			default:
				base.ReadGroup(ckj);
				break;
			}
		}
	}
}
