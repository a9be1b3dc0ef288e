/*
 * Holds a binary file header: a 25-byte prefix of version chars, pad chars, image seeker, an
 * unknown word, code page and locator count, followed by one 9-byte section locator per array
 * slot. FillValues parses all of it from a byte array and keeps that array as rawData. After that,
 * each property setter stores its value and also writes it back into rawData at the field's fixed
 * offset. DoSection and AppendSection later rewrite locator slots as section data is placed in a
 * MemoryStream.
 */
using System;
using System.IO;

using CADImport.DWG;

namespace DwgObjects {
    internal class DwgFileHeader {
        /// <summary>
        /// 25 = 6 version bytes + 7 pad bytes + 4 image seeker + 2 unknown + 2 code page + 4
        /// locator count, the offset of the first locator record.
        /// </summary>
        public const int LocatorsOffset = 25;
        char[] versionIdValue = new char[6];
        char[] padValue = new char[7];
        int imageSeekerValue;
        ushort unknownValue;
        ushort codePageValue;
        int locCountValue;
        /// <summary>
        /// The constructor fixes the length, 6 by default, and FillValues parses exactly that many
        /// records.
        /// </summary>
        internal SectionLocatorRecord[] SectionLocators;
        /// <summary>
        /// Null until FillValues runs, so FillValues must come before any property setter, which
        /// writes into this array.
        /// </summary>
        byte[] rawData;
        internal char[] versionID {
            get {
                return this.versionIdValue;
            }
            set {
                Buffer.BlockCopy(value, 0, this.versionIdValue, 0, 6);
                Buffer.BlockCopy(value, 0, this.rawData, 0, 6);
            }
        }
        internal char[] pad {
            get {
                return this.padValue;
            }
            set {
                Buffer.BlockCopy(value, 0, this.padValue, 6, 7);
                Buffer.BlockCopy(value, 0, this.rawData, 6, 7);
            }
        }
        internal int imageSeeker {
            get {
                return this.imageSeekerValue;
            }
            set {
                this.imageSeekerValue = value;
                Buffer.BlockCopy(BitConverter.GetBytes(value), 0, this.rawData, 13, 4);
            }
        }
        internal ushort unknown {
            get {
                return this.unknownValue;
            }
            set {
                this.unknownValue = value;
                Buffer.BlockCopy(BitConverter.GetBytes(value), 0, this.rawData, 17, 2);
            }
        }
        internal ushort codePage {
            get {
                return this.codePageValue;
            }
            set {
                this.codePageValue = value;
                Buffer.BlockCopy(BitConverter.GetBytes(value), 0, this.rawData, 19, 2);
            }
        }
        internal int locCount {
            get {
                return this.locCountValue;
            }
            set {
                this.locCountValue = value;
                Buffer.BlockCopy(BitConverter.GetBytes(value), 0, this.rawData, 21, 4);
            }
        }
        public DwgFileHeader() {
            this.SectionLocators = new SectionLocatorRecord[6];
        }
        /// <summary>
        /// A count of 7 or more is needed before AppendSection is used, because it writes slot 6.
        /// </summary>
        internal DwgFileHeader(int x) {
            this.SectionLocators = new SectionLocatorRecord[x];
        }
        /// <summary>
        /// Bytes 0–5 become versionID and 6–12 become pad, one char per byte, followed by Int32
        /// imageSeeker at 13, UInt16 unknown at 17, UInt16 codePage at 19 and Int32 locCount at 21.
        /// From byte 25 one 9-byte locator is parsed per array slot, so val needs 25 + 9 × slots
        /// bytes; the default 6 slots need 79 bytes.
        /// </summary>
        public void FillValues(byte[] val) {
            var offset = 0;
            this.rawData = val;
            // Writes through the getter's array, so no setter runs; rawData is already val, so
            // nothing needs mirroring.
            for (var i = 0; i < this.versionID.Length; i++)
                this.versionID[i] = (char)val[i];
            offset += this.versionID.Length;
            for (var i = 0; i < this.pad.Length; i++)
                this.pad[i] = (char)val[i + offset];
            offset += this.pad.Length;
            this.imageSeeker = BitConverter.ToInt32(val, offset);
            offset += 4;
            this.unknown = BitConverter.ToUInt16(val, offset);
            offset += 2;
            this.codePage = BitConverter.ToUInt16(val, offset);
            offset += 2;
            this.locCount = BitConverter.ToInt32(val, offset);
            offset += 4;
            var loc = new SectionLocatorRecord();
            // The number of locators parsed is the array length, not locCount.
            for (var i = 0; i < this.SectionLocators.Length; i++) {
                loc.Parse(val, offset);
                offset += 9;
                this.SectionLocators[i] = loc;
            }
        }
        /// <summary>
        /// Adds a locator in slot 6 for the section's stream and writes that stream into ms. It
        /// returns with nothing changed when section or its stream is null. section.stream must
        /// permit GetBuffer.
        /// </summary>
        internal void AppendSection(SectionDescriptor section, MemoryStream ms) {
            if (section == null || section.stream == null)
                return;
            var num = 6;
            var num2 = num - 1;
            // Walks back from slot 5 to the last locator with a nonzero Size. If slots 5 to 1 are
            // all empty it returns without writing; slot 0 is never checked.
            while (this.SectionLocators[num2].Size == 0) {
                num2--;
                if (num2 == 0)
                    return;
            }
            this.SectionLocators[num] = this.SectionLocators[num2];
            this.SectionLocators[num].RecordID = (byte)num;
            // The new Seeker is the found locator's end minus 80; for example, Seeker 1000 and
            // Size 500 give 1420.
            this.SectionLocators[num].Seeker += this.SectionLocators[num2].Size - 80;
            this.SectionLocators[num].Size = Convert.ToInt32(section.stream.Length);
            // Backs ms up the same 80 bytes that were subtracted from Seeker, so the new stream
            // overwrites the last 80 bytes written. ms.Position must be at least 80.
            ms.Position -= 80L;
            ms.Write(section.stream.GetBuffer(), 0, (int)section.stream.Length);
        }
        /// <summary>
        /// Marks slot num as holding ms at offset pos, sized to ms's whole length; num must be a
        /// valid slot index.
        /// </summary>
        public void DoSection(byte num, MemoryStream ms, int pos) {
            this.SectionLocators[(int)num].RecordID = num;
            this.SectionLocators[(int)num].Seeker = pos;
            this.SectionLocators[(int)num].Size = (int)ms.Length;
        }
    }
}
