/*
 * Holds the parsed 32-byte descriptor of one DWG 2010 section, together with its page list and a
 * MemoryStream. DWG2010StreamPage holds a 16-byte page map entry. Parse and the page constructor
 * read fields in BitConverter byte order from a given offset. Clear and ClearPages reset a
 * descriptor and close its stream. Clone gives the copy its own stream.
 */
namespace DwgObjects
{
    using System;
    using System.IO;
    using CADImport;
    using CADImport.DWG;

    internal class SectionDescriptor : ICloneable
    {
        /// <summary>
        /// A full reset that also zeroes the offset and capacity, which ClearPages keeps.
        /// </summary>
        public void Clear()
        {
            this.fileOffset = 0;
            this.pageCapacity = 0;
            this.ClearPages();
        }

        /// <summary>
        /// Empties the pages list in place rather than dropping it, then closes and drops the
        /// stream. A null list or stream is skipped.
        /// </summary>
        public void ClearPages()
        {
            this.name = System.String.Empty;
            if (this.pages != null)
            {
                this.pages.Clear();
            }

            if (this.stream != null)
            {
                this.stream.Close();
            }

            this.stream = null;
        }

        internal static int DefaultPageSize = 32;
        internal ulong fileOffset;
        internal uint pageNumber;
        internal uint sectionCount;
        internal uint mapPageId;
        internal uint flags;
        internal uint checksum;
        internal uint size;
        internal int pageCapacity;
        internal string name;			// Section Name
        internal CADCollection<DWG2010StreamPage> pages;		// Section pages list;
        internal MemoryStream stream;
        /// <summary>
        /// Reads seven fields (8 + 6 × 4 bytes) and returns 32, the count consumed, so a caller can
        /// step to the next record.
        /// </summary>
        public int Parse(byte[] arr, int startIndex)
        {
            int i = startIndex;
            
            this.fileOffset = BitConverter.ToUInt64(arr, i);
            i += 8;

            this.pageNumber = BitConverter.ToUInt32(arr, i);
            i += 4;

            this.sectionCount = BitConverter.ToUInt32(arr, i);
            i += 4;

            this.mapPageId = BitConverter.ToUInt32(arr, i);
            i += 4;

            this.flags = BitConverter.ToUInt32(arr, i);
            i += 4;

            this.checksum = BitConverter.ToUInt32(arr, i);
            i += 4;

            this.size = BitConverter.ToUInt32(arr, i);
            i += 4;
            return (i - startIndex);
        }

        /// <summary>
        /// The copy gets a new MemoryStream with the same bytes and Position, so closing one leaves
        /// the other open. The pages list is copied through its own Clone.
        /// </summary>
        public Object Clone()
        {
            SectionDescriptor res = new SectionDescriptor();
            res.checksum = this.checksum;
            // Copy Memory stream
            if (this.stream != null)
            {
                res.stream = new System.IO.MemoryStream();
                // GetBuffer can be longer than the data, so only Length bytes are copied.
                res.stream.Write(this.stream.GetBuffer(), 0, (int)this.stream.Length);
                res.stream.Position = this.stream.Position;
            }
            res.fileOffset = this.fileOffset;
            res.mapPageId = this.mapPageId;
            if (this.pages != null)
            {
                res.pages = (CADCollection<DWG2010StreamPage>)this.pages.Clone();
            }

            res.pageNumber = this.pageNumber;
            res.sectionCount = this.sectionCount;
            res.pageCapacity = this.pageCapacity;
            res.size = this.size;
            res.flags = this.flags;
            res.name = this.name;
            return res;
        }
    }
}

namespace CADImport.DWG
{
    using System;

	internal struct DWG2010StreamPage        
    {
        internal uint PageId;      // Page Map => Page Id
        internal uint ComprSize;   // Page Map => Compressed Data Size
        internal ulong DataOffset; // Page Map => Address from starting page decompressed data
        
        internal void Clear()
        {
            this.PageId = 0;
            this.ComprSize = 0;
            this.DataOffset = 0;
        }

        /// <summary>
        /// Reads 16 bytes from startIndex: the id, the compressed size, then an 8-byte offset.
        /// </summary>
        internal DWG2010StreamPage(byte[] arr, int startIndex)
        {
            int i = startIndex;
            this.PageId = BitConverter.ToUInt32(arr, i);
            i += 4;
            this.ComprSize = BitConverter.ToUInt32(arr, i);
            i += 4;
            this.DataOffset = BitConverter.ToUInt64(arr, i);
            i += 8;
        }	
	}
}
