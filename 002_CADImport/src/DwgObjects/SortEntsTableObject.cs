/*
 * Reads a sort-entities table object. It records one handle in aws and fills the table's
 * HandlesNew and HandlesOld lists. The layout depends on Version: from version 8 the handles come
 * after the owner handles, and earlier the new handles come first. CreateEntity supplies no
 * entity.
 */
using System;

using CADImport;

namespace DwgObjects {
    [Serializable()]
    internal class SortEntsTableObject : DwgObject {
        internal override CADEntity CreateEntity(DwgReader ee) {
            return null;
        }
        /// <summary>
        /// True only when more than Size units lie between index and max; with exactly Size left it
        /// returns false.
        /// </summary>
        bool HasRemaining(long index, long max, int Size) {
            if (max - index > (long)Size)
                return true;
            return false;
        }
        internal override void ReadData(DwgReader ee) {
            this.ReadObjHeader(ee);
            var num = ee.ReadBL(ref ee.pointer);
            byte b = 0;
            // Version 8 and later: a discarded handle, then the owner handles, then aws, then
            // (new, old) handle pairs.
            if ((int)this.Version >= 8) {
                ee.ReadHandle(ref ee.pointer, ref b, this.Handle, this);
                this.ReadOwnerHandles(ee);
                // The loop runs up to num + 1 times: the first pass reads aws and each later pass
                // reads one pair. For example, num = 2 reads aws plus two pairs, five handles in
                // all. It stops early once HasRemaining reports less than 4 left between limitMinY
                // and limitMaxY.
                for (var i = 0L; i <= num; i += 1L) {
                    if (!this.HasRemaining(this.limitMinY, this.limitMaxY, 4))
                        break;
                    if (i == 0L)
                        ((CADSortEntsTable)this.Entity).aws = ee.ReadHandle(ref ee.pointer, ref b, this.Handle, this);
                    else {
                        var item = ee.ReadHandle(ref ee.pointer, ref b, this.Handle, null);
                        ((CADSortEntsTable)this.Entity).HandlesNew.Add(item);
                        item = ee.ReadHandle(ref ee.pointer, ref b, this.Handle, this);
                        ((CADSortEntsTable)this.Entity).HandlesOld.Add(item);
                    }
                }
                return;
            }
            // Earlier versions: num new handles, a discarded handle, the owner handles, aws, and
            // then num old handles, so both lists end up with num entries.
            for (var j = 0L; j < num; j += 1L) {
                var item = ee.ReadHandle(ref ee.pointer, ref b, this.Handle, null);
                ((CADSortEntsTable)this.Entity).HandlesNew.Add(item);
            }
            ee.ReadHandle(ref ee.pointer, ref b, this.Handle, null);
            this.ReadOwnerHandles(ee);
            ((CADSortEntsTable)this.Entity).aws = ee.ReadHandle(ref ee.pointer, ref b, this.Handle, null);
            for (var k = 0L; k < num; k += 1L) {
                var item = ee.ReadHandle(ref ee.pointer, ref b, this.Handle, null);
                ((CADSortEntsTable)this.Entity).HandlesOld.Add(item);
            }
        }
    }
}
