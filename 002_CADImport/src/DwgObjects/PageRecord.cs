/*
 * Holds one page entry as an id, a size and an offset, all set by the constructor.
 */
namespace DwgObjects {
    internal class PageRecord {
        internal long Id;

        internal long Size;

        internal long Offset;

        public PageRecord(long id, long size, long offset) {
            this.Id = id;
            this.Size = size;
            this.Offset = offset;
        }
    }
}
