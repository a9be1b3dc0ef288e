/*
 * Reads like an insert, but clears dlz before the base reader finishes the group.
 */
namespace CadLoading
{
    using App.Registration;
    using CADImport;
    using CADImport.FaceModule;

    internal class NonDrawnReader : InsertReader
    {
        internal override void FinishGroup(GroupCode reader)
        {
            this.dlz = false;
            base.FinishGroup(reader);
        }
    }
}
