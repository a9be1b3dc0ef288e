namespace CADImport
{
    public partial class CADEntity
    {
        /// <summary>
        /// Поле дескриптора (копируется напрямую там, где SetHandle не меняет дескриптор)
        /// </summary>
        internal ref ulong aih => ref handle;
    }
}
