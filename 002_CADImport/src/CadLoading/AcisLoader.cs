/*
 * Collects an ACIS entity's binary data from a run of records and, when the entity ends, hands the
 * joined bytes to the CADACISEntity with the recorded handle. Apply looks the entity up by that
 * handle, so ReadRecord must have seen the handle and every byte chunk before Apply runs.
 */
using System.Collections.Generic;
using CADImport;

namespace CadLoading
{
	internal class AcisLoader : EntityLoaderBase
	{
		private ulong entityHandle;

		private List<byte> acisData = new List<byte>();

		internal override void Apply(GroupCode ckj)
		{
			CADACISEntity cADACISEntity = (CADACISEntity)ckj.dkw.Entities[entityHandle];
			if (cADACISEntity != null)
			{
				cADACISEntity.LoadBytes(acisData.ToArray());
				ckj.dkw.Loads(cADACISEntity);
				return;
			}
			// When the top-level lookup gives null, each block's entity list is searched, and only
			// the first match gets the data.
			foreach (CADBlock entity in ckj.dkw.blocksSection.Entities)
			{
				cADACISEntity = (CADACISEntity)entity.Entities[entityHandle];
				if (cADACISEntity != null)
				{
					cADACISEntity.LoadBytes(acisData.ToArray());
					ckj.dkw.Loads(cADACISEntity);
					break;
				}
			}
		}

		internal override void ReadRecord(GroupCode ckj)
		{
			switch (ckj.Code)
			{
			case 310:
				acisData.AddRange(ckj.dln());
				break;
			case 320:
				entityHandle = ckj.ULongValue;
				break;
			default:
				base.ReadRecord(ckj);
				break;
			}
		}
	}
}
