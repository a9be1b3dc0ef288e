/*
 * Overlays a 32-bit integer with four byte fields at explicit offsets, so writing i32 or any byte
 * changes the other view. The constructors fill it from an int, a byte array or an ArrayList, and
 * the indexer reads or replaces one byte by shifting.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace CADImport
{
    /// <summary>
    /// Целое и его байты (младший первым)
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct Int32Bytes
    {
        [FieldOffset(0)] public int i32;
        [FieldOffset(0)] public byte b0;
        [FieldOffset(1)] public byte b1;
        [FieldOffset(2)] public byte b2;
        [FieldOffset(3)] public byte b3;

        public Int32Bytes(int value)
            : this()
        {
            i32 = value;
        }

        /// <summary>
        /// Число из первых четырех байт массива (0, если байт меньше)
        /// </summary>
        public Int32Bytes(byte[] a)
            : this()
        {
            if (a != null && a.Length >= 4)
            {
                b0 = a[0];
                b1 = a[1];
                b2 = a[2];
                b3 = a[3];
            }
        }

        public Int32Bytes(ArrayList a)
            : this()
        {
            if (a != null && a.Count >= 4)
            {
                // Each element must be a boxed byte, because the cast unboxes; an element boxed as
                // another type, such as int, throws.
                b0 = (byte)a[0];
                b1 = (byte)a[1];
                b2 = (byte)a[2];
                b3 = (byte)a[3];
            }
        }

        public byte this[int i]
        {
            // Index i selects bits 8*i and up; for i32 = 0x12345678, this[1] gives 0x56.
            get { return (byte)(i32 >> (i << 3)); }
            // Clears the target byte with a mask, then ORs in the new value; with 0x12345678,
            // setting this[0] = 0xAB gives 0x123456AB.
            set { i32 = (int)((i32 & ~(0xFF << (i << 3))) | (value << (i << 3))); }
        }
    }
}
