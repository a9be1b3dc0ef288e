/*
 * Expands LZ77-style compressed bytes into a caller-supplied buffer. Decompress alternates between
 * literal runs and back-references. ReadLiteralLength sizes a literal run and CopyLiterals copies
 * it with a fixed byte shuffle. ReadMatch decodes a match's length and distance from one or more
 * opcode bytes, and CopyMatch copies the earlier output. These steps pass opcode, length,
 * copyOffset and srcIndex to each other through fields, so one instance must not decode two inputs
 * at the same time. Decompress resets srcIndex, length and copyOffset, so an instance can be
 * reused sequentially.
 */
namespace DwgObjects {
    /// <summary>
    /// Decompression algorithm
    /// </summary>
    internal class Lz77Decompressor {
        /// <summary>
        /// Current control byte. After ReadMatch it holds the last byte read, and its low 3 bits
        /// give the number of literals that follow the match.
        /// </summary>
        private uint opcode;

        /// <summary>
        /// Backward distance of the current match, passed to CopyMatch.
        /// </summary>
        private uint copyOffset;

        /// <summary>
        /// Byte count of the current literal run or match. Zero makes the outer loop derive a fresh
        /// literal run from opcode.
        /// </summary>
        private uint length;

        /// <summary>
        /// Read position in the source, advanced by every helper that consumes bytes.
        /// </summary>
        private int srcIndex;

        /// <summary>
        /// Set from srcSize; reads stop once srcIndex passes it.
        /// </summary>
        private int srcEnd;

        /// <summary>
        /// Set from dstSize; CopyMatch never starts a copy at or past this index.
        /// </summary>
        private int dstEnd;

        /// <summary>
        /// Dispatches on the high nibble of opcode and consumes one to four further bytes. Each
        /// bounds check that fails abandons the rest of the decode, leaving length and copyOffset
        /// as computed so far.
        /// </summary>
        private void ReadMatch(byte[] src) {
            switch (this.opcode >> 4) {
                case 0:
                    // Example: after remapping, opcode 0x02 followed by bytes 0x10 and 0x88 gives
                    // length 2+19=21, plus 16 because bit 7 of 0x88 is set, so 37. The distance is
                    // 16 + ((0x88 & 0x78) << 5) + 1 = 16 + 256 + 1 = 273, and 0x88 & 7 = 0
                    // trailing literals.
                    this.length = (this.opcode & 15u) + 19u;
                    this.copyOffset = src[this.srcIndex];
                    this.srcIndex++;
                    if (this.srcIndex >= src.Length || this.srcIndex > (int)this.srcEnd)
                        break;
                    this.opcode = (uint)src[this.srcIndex];
                    this.srcIndex++;
                    if (this.srcIndex > (int)this.srcEnd)
                        break;
                    this.length = (this.opcode >> 3 & 16u) + this.length;
                    this.copyOffset = ((this.opcode & 120u) << 5) + 1u + this.copyOffset;
                    break;
                case 1:
                    // Example: 0x14 followed by 0x20 and 0x09 gives length 4+3=7. The distance is
                    // 32 + ((9 & 0xF8) << 5) + 1 = 32 + 256 + 1 = 289, and 9 & 7 gives 1 trailing
                    // literal.
                    this.length = (this.opcode & 15u) + 3u;
                    this.copyOffset = src[this.srcIndex];
                    this.srcIndex++;
                    if (this.srcIndex >= src.Length || this.srcIndex > (int)this.srcEnd)
                        break;
                    this.opcode = (uint)src[this.srcIndex];
                    this.srcIndex++;
                    if (this.srcIndex > (int)this.srcEnd)
                        break;
                    this.copyOffset = ((this.opcode & 248u) << 5) + 1u + this.copyOffset;
                    break;
                case 2:
                    // The distance is a 16-bit little-endian value from the next two bytes, and
                    // the length starts at the opcode's low 3 bits.
                    this.copyOffset = src[this.srcIndex];
                    this.srcIndex++;
                    if (this.srcIndex >= src.Length || this.srcIndex > (int)this.srcEnd)
                        break;
                    this.copyOffset = (uint)src[this.srcIndex] << 8 & 65280u | this.copyOffset;
                    this.srcIndex++;
                    if (this.srcIndex >= src.Length || this.srcIndex > (int)this.srcEnd)
                        break;
                    this.length = this.opcode & 7u;
                    // With bit 3 clear, one more byte adds its top five bits to the length. With
                    // bit 3 set, the distance gains 1, the next byte adds its value × 8, and a
                    // final byte adds ((b & 0xF8) << 8) + 256.
                    if ((this.opcode & 8u) == 0u) {
                        this.opcode = (uint)src[this.srcIndex];
                        this.srcIndex++;
                        if (this.srcIndex > (int)this.srcEnd)
                            break;
                        this.length = (this.opcode & 248u) + this.length;
                        break;
                    }
                    else {
                        this.copyOffset++;
                        this.length = (uint)(src[this.srcIndex] * 8) + this.length;
                        this.srcIndex++;
                        if (this.srcIndex >= src.Length || this.srcIndex > (int)this.srcEnd)
                            break;
                        this.opcode = (uint)src[this.srcIndex];
                        this.srcIndex++;
                        if (this.srcIndex > (int)this.srcEnd)
                            break;
                        this.length = ((this.opcode & 248u) << 8) + this.length + 256u;
                        break;
                    }
                default:
                    // Example: 0x35 followed by 0x18 gives length 3 and distance (0x18 & 0xF8) × 2
                    // + 5 + 1 = 48 + 6 = 54, with 0x18 & 7 = 0 trailing literals.
                    this.length = this.opcode >> 4;
                    this.copyOffset = this.opcode & 15u;
                    this.opcode = (uint)src[this.srcIndex];
                    this.srcIndex++;
                    if (this.srcIndex > (int)this.srcEnd)
                        break;
                    this.copyOffset = (this.opcode & 248u) * 2u + this.copyOffset + 1u;
                    break;
            }
        }

