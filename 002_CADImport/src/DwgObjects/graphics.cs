/*
 * Reads DWG object records into CAD entities for circles, arcs, layers, line types, vertices,
 * polylines, proxies, meshes, attributes and viewports. Each class overrides DwgObject or
 * EntityObject hooks (CreateEntity, ReadData, ReadEntityFields, ResolveReferences) and pulls
 * fields from the DwgReader bit stream at reader.pointer, in a fixed order that branches on
 * Version. Derived classes call the base reader first or last, so the stream position lines up
 * with the next field. Handles read during ReadData are kept in fields and turned into objects
 * only in ResolveReferences through ObjByHandle. Angles stored in radians are converted to degrees
 * as they are read.
 */
using System;
using CADImport;
using CADImport.DWG;
using CADImport.FaceModule;

namespace DwgObjects
{
    [Serializable]
    class CircleObject : EntityObject
    {
        /// <summary>
        /// Reads centre, radius, thickness and extrusion in that stream order, then sets
        /// associatedText.
        /// </summary>
        internal override void ReadEntityFields(DwgReader reader)
        {
            // ArcObject calls this method with a CADArc entity, so this cast succeeds only if that
            // entity is also a CADCircle; any other type throws InvalidCastException.
            CADCircle circle = (CADCircle)Entity;
            circle.Point = reader.Read3D(ref reader.pointer);
            circle.Radius = reader.ReadBD(ref reader.pointer);
            circle.ZThick = (float)reader.ReadBT(ref reader.pointer, Version);
            circle.Extrusion = reader.ReadBE(ref reader.pointer, Version);
            circle.associatedText = true;
        }
    }

    [Serializable]
    class ArcObject : CircleObject
    {
        /// <summary>
        /// The circle fields come first in the stream, so base.ReadEntityFields must run before the
        /// two angles are read.
        /// </summary>
        internal override void ReadEntityFields(DwgReader reader)
        {
            CADArc arc = (CADArc)Entity;
            base.ReadEntityFields(reader);
            // Radians become degrees; for example a stored value of π/2 gives a StartParam of 90.
            arc.StartParam = reader.ReadBD(ref reader.pointer) * 180d / Math.PI;
            arc.EndParam = reader.ReadBD(ref reader.pointer) * 180d / Math.PI;
        }
    }

    [Serializable]
    class LayerObject : DwgObject
    {
        /// <summary>
        /// Filled by ReadData and stored through the Color property; ReadData sets the layer's own
        /// colour separately from ReadCMC.
        /// </summary>
        private int color;
        /// <summary>
        /// Set during ReadData and turned into a CADLineType in ResolveReferences; it is zero when
        /// the last handle's code was not 5.
        /// </summary>
        private ulong lineTypeHandle;

        public int Color { get { return color; } set { color = value; } }
        public ulong LType { get { return lineTypeHandle; } set { lineTypeHandle = value; } }

        /// <summary>
        /// Uses whatever the converter returns for the Layers section as this object's entity,
        /// which ReadData and ResolveReferences then cast to CADLayer.
        /// </summary>
        internal override CADEntity CreateEntity(DwgReader reader)
        {
            return reader.Converter.GetSection(ConvSection.Layers);
        }

        /// <summary>
        /// Runs after reading; if the handle does not yield a CADLineType, or the entity is not a
        /// layer, LineType is left as it was.
        /// </summary>
        internal override void ResolveReferences(DwgReader reader)
        {
            CADLayer layer = (CADLayer)Entity;
            CADLineType type = reader.ObjByHandle<CADLineType>(this.lineTypeHandle);
            if (type != null && layer != null)
                layer.LineType = type;
        }

