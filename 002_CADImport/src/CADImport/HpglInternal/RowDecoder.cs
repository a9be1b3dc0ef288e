using System.Collections;

namespace CADImport.HpglInternal
{
    /// <summary>
    /// Распаковка строки растра PCL из source в target
    /// </summary>
    internal delegate void RowDecoder(byte[] source, ArrayList target);
}