        /// <summary>
        /// Copies count bytes that lie distance bytes back in buffer to position. Nothing is
        /// written if position is already at or past dstEnd.
        /// </summary>
        private void CopyMatch(int position, byte[] buffer, int count, int distance) {
            int from = position;
            from -= distance;
            if (position >= this.dstEnd)
                return;
            // When the ranges cannot overlap, one Array.Copy is done, but only if the whole run
            // fits within dstEnd; otherwise nothing is copied.
            if (count < distance) {
                if (position + count <= this.dstEnd)
                    System.Array.Copy(buffer, from, buffer, position, count);
                return;
            }
            // Overlapping runs are copied byte by byte so that freshly written bytes are reread;
            // for example, distance 1 with count 4 repeats the last output byte four times.
            while (count > 0) {
                count--;
                buffer[position] = buffer[from];
                position++;
                if (position > this.dstEnd)
                    return;
                from++;
            }
        }

        /// <summary>
        /// Turns a literal opcode into a byte count by adding 8, so opcode 3 gives 11. Only opcode
        /// 15, which gives 23, reads extension bytes: the next byte is added, and if it is 255,
        /// 16-bit little-endian values are added as well.
        /// </summary>
        private void ReadLiteralLength(byte[] src) {
            this.length += 8u;
            if (this.length != 23u)
                return;
            uint num = (uint)src[this.srcIndex];
            this.srcIndex++;
            if (this.srcIndex > (int)this.srcEnd)
                return;
            this.length += num;
            if (num != 255u)
                return;
            // Each 0xFFFF value asks for another 16-bit value; the loop also ends when srcEnd is
            // passed.
            do {
                num = (uint)src[this.srcIndex];
                this.srcIndex++;
                if (this.srcIndex > (int)this.srcEnd)
                    break;
                num = (uint)src[this.srcIndex] << 8 | num;
                this.srcIndex++;
                this.length += num;
            }
            while (this.srcIndex <= (int)this.srcEnd && num == 65535u);
        }

