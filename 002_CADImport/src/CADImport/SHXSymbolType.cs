/*
 * Enumerates SHX symbol types: undefined, normal and encoded.
 */
namespace CADImport
{
    public enum SHXSymbolType
    {
        Undefined, Normal, Encoded
    }
}
