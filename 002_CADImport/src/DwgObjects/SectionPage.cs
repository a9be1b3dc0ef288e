/*
 * Holds one section page record of seven Int64 values, read from a buffer whose size Size reports.
 */
namespace DwgObjects {
    using System;

    internal class SectionPage {
        internal long Value1;

        internal long Value2;

        internal long Value3;

        internal long Value4;

        internal long Value5;

        internal long Value6;

        internal long Value7;

        /// <summary>
        /// 56 = 7 values × 8 bytes, the exact span FillValues reads.
        /// </summary>
        public static int Size {
            get {
                return 56;
            }
        }

        /// <summary>
        /// Reads Value1–Value7 from offsets 0, 8, …, 48, so hdr needs at least 56 bytes.
        /// </summary>
        public void FillValues(byte[] hdr) {
            var i = 0;
            this.Value1 = BitConverter.ToInt64(hdr, 8 * i);
            i++;
            this.Value2 = BitConverter.ToInt64(hdr, 8 * i);
            i++;
            this.Value3 = BitConverter.ToInt64(hdr, 8 * i);
            i++;
            this.Value4 = BitConverter.ToInt64(hdr, 8 * i);
            i++;
            this.Value5 = BitConverter.ToInt64(hdr, 8 * i);
            i++;
            this.Value6 = BitConverter.ToInt64(hdr, 8 * i);
            i++;
            this.Value7 = BitConverter.ToInt64(hdr, 8 * i);
        }
    }
}