        internal override void ReadData(DwgReader reader)
        {
            // Receives bits from ReadObjectName by reference, then has four flag bits OR-ed in
            // below.
            int bitPos = 0;
            byte HCode = 0;
            int flags;
            CADLayer cLayer = (CADLayer)Entity;
            cLayer.Name = reader.ReadObjectName(this, ref bitPos, Version);

            if ((int)Version >= 6)
            {
                // Packed flags: mask 16 sets plotting, mask 992 (bits 5 to 9) gives a line weight
                // of 0 to 31, and the low four bits join bitPos. For example, 306 gives plotting
                // on, (306 & 992) >> 5 = 288 >> 5 = 9, and 306 & 15 = 2.
                flags = reader.ReadBS(ref reader.pointer);
                cLayer.IsPlotting = (flags & 16) != 0;
                SetLineWeight((flags & 992) >> 5, reader);
                bitPos |= flags & 15;
            }
            else
            {
                // Older versions store the same four bits one at a time, least significant first.
                bitPos |= reader.ReadBit(ref reader.pointer);
                bitPos |= reader.ReadBit(ref reader.pointer) << 1;
                bitPos |= reader.ReadBit(ref reader.pointer) << 2;
                bitPos |= reader.ReadBit(ref reader.pointer) << 3;
            }

            cLayer.Color = reader.ReadCMC(this, ref reader.pointer);
            // Bit value 2 hides the layer; & -3 clears only that bit, so Flags keeps the rest. For
            // example, bitPos 3 gives Visible false and Flags 1.
            cLayer.Visible = !((bitPos & 2) == 2);
            cLayer.Flags = (byte)(bitPos & -3);

            // Handles are consumed and discarded until one arrives with code 5; only the stream
            // position matters here.
            do
            {
                reader.ReadHandle(ref reader.pointer, ref HCode, Handle, this);
            } while (HCode != 5);

            // Newer versions carry one or two extra handles, which are skipped so that the line
            // type handle is read from the right place.
            if ((int)Version >= 6)
                reader.ReadHandle(ref reader.pointer, ref HCode, Handle, this);
            if ((int)Version >= 8)
                reader.ReadHandle(ref reader.pointer, ref HCode, Handle, this);

            lineTypeHandle = reader.ReadHandle(ref reader.pointer, ref HCode, Handle, this);

            // A line type reference is accepted only with handle code 5; otherwise 0 is passed to
            // the lookup in ResolveReferences.
            if (HCode != 5)
                lineTypeHandle = 0;
        }
    }

    [Serializable]
    class LineTypeObject : DwgObject
    {
        internal override CADEntity CreateEntity(DwgReader reader)
        {
            return reader.Converter.GetSection(ConvSection.LTypes);
        }

