/*
 * Holds four parameter bytes next to an int, and exposes the bytes as two 16-bit pairs or as a
 * four-byte array.
 */
using System.Runtime.InteropServices;
using CADImport.CGM;

namespace CADImport.CGM
{
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
    internal struct ParametrsFld
    {
        public byte Param1;
        public byte Param2;
        public byte Param3;
        public byte Param4;
        public int Parametrs;

        internal int FirstTwoParams
        {
            // Param1 is the low byte. For example, Param1 = 0x34 and Param2 = 0x12 give 0x1234,
            // and LastTwoParams combines Param3 and Param4 the same way.
            get { return ((this.Param2 << 8) + this.Param1); }
        }
        internal int LastTwoParams
        {
            get { return ((this.Param4 << 8) + this.Param3); }
        }
        public byte[] Params
        {
            // Returns a new array on every read, so changing its elements does not change the
            // struct.
            get { return new byte[] { this.Param1, this.Param2, this.Param3, this.Param4 }; }

            // Copies only as many leading bytes as the array holds. A null or short array leaves
            // the remaining fields unchanged.
            set
            {
                if (value != null)
                {
                    if (value.Length > 0)
                    {
                        this.Param1 = value[0];
                    }
                    if (value.Length > 1)
                    {
                        this.Param2 = value[1];
                    }
                    if (value.Length > 2)
                    {
                        this.Param3 = value[2];
                    }
                    if (value.Length > 3)
                    {
                        this.Param4 = value[3];
                    }
                }
            }
        }
    }
}
