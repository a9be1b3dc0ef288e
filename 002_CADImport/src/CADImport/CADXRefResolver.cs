/*
 * Callback that may replace an external-reference file path passed by reference.
 */
namespace CADImport
{
    public delegate void CADXRefResolver(ref string path);
}
