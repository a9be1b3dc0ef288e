/*
 * Decodes dimension entities from a bit stream into CADDimension objects. DimensionReader reads
 * the fields shared by all dimension kinds, along with the style and block handles. Each subclass
 * first stores a kind value in Flags, then calls the shared reader, then reads its own definition
 * points in stream order. The shared reader ORs extra bits into Flags, so the subclass value must
 * be set before the base call. The handles collected while reading are turned into objects later,
 * in ResolveReferences.
 */
using CADImport;
using System;
using DwgStreamReader = DwgObjects.DwgReader;

namespace DwgObjects
{
    [Serializable]
    class DimensionReader : InsertObject
    {
        /// <summary>
        /// Handle of the dimension style, resolved in ResolveReferences; zero means none.
        /// </summary>
        internal ulong StyleHandle;

        internal override void ReadData(DwgStreamReader reader)
        {
            byte data = 0;
            base.ReadData(reader);
            // The handle that the base read stored in blockHandle is the style handle, and the
            // next handle in the stream is the block, so base.ReadData must run first.
            this.StyleHandle = this.blockHandle;
            this.blockHandle = reader.ReadHandle(ref reader.pointer, ref data, this.Handle, this);
        }

        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            CADDimension dimEntity = (CADDimension)this.Entity;
            if (this.Version > ACadVersion.AC1021)
            {
                // After AC1021 a one-byte field comes before the extrusion and is read only to
                // advance the pointer.
                reader.ReadRC(ref reader.pointer);
            }

            dimEntity.Extrusion = reader.Read3D(ref reader.pointer);
            // The middle point is stored as a raw 2D pair, with its Z read separately as a bit
            // double.
            DPoint point1 = reader.Read2RD(ref reader.pointer);
            point1.Z = reader.ReadBD(ref reader.pointer);
            dimEntity.MiddlePoint = point1;
            var num = reader.ReadRC(ref reader.pointer);
            byte RGB = 0;
            // A clear bit 0 adds 128 and a set bit 1 adds 32; for example num = 2 gives 128 | 32 =
            // 160.
            if (((int)num & 1) == 0)
            {
                RGB = (byte)(RGB | 128);
            }
            if (((int)num & 2) != 0)
            {
                RGB = (byte)(RGB | 32);
            }
            // ORing keeps the kind value the subclass put in Flags: an ordinate dimension (6) with
            // num = 0 ends as 134.
            dimEntity.Flags = (byte)(dimEntity.Flags | RGB);
            dimEntity.TextOverride = reader.ReadText(this, ref reader.pointer);
            reader.Read2D(ref reader.pointer);
            dimEntity.Scale = reader.Read3D(ref reader.pointer);
            // The stream holds radians; the value is converted to degrees and narrowed to float.
            dimEntity.Angle = (float)(reader.ReadBD(ref reader.pointer) * 180.0 / System.Math.PI);
            // Fields added in later versions are read and discarded so that the final point is
            // read at the right position.
            if (this.Version >= ACadVersion.AC1015)
            {
                reader.ReadBS(ref reader.pointer);
                reader.ReadBS(ref reader.pointer);
                reader.Read2D(ref reader.pointer);
            }
            if (this.Version >= ACadVersion.AC1021)
            {
                reader.ReadBit(ref reader.pointer);
                reader.ReadBit(ref reader.pointer);
                reader.ReadBit(ref reader.pointer);
            }
            dimEntity.Point = reader.Read2RD(ref reader.pointer);
        }

