/*
 * Reads image entities on top of WipeoutReader, so placement and clip boundary are decoded the
 * same way as for a wipeout. One extra handle after the base handles points to the image
 * definition, which ResolveReferences looks up after the base references are resolved.
 */
using CADImport;
using System;
using DwgStreamReader = DwgObjects.DwgReader;

namespace DwgObjects
{
    [Serializable]
    class ImageReader : WipeoutReader
    {
        protected ulong ImageDefHandle;

        internal override void ReadData(DwgStreamReader reader)
        {
            byte data = 0;
            base.ReadData(reader);

            // This handle follows the base handles in the stream, so it must be read after
            // base.ReadData.
            this.ImageDefHandle = reader.ReadHandle(ref reader.pointer, ref data, this.Handle, this);
        }

        internal override void ResolveReferences(DwgStreamReader reader)
        {
            base.ResolveReferences(reader);
            if (this.ImageDefHandle != 0)
            {
                (Entity as CADImport.CADImageEnt).ImageDef = reader.ObjByHandle<CADImport.CADImageDef>(this.ImageDefHandle);
            }
        }
    }
}
