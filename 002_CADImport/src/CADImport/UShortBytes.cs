/*
 * Overlays a 16-bit value and its two bytes in the same memory, so writing uInt16 sets b0 and b1
 * and the reverse. The ArrayList constructor reads two consecutive byte items from a list. The
 * indexer selects b0 for index 0 and b1 for any other index.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace CADImport
{
    /// <summary>
    /// 16-битное число и его байты (младший первым)
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct UShortBytes
    {
        [FieldOffset(0)] public ushort uInt16;
        [FieldOffset(0)] public byte b0;
        [FieldOffset(1)] public byte b1;

        public UShortBytes(ushort value)
            : this()
        {
            uInt16 = value;
        }

        public UShortBytes(ArrayList a, int pos)
            : this()
        {
            b0 = (byte)a[pos];
            b1 = (byte)a[pos + 1];
        }

        public byte this[int i]
        {
            get { return i == 0 ? b0 : b1; }
            set
            {
                if (i == 0)
                    b0 = value;
                else
                    b1 = value;
            }
        }
    }
}