        /// <summary>
        /// Copies count bytes from src to dst, but not in plain order. Zero count copies nothing,
        /// because caseIndex −1 matches no case.
        /// </summary>
        private void CopyLiterals(byte[] src, int srcPos, byte[] dst, int dstPos, int count) {
            // Within each full 32-byte block the 8-byte groups land in reverse order: src 24–31 go
            // to dst 0–7, src 16–23 to 8–15, src 8–15 to 16–23 and src 0–7 to 24–31, with byte
            // order kept inside each group.
            for (; count >= 32; count -= 32) {
                this.Copy4(src, srcPos + 24, dst, dstPos);
                this.Copy4(src, srcPos + 28, dst, dstPos + 4);
                this.Copy4(src, srcPos + 16, dst, dstPos + 8);
                this.Copy4(src, srcPos + 20, dst, dstPos + 12);
                this.Copy4(src, srcPos + 8, dst, dstPos + 16);
                this.Copy4(src, srcPos + 12, dst, dstPos + 20);
                this.Copy4(src, srcPos + 12, dst, dstPos + 20);
                this.Copy4(src, srcPos, dst, dstPos + 24);
                this.Copy4(src, srcPos + 4, dst, dstPos + 28);
                srcPos += 32;
                dstPos += 32;
            }
            // A remainder of 1–31 bytes is assembled from Copy1, Copy2, Copy3, Copy4, Copy8 and
            // Copy16, taking the highest source pieces first.
            int caseIndex = count - 1;
            if (caseIndex > 30) {
                return;
            }
            switch (caseIndex) {
                case 0:
                    this.Copy1(src, srcPos, dst, dstPos);
                    return;
                case 1:
                    this.Copy2(src, srcPos, dst, dstPos);
                    return;
                case 2:
                    this.Copy3(src, srcPos, dst, dstPos);
                    return;
                case 3:
                    this.Copy4(src, srcPos, dst, dstPos);
                    return;
                case 4:
                    // Example for 5 bytes: dst[0] = src[4], then dst[1..4] = src[0..3].
                    this.Copy1(src, srcPos + 4, dst, dstPos);
                    this.Copy4(src, srcPos, dst, dstPos + 1);
                    return;
                case 5:
                    this.Copy1(src, srcPos + 5, dst, dstPos);
                    this.Copy4(src, srcPos + 1, dst, dstPos + 1);
                    this.Copy1(src, srcPos, dst, dstPos + 5);
                    return;
                case 6:
                    this.Copy2(src, srcPos + 5, dst, dstPos);
                    this.Copy4(src, srcPos + 1, dst, dstPos + 2);
                    this.Copy1(src, srcPos, dst, dstPos + 6);
                    return;
                case 7:
                    this.Copy8(src, srcPos, dst, dstPos);
                    return;
                case 8:
                    this.Copy1(src, srcPos + 8, dst, dstPos);
                    this.Copy8(src, srcPos, dst, dstPos + 1);
                    return;
                case 9:
                    this.Copy1(src, srcPos + 9, dst, dstPos);
                    this.Copy8(src, srcPos + 1, dst, dstPos + 1);
                    this.Copy1(src, srcPos, dst, dstPos + 9);
                    return;
                case 10:
                    this.Copy2(src, srcPos + 9, dst, dstPos);
                    this.Copy8(src, srcPos + 1, dst, dstPos + 2);
                    this.Copy1(src, srcPos, dst, dstPos + 10);
                    return;
                case 11:
                    this.Copy4(src, srcPos + 8, dst, dstPos);
                    this.Copy8(src, srcPos, dst, dstPos + 4);
                    return;
                case 12:
                    this.Copy1(src, srcPos + 12, dst, dstPos);
                    this.Copy4(src, srcPos + 8, dst, dstPos + 1);
                    this.Copy8(src, srcPos, dst, dstPos + 5);
                    return;
                case 13:
                    this.Copy1(src, srcPos + 13, dst, dstPos);
                    this.Copy4(src, srcPos + 9, dst, dstPos + 1);
                    this.Copy8(src, srcPos + 1, dst, dstPos + 5);
                    this.Copy1(src, srcPos, dst, dstPos + 13);
                    return;
                case 14:
                    this.Copy2(src, srcPos + 13, dst, dstPos);
                    this.Copy4(src, srcPos + 9, dst, dstPos + 2);
                    this.Copy8(src, srcPos + 1, dst, dstPos + 6);
                    this.Copy1(src, srcPos, dst, dstPos + 14);
                    return;
                case 15:
                    this.Copy16(src, srcPos, dst, dstPos);
                    return;
                case 16:
                    this.Copy8(src, srcPos + 9, dst, dstPos);
                    this.Copy1(src, srcPos + 8, dst, dstPos + 8);
                    this.Copy8(src, srcPos, dst, dstPos + 9);
                    return;
                case 17:
                    this.Copy1(src, srcPos + 17, dst, dstPos);
                    this.Copy16(src, srcPos + 1, dst, dstPos + 1);
                    this.Copy1(src, srcPos, dst, dstPos + 17);
                    return;
                case 18:
                    this.Copy3(src, srcPos + 16, dst, dstPos);
                    this.Copy16(src, srcPos, dst, dstPos + 3);
                    return;
                case 19:
                    this.Copy4(src, srcPos + 16, dst, dstPos);
                    this.Copy8(src, srcPos + 8, dst, dstPos + 4);
                    this.Copy8(src, srcPos, dst, dstPos + 12);
                    return;
                case 20:
                    this.Copy1(src, srcPos + 20, dst, dstPos);
                    this.Copy4(src, srcPos + 16, dst, dstPos + 1);
                    this.Copy8(src, srcPos + 8, dst, dstPos + 5);
                    this.Copy8(src, srcPos, dst, dstPos + 13);
                    return;
                case 21:
                    this.Copy2(src, srcPos + 20, dst, dstPos);
                    this.Copy4(src, srcPos + 16, dst, dstPos + 2);
                    this.Copy8(src, srcPos + 8, dst, dstPos + 6);
                    this.Copy8(src, srcPos, dst, dstPos + 14);
                    return;
                case 22:
                    this.Copy3(src, srcPos + 20, dst, dstPos);
                    this.Copy4(src, srcPos + 16, dst, dstPos + 3);
                    this.Copy8(src, srcPos + 8, dst, dstPos + 7);
                    this.Copy8(src, srcPos, dst, dstPos + 15);
                    return;
                case 23:
                    this.Copy8(src, srcPos + 16, dst, dstPos);
                    this.Copy16(src, srcPos, dst, dstPos + 8);
                    return;
                case 24:
                    this.Copy8(src, srcPos + 17, dst, dstPos);
                    this.Copy1(src, srcPos + 16, dst, dstPos + 8);
                    this.Copy16(src, srcPos, dst, dstPos + 9);
                    return;
                case 25:
                    this.Copy1(src, srcPos + 25, dst, dstPos);
                    this.Copy8(src, srcPos + 17, dst, dstPos + 1);
                    this.Copy1(src, srcPos + 16, dst, dstPos + 9);
                    this.Copy16(src, srcPos, dst, dstPos + 10);
                    return;
                case 26:
                    this.Copy2(src, srcPos + 25, dst, dstPos);
                    this.Copy8(src, srcPos + 17, dst, dstPos + 2);
                    this.Copy1(src, srcPos + 16, dst, dstPos + 10);
                    this.Copy16(src, srcPos, dst, dstPos + 11);
                    return;
                case 27:
                    this.Copy4(src, srcPos + 24, dst, dstPos);
                    this.Copy8(src, srcPos + 16, dst, dstPos + 4);
                    this.Copy8(src, srcPos + 8, dst, dstPos + 12);
                    this.Copy8(src, srcPos, dst, dstPos + 20);
                    return;
                case 28:
                    this.Copy1(src, srcPos + 28, dst, dstPos);
                    this.Copy4(src, srcPos + 24, dst, dstPos + 1);
                    this.Copy8(src, srcPos + 16, dst, dstPos + 5);
                    this.Copy8(src, srcPos + 8, dst, dstPos + 13);
                    this.Copy8(src, srcPos, dst, dstPos + 21);
                    return;
                case 29:
                    this.Copy2(src, srcPos + 28, dst, dstPos);
                    this.Copy4(src, srcPos + 24, dst, dstPos + 2);
                    this.Copy8(src, srcPos + 16, dst, dstPos + 6);
                    this.Copy8(src, srcPos + 8, dst, dstPos + 14);
                    this.Copy8(src, srcPos, dst, dstPos + 22);
                    return;
                case 30:
                    this.Copy1(src, srcPos + 30, dst, dstPos);
                    this.Copy4(src, srcPos + 26, dst, dstPos + 1);
                    this.Copy8(src, srcPos + 18, dst, dstPos + 5);
                    this.Copy8(src, srcPos + 10, dst, dstPos + 13);
                    this.Copy8(src, srcPos + 2, dst, dstPos + 21);
                    this.Copy2(src, srcPos, dst, dstPos + 29);
                    return;
            }
        }

