/*
 * Three border choices: none, global, or by ratio.
 */
namespace CADImport
{
    public enum CADBorderType
    {
        BorderNone,
        BorderGlobal,
        BorderRatio
    }
}
