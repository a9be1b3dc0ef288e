/*
 * Sets an image definition's awy from dlq[1] on Apply. On Attach it adds the entity to the
 * drawing's ImageDefs before passing it to base.dml.
 */
using CADImport;

namespace CadLoading
{
	internal class ImageDefLoader : EntityLoaderBase
	{
		internal override void Apply(GroupCode ckj)
		{
			base.Apply(ckj);
			CADImageDef cADImageDef = (CADImageDef)dlp;
			cADImageDef.awy = dlq[1];
		}

		internal override void Attach(GroupCode ckj, CADEntity cADEntity)
		{
			ckj.dkw.ImageDefs.Add(cADEntity);
			base.dml(ckj, cADEntity);
		}
	}
}
