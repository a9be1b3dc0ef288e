/*
 * Reads a point entity: position, thickness, extrusion and an angle, with thickness and extrusion
 * decoded according to the object's version.
 */
using CADImport;
using System;
using DwgStreamReader = DwgObjects.DwgReader;

namespace DwgObjects
{
    [Serializable]
    class PointReader2 : EntityObject
    {
        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            CADPoint point = this.Entity as CADPoint;
            // When Entity is not a CADPoint, nothing is read and the pointer does not move.
            if (point != null)
            {
                point.Point = reader.Read3D(ref reader.pointer);
                point.ZThick = (float)reader.ReadBT(ref reader.pointer, this.Version);

                point.Extrusion = reader.ReadBE(ref reader.pointer, this.Version);
                // The angle is read so that the pointer ends past this field.
                double pointAngle = reader.ReadBD(ref reader.pointer);
            }
        }
    }
}