        /// <summary>
        /// Reads the name, skips the header values, reads each dash element, optionally reads a
        /// text block, skips the owner handles, and then reads one style handle per element.
        /// </summary>
        internal override void ReadData(DwgReader reader)
        {
            int elementsCount;
            int bitNum = 0;
            // Size of the text block: 256 bytes, or 512 for Version 8 and later when it is
            // present. The decode loop below uses the first 256 bytes in both cases, as 256
            // one-byte or 128 two-byte characters.
            int byteNum = 256;
            bool beenComplex = false;
            CADLineType type = this.Entity as CADLineType;

            // With no CADLineType entity, nothing is read and reader.pointer does not advance.
            if (type == null)
                return;

            type.Name = reader.ReadObjectName(this, ref bitNum, Version);
            // The bits collected by ReadObjectName become the flags byte, truncated to 8 bits.
            type.Flags = (byte)bitNum;

            LTypeElementStruct element = null;
            // These three values are read only to advance the stream.
            reader.ReadText(this, ref reader.pointer);
            reader.ReadBD(ref reader.pointer);
            reader.ReadRC(ref reader.pointer);
            elementsCount = reader.ReadRC(ref reader.pointer);

            for (int i = 0; i < elementsCount; i++)
            {
                // Each element starts with empty text; only elements whose ComplexType has bit
                // value 2 get text in the second pass.
                element = new LTypeElementStruct(1);
                element.Text = String.Empty;
                element.Dash = reader.ReadBD(ref reader.pointer);
                element.ShapeNumber = (ushort)reader.ReadBS(ref reader.pointer);
                element.XOffset = reader.ReadRD(ref reader.pointer);
                element.YOffset = reader.ReadRD(ref reader.pointer);
                element.Scale = reader.ReadBD(ref reader.pointer);
                // Radians become degrees, as with the other angles in this file.
                element.Rotation = 180 / Math.PI * reader.ReadBD(ref reader.pointer);
                element.ComplexType = (byte)reader.ReadBS(ref reader.pointer);
                // Records whether any element carries text, which decides whether the text block
                // is read at all.
                beenComplex |= (element.ComplexType & 2) != 0;
                type.Lines.Add(element);
            }

            // When reader.Version is 7 or lower, the block is read whatever the element flags say.
            if ((int)reader.Version <= 7)
                beenComplex = true;

            if (beenComplex && (int)Version >= 8)
                byteNum = 512;

            byte[] StringsBits = null;
            if (beenComplex)
                StringsBits = reader.ReadBytes(ref reader.pointer, byteNum);

            byte HCode = 0;
            // The first and last handles here are discarded; ReadOwnerHandles sits between them in
            // stream order.
            reader.ReadHandle(ref reader.pointer, ref HCode, Handle, this);
            ReadOwnerHandles(reader);
            reader.ReadHandle(ref reader.pointer, ref HCode, Handle, this);

            // A reused two-byte buffer for BitConverter in the wide-character branch.
            byte[] byteBuilder = new byte[2];
            // The second pass indexes type.Lines.Elements from 0, so it matches the elements added
            // by the first loop only when the list started empty.
            for (int i = 0; i < elementsCount; i++)
            {
                element = type.Lines.Elements[i];
                if (element != null)
                {
                    if ((element.ComplexType & 2) != 0)
                    {
                        System.Text.StringBuilder str = null;
                        // Before Version 8, each byte becomes one character. From Version 8, byte
                        // pairs are joined by BitConverter in machine byte order, so on
                        // little-endian hosts 0x41, 0x00 gives 'A'.
                        if ((int)Version < 8)
                        {
                            str = new System.Text.StringBuilder(256);
                            for (int j = 0; j < 256; j++)
                                str.Append((char)(StringsBits[j]));
                        }
                        else
                        {
                            str = new System.Text.StringBuilder(128);
                            UInt16 symbol = 0;
                            for (int j = 0; j < 128; j++)
                            {
                                byteBuilder[0] = StringsBits[2 * j];
                                byteBuilder[1] = StringsBits[2 * j + 1];
                                symbol = BitConverter.ToUInt16(byteBuilder, 0);
                                str.Append((char)symbol);
                            }
                        }
                        string temp = str.ToString();
                        // The text ends at the first null character; for example "AB\0..." gives
                        // "AB". Text elements then have ShapeNumber cleared.
                        element.Text = temp.Substring(0, temp.IndexOf('\0'));
                        element.ShapeNumber = 0;
                    }
                    // Every non-null element consumes a style handle, whether it has text or not.
                    element.StyleHandle = reader.ReadHandle(ref reader.pointer, ref HCode, Handle, this);
                }
            }
        }

        /// <summary>
        /// Resolves each non-zero style handle. A result that is not a CADStyle, including null,
        /// resets the handle to 0, so later code treats it as having no style.
        /// </summary>
        internal override void ResolveReferences(DwgReader reader)
        {
            CADLineType type = this.Entity as CADLineType;
            if (type != null)
            {
                for (int i = type.Lines.Elements.Count - 1; i >= 0; i--)
                {
                    LTypeElementStruct element = type.Lines.Elements[i];
                    if (element != null && element.StyleHandle != 0)
                    {
                        CADEntity style = reader.ObjByHandle<CADEntity>(element.StyleHandle);
                        if (style is CADStyle)
                            element.Style = (CADStyle)style;
                        else
                            element.StyleHandle = 0;
                    }
                }
            }
        }
    }

    [Serializable]
    class VertexObject : EntityObject
    {
        /// <summary>
        /// Reads a flags byte and then a 3D point.
        /// </summary>
        internal override void ReadEntityFields(DwgReader reader)
        {
            ((CADVertex)Entity).Flags = reader.ReadRC(ref reader.pointer);
            ((CADVertex)Entity).Point = reader.Read3D(ref reader.pointer);
        }
    }

