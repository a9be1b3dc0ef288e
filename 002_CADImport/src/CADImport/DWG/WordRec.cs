using System.Runtime.InteropServices;

namespace CADImport.DWG
{
    /// <summary>
    /// Два байта (старший и младший) и то же значение как слово; для чтения байтов не с начала байта
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct WordRec
    {
        [FieldOffset(0)]
        public ushort Word;
        [FieldOffset(0)]
        public byte Low;
        [FieldOffset(1)]
        public byte Hi;
    }
}
