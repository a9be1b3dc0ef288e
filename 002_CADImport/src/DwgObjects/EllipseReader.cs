/*
 * Reads an ellipse entity: center point, major axis vector, extrusion, axis ratio, and the start
 * and end parameters, which arrive in radians and are stored in degrees. It then sets aiv to true.
 */
using CADImport;
using System;
using DwgStreamReader = DwgObjects.DwgReader;


namespace DwgObjects
{
    [Serializable]
    class EllipseReader : EntityObject
    {
        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            CADEllipse ellipse = (CADEllipse)Entity;
            ellipse.Point = reader.Read3D(ref reader.pointer);
            ellipse.MajorAxis = reader.Read3D(ref reader.pointer);
            ellipse.Extrusion = reader.Read3D(ref reader.pointer);
            ellipse.Ratio = reader.ReadBD(ref reader.pointer);
            // Example: a start parameter of π is stored as 180.
            ellipse.StartParam = reader.ReadBD(ref reader.pointer) * 180 / Math.PI;
            ellipse.EndParam = reader.ReadBD(ref reader.pointer) * 180 / Math.PI;
            ellipse.aiv = true;
        }
    }
}