    [Serializable]
    class WidthVertexObject : VertexObject
    {
        /// <summary>
        /// A negative first width means both widths equal its magnitude and no end width follows.
        /// For example, -2.5 gives 2.5 and 2.5, while 1.0 gives a start of 1.0 and an end read from
        /// the next double. One trailing double after the bulge is discarded.
        /// </summary>
        internal override void ReadEntityFields(DwgReader reader)
        {
            double width;
            CADVertex vertex = (CADVertex)Entity;
            base.ReadEntityFields(reader);
            width = reader.ReadBD(ref reader.pointer);
            vertex.StartWidth = (float)Math.Abs(width);
            if (width < 0.0)
            {
                vertex.EndWidth = (float)(-width);
            }
            else
            {
                vertex.EndWidth = (float)reader.ReadBD(ref reader.pointer);
            }
            vertex.Bulge = reader.ReadBD(ref reader.pointer);
            reader.ReadBD(ref reader.pointer);
        }
    }

    [Serializable]
    class PolyFaceVertexObject : VertexObject
    {
        /// <summary>
        /// Does not call base, so no point is read; Flags is fixed at 128 and four face indices are
        /// read as bit shorts.
        /// </summary>
        internal override void ReadEntityFields(DwgReader reader)
        {
            CADVertex vertex = (CADVertex)Entity;
            vertex.Flags = 128;
            vertex.PolyFaceVertexIndex1 = reader.ReadBS(ref reader.pointer);
            vertex.PolyFaceVertexIndex2 = reader.ReadBS(ref reader.pointer);
            vertex.PolyFaceVertexIndex3 = reader.ReadBS(ref reader.pointer);
            vertex.PolyFaceVertexIndex4 = reader.ReadBS(ref reader.pointer);
        }
    }

    [Serializable]
    class PolyLineObject : EntityObject
    {
        /// <summary>
        /// ReadLimits receives the pointer value after all base fields have been read.
        /// </summary>
        internal override void ReadData(DwgReader reader)
        {
            base.ReadData(reader);
            reader.ReadLimits(reader.pointer, this);
        }

        /// <summary>
        /// Marks the polyline as complex, discards the second bit short, and reads the sub-entity
        /// count only from Version 7.
        /// </summary>
        internal override void ReadEntityFields(DwgReader reader)
        {
            CADPolyLine polyline = (CADPolyLine)Entity;
            polyline.Complex = true;
            polyline.associatedText = true;
            polyline.Flags = reader.ReadBS(ref reader.pointer);
            reader.ReadBS(ref reader.pointer);
            polyline.defaultStartWidth = (float)reader.ReadBD(ref reader.pointer);
            polyline.defaultEndWidth = (float)reader.ReadBD(ref reader.pointer);
            polyline.ZThick = (float)reader.ReadBT(ref reader.pointer, Version);
            polyline.elevation = reader.ReadBD(ref reader.pointer);
            polyline.Extrusion = reader.ReadBE(ref reader.pointer, Version);
            if ((int)Version >= 7)
                SubEnts = reader.ReadBL(ref reader.pointer);
        }
    }

    [Serializable]
    class PolyLineFlagsObject : PolyLineObject
    {
        /// <summary>
        /// Does not call base: it skips one byte and takes Flags from the next, so widths,
        /// thickness, elevation and extrusion are not read and Complex is not set here.
        /// </summary>
        internal override void ReadEntityFields(DwgReader reader)
        {
            reader.ReadRC(ref reader.pointer);
            ((CADImport.CADPolyLine)Entity).Flags = reader.ReadRC(ref reader.pointer);
            ((CADImport.CADPolyLine)Entity).associatedText = true;
            if ((int)Version >= 7)
                SubEnts = reader.ReadBL(ref reader.pointer);
        }
    }

    [Serializable]
    class ProxyObject : PositionedDwgObject
    {
        /// <summary>
        /// Skips a leading value, 64-bit above Version 8 and 32-bit otherwise, then hands the raw
        /// stream and pointer to ProxyEntityReader.
        /// </summary>
        public override void DoReadEntProxyData(DwgReader r_r)
        {
            if ((int)r_r.Version > 8)
            {
                r_r.ReadUint64(ref r_r.pointer);
            }
            else
            {
                r_r.ReadRL(ref r_r.pointer);
            }
            ProxyEntityReader.ReadData((CADProxy)Entity, r_r.fStream, ref r_r.pointer, r_r.Converter);
        }