        internal override void ResolveReferences(DwgStreamReader reader)
        {
            // A zero handle leaves Style unchanged; the style is resolved before the base resolves
            // its own references.
            if (this.StyleHandle != 0)
            {
                ((CADDimension)this.Entity).Style = reader.ObjByHandle<CADImport.CADDimensionStyle>(this.StyleHandle);
            }
            base.ResolveReferences(reader);
        }
    }

    [Serializable]
    class OrdinateDimensionReader : DimensionReader
    {
        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            CADDimension localRef1 = (CADDimension)this.Entity;
            // Kind value 6 is set before the base call so that the shared reader's bits are ORed
            // onto it.
            localRef1.Flags = 6;
            base.ReadEntityFields(reader);
            localRef1.DefPoint = reader.Read3D(ref reader.pointer);
            localRef1.LinDefPoint1 = reader.Read3D(ref reader.pointer);
            localRef1.LinDefPoint2 = reader.Read3D(ref reader.pointer);
            reader.ReadRC(ref reader.pointer);
        }
    }

    [Serializable]
    class RotatedDimensionReader : DimensionReader
    {
        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            CADDimension linear = (CADDimension)this.Entity;
            // Kind value 0; the base call then adds its bits.
            linear.Flags = 0;
            base.ReadEntityFields(reader);
            linear.LinDefPoint1 = reader.Read3D(ref reader.pointer);
            linear.LinDefPoint2 = reader.Read3D(ref reader.pointer);
            linear.DefPoint = reader.Read3D(ref reader.pointer);
            // This double is read only to advance the pointer; the next one is the dimension angle
            // in radians, stored in degrees.
            reader.ReadBD(ref reader.pointer);

            linear.dimAngle = 180.0 / Math.PI * reader.ReadBD(ref reader.pointer);
        }
    }

    [Serializable]
    class AlignedDimensionReader : DimensionReader
    {
        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            CADDimension localRef1 = (CADDimension)this.Entity;
            // Kind value 1; the double after the three points is read only to advance the pointer.
            localRef1.Flags = 1;
            base.ReadEntityFields(reader);
            localRef1.LinDefPoint1 = reader.Read3D(ref reader.pointer);
            localRef1.LinDefPoint2 = reader.Read3D(ref reader.pointer);
            localRef1.DefPoint = reader.Read3D(ref reader.pointer);
            reader.ReadBD(ref reader.pointer);

        }
    }

    [Serializable]
    class Angular3PtDimensionReader : DimensionReader
    {
        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            CADDimension localRef1 = (CADDimension)this.Entity;
            // Kind value 5, followed by four 3D points in this order.
            localRef1.Flags = 5;
            base.ReadEntityFields(reader);
            localRef1.DefPoint = reader.Read3D(ref reader.pointer);
            localRef1.LinDefPoint1 = reader.Read3D(ref reader.pointer);
            localRef1.LinDefPoint2 = reader.Read3D(ref reader.pointer);
            localRef1.RadDefPoint = reader.Read3D(ref reader.pointer);
        }
    }

    [Serializable]
    class Angular2LineDimensionReader : DimensionReader
    {
        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            CADDimension localRef1 = (CADDimension)this.Entity;
            // Kind value 2; the arc point comes first and is a raw 2D pair, unlike the 3D points
            // after it.
            localRef1.Flags = 2;
            base.ReadEntityFields(reader);
            localRef1.ArcDefPoint = reader.Read2RD(ref reader.pointer);
            localRef1.LinDefPoint1 = reader.Read3D(ref reader.pointer);
            localRef1.LinDefPoint2 = reader.Read3D(ref reader.pointer);
            localRef1.RadDefPoint = reader.Read3D(ref reader.pointer);
            localRef1.DefPoint = reader.Read3D(ref reader.pointer);
        }
    }

    [Serializable]
    class RadialDimensionReader : DimensionReader
    {
        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            CADDimension localRef1 = (CADDimension)Entity;
            // Kind value 4: the definition point, then the radius point, then the leader length.
            localRef1.Flags = 4;
            base.ReadEntityFields(reader);
            localRef1.DefPoint = reader.Read3D(ref reader.pointer);
            localRef1.RadDefPoint = reader.Read3D(ref reader.pointer);
            localRef1.LeaderLength = reader.ReadBD(ref reader.pointer);
        }
    }

    [Serializable]
    class DiameterDimensionReader : DimensionReader
    {
        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            CADDimension localRef1 = (CADDimension)Entity;
            // Kind value 3: the same fields as the radial reader, but the radius point comes
            // before the definition point in the stream.
            localRef1.Flags = 3;
            base.ReadEntityFields(reader);
            localRef1.RadDefPoint = reader.Read3D(ref reader.pointer);
            localRef1.DefPoint = reader.Read3D(ref reader.pointer);
            localRef1.LeaderLength = reader.ReadBD(ref reader.pointer);
        }
    }

    [Serializable]
    class ArcLengthDimensionReader : DimensionReader
    {
        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            // No kind value is set here, so the base ORs its bits into whatever Flags the
            // CADDimensionArc already holds. The bits and double between the points are read only
            // to advance the pointer.
            CADDimensionArc arc = (CADDimensionArc)Entity;
            base.ReadEntityFields(reader);
            arc.DefPoint = reader.Read3D(ref reader.pointer);
            arc.LinDefPoint1 = reader.Read3D(ref reader.pointer);
            arc.LinDefPoint2 = reader.Read3D(ref reader.pointer);
            arc.RadDefPoint = reader.Read3D(ref reader.pointer);
            reader.ReadBit(ref reader.pointer);
            arc.LeaderLength = reader.ReadBD(ref reader.pointer);
            reader.ReadBD(ref reader.pointer);
            reader.ReadBit(ref reader.pointer);
            arc.ArcDefPoint = reader.Read3D(ref reader.pointer);
            arc.ArcDefPoint2 = reader.Read3D(ref reader.pointer);
        }
    }

    class RadialLargeDimensionReader : DimensionReader
    {
        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            CADDimensionRadialLarge rad = (CADDimensionRadialLarge)Entity;
            // Kind value 169 is set before the base call; two more definition points follow the
            // leader length.
            rad.Flags = 169;
            base.ReadEntityFields(reader);
            rad.DefPoint = reader.Read3D(ref reader.pointer);
            rad.RadDefPoint = reader.Read3D(ref reader.pointer);
            rad.LeaderLength = reader.ReadBD(ref reader.pointer);
            rad.LinDefPoint1 = reader.Read3D(ref reader.pointer);
            rad.LinDefPoint2 = reader.Read3D(ref reader.pointer);
        }
    }
}
