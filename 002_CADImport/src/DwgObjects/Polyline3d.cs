/*
 * Decodes 3D faces, polygon meshes and polylines into their entity objects. Face3DReader reads
 * four corners, either as full points or, from AC1015 on, with each coordinate stored relative to
 * the previous corner, plus optional flags. The two polyline readers set mesh counts and flags
 * and, from AC1018 on, the sub-entity count in SubEnts.
 */
using CADImport;
using System;
using DwgStreamReader = DwgObjects.DwgReader;

namespace DwgObjects
{
    [Serializable]
    class Face3DReader : EntityObject
    {
        /// <summary>
        /// Each coordinate is read as a DD value against the matching coordinate of defaults, so
        /// each corner is decoded relative to the corner passed in.
        /// </summary>
        private DPoint ReadDefaultPoint(DwgStreamReader reader, DPoint defaults)
        {
            DPoint result = new DPoint();
            result.X = reader.ReadDD(ref reader.pointer, defaults.X);
            result.Y = reader.ReadDD(ref reader.pointer, defaults.Y);
            result.Z = reader.ReadDD(ref reader.pointer, defaults.Z);
            return result;
        }

        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            bool readFlags;
            CAD3dFace testClass = (CAD3dFace)this.Entity;
            if (this.Version < ACadVersion.AC1015)
            {
                testClass.Point = reader.Read3D(ref reader.pointer);
                testClass.Point1 = reader.Read3D(ref reader.pointer);
                testClass.Point2 = reader.Read3D(ref reader.pointer);
                testClass.Point3 = reader.Read3D(ref reader.pointer);
                // Older versions always carry flags after the four corners.
                readFlags = true;
            }
            else
            {
                // A zero bit means flags follow the corners; a set second bit means Z is not
                // stored and stays as Read2RD returned it.
                readFlags = (reader.ReadBit(ref reader.pointer) == 0);
                bool flag = reader.ReadBit(ref reader.pointer) != 0;
                DPoint point1 = reader.Read2RD(ref reader.pointer);
                if (!flag)
                {
                    point1.Z = reader.ReadRD(ref reader.pointer);
                }
                testClass.Point = point1;
                testClass.Point1 = this.ReadDefaultPoint(reader, point1);
                // Defaults are chained: Point2 is read against Point1, and Point3 against Point2.
                testClass.Point2 = this.ReadDefaultPoint(reader, testClass.Point1);
                testClass.Point3 = this.ReadDefaultPoint(reader, testClass.Point2);
            }

            if (readFlags)
            {
                testClass.Flags = reader.ReadBS(ref reader.pointer);
            }
        }
    }

    [Serializable]
    class PolygonMeshReader : PolyLineObject
    {
        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            CADPolyLine mesh = (CADPolyLine)this.Entity;
            // Flags is fixed at 64 rather than read from the stream.
            mesh.Flags = 64;
            mesh.MeshM = reader.ReadBS(ref reader.pointer);
            mesh.MeshN = reader.ReadBS(ref reader.pointer);
            if (this.Version >= ACadVersion.AC1018)
            {
                this.SubEnts = reader.ReadBL(ref reader.pointer);
            }
        }
    }

    [Serializable]
    class PolyLineReader2 : PolyLineObject
    {

        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            CADPolyLine line1 = (CADPolyLine)this.Entity;
            line1.Flags = reader.ReadBS(ref reader.pointer);
            // Closed follows bit value 1 of the flags; the short after it is read only to advance
            // the pointer.
            line1.Closed = (line1.Flags & 1) != 0;
            reader.ReadBS(ref reader.pointer);
            line1.meshMCount = reader.ReadBS(ref reader.pointer);
            line1.meshNCount = reader.ReadBS(ref reader.pointer);
            int num2 = reader.ReadBS(ref reader.pointer);
            // A zero leaves the override as it was; only nonzero values replace it.
            if (num2 != 0)
            {
                line1.meshMOverride = num2;
            }
            num2 = reader.ReadBS(ref reader.pointer);
            if (num2 != 0)
            {
                line1.meshNOverride = num2;
            }
            if (Version >= ACadVersion.AC1018)
            {
                SubEnts = reader.ReadBL(ref reader.pointer);
            }
        }
    }
}
