/*
 * Reads a wipeout: insertion point, U and V vectors, size, flags, clipping switch and clip
 * boundary. The boundary is either two points or a counted list of points, each added through
 * AddPoint; any other boundary type adds no points. ImageReader inherits this method, so image
 * entities are read the same way.
 */
using System;
using CADImport;
using DwgStreamReader = DwgObjects.DwgReader;

namespace DwgObjects
{
    [Serializable]
    class WipeoutReader : EntityObject
    {
        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            CADImport.CADWipeout localRef1 = (CADImport.CADWipeout)this.Entity;
            // The leading long is read only to advance the pointer, as are the three bytes below
            // and, after AC1021, one bit.
            reader.ReadBL(ref reader.pointer);
            localRef1.Point = reader.Read3D(ref reader.pointer);
            localRef1.UVector = reader.Read3D(ref reader.pointer);
            localRef1.VVector = reader.Read3D(ref reader.pointer);
            localRef1.Size = reader.Read2RD(ref reader.pointer);

            localRef1.Flags = (int)reader.ReadBS(ref reader.pointer);
            localRef1.IsUseClipping = (reader.ReadBit(ref reader.pointer) == 1);
            reader.ReadRC(ref reader.pointer);
            reader.ReadRC(ref reader.pointer);
            reader.ReadRC(ref reader.pointer);
            if (reader.Version > ACadVersion.AC1021)
            {
                reader.ReadBit(ref reader.pointer);
            }
            localRef1.ClippingBoundaryType = (byte)reader.ReadBS(ref reader.pointer);

            CADImport.DPoint point1 = default(CADImport.DPoint);
            byte num6 = localRef1.ClippingBoundaryType;
            // Type 1 reads exactly two points; type 2 reads a long count and then that many
            // points.
            switch (num6)
            {
                case 1:
                    point1 = reader.Read2RD(ref reader.pointer);
                    localRef1.AddPoint(point1.X, point1.Y);
                    point1 = reader.Read2RD(ref reader.pointer);
                    localRef1.AddPoint(point1.X, point1.Y);
                    return;
                case 2:
                    {
                        long num8 = reader.ReadBL(ref reader.pointer);
                        while (num8 > 0L)
                        {
                            point1 = reader.Read2RD(ref reader.pointer);
                            localRef1.AddPoint(point1.X, point1.Y);
                            num8 -= 1L;
                        }
                        // For a closed wipeout the first clip point is added again at the end, so
                        // a 3-point boundary ends with 4 entries.
                        if (localRef1.Closed)
                        {
                            localRef1.ClipPoints.Add(localRef1.ClipPoints[0]);
                        }
                        return;
                    }
                default:
                    return;
            }
        }
    }
}
