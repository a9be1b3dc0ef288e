/*
 * Unpacks an LZ77-style compressed DWG 2010 stream into a destination array, starting at a given
 * index. Decompress alternates literal runs with back-reference copies chosen by opcode bytes. The
 * low two bits of each opcode, or of the byte that replaces it in ReadOffset, give the literal
 * count before the next opcode. Source and destination cursors are fields that each call resets
 * and the helpers share. CheckSource and CheckDest throw on any read or write past the limits.
 * Decoding stops at opcode 17 or when the source runs out.
 */
namespace DwgObjects
{
    using System;
    using CADImport;
    using CADImport.DWG;

    internal class Dwg2010Decompressor : Lz77Decompressor
    {
        private int sourcePosition;
        private uint sourceLength;
        private int destPosition;
        private int destStart;
        private long destLimit;
        /// <summary>
        /// Null or empty input returns without writing. destLimit caps writing at both dstSize and
        /// the array end: start 100, dstSize 500 and a 400-byte dest give 400.
        /// </summary>
        public void Decompress(byte[] source, uint srcSize, byte[] dest, uint dstSize, int startIndex)
        {
            if (source == null || srcSize <= 0) return;
            if (dest == null || dstSize <= 0) return;
            int i;
            int opcode1 = 0;
            int opcode2 = 0;
            int nLmOff;
            int lIdx = 0;
            uint total_written = 0;
            destPosition = startIndex;
            destStart = startIndex;
            destLimit = Math.Min((long)startIndex + dstSize, (long)dest.Length);
            total_written += dstSize;
            sourcePosition = 0;
            sourceLength = Math.Min(srcSize, (uint)source.Length);
            // Loop until all source bytes are consumed.
            while (this.sourcePosition < this.sourceLength)
            {
                i = 0;
                opcode2 = 0;
                // Copy 'literal data'
                CopyLiterals(opcode1, source, dest);
                // Next loop starts here
                CheckSource(1);
                opcode1 = source[sourcePosition];
                sourcePosition++;
                // terminating marker of compressed data
                if (opcode1 == 17)
                {
                    nLmOff = ReadTerminator(source);
                    nLmOff = ReadTerminator(source);
                    return;
                }

                if (destPosition - destStart > total_written)
                {
                    throw new Exception("Error decode DWG2010");
                }
                // Read compressed bytes, process, and copy them to the Destination buffer
                if (opcode1 < 16 || opcode1 >= 0x40)
                {
                    // 'short Compression Bytes' opcode
                    CheckSource(1);
                    lIdx = source[sourcePosition];
                    sourcePosition++;
                    // Apply mask to obtain the 2 bits that were encoded in the lower 2 bits of the opcode.
                    nLmOff = opcode1;
                    ShiftRight(ref nLmOff, 2);
                    nLmOff &= 3;
                    i = (int)(nLmOff | (lIdx << 2));
                    opcode2 = opcode1;
                    ShiftRight(ref opcode2, 4);
                    opcode2 -= 1;
                    i += 1;
                }
                else if (opcode1 < 0x20)
                {
                    // 'long compression offset' and possible 'long literal length' opcode
                    ReadLength(ref opcode2, opcode1, 7, source);
                    i = (opcode1 & 8) << 11;
                    ReadOffset(ref opcode1, ref lIdx, ref i, source);
                    i += 0x4000;
                }
                else
                {
                    // 'long literal length' and short compressed bytes
                    ReadLength(ref opcode2, opcode1, 31, source);
                    ReadOffset(ref opcode1, ref lIdx, ref i, source);
                    i++;
                }
                // Copy compressed data
                CopyMatch(opcode2, i, dest);
            }
        }

        /// <summary>
        /// Copies length bytes from offset back. When the length reaches the offset, the ranges
        /// overlap, so bytes move one at a time and repeat: offset 1 with length 4 writes the last
        /// byte four more times.
        /// </summary>
        private void CopyMatch(int nExtOff, int nLmOff, byte[] buffer)
        {
            int i = destPosition - nLmOff;
            if (nLmOff <= 0 || i < destStart)
            {
                throw new Exception("Error decode DWG2010");
            }
            CheckDest(nExtOff);
            if (nExtOff >= nLmOff)
            {
                while (true)
                {
                    nExtOff--;
                    if (nExtOff < 0)
                    {
                        break;
                    }
                    buffer[destPosition] = buffer[i];
                    destPosition++;
                    i++;
                }
            }
            else
            {
                System.Buffer.BlockCopy(buffer, i, buffer, destPosition, nExtOff);
                destPosition += nExtOff;
            }
        }