        private void Copy1(byte[] src, int srcPos, byte[] dst, int dstPos) {
            dst[dstPos] = src[srcPos];
        }

        /// <summary>
        /// Reverses two bytes: dst gets src[1], src[0].
        /// </summary>
        private void Copy2(byte[] src, int srcPos, byte[] dst, int dstPos) {
            dst[dstPos] = src[srcPos + 1];
            dst[dstPos + 1] = src[srcPos];
        }

        /// <summary>
        /// Reverses three bytes: dst gets src[2], src[1], src[0].
        /// </summary>
        private void Copy3(byte[] src, int srcPos, byte[] dst, int dstPos) {
            dst[dstPos] = src[srcPos + 2];
            dst[dstPos + 1] = src[srcPos + 1];
            dst[dstPos + 2] = src[srcPos];
        }

        private void Copy4(byte[] src, int srcPos, byte[] dst, int dstPos) {
            dst[dstPos] = src[srcPos];
            dst[dstPos + 1] = src[srcPos + 1];
            dst[dstPos + 2] = src[srcPos + 2];
            dst[dstPos + 3] = src[srcPos + 3];
        }

        private void Copy8(byte[] src, int srcPos, byte[] dst, int dstPos) {
            this.Copy4(src, srcPos, dst, dstPos);
            this.Copy4(src, srcPos + 4, dst, dstPos + 4);
        }

