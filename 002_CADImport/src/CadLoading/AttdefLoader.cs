/*
 * Copies dlt[14] into dlt[13] before the text base applies its values, so the base reads its
 * vertical alignment from dlt[14]; it then sets the attribute definition's value, tag and flags.
 */
using System;
using CADImport;

namespace CadLoading
{
	internal class AttdefLoader : TextLoader
	{
		internal override void Apply(GroupCode ckj)
		{
			dlt[13] = dlt[14];
			base.Apply(ckj);
			CADAttdef cADAttdef = (CADAttdef)dlp;
			cADAttdef.Value = dlq[1];
			cADAttdef.Tag = dlq[2];
			cADAttdef.Flags = (byte)dlt[10];
		}
	}
}
