/*
 * Reads a solid: a thickness, then an elevation that becomes the Z of each of four 2D corners,
 * then an extrusion. SolidSubtypeReader adds nothing and reads exactly the same fields.
 */
using CADImport;
using System;
using DwgStreamReader = DwgObjects.DwgReader;

namespace DwgObjects
{
    [Serializable]
    class SolidReader2 : EntityObject
    {
        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            CADSolid solid = (CADSolid)this.Entity;
            solid.ZThick = (float)reader.ReadBT(ref reader.pointer, this.Version);
            // The elevation double is passed to each Read2RDElevation call as the Z value for that
            // corner.
            double zThick = reader.ReadBD(ref reader.pointer);
            solid.Point = reader.Read2RDElevation(ref reader.pointer, zThick);
            solid.Point1 = reader.Read2RDElevation(ref reader.pointer, zThick);
            solid.Point2 = reader.Read2RDElevation(ref reader.pointer, zThick);
            solid.Point3 = reader.Read2RDElevation(ref reader.pointer, zThick);
            solid.Extrusion = (reader.ReadBE(ref reader.pointer, this.Version));
        }
    }

    [Serializable]
    class SolidSubtypeReader : SolidReader2
    {
      
    }
}
