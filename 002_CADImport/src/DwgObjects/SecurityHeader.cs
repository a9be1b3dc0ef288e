/*
 * Holds five Int64 values from a security header, read from any offset in a buffer.
 */
using System;

namespace DwgObjects {
    internal class SecurityHeader {
        public long Crc1;
        public long Crc2;
        public long CrcSeedEncoded;
        public long Random1;
        public long Random2;

        /// <summary>
        /// Reads in the order Crc1, Crc2, Random1, Random2, CrcSeedEncoded, which differs from the
        /// declaration order. It needs index + 40 bytes in hdr.
        /// </summary>
        public void FillValues(byte[] hdr, int index) {
            this.Crc1 = BitConverter.ToInt64(hdr, index);
            index += 8;
            this.Crc2 = BitConverter.ToInt64(hdr, index);
            index += 8;
            this.Random1 = BitConverter.ToInt64(hdr, index);
            index += 8;
            this.Random2 = BitConverter.ToInt64(hdr, index);
            index += 8;
            this.CrcSeedEncoded = BitConverter.ToInt64(hdr, index);
        }
    }
}