        internal override void ReadEntityFields(DwgReader reader)
        {
            // Before Version 8 the fields start with a class number, which is mapped to
            // subEntityIndex before the base fields are read.
            if ((int)Version < 8)
            {
                int proxyClassNumber = reader.ReadBS(ref reader.pointer);
                ((CADProxy)Entity).subEntityIndex = reader.GetProxyClassIndex(proxyClassNumber);
            }
            base.ReadEntityFields(reader);
        }
    }

    [Serializable]
    class MeshObject : ProxyObject
    {
        /// <summary>
        /// Skips three header values, then reads a counted list of 3D vertices and a counted list
        /// of indices. The proxy fields follow in the stream, so base runs last. A count of zero or
        /// less adds nothing.
        /// </summary>
        internal override void ReadEntityFields(DwgReader reader)
        {
            reader.ReadBS(ref reader.pointer);
            reader.ReadBit(ref reader.pointer);
            reader.ReadBL(ref reader.pointer);
            int vCount = reader.ReadBL(ref reader.pointer);
            for (int i = 0; i < vCount; i++)
                ((CADMesh)Entity).Vertices.Add(reader.Read3D(ref reader.pointer));

            vCount = reader.ReadBL(ref reader.pointer);
            for (int i = 0; i < vCount; i++)
                ((CADMesh)Entity).VertexIndices.Add(reader.ReadBL(ref reader.pointer));

            base.ReadEntityFields(reader);
        }
    }

    [Serializable]
    class DwgPolyLineEntity : CADPolyLine
    {
        /// <summary>
        /// Once base accepts the entity, a vertex with Z equal to 0 takes the polyline's Z; for
        /// example (1,2,0) on a polyline at Z=5 becomes (1,2,5). The cast requires accepted
        /// entities to be CADVertex.
        /// </summary>
        public override bool AddEntity(CADEntity entity)
        {
            bool flag = base.AddEntity(entity);
            if (!flag)
                return flag;

            CADVertex vertex = (CADVertex)entity;
            if (vertex.Point.Z == 0d)
                vertex.point.Z = this.Point.Z;
            return flag;
        }

        public override CADImport.EntityType EntType => CADImport.EntityType.DWGPolyline;
    }

    [Serializable]
    class LWPolyLineObject : EntityObject
    {
        /// <summary>
        /// Flag bits choose optional fields in a fixed order: 4 global width, 8 elevation used as
        /// every vertex's Z, 2 thickness, 1 extrusion. Counts follow for points, bulges (16),
        /// ignored values (1024, Version 6 and later) and width pairs (32).
        /// </summary>
        internal override void ReadEntityFields(DwgReader reader)
        {
            int flags, points, bulgePoints, numWidths, widths;
            CADLWPolyLine polyline = this.Entity as CADLWPolyLine;
            CADVertex vertex;
            CADImport.DPoint point = new CADImport.DPoint(0, 0, 0);
            bulgePoints = 0;
            numWidths = 0;
            widths = 0;
            point.Z = 0;
            flags = reader.ReadBS(ref reader.pointer);
            polyline.IsPlinegen = (flags & 256) != 0;
            polyline.Closed = (flags & 512) != 0;
            polyline.associatedText = true;

            if ((flags & 4) != 0)
                polyline.GlobalWidth = (float)reader.ReadBD(ref reader.pointer);
            if ((flags & 8) != 0)
                point.Z = reader.ReadBD(ref reader.pointer);
            if ((flags & 2) != 0)
                polyline.ZThick = (float)reader.ReadBD(ref reader.pointer);
            if ((flags & 1) != 0)
                polyline.Extrusion = reader.Read3D(ref reader.pointer);
            points = reader.ReadBL(ref reader.pointer);
            if ((flags & 16) != 0)
                bulgePoints = reader.ReadBL(ref reader.pointer);
            if ((int)Version >= 6 && (flags & 1024) != 0)
                widths = reader.ReadBL(ref reader.pointer);
            if ((flags & 32) != 0)
                numWidths = reader.ReadBL(ref reader.pointer);

            for (int i = 0; i < points; i++)
            {
                // From Version 6, only the first vertex holds raw doubles; later coordinates go
                // through ReadDD with the previous coordinate passed as its reference value.
                if ((int)Version < 6 || i == 0)
                {
                    point.X = reader.ReadRD(ref reader.pointer);
                    point.Y = reader.ReadRD(ref reader.pointer);
                }
                else
                {
                    point.X = reader.ReadDD(ref reader.pointer, point.X);
                    point.Y = reader.ReadDD(ref reader.pointer, point.Y);
                }
                vertex = new CADVertex();
                vertex.Point = point;
                polyline.AddEntity(vertex);
            }

            // Bulges are matched to vertices by index; any beyond the point count are read and
            // dropped, with point.X used as scratch.
            for (int i = 0; i < bulgePoints; i++)
            {
                point.X = reader.ReadBD(ref reader.pointer);
                if (i < points)
                {
                    vertex = (CADVertex)polyline.Entities[i];
                    vertex.Bulge = point.X;
                }
            }

            // Read only to keep the stream position.
            for (int i = 0; i < widths; i++)
            {
                reader.ReadBL(ref reader.pointer);
            }

            // Each pair gives start width in X and end width in Y; pairs beyond the point count
            // are read and dropped.
            for (int i = 0; i < numWidths; i++)
            {
                point = reader.Read2D(ref reader.pointer);
                if (i < points)
                {
                    vertex = (CADVertex)polyline.vertexEntities[i];
                    vertex.StartWidth = (float)point.X;
                    vertex.EndWidth = (float)point.Y;
                }
            }
        }
    }

