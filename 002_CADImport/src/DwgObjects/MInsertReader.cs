/*
 * Reads an array insert: first the base insert fields, then column count, row count, and column
 * and row spacing, all stored on the CADMInsert.
 */
using CADImport;
using System;
using DwgStreamReader = DwgObjects.DwgReader;

namespace DwgObjects
{ 
    [Serializable]
    class MInsertReader : InsertObject
    {
        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            base.ReadEntityFields(reader);
            CADMInsert minsert = base.Entity as CADMInsert;
            // If Entity is not a CADMInsert, the method returns before reading the grid fields and
            // leaves the pointer just after the base fields.
            if (minsert == null)
            {
                return;
            }
            int num = reader.ReadBS(ref reader.pointer);
            int num2 = reader.ReadBS(ref reader.pointer);
            double colSpacing = reader.ReadBD(ref reader.pointer);
            double rowSpacing = reader.ReadBD(ref reader.pointer);
            // The counts are read as shorts and cast to ushort.
            minsert.NumCols = (ushort)num;
            minsert.NumRows = (ushort)num2;
            minsert.ColSpacing = colSpacing;
            minsert.RowSpacing = rowSpacing;
        }
    }
}