        /// <summary>
        /// Swaps the 8-byte halves: dst 0–7 get src 8–15 and dst 8–15 get src 0–7.
        /// </summary>
        private void Copy16(byte[] src, int srcPos, byte[] dst, int dstPos) {
            this.Copy8(src, srcPos + 8, dst, dstPos);
            this.Copy8(src, srcPos, dst, dstPos + 8);
        }

        /// <summary>
        ///     Class constructor
        /// </summary>
        public Lz77Decompressor() {
            this.opcode = 0u;
            this.copyOffset = 0u;
            this.length = 0u;
        }

        /// <summary>
        ///     Decompress data
        /// </summary>
        public virtual void Decompress(byte[] source, uint srcSize, byte[] dest, uint dstSize) {
            // num is the write position in dest and grows with every literal run and match.
            int num = 0;
            this.srcIndex = 0;
            this.dstEnd = num;
            this.dstEnd = (int)((long)this.dstEnd + (long)dstSize);
            this.dstEnd = (int)dstSize;
            this.srcEnd = this.srcIndex;
            this.srcEnd = (int)((long)this.srcEnd + (long)srcSize);
            this.copyOffset = 0u;
            this.length = 0u;
            this.opcode = (uint)source[this.srcIndex];
            this.srcIndex++;
            // A srcSize of 1 or less produces no output.
            if (this.srcIndex >= this.srcEnd)
                return;
            // A first byte with high nibble 2 skips two bytes and takes the low 3 bits of the next
            // one as the first literal count. For example, 0x20, a, b, 0x03 gives 3 literals
            // starting at index 4.
            if ((this.opcode & 240u) == 32u) {
                this.srcIndex += 3;
                this.length = (uint)source[this.srcIndex - 1];
                this.length &= 7u;
            }
            while (true) {
                if (this.srcIndex >= this.srcEnd)
                    return;
                // Length is zero unless a trailing literal count was already decoded, so only then
                // is opcode turned into a run length.
                if (this.length == 0u) {
                    this.length = this.opcode;
                    this.ReadLiteralLength(source);
                }
                // A run that would overflow dest is not copied; num still advances, so the check
                // below ends decoding.
                if (num + (long)this.length <= (long)dest.Length)
                    this.CopyLiterals(source, this.srcIndex, dest, num, (int)this.length);
                num += (int)this.length;
                if (num >= (int)dest.Length)
                    return;
                this.srcIndex += (int)this.length;
                this.length = 0u;
                // This check stops the next read from running past the end of the array, whatever
                // srcEnd says.
                if (this.srcIndex >= source.Length)
                    return;
                this.opcode = (uint)source[this.srcIndex];
                this.srcIndex++;
                // Here opcode is not remapped, so a 0xF? byte takes ReadMatch's default branch
                // with length 15.
                this.ReadMatch(source);
                while (true) {
                    this.CopyMatch(num, dest, (int)this.length, (int)this.copyOffset);
                    num += (int)this.length;
                    if (num > this.dstEnd)
                        return;
                    // The last opcode byte's low 3 bits are the count of literals after the match.
                    // If that count is nonzero, the outer loop copies those literals without
                    // calling ReadLiteralLength.
                    this.length = this.opcode & 7u;
                    if (this.length != 0u || this.srcIndex >= this.srcEnd)
                        break;
                    this.opcode = (uint)source[this.srcIndex];
                    this.srcIndex++;
                    // A byte with high nibble 0 is a literal-length opcode: breaking out with
                    // length 0 hands it to ReadLiteralLength.
                    if (this.srcIndex > (int)this.srcEnd || this.opcode >> 4 == 0u)
                        break;
                    // Inside this loop, 0xF? is reduced to its low nibble, so ReadMatch treats it
                    // as case 0, with length low nibble + 19.
                    if (this.opcode >> 4 == 15u) {
                        this.opcode &= 15u;
                    }
                    this.ReadMatch(source);
                }
            }
        }
    }
}
