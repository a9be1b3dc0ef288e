/*
 * Takes code 340 as a referenced handle instead of passing it to the wipeout reader. Attach then
 * records a DXFReference that pairs the entity with that handle in ckj.dkx, and does not call the
 * base Attach.
 */
using CADImport;
using CADImport.DXF;

namespace CadLoading
{
	internal class WipeoutReferenceLoader : WipeoutLoader
	{
		protected ulong ReferenceHandle;

		internal override void Attach(GroupCode ckj, CADEntity cADEntity)
		{
			ckj.dkx.Add(new DXFReference(cADEntity, ReferenceHandle));
		}

		internal override void ReadRecord(GroupCode ckj)
		{
			if (ckj.Code == 340)
			{
				ReferenceHandle = ckj.ULongValue;
			}
			else
			{
				base.ReadRecord(ckj);
			}
		}
	}
}
