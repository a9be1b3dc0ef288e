/*
 * After the base reader handles a 70 code, a zero in dlt[10] sets the document's IsHideWipeouts.
 */
namespace CadLoading
{
    using App.Registration;
    using CADImport.FaceModule;

    internal class WipeoutReader : EntityLoaderBase
    {
        internal override void ReadCode(GroupCode r)
        {
            base.ReadCode(r);
            if (r.Code == 70)
                r.dkw.IsHideWipeouts = this.dlt[10] == 0;
        }
    }
}
