/*
 * Holds a section description: eight Int64 values parsed from a header buffer, plus a label, a
 * list of SectionPage records and a data stream that the caller fills. Each instance starts with
 * its own empty collection and stream.
 */
using System.IO;

using CADImport;

namespace DwgObjects {
    internal class SectionInfo2 {
        internal long Value1;

        internal long Value2;

        internal long Value3;

        internal long Value4;

        internal long Value5;

        internal long Value6;

        internal long Value7;

        internal long Value8;

        internal string Label;

        internal CADCollection<SectionPage> Objects = new CADCollection<SectionPage>();

        internal MemoryStream DataStream = new MemoryStream();

        /// <summary>
        /// Reads Value1–Value8 from offsets 0, 8, …, 56, so hdr must hold at least 64 bytes.
        /// </summary>
        public void FillValues(byte[] hdr) {
            var i = 0;
            this.Value1 = System.BitConverter.ToInt64(hdr, 8 * i);
            i++;
            this.Value2 = System.BitConverter.ToInt64(hdr, 8 * i);
            i++;
            this.Value3 = System.BitConverter.ToInt64(hdr, 8 * i);
            i++;
            this.Value4 = System.BitConverter.ToInt64(hdr, 8 * i);
            i++;
            this.Value5 = System.BitConverter.ToInt64(hdr, 8 * i);
            i++;
            this.Value6 = System.BitConverter.ToInt64(hdr, 8 * i);
            i++;
            this.Value7 = System.BitConverter.ToInt64(hdr, 8 * i);
            i++;
            this.Value8 = System.BitConverter.ToInt64(hdr, 8 * i);
        }
    }
}
