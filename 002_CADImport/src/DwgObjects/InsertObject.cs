/*
 * Reads a block-insert entity from the DWG bit stream. ReadData runs the base read, takes the
 * block handle and, for complex inserts, reads limits. ReadEntityFields fills the CADInsert's
 * point, scale, rotation, extrusion and, when present, the sub-entity count. ResolveReferences
 * later turns the stored handle into a CADBlock.
 */
using System;
using CADImport;

namespace DwgObjects
{
    [Serializable]
    class InsertObject : EntityObject
    {
        protected ulong blockHandle;

        internal override void ReadData(DwgReader reader)
        {
            byte HCode = 0;
            base.ReadData(reader);
            blockHandle = reader.ReadHandle(ref reader.pointer, ref HCode, Handle, this);

            if (Entity != null)
            {
                if (Entity.Complex)
                    reader.ReadLimits(reader.pointer, this);
            }
        }

        internal override void ReadEntityFields(DwgReader reader)
        {
            DPoint pt = new DPoint();
            CADInsert insert = (CADInsert)Entity;
            insert.point = reader.Read3D(ref reader.pointer);

            if ((int)Version < 6)
            {
                pt = reader.Read3D(ref reader.pointer);
            }
            else
            {
                // From version 6 the scale is packed behind a two-bit flag: bit 0 set means X is 1
                // and no raw double is read. Y and Z default to X, and only flags 0 or 1 read them
                // as ReadDD values with X as the default. E.g. flags 3 gives (1,1,1) and reads
                // nothing more, while flags 2 gives (X,X,X) after one raw read.
                byte flags = reader.ReadBB(ref reader.pointer);
                if ((flags & 1) != 0)
                    pt.X = 1;
                else
                    pt.X = (float)reader.ReadRD(ref reader.pointer);

                pt.Y = pt.X;
                pt.Z = pt.X;

                if (flags < 2)
                {
                    // Apply scale y
                    pt.Y = (float)(reader.ReadDD(ref reader.pointer, pt.X));
                    // Apply scale z
                    pt.Z = (float)(reader.ReadDD(ref reader.pointer, pt.X));
                }
            }
            insert.scaleFactor = pt;
            // Rotation is stored in radians and kept in degrees, e.g. π/2 becomes 90.
            insert.rotationAngle = (float)(reader.ReadBD(ref reader.pointer) * 180d / Math.PI);
            insert.extrusion = reader.Read3D(ref reader.pointer);
            insert.Complex = reader.ReadBit(ref reader.pointer) != 0;

            // The sub-entity count is in the stream only for complex inserts from version 7.
            if (insert.Complex && (int)Version >= 7)
                SubEnts = reader.ReadBL(ref reader.pointer);
        }

        internal override void ResolveReferences(DwgReader reader)
        {
            // A zero handle means no block, so block is left unset rather than looked up.
            if (blockHandle != 0)
                ((CADInsert)Entity).block = reader.ObjByHandle<CADBlock>(blockHandle);
            base.ResolveReferences(reader);
        }
    }
}