    /// <summary>
    /// The empty ReadExtra means attribute definitions skip the trailing version byte and text that
    /// AttributeObject reads.
    /// </summary>
    [Serializable]
    class AttributeDefinitionObject : AttributeObject
    {
        internal override void ReadExtra(DwgReader reader)
        {
        }
    }

    [Serializable]
    class AttributeObject : TextObject
    {
        /// <summary>
        /// The fields below are collected during ReadEntityFields and copied to the entity later by
        /// ApplyText and ApplyFlags.
        /// </summary>
        private AttributeType attributeType;
        private string tag;
        private byte flags;
        private MTextReader mTextReader;
        private int attributeVersion;

        /// <summary>
        /// Called from ResolveReferences, after reading is complete.
        /// </summary>
        internal virtual void ApplyFlags()
        {
            ((CADAttdef)Entity).Flags = flags;
        }

        /// <summary>
        /// Copies the stored tag and the textValue held by TextObject into the entity, which must
        /// be a CADAttdef.
        /// </summary>
        internal override void ApplyText()
        {
            ((CADAttdef)Entity).Tag = tag;
            ((CADAttdef)Entity).Value = textValue;
        }

        /// <summary>
        /// Text fields come first. A version byte follows above Version 8, and from Version 11 a
        /// type byte: 1, 2 and 4 are mapped, and any other value leaves attributeType unchanged.
        /// Either multiline type embeds MText data before the tag.
        /// </summary>
        internal override void ReadEntityFields(DwgReader reader)
        {
            base.ReadEntityFields(reader);
            if ((int)reader.Version > 8)
            {
                attributeVersion = reader.ReadRC(ref reader.pointer);
            }
            if ((int)reader.Version >= 11)
            {
                switch (reader.ReadRC(ref reader.pointer))
                {
                    case 1:
                        attributeType = AttributeType.SingleLine;
                        break;
                    case 2:
                        attributeType = AttributeType.AttribMLine;
                        break;
                    case 4:
                        attributeType = AttributeType.AttdefMLine;
                        break;
                }
                if (attributeType == AttributeType.AttribMLine || attributeType == AttributeType.AttdefMLine)
                {
                    ReadMText(reader);
                }
            }
            tag = reader.ReadText(this, ref reader.pointer);
            // The bit short is discarded, the flags byte is kept, and from Version 8 one extra bit
            // is skipped.
            reader.ReadBS(ref reader.pointer);
            flags = reader.ReadRC(ref reader.pointer);
            if ((int)reader.Version >= 8)
            {
                reader.ReadBit(ref reader.pointer);
            }
            ReadExtra(reader);
        }

        /// <summary>
        /// From Version 9 a second version byte overwrites attributeVersion; the text after it is
        /// discarded.
        /// </summary>
        internal virtual void ReadExtra(DwgReader reader)
        {
            if ((int)reader.Version >= 9)
            {
                attributeVersion = reader.ReadRC(ref reader.pointer);
            }
            reader.ReadText(this, ref reader.pointer);
        }

