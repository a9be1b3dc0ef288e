/*
 * Decodes multiline text entities. ReadEntityFields reads placement, size, alignment, the text
 * itself, and version-dependent spacing, background and embedded records. ReadData then reads the
 * text style handle, which ResolveReferences turns into a CADStyle. ReadXData routes extended data
 * through AddRecord, which collects the child handles that follow an ACAD_MTEXT_COLUMN marker and
 * passes them to the converter's recomposeHandles list. MTextProxyReader reuses all of this but
 * reads no style handle and no proxy data.
 */
using CADImport;
using System;
using System.Collections.Generic;
using App.Registration;
using DwgStreamReader = DwgObjects.DwgReader;

namespace DwgObjects
{
    [Serializable]
    class MTextReader : EntityObject
    {
        protected ulong TextStyleHandle;

        /// <summary>
        /// Set by each 1000 record; while it is true, records go to the child handle list instead
        /// of the base class. Because it is a field, it carries across calls until the next 1000
        /// record.
        /// </summary>
        private bool exit;

        internal override void ResolveReferences(DwgStreamReader reader)
        {
            if (this.TextStyleHandle != 0uL)
            {
                ((CADMText)this.Entity).Style = (CADImport.CADStyle)reader.ObjByHandle<CADImport.CADStyle>(this.TextStyleHandle);
            }
            base.ResolveReferences(reader);
        }

        /// <summary>
        /// Virtual so that a subclass can skip the style handle.
        /// </summary>
        internal virtual void ReadStyleHandle(DwgStreamReader reader)
        {
            byte data = 0;
            this.TextStyleHandle = reader.ReadHandle(ref reader.pointer, ref data, this.Handle, this);
        }

        internal override void ReadData(DwgStreamReader reader)
        {
            base.ReadData(reader);
            this.ReadStyleHandle(reader);
        }

        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            CADMText mText = (CADMText)this.Entity;
            mText.Point = reader.Read3D(ref reader.pointer);
            mText.Extrusion = reader.Read3D(ref reader.pointer);
            mText.Point1 = reader.Read3D(ref reader.pointer);

            mText.RectWidth = (float)reader.ReadBD(ref reader.pointer);
            // The rectangle height is present only from AC1021 on.
            if (this.Version >= ACadVersion.AC1021)
            {
                mText.RectHeight = (float)reader.ReadBD(ref reader.pointer);
            }
            mText.Height = reader.ReadBD(ref reader.pointer);
            mText.Align = (byte)reader.ReadBS(ref reader.pointer);
           
            // A short and a 2D value are read only to advance the pointer before the text.
            reader.ReadBS(ref reader.pointer);
            reader.Read2D(ref reader.pointer);

            mText.Text = reader.ReadText(this, ref reader.pointer, false);

            if (this.Version >= ACadVersion.AC1015)
            {
                mText.LineSpacingStyle = (byte)reader.ReadBS(ref reader.pointer);
                mText.LineSpacingFactor = (float)reader.ReadBD(ref reader.pointer);
                reader.ReadBit(ref reader.pointer);
                if (this.Version >= ACadVersion.AC1018)
                {
                    mText.BackgroundFlags = reader.ReadBL(ref reader.pointer);
                    // Mask 17 tests two bits; for example, flags of 16 give 16 & 17 = 16, so
                    // scale, color and transparency are read.
                    if ((mText.BackgroundFlags & 17) != 0)
                    {
                        mText.BackgroundScaleFactor = Convert.ToSingle(reader.ReadBD(ref reader.pointer));
                        mText.BackgroundColor = reader.ReadCADColor(this, ref reader.pointer);
                        mText.BackgroundTransparency = reader.ReadBL(ref reader.pointer);
                    }
                    if (this.Version >= ACadVersion.AC1032 && reader.ReadBB(ref reader.pointer) == 1)
                    {
                        // A new list is created here, so any earlier embedded records are
                        // replaced.
                        this.embeddedRecords = new DxfRecordList();
                        this.ReadEmbeddedData(reader, ref this.embeddedRecords);
                    }
                }
            }
        }

        internal override void ReadXData(DwgStreamReader reader, long endPosition)
        {
            // A fresh collection is made on each call so that handles from an earlier read are not
            // added twice; base.ReadXData calls AddRecord for each record.
            this.children = new CADImport.CADCollection<ulong>();
            base.ReadXData(reader, endPosition);
            reader.Converter.recomposeHandles.AddRange(this.children);
        }

        protected override void AddRecord(int code, object data, ref int cVal)
        {
            if (code == 1000)
            {
                // Only string records change the flag; every other code leaves the last state in
                // place.
                this.exit = data.ToString().Contains("ACAD_MTEXT_COLUMN");
            }
            if (!this.exit)
            {
                base.AddRecord(code, data, ref cVal);
                return;
            }
            // While the flag is set, only 1005 handles are kept and all other records are dropped.
            if (code == 1005)
            {
                this.children.Add((ulong)data);
            }
        }

        protected override void ReadEmbeddedData(DwgStreamReader reader, ref DxfRecordList records)
        {
            // Builds DXF-style code/value pairs in stream order; code 71 is added twice, first
            // from a long and then from the short below.
            short num = reader.ReadBS(ref reader.pointer);
            reader.ReadBit(ref reader.pointer);
            records.Add(new KeyValuePair<int, object>(70, num));
            records.Add(new KeyValuePair<int, object>(71, reader.ReadBL(ref reader.pointer)));
            // Ten doubles are read in a row and tagged with these codes in this order.
            int[] array = new int[]
            {
                10,
                20,
                30,
                11,
                21,
                31,
                40,
                41,
                42,
                43
            };
            for (int i = 0; i < array.Length; i++)
            {
                int code = array[i];
                records.Add(new KeyValuePair<int, object>(code, reader.ReadBD(ref reader.pointer)));
            }
            int num2 = reader.ReadBS(ref reader.pointer);
            records.Add(new KeyValuePair<int, object>(71, num2));
            if (num2 != 0)
            {
                int value = reader.ReadBL(ref reader.pointer);
                records.Add(new KeyValuePair<int, object>(72, value));
                records.Add(new KeyValuePair<int, object>(44, reader.ReadBD(ref reader.pointer)));
                records.Add(new KeyValuePair<int, object>(45, reader.ReadBD(ref reader.pointer)));
                int num3 = reader.ReadBit(ref reader.pointer);
                records.Add(new KeyValuePair<int, object>(73, num3));
                records.Add(new KeyValuePair<int, object>(74, reader.ReadBit(ref reader.pointer)));
                // The 46 values are read only when the 73 bit is not 1 and the short is 2; for
                // example, short 2, count 3 and bit 0 add three 46 records.
                if (num3 != 1 && num2 == 2)
                {
                    for (int i = 0; i < value; i++)
                    {
                        records.Add(new KeyValuePair<int, object>(46, reader.ReadBD(ref reader.pointer)));
                    }
                }
            }
        }
    }

    [Serializable]
    class MTextProxyReader : MTextReader
    {
        /// <summary>
        /// Empty, so ReadData reads no style handle and TextStyleHandle stays zero, which
        /// ResolveReferences skips.
        /// </summary>
        internal override void ReadStyleHandle(DwgStreamReader reader)
        {
           
        }

        /// <summary>
        /// Empty, so this reader reads no proxy data.
        /// </summary>
        public override void ReadEntProxyData(DwgStreamReader reader)
        {

        }
    }
}
