/*
 * Colour table of 256 slots allocated at construction, with a version and an entry count stored
 * beside it. PalNumEntries is independent of the array, and setting it never resizes palEntry.
 * Dispose only drops the array, which leaves palEntry null.
 */
namespace CADImport.HpglInternal
{
    using CADImport;
    using CADImport.HPGL2;
    using System;
    using System.Drawing;

    internal class Palette : IDisposable
    {
        public Color[] palEntry;
        private ushort palVersion;
        private ushort palNumEntries;

        public Palette()
        { 
			this.palEntry = new Color[0x100];
        }

        public void Dispose()
        {
			this.palEntry = null;
        }

        public ushort PalVersion
        {
            get
            {
                return this.palVersion;
            }
            set
            {
                this.palVersion = value;
            }
        }

        public ushort PalNumEntries
        {
            get
            {
                return this.palNumEntries;
            }
            set
            {
                this.palNumEntries = value;
            }
        }
    }
}
