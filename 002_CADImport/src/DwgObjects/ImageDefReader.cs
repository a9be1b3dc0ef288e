/*
 * Reads an image definition object and registers it with the converter. ReadData reads only the
 * object header, skips fixed fields and stores the following text in awy; ResolveReferences adds
 * the entity to the converter's ImageDefs list.
 */
using CADImport;
using System;
using DwgStreamReader = DwgObjects.DwgReader;

namespace DwgObjects
{
    [Serializable]
    class ImageDefReader : EntityObject
    {
        internal override void ReadData(DwgStreamReader reader)
        {
            base.ReadObjHeader(reader);
            int num = (int)reader.ReadBB(ref reader.pointer);
            // A value of 3 means one more position is skipped before the fixed block.
            if (num == 3)
            {
                reader.pointer += 1L;
            }
            // Skips a fixed block of 128 positions so that the pointer lands on the text.
            reader.pointer += 128L;

            ((CADImageDef)this.Entity).awy = reader.ReadText(this, ref reader.pointer);
        }

        internal override void ResolveReferences(DwgStreamReader reader)
        {
            reader.Converter.ImageDefs.Add(this.Entity);
            base.ResolveReferences(reader);
        }
    }
}
