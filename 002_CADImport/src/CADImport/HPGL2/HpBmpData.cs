/*
 * Value type grouping a colour-space code, an encoding code, bit counts for an index and for red,
 * green and blue, and two sets of 16-bit red, green and blue values. Clear zeroes every field
 * except BitsNdx, which it sets to 8.
 */
namespace CADImport.HPGL2
{
    internal struct HpBmpData
    {
        public byte ClrSpace;
        public byte Encode;
        public byte BitsNdx;
        public byte BitsRed;
        public byte BitsGrn;
        public byte BitsBlue;
        public ushort WRed;
        public ushort WGrn;
        public ushort WBlu;
        public ushort BRed;
        public ushort BGrn;
        public ushort BBlu;
        public void Clear()
        {
            this.ClrSpace = 0;
            this.Encode = 0;
            this.BitsNdx = 8;
            this.BitsRed = 0;
            this.BitsGrn = 0;
            this.BitsBlue = 0;
            this.WRed = 0;
            this.WGrn = 0;
            this.WBlu = 0;
            this.BRed = 0;
            this.BGrn = 0;
            this.BBlu = 0;
        }
    }

}