        /// <summary>
        /// Builds a separate MText reader over the same stream with a fresh CADMText, registers
        /// that entity with the converter, and skips a trailing block whose length comes first. The
        /// limits go in and come back, so this object continues with the limits the MText reader
        /// left.
        /// </summary>
        internal void ReadMText(DwgReader reader)
        {
            mTextReader = new MTextProxyReader();
            mTextReader.Version = reader.Version;
            mTextReader.Entity = new CADMText();
            mTextReader.limitMinY = this.limitMinY;
            mTextReader.limitMaxX = this.limitMaxX;
            mTextReader.limitMinX = this.limitMinX;
            mTextReader.limitMaxY = this.limitMaxY;
            mTextReader.readComplete = false;
            reader.Converter.OnCreate(mTextReader.Entity);
            mTextReader.ReadData(reader);
            int size = reader.ReadBS(ref reader.pointer);
            reader.ReadBytes(ref reader.pointer, size);

            this.limitMinY = mTextReader.limitMinY;
            this.limitMaxX = mTextReader.limitMaxX;
            this.limitMinX = mTextReader.limitMinX;
            this.limitMaxY = mTextReader.limitMaxY;
        }

        internal override void ResolveReferences(DwgReader reader)
        {
            // Flags are applied before the base resolution runs.
            ApplyFlags();
            base.ResolveReferences(reader);
        }
    }

    [Serializable]
    class ViewPortObject : EntityObject
    {
        /// <summary>
        /// Count the extended-data points and scalars received through AddRecord; the running count
        /// decides which viewport property each value sets.
        /// </summary>
        protected int pointCount;
        protected int scalarCount;
        protected ulong legacyClipHandle;
        /// <summary>
        /// Read in ReadEntityFields and used later in ReadData to size the frozen-layer handle
        /// list.
        /// </summary>
        protected int frozenLayerCount;

        /// <summary>
        /// frozenLayerCount must already hold the value from ReadEntityFields when the handle
        /// section is reached. From Version 6 the handles are the frozen layers, the clipping
        /// boundary and three skipped ones; before that one handle goes into legacyClipHandle.
        /// </summary>
        internal override void ReadData(DwgReader reader)
        {
            base.ReadData(reader);
            CADImport.CADViewPort viewport = Entity as CADImport.CADViewPort;

            if (viewport != null)
            {
                byte HCode = 0;
                if ((int)Version >= 6)
                {
                    if (frozenLayerCount != 0)
                        for (int i = 0; i < frozenLayerCount; i++)
                        {
                            viewport.FrozenLayers.Add(reader.ReadHandle(ref reader.pointer, ref HCode, Handle, this));
                        }
                    viewport.ClippingBoundaryHandle = reader.ReadHandle(ref reader.pointer, ref HCode, Handle, this);
                    reader.ReadHandle(ref reader.pointer, ref HCode, Handle, this);
                    reader.ReadHandle(ref reader.pointer, ref HCode, Handle, this);
                    reader.ReadHandle(ref reader.pointer, ref HCode, Handle, this);

                }
                else
                {
                    legacyClipHandle = reader.ReadHandle(ref reader.pointer, ref HCode, Handle, this);
                }
            }
        }

