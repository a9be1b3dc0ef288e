/*
 * Names three SHX font kinds: normal, big and Unicode.
 */
namespace CADImport
{
    public enum SHXKinds
    {
        NormSHX, BigSHX, UnicodeSHX
    }
}