        /// <summary>
        /// Each zero byte adds 255, and the first non-zero byte is added and ends the run: starting
        /// at 7, bytes 0, 0, 5 give 522. Lengths near int.MaxValue throw instead of overflowing.
        /// </summary>
        private void ReadExtendedLength(ref int length, byte[] buffer)
        {
            CheckSource(1);
            byte nLmOff = buffer[sourcePosition];
            sourcePosition++;
            // While high byte is 0, add 255 to length.
            while (nLmOff == 0)
            {
                if (length > int.MaxValue - 1024)
                {
                    throw new Exception("Error decode DWG2010");
                }
                length = length + 255;
                CheckSource(1);
                nLmOff = buffer[sourcePosition];
                sourcePosition++;
            }
            // Add the value of the low byte to 'length'
            length = length + nLmOff;
        }

        /// <summary>
        /// A zero masked value starts from the mask and is extended, then 2 is added: mask 31 on
        /// 0x20 with next byte 10 gives 31 + 10 + 2 = 43.
        /// </summary>
        private void ReadLength(ref int length, int buffer, int data, byte[] bytes_data)
        {
            // Mask the opcode bits.
            length = buffer & data;
            // If computed value is '0', decode more bytes to get the value.
            if (length == 0)
            {
                length = data;
                this.ReadExtendedLength(ref length, bytes_data);
            }
            // Add two to value - minimum sequence length.
            length = length + 2;
        }

        /// <summary>
        /// The count is the low 2 bits of the previous opcode. If that is zero, the next byte is
        /// checked. With its high nibble clear, it is consumed as a length with mask 15, plus 3, so
        /// 0x05 gives 8 literals. Otherwise the byte is left for the opcode read and no literals
        /// are copied.
        /// </summary>
        private void CopyLiterals(int nExtOff, byte[] bytesdata, byte[] vbuffer)
        {
            // Only four cases are valid.
            int t_Off = nExtOff & 3;
            if (t_Off == 0)
            {
                // See if preceding OPCODE contains range [0,15]
                CheckSource(1);
                byte nLmOff = bytesdata[sourcePosition];
                if ((nLmOff & 0xF0) == 0)
                {
                    // We got a hit, read more bytes to get length.
                    sourcePosition++;
                    this.ReadLength(ref t_Off, (int)nLmOff, 15, bytesdata);
                    // Minimum sequence
                    t_Off++;
                }
            }
            if (t_Off != 0)
            {
                CheckSource(t_Off);
                CheckDest(t_Off);
                System.Buffer.BlockCopy(bytesdata, sourcePosition, vbuffer, destPosition, t_Off);
                destPosition += t_Off;
                sourcePosition += t_Off;
            }
        }

        private static void ShiftRight(ref int opcode, int clr)
        {
            if (clr >= 32 || clr < 0) return;

            if (opcode > 0)
            {
                opcode = opcode >> clr;
                return;
            }
            opcode = -Math.Abs(opcode >> clr);
        }

        /// <summary>
        /// Replaces value with the first byte, whose low two bits become the next literal count,
        /// and ORs first &gt;&gt; 2 and second &lt;&lt; 6 into lExtOff.
        /// </summary>
        private void ReadOffset(ref int value, ref int lIdx, ref int lExtOff, byte[] bytesdata)
        {
            CheckSource(2);
            value = bytesdata[sourcePosition];
            lIdx = bytesdata[sourcePosition + 1];
            sourcePosition += 2;
            int nExtOff = value;
            ShiftRight(ref nExtOff, 2);
            lExtOff |= nExtOff;
            lExtOff |= (lIdx << 6);
        }

        private void CheckSource(int count)
        {
            if (count < 0 || this.sourcePosition + (long)count > this.sourceLength)
            {
                throw new Exception("Error decode DWG2010");
            }
        }

        private void CheckDest(int count)
        {
            if (count < 0 || this.destPosition + (long)count > this.destLimit)
            {
                throw new Exception("Error decode DWG2010");
            }
        }

        private byte ReadTerminator(byte[] bytesData)
        {
            CheckSource(1);
            if (bytesData[sourcePosition] != 0)
            {
                sourcePosition++;
                throw new Exception("Error decode DWG2010");
            }
            return bytesData[sourcePosition];
        }
    }
}