        /// <summary>
        /// Reads the paper-space centre and size. From Version 6 a long run of view fields follows,
        /// and many are read and discarded only to keep the stream in step; the twist angle is
        /// converted to degrees.
        /// </summary>
        internal override void ReadEntityFields(DwgReader reader)
        {
            CADImport.CADViewPort viewport = Entity as CADImport.CADViewPort;
            if (viewport != null)
            {
                viewport.PSpaceCenter = reader.Read3D(ref reader.pointer);
                viewport.PSpaceWidth = reader.ReadBD(ref reader.pointer);
                viewport.PSpaceHeight = reader.ReadBD(ref reader.pointer);
                if ((int)Version >= 6)
                {
                    viewport.ViewTarget = reader.Read3D(ref reader.pointer);
                    viewport.ViewDirection = reader.Read3D(ref reader.pointer);
                    viewport.ViewTwistAngle = (float)(reader.ReadBD(ref reader.pointer) * 180 / Math.PI);
                    viewport.MSpaceHeight = reader.ReadBD(ref reader.pointer);
                    reader.ReadBD(ref reader.pointer);
                    viewport.FrontClipPlane = (float)reader.ReadBD(ref reader.pointer);
                    viewport.BackClipPlane = (float)reader.ReadBD(ref reader.pointer);
                    reader.ReadBD(ref reader.pointer);
                    viewport.MSpaceCenter = reader.Read2RD(ref reader.pointer);
                    reader.Read2RD(ref reader.pointer);
                    reader.Read2RD(ref reader.pointer);
                    reader.Read2RD(ref reader.pointer);
                    reader.ReadBS(ref reader.pointer);
                    if ((int)Version >= 8)
                        reader.ReadBS(ref reader.pointer);
                    frozenLayerCount = reader.ReadBL(ref reader.pointer);
                    viewport.Flags = reader.ReadBL(ref reader.pointer);
                    reader.ReadText(this, ref reader.pointer);
                    reader.ReadRC(ref reader.pointer);
                    reader.ReadBB(ref reader.pointer);
                    reader.Read3D(ref reader.pointer);
                    reader.Read3D(ref reader.pointer);
                    reader.Read3D(ref reader.pointer);
                    reader.ReadBD(ref reader.pointer);
                    reader.ReadBS(ref reader.pointer);
                    if ((int)Version >= 7)
                    {
                        reader.ReadBB(ref reader.pointer);
                    }
                }
            }
        }

        /// <summary>
        /// The nth scalar sets: 1 twist angle in degrees, 2 model-space height, 3 and 4 the X and Y
        /// centre parts; any later ones are ignored. For example, a third value of 12.5 adds the
        /// point (12.5, 0, 0).
        /// </summary>
        internal void AddScalarValue(double r_d, CADImport.CADViewPort r_v)
        {
            double _d = r_d;
            scalarCount++;

            switch (scalarCount)
            {
                case 1:
                    r_v.ViewTwistAngle = (float)(_d * 180 / Math.PI);
                    break;
                case 2:
                    r_v.MSpaceHeight = (float)_d;
                    break;
                case 3:
                    r_v.AddCenterComponent(new CADImport.DPoint(_d, 0, 0));
                    break;
                case 4:
                    r_v.AddCenterComponent(new CADImport.DPoint(0, _d, 0));
                    break;
          }
        }

        /// <summary>
        /// The first point received becomes the view target and the second the view direction; any
        /// later ones are ignored.
        /// </summary>
        private void AddPointValue(CADImport.DPoint r_p, CADImport.CADViewPort r_v)
        {
            pointCount++;

            switch (pointCount)
            {
                case 1:
                    r_v.ViewTarget = r_p;
                    break;
                case 2:
                    r_v.ViewDirection = r_p;
                    break;
            }
        }

        /// <summary>
        /// Unboxing needs the data to be exactly a ulong, DPoint or double for codes 1003, 1010 and
        /// 1040, or it throws InvalidCastException. Every code, handled or not, is then passed to
        /// base.
        /// </summary>
        protected override void AddRecord(int code, object data, ref int cVal)
        {
            switch (code)
            {
                case 1003:
                    ((CADImport.CADViewPort)Entity).FrozenLayers.Add((ulong)data);
                    break;
                case 1010:
                    AddPointValue((CADImport.DPoint)data, (CADImport.CADViewPort)Entity);
                    break;
                case 1040:
                    AddScalarValue((double)data, (CADImport.CADViewPort)Entity);
                    break;
            }
            base.AddRecord(code, data, ref cVal);
        }

        /// <summary>
        /// A boundary is attached only when the handle resolves to an entity; base resolution runs
        /// afterwards in either case.
        /// </summary>
        internal override void ResolveReferences(DwgReader reader)
        {
            CADEntity clippingBoundary = reader.ObjByHandle<CADEntity>(((CADViewPort)Entity).ClippingBoundaryHandle);
            if (clippingBoundary != null)
                ((CADViewPort)Entity).SetBoundary(clippingBoundary);
            base.ResolveReferences(reader);
        }
    }
}
