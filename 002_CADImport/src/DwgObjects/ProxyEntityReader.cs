/*
 * Decodes the binary graphics stream stored in a DWG proxy entity into ordinary CAD entities that
 * the proxy holds, and later gives those sub-entities their layer, linetype, scale and colour.
 * ReadData walks the stream as a sequence of typed blocks. It does so with a bit-position pointer
 * shared with the ReadBytes-based readers. Geometry blocks become lines, polylines, polygons and
 * texts through AddEntityToProxy, while attribute blocks change a running SubEntityProps and a
 * stack of transformation matrices. LoadProxySubEntities must run after the converter's layer and
 * linetype tables are filled, because it turns the stored indices into real table entries. The
 * static tables map DWG type IDs to reader and entity types.
 */
namespace DwgObjects {
    using System;
    using System.Collections;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Collections.Generic;
    using CADImport;
    using App.Registration;
    using FaceModule = CADImport.FaceModule;

    /// <summary>
    /// Class with static methods to handle DWG data.
    /// </summary>
    abstract class ProxyEntityReader {
        /// <summary>
        /// Array of DWG object types in the order of their IDs
        /// </summary>
        public static readonly Type[] objects;

        /// <summary>
        /// Array of DWG entity types in the order of their IDs
        /// </summary>
        public static readonly Type[] entities;

        internal const int ProxyDataVersion = 6;

        internal const string AppIdTableName = "APPID";

        /// <summary>
        /// Class constructor. Initializes static data.
        /// </summary>
        static ProxyEntityReader() {
            // Each index is a DWG type ID, and objects[i] and entities[i] describe the same ID, so
            // both arrays must keep the same length and order. For example, ID 7 pairs
            // InsertObject with CADInsert, and IDs 10 to 14 all produce CADVertex. A null entry
            // marks an ID with no reader.
            objects = new Type[]{
                null,
                typeof(TextObject),
                typeof(AttributeDefinitionObject),
                typeof(AttributeObject),
                typeof(BlockRecordObject),
                null,
                null,
                typeof(InsertObject),
                typeof(MInsertReader),
                null,
                typeof(WidthVertexObject),
                typeof(VertexObject),
                typeof(VertexObject),
                typeof(VertexObject),
                typeof(PolyFaceVertexObject),
                typeof(PolyLineObject),
                typeof(PolyLineFlagsObject),
                typeof(ArcObject),
                typeof(CircleObject),
                typeof(LineObject),
                typeof(OrdinateDimensionReader),
                typeof(RotatedDimensionReader),
                typeof(AlignedDimensionReader),
                typeof(Angular3PtDimensionReader),
                typeof(Angular2LineDimensionReader),
                typeof(RadialDimensionReader),
                typeof(DiameterDimensionReader),
                typeof(PointReader2),
                typeof(Face3DReader),
                typeof(PolygonMeshReader),
                typeof(PolyLineReader2),
                typeof(SolidReader2),
                typeof(SolidSubtypeReader),
                typeof(ShapeObject),
                typeof(ViewPortObject),
                typeof(EllipseReader),
                typeof(SplineReader),
                typeof(AcisCurveReader),
                typeof(AcisBodyReader),
                typeof(AcisFaceReader),
                typeof(RayObject),
                typeof(XLineObject),
                typeof(TextItemListReader),
                typeof(ExtendedTextItemListReader),
                typeof(MTextReader),
                typeof(LeaderReader),
                typeof(ToleranceObject),
                typeof(MLineObject),
                null,
                typeof(BlockObject),
                null,
                typeof(LayerObject),
                null,
                typeof(StyleObjectReader),
                typeof(ImageReader),
                typeof(ImageDefReader),
                typeof(LineTypeControlObject),
                typeof(LineTypeObject),
                typeof(SortEntsTableObject),
                null,
                null,
                null,
                null,
                null,
                null,
                typeof(VPortObjectReader),
                null,
                typeof(AppIdTableObject),
                null,
                typeof(DimensionStyleObject),
                null,
                null,
                null,
                typeof(MLineStyleObject),
                typeof(OleFrameObject),
                null,
                null,
                typeof(LWPolyLineObject),
                typeof(HatchObjectReader),
                typeof(ItemListObjectReader),
                null,
                null,
                typeof(LayoutObject),
                typeof(ProxyObject),
                typeof(AcadTableObject),
                typeof(WipeoutReader),
                typeof(WipeoutVariablesObject),
                typeof(MPolygonObjectReader),
                typeof(ArcLengthDimensionReader),
                typeof(RadialLargeDimensionReader),
                typeof(HelixReader),
                typeof(TransformedPointListReader),
                typeof(TextValueObjectReader),
                typeof(ObjectContextDataReader),
                typeof(AcisSurfaceReader),
                typeof(MeshObject),
                typeof(ColorTableObject)};
            // Entity types follow the same ID order as objects above. Several reader types share
            // one entity type: the seven dimension readers at IDs 20 to 26 all create
            // CADDimension.
            entities = new Type[] {
                null,
                typeof(CADText),
                typeof(CADAttrib),
                typeof(CADAttdef),
                typeof(CADBlockRecord),
                null,
                null,
                typeof(CADInsert),
                typeof(CADMInsert),
                null,
                typeof(CADVertex),
                typeof(CADVertex),
                typeof(CADVertex),
                typeof(CADVertex),
                typeof(CADVertex),
                typeof(DwgPolyLineEntity),
                typeof(DwgPolyLineEntity),
                typeof(CADArc),
                typeof(CADCircle),
                typeof(CADLine),
                typeof(CADDimension),
                typeof(CADDimension),
                typeof(CADDimension),
                typeof(CADDimension),
                typeof(CADDimension),
                typeof(CADDimension),
                typeof(CADDimension),
                typeof(CADPoint),
                typeof(CAD3dFace),
                typeof(DwgPolyLineEntity),
                typeof(DwgPolyLineEntity),
                typeof(CADSolid),
                typeof(CADTrace),
                typeof(CADShape),
                typeof(CADViewPort),
                typeof(CADEllipse),
                typeof(CADSpline),
                typeof(CADRegion),
                typeof(CAD3DSolid),
                typeof(CADBody),
                typeof(CADRay),
                typeof(CADXLine),
                typeof(EntityRecord),
                typeof(EntityRecord),
                typeof(CADMText),
                typeof(CADLeader),
                typeof(CADTolerance),
                typeof(CADMLine),
                null,
                typeof(CADBlock),
                null,
                typeof(CADLayer),
                null,
                typeof(CADStyle),
                typeof(CADImageEnt),
                typeof(CADImageDef),
                typeof(CADSeqend),
                typeof(CADLineType),
                typeof(CADSortEntsTable),
                null,
                null,
                null,
                null,
                null,
                null,
                typeof(CADVPort),
                null,
                typeof(CADPenTableItem),
                null,
                typeof(CADDimensionStyle),
                null,
                null,
                null,
                typeof(CADMLineStyle),
                typeof(CADOLE2Frame),
                null,
                null,
                typeof(CADLWPolyLine),
                typeof(CADHatch),
                typeof(HandledObject),
                null,
                null,
                typeof(CADLayout),
                typeof(CADProxy),
                typeof(CADAcadTable),
                typeof(CADWipeout),
                typeof(CADSeqend),
                typeof(CADMPolygon),
                typeof(CADDimensionArc),
                typeof(CADDimensionRadialLarge),
                typeof(CADHelix),
                typeof(TransformedPointListData),
                typeof(TextValueData),
                typeof(SecondaryEntityRecord),
                typeof(CADSurface),
                typeof(CADMesh),
                typeof(ColorTableItem)};
        }

        /// <summary>
        /// Gives the caller a separate copy, so that later changes to the running properties do not
        /// reach an entry already stored in a proxy.
        /// </summary>
        private static SubEntityProps CloneProps( SubEntityProps props ) {
            return props.Clone() as SubEntityProps;
        }

        /// <summary>
        /// Reads three consecutive 64-bit doubles as X, Y and Z. This advances bitPosition by 192
        /// bits.
        /// </summary>
        public static DPoint Read3RD( MemoryStream mStream, ref long bitPosition ) {
            return new DPoint( 
                ReadDouble( mStream, ref bitPosition ),
                ReadDouble( mStream, ref bitPosition ),
                ReadDouble( mStream, ref bitPosition ) );
        }

        /// <summary>
        /// Only the top of the stack is applied. Each pushed matrix is already multiplied by its
        /// parent in ReadData, so the top holds the whole nested transform. A null or empty stack
        /// returns the point unchanged.
        /// </summary>
        public static DPoint GetTransformPoint( DPoint point, ArrayList transforms ) {
            if ( transforms == null || transforms.Count < 1 ) {
                return point;
            }
            return ( (CADIterate)transforms[ transforms.Count - 1 ] ).matrix.PtXMat( point );
        }

        /// <summary>
        /// Builds a single-boundary 2D polygon from the polyline's vertices, dropping Z, and copies
        /// layer and colour from the polyline. Vertices with bit 128 set in vertexFlags are left
        /// out of the boundary.
        /// </summary>
        private static CADPolyPolygon CreateFilledPolygon( CADPolyLine poly ) {
            CADPolyPolygon polygon = new CADPolyPolygon();
            polygon.Layer = poly.Layer;
            polygon.Color = poly.Color;
            polygon.Boundaries.Add( new CADCollection<CAD2DPoint>() );
            for ( int index = 0; index < poly.Count; index++ ) {
                CADVertex vertex = poly.Vertexes[ index ] as CADVertex;
                if ( ( vertex.vertexFlags & 128 ) == 0 ) {
                    polygon.Boundaries[ 0 ].Add( new CAD2DPoint( vertex.Point ) );
                }
            }
            return polygon;
        }

        /// <summary>
        /// When filling is on, the filled polygon is added before the outline. Each call consumes a
        /// clone of the running properties, so both entities get the same attributes in
        /// SubEntitiesProps.
        /// </summary>
        public static void AddFilledPolyToProxy( CADProxy proxy, CADPolyLine poly, ref SubEntityProps subProxyProps, CADConverter conv, bool filling ) {
            if ( filling ) {
                AddEntityToProxy( proxy, CreateFilledPolygon( poly ), ref subProxyProps, conv );
            }
            AddEntityToProxy( proxy, poly, ref subProxyProps, conv );
        }

        /// <summary>
        /// Unlike AddEntityToProxy, this puts the entity at the front of the proxy's entity list,
        /// while its properties are still appended to SubEntitiesProps.
        /// </summary>
        public static void InsertEntityInProxy( CADProxy proxy, CADEntity ent, ref SubEntityProps subProxyProps, CADConverter conv ) {
            // The converter is notified before the entity is stored.
            conv.OnCreate( ent );
            proxy.Entities.Insert( 0, ent );
            proxy.SubEntitiesProps.Add( subProxyProps );
            // The stored object is kept as it is, and the caller's reference is swapped for a
            // fresh clone. Later colour, layer or linetype blocks then change only the properties
            // of entities read after this one.
            subProxyProps = CloneProps( subProxyProps );
        }

        /// <summary>
        /// SubEntitiesProps is filled in step with the entity list. LoadProxySubEntities pairs
        /// Entities[j] with SubEntitiesProps[j], so every entity added here needs exactly one
        /// properties entry.
        /// </summary>
        public static void AddEntityToProxy( CADProxy proxy, CADEntity ent, ref SubEntityProps subProxyProps, CADConverter conv ) {
            conv.OnCreate( ent );
            proxy.AddEntity( ent );
            proxy.SubEntitiesProps.Add( subProxyProps );
            subProxyProps = CloneProps( subProxyProps );
        }

        /// <summary>
        /// Reads a 32-bit point count followed by that many 3D points, each passed through the
        /// current transform. Exactly two points produce a CADLine; any other count, including
        /// zero, produces a CADPolyLine whose Closed flag comes from the caller.
        /// </summary>
        private static void ReadPolyline( CADProxy proxy, MemoryStream mStream, ref long pointer, ArrayList transforms, ref SubEntityProps subProps, CADConverter conv, bool closed ) {
            long pointCount = ReadInt32( mStream, ref pointer );
            if ( pointCount == 2 ) {
                CADLine line = new CADLine();
                line.Point = GetTransformPoint( Read3RD( mStream, ref pointer ), transforms );
                line.Point1 = GetTransformPoint( Read3RD( mStream, ref pointer ), transforms );
                AddEntityToProxy( proxy, line, ref subProps, conv );
            }
            else {
                CADPolyLine polyLine = new CADPolyLine();
                for ( int index = 0; index < pointCount; index++ ) {
                    CADVertex vertex = new CADVertex();
                    vertex.Point = GetTransformPoint( Read3RD( mStream, ref pointer ), transforms );
                    polyLine.AddEntity( vertex );
                }
                polyLine.Closed = closed;
                AddEntityToProxy( proxy, polyLine, ref subProps, conv );
            }
        }

        /// <summary>
        /// Scales a length, such as text height, by the yScale of the top transform. Without
        /// transforms the value is returned as it is.
        /// </summary>
        private static double ScaleByTransform( double value, ArrayList transforms ) {
            if ( transforms == null || transforms.Count < 1 ) {
                return value;
            }
            return value * ( (CADIterate)transforms[ transforms.Count - 1 ] ).yScale;
        }

        /// <summary>
        /// Loads all sub entities of the proxy objects.
        /// </summary>
        /// <param name="conv">A CADConverter object</param>
        /// <param name="proxies">A collection of proxy entities.</param>
        public static void LoadProxySubEntities( CADConverter conv, CADEntityCollection proxies ) {
            // An empty collection returns before any converter section is prepared.
            if ( proxies.Count <= 0 )
                return;

            // Layer "0" is kept apart from this list because proxy layer indices treat 0 as layer
            // "0" and count the other layers from 1.
            CADEntityCollection layers=new CADEntityCollection();
            CADEntityCollection lTypes=new CADEntityCollection();

            // Prepare is called on each section before its count is taken and its items are
            // indexed.
            conv.GetSection(FaceModule.ConvSection.Layers).Prepare();
            CADLayer layer0=null;
            int count=conv.GetCounts(FaceModule.ConvSection.Layers);
            for(int i=0;i<count;i++) {
                if(((CADLayer)conv.Layers[i]).Name!="0") {
                    layers.Add(conv.Layers[i]);
                }
                else {
                    layer0=(CADLayer)conv.Layers[i];
                }
            }
            // BYBLOCK and BYLAYER, compared case-insensitively, are left out, so lTypes holds only
            // the named linetypes that LTypeIndex counts over.
            conv.GetSection(FaceModule.ConvSection.LTypes).Prepare();
            count=conv.GetCounts(FaceModule.ConvSection.LTypes);
            for(int i=0;i<count;i++) {
                CADLineType ltpe=(CADLineType)conv.LTypes[i];
                string n=ltpe.LineTypeName.ToUpper();
                if(n!="BYBLOCK" && n!="BYLAYER") {
                    lTypes.Add(ltpe);
                }
            }

            int countProxy=proxies.Count;
            for(int i=0;i<countProxy;i++) {
                CADProxy proxy=(CADProxy)proxies[i];
                // A proxy without a linetype gets the default one, because sub-entities with no
                // usable linetype index copy proxy.LType below.
                if(proxy.LType==null) {
                    proxy.LType=conv.LTypeByName(CADConst.DefaultLTypeName);
                }
                // count is reused here for the number of sub-entities in this proxy.
                count=proxy.Count;
                for(int j=0;j<count;j++) {
                    CADPlotEntity ent=(CADPlotEntity)proxy.Entities[j];
                    SubEntityProps subProps=(SubEntityProps)proxy.SubEntitiesProps[j];
                    // LayerIndex is 1-based into the filtered list. For example, 3 selects
                    // layers[2], 0 selects layer "0", and a negative or out-of-range value falls
                    // back to the proxy's own layer.
                    if(subProps.LayerIndex>0 && subProps.LayerIndex<=layers.Count) {
                        ent.Layer=(CADLayer)layers[subProps.LayerIndex-1];
                    }
                    else if(subProps.LayerIndex==0) {
                        ent.Layer=layer0;
                    }
                    else {
                        ent.Layer=proxy.Layer;
                    }

                    // LTypeIndex is 0-based into lTypes. Values from 0 to lTypes.Count - 1 are
                    // used; anything else copies the proxy's linetype.
                    if(subProps.LTypeIndex>-1 && subProps.LTypeIndex<lTypes.Count) {
                        ent.SetLType((CADLineType)lTypes[subProps.LTypeIndex]);
                    }
                    else {
                        ent.LineType=proxy.LType;
                    }

                    // A scale of exactly 0 means none was read from the stream, so the proxy's
                    // scale is used instead.
                    if(subProps.LtScale==0.0) {
                        ent.LineTypeScale=proxy.LineTypeScale;
                    }
                    else {
                        ent.LineTypeScale=(float)subProps.LtScale;
                    }

                    // A ColorID of 0 or less takes the proxy's colour; a positive ID is converted
                    // through CADConverter.IntToColor.
                    if(subProps.ColorID<=0) {
                        ent.Color=proxy.Color;
                    }
                    else {
                        ent.Color=CADConverter.IntToColor(subProps.ColorID);
                    }
                    ent.Visibility=proxy.Visibility;
                    // Sub-entities are loaded before the proxy that contains them.
                    conv.Loads(ent);
                }
                conv.Loads(proxy);
            }
            
            layers.Clear();
            lTypes.Clear();
        }

        /// <summary>
        /// Reads data from a memory stream into a proxy object.
        /// </summary>
        /// <param name="proxy">Proxy object.</param>
        /// <param name="mStream">Memory stream to read.</param>
        /// <param name="pointer">Global position on the stream.</param>
        /// <param name="conv">A CADConverter object.</param>
        public static void ReadData( CADProxy proxy, MemoryStream mStream, ref long pointer, CADConverter conv ) {
            // The first int32 is the total data size; it is read only to move the pointer. pointer
            // counts bits, not bytes.
            ReadInt32( mStream, ref pointer );//data size in byte
            long count = ReadInt32( mStream, ref pointer );//number of graphic blocks
            // subEntityProps is the running attribute state. Attribute blocks change it, and each
            // added entity takes a copy. dMatrices is the transform stack, created lazily by the
            // first push block.
            SubEntityProps subEntityProps = new SubEntityProps();
            ArrayList dMatrices = null;
            bool isAbort = false;
            bool filling = false;

            // isAbort is set only by a failed full circle in block type 2, and it stops the loop
            // before the next block.
            for ( int blockIndex = 0; blockIndex < count; blockIndex++ ) {
                if ( isAbort ) {
                    break;
                }
                // blockSize counts the block's whole length in bytes, including its 8-byte size
                // and type header. So subPointer2 is the bit position where the next block starts.
                // For example, blockSize 40 gives a payload of 32 bytes, and subPointer2 is
                // pointer + 256.
                long blockSize = ReadInt32( mStream, ref pointer );
                long blockType = ReadInt32( mStream, ref pointer );
                long subPointer2 = pointer + ( ( blockSize - 8 ) << 3 );
                // Handled cases end with continue and skip the generic advance at the bottom. They
                // must either read exactly their payload or jump to subPointer2. Unknown block
                // types fall through to that advance and are skipped whole.
                switch ( blockType ) {
                    // circle by center and radius
                    case 2: {
                        // Only the centre is transformed; the generated arc points are not passed
                        // through the stack.
                        CADPolyLine circleLine = new CADPolyLine();
                        DPoint center = GetTransformPoint( Read3RD( mStream, ref pointer ), dMatrices );
                        double radius = ReadDouble( mStream, ref pointer );
                        DPoint normal = Read3RD( mStream, ref pointer );
                        DPoint axis;
                        // The in-plane axis comes from crossing the normal with the Y axis, and
                        // with the X axis when normal.X > 1 or normal.Y == 1.
                        if ( normal.X <= 1.0 && normal.Y != 1.0 ) {
                            axis = CADExtrusion.Ort( CADExtrusion.Vector( normal, new DPoint( 0, 1, 0 ) ) );
                        }
                        else {
                            axis = CADExtrusion.Ort( CADExtrusion.Vector( normal, new DPoint( 1, 0, 0 ) ) );
                        }
                        // With 47 segments the circle gets 48 vertices at steps of 2π/47 (about
                        // 0.1337 rad), and the last vertex comes back to the first. If
                        // AddArcPoints fails, the whole stream stops being read.
                        if ( AddArcPoints( circleLine, radius, 2 * Math.PI, center, normal, axis, 47 ) ) {
                            AddEntityToProxy( proxy, circleLine, ref subEntityProps, conv );
                        }
                        else {
                            isAbort = true;
                            continue;
                        }
                        continue;
                    }

                    // circle through three points
                    case 3: {
                        // The circle is computed from the raw points, and then every generated
                        // vertex is transformed. If the points give no solution the block is
                        // dropped, but reading continues.
                        CADPolyLine circleLine = new CADPolyLine();
                        DPoint firstPoint = Read3RD( mStream, ref pointer );
                        DPoint secondPoint = Read3RD( mStream, ref pointer );
                        DPoint thirdPoint = Read3RD( mStream, ref pointer );
                        if ( AddArcThroughPoints( circleLine, firstPoint, secondPoint, thirdPoint, 47, true ) ) {
                            foreach ( CADVertex vertex in circleLine.Vertexes ) {
                                vertex.Point = GetTransformPoint( vertex.Point, dMatrices );
                            }
                            AddEntityToProxy( proxy, circleLine, ref subEntityProps, conv );
                        }
                        continue;
                    }

                    // arc by center, radius, start vector, normal and sweep angle
                    case 4: {
                        // The normal is normalised as it is read. The start vector and normal are
                        // passed to AddArcPoints as its direction and axis arguments.
                        CADPolyLine arcLine = new CADPolyLine();
                        DPoint center = Read3RD( mStream, ref pointer );
                        double radius = ReadDouble( mStream, ref pointer );
                        DPoint startVector = Read3RD( mStream, ref pointer );
                        DPoint normal = CADExtrusion.Ort( Read3RD( mStream, ref pointer ) );
                        double sweepAngle = ReadDouble( mStream, ref pointer );
                        // A trailing 32-bit value closes this block; it is consumed and not used.
                        ReadInt32( mStream, ref pointer );
                        if ( AddArcPoints( arcLine, radius, sweepAngle, center, startVector, normal, 47 ) ) {
                            foreach ( CADVertex vertex in arcLine.Vertexes ) {
                                vertex.Point = GetTransformPoint( vertex.Point, dMatrices );
                            }
                            AddEntityToProxy( proxy, arcLine, ref subEntityProps, conv );
                        }
                        continue;
                    }

                    // arc through three points
                    case 5: {
                        // Like block type 3, except the sweep runs only from the start point to
                        // the end point. A trailing 32-bit value is consumed and not used.
                        CADPolyLine arcLine = new CADPolyLine();
                        DPoint firstPoint = Read3RD( mStream, ref pointer );
                        DPoint secondPoint = Read3RD( mStream, ref pointer );
                        DPoint thirdPoint = Read3RD( mStream, ref pointer );
                        ReadInt32( mStream, ref pointer );
                        if ( AddArcThroughPoints( arcLine, firstPoint, secondPoint, thirdPoint, 47, false ) ) {
                            foreach ( CADVertex vertex in arcLine.Vertexes ) {
                                vertex.Point = GetTransformPoint( vertex.Point, dMatrices );
                            }
                            AddEntityToProxy( proxy, arcLine, ref subEntityProps, conv );
                        }
                        continue;
                    }

                    // polyline
                    case 6: {
                        ReadPolyline( proxy, mStream, ref pointer, dMatrices, ref subEntityProps, conv, false );
                        continue;
                    }

                    // polygon
                    case 7: {
                        // The fill mode set by block type 20 decides the result. When on, the
                        // points become one boundary of a filled polygon with Z dropped after
                        // transform. When off, the same data is read as a closed polyline.
                        if ( filling ) {
                            CADPolyPolygon polygon = new CADPolyPolygon();
                            polygon.Boundaries.Add( new CADCollection<CAD2DPoint>() );
                            long pointCount = ReadInt32( mStream, ref pointer );
                            for ( int i = 0; i < pointCount; i++ ) {
                                CAD2DPoint boundaryPoint = new CAD2DPoint();
                                DPoint point = GetTransformPoint( Read3RD( mStream, ref pointer ), dMatrices );
                                boundaryPoint.X = point.X;
                                boundaryPoint.Y = point.Y;
                                polygon.Boundaries[ 0 ].Add( boundaryPoint );
                            }
                            AddEntityToProxy( proxy, polygon, ref subEntityProps, conv );
                            continue;
                        }
                        ReadPolyline( proxy, mStream, ref pointer, dMatrices, ref subEntityProps, conv, true );
                        continue;
                    }

                    // mesh
                    case 8: {
                        // Reads meshM rows of meshN transformed points in row order, so meshM ×
                        // meshN vertices. The pointer then jumps to the block end, skipping any
                        // bytes the loops did not read.
                        CADPolyLine meshLine = new CADPolyLine();
                        int meshM = ReadInt32( mStream, ref pointer );
                        int meshN = ReadInt32( mStream, ref pointer );
                        for ( int row = 0; row < meshM; row++ ) {
                            for ( int column = 0; column < meshN; column++ ) {
                                CADVertex vertex = new CADVertex();
                                vertex.Point = GetTransformPoint( Read3RD( mStream, ref pointer ), dMatrices );
                                meshLine.AddEntity( vertex );
                            }
                        }
                        meshLine.MeshM = meshM;
                        meshLine.MeshN = meshN;
                        AddFilledPolyToProxy( proxy, meshLine, ref subEntityProps, conv, filling );
                        pointer = subPointer2;
                        continue;
                    }

                    // shell
                    case 9: {
                        // Reads the vertex list, then a flat int32 list of faces. Each face is a
                        // size followed by that many 0-based vertex indices.
                        CADPolyLine shellLine = new CADPolyLine();
                        shellLine.Flags = 64;
                        long vertexCount = ReadInt32( mStream, ref pointer );
                        for ( int vertexIndex = 0; vertexIndex < vertexCount; vertexIndex++ ) {
                            CADVertex vertex = new CADVertex();
                            vertex.Point = GetTransformPoint( Read3RD( mStream, ref pointer ), dMatrices );
                            shellLine.AddEntity( vertex );
                        }
                        shellLine.MeshM = (int)vertexCount;
                        shellLine.MeshN = 1;
                        long faceEntryCount = ReadInt32( mStream, ref pointer );
                        ArrayList list = new ArrayList();
                        for ( int entryIndex = 0; entryIndex < faceEntryCount; entryIndex++ ) {
                            list.Add( ReadInt32( mStream, ref pointer ) );
                        }
                        // Each face becomes a flagged vertex with 1-based indices. For example,
                        // the list [3,0,1,2,4,0,2,3,5] gives a face with indices 1,2,3, then a
                        // face with 1,3,4,6. A size above 4 stops face reading there. A negative
                        // size adds a face with no indices and skips |size| entries.
                        for ( int entryIndex = 0; entryIndex < faceEntryCount; ) {
                            int faceSize = Convert.ToInt32( list[ entryIndex ] );
                            if ( faceSize > 4 ) {
                                break;
                            }
                            CADVertex faceVertex = new CADVertex();
                            faceVertex.Flags = 128;
                            for ( int corner = 1; corner <= faceSize; corner++ ) {
                                switch ( corner ) {
                                    case 1: {
                                        faceVertex.PolyFaceVertexIndex1 = Convert.ToInt32( list[ entryIndex + corner ] ) + 1;
                                        break;
                                    }
                                    case 2: {
                                        faceVertex.PolyFaceVertexIndex2 = Convert.ToInt32( list[ entryIndex + corner ] ) + 1;
                                        break;
                                    }
                                    case 3: {
                                        faceVertex.PolyFaceVertexIndex3 = Convert.ToInt32( list[ entryIndex + corner ] ) + 1;
                                        break;
                                    }
                                    case 4: {
                                        faceVertex.PolyFaceVertexIndex4 = Convert.ToInt32( list[ entryIndex + corner ] ) + 1;
                                        break;
                                    }
                                }
                            }
                            // Moves past the size entry and its index entries to the next face's
                            // size.
                            entryIndex += Math.Abs( faceSize ) + 1;
                            shellLine.AddEntity( faceVertex );
                        }
                        // Filling is applied only when the polyline's Count equals its meshMCount.
                        AddFilledPolyToProxy( proxy, shellLine, ref subEntityProps, conv, filling && shellLine.Count == shellLine.meshMCount );
                        pointer = subPointer2;
                        continue;
                    }

                    // text
                    case 11: {
                        // The text is read as single bytes up to a zero terminator. The bytes are
                        // decoded with the drawing's code page from HeadStruct.
                        CADText cADText = new CADText();
                        cADText.Point = GetTransformPoint( Read3RD( mStream, ref pointer ), dMatrices );
                        cADText.Extrusion = Read3RD( mStream, ref pointer );
                        cADText.Rotation = (float)(DPoint.GetAngle( DPoint.Empty, Read3RD( mStream, ref pointer ) ));
                        string text = string.Empty;
                        int readCount = 0;
                        List<byte> byteList = new List<byte>();
                        while (true) {
                            int textChar = ReadRawByte(mStream, ref pointer);
                            readCount++;
                            if (textChar == 0) {
                                break;
                            }
                            byteList.Add((byte)textChar);
                        }
                        text = new string(Encoding.GetEncoding(conv.HeadStruct.CodePage).GetChars(byteList.ToArray()));
                        // The string, terminator included, is padded to a multiple of 4 bytes. For
                        // example, "AB" plus the zero byte is 3 bytes, so 1 more byte (8 bits) is
                        // skipped.
                        if ( readCount % 4 != 0 ) {
                            pointer += ( 4- (readCount % 4)) * 8;
                        }
                        // The stored length may cut the decoded text shorter. A value of -1, or
                        // one longer than the text, keeps the whole string.
                        long length = ReadInt32(mStream, ref pointer);
                        if (length == -1 || length > text.Length)
                        {
                            length = text.Length;
                        }
                        cADText.Text = text.Substring(0, (int)length);

                        ReadInt32( mStream, ref pointer );
                        cADText.Height = ScaleByTransform( ReadDouble( mStream, ref pointer ), dMatrices );
                        cADText.WidthScale = (float)ReadDouble( mStream, ref pointer );
                        // The oblique angle is stored in radians and converted to degrees by
                        // multiplying by 180/π.
                        cADText.ObliqueAngle = (float)(ReadDouble( mStream, ref pointer ) * 57.29577951308232);
                        // The final rotation is the angle of this direction vector added to the
                        // angle taken from the first vector of the block.
                        cADText.Rotation = (float)(DPoint.GetAngle( DPoint.Empty, Read3RD( mStream, ref pointer ) ) + cADText.Rotation);
                        ReadInt32( mStream, ref pointer );
                        text = string.Empty;
                        // The font override name is read byte by byte, each byte taken directly as
                        // a char without the code page.
                        while (true) {
                            int textChar = ReadRawByte(mStream, ref pointer);
                            if (textChar == 0) {
                                break;
                            }
                            text += ((char)textChar).ToString();
                        }
                        cADText.FontOverride = text;
                        cADText.SyncInsertPoint();
                        // Jumps to the block end in case the stored fields are shorter or longer
                        // than what was read.
                        pointer = subPointer2;

                        AddEntityToProxy( proxy, cADText, ref subEntityProps, conv );
                        continue;
                    }

                    // color
                    case 14: {
                        // Attribute blocks such as this one only change the running properties.
                        // They take effect on entities added after them, not on those already
                        // stored.
                        subEntityProps.ColorID = ReadInt32( mStream, ref pointer );
                        continue;
                    }

                    // layer index
                    case 16: {
                        subEntityProps.LayerIndex = ReadInt32( mStream, ref pointer );
                        continue;
                    }

                    // linetype index
                    case 18: {
                        subEntityProps.LTypeIndex = ReadInt32( mStream, ref pointer );
                        continue;
                    }

                    // marker
                    case 19: {
                        subEntityProps.Marker = ReadInt32( mStream, ref pointer );
                        continue;
                    }

                    // fill mode
                    case 20: {
                        // Only the value 1 turns filling on; any other value turns it off. The
                        // setting lasts until the next fill-mode block.
                        filling = ReadInt32( mStream, ref pointer ) == 1;
                        continue;
                    }

                    // true color
                    case 22: {
                        // Only the first byte of the true-colour record is kept as ColorID. Two
                        // more bytes are read and dropped, and then 8 further bits are skipped,
                        // for 4 bytes in all.
                        subEntityProps.ColorID = (int)ReadRawByte(mStream, ref pointer);
                        ReadRawByte(mStream, ref pointer);
                        ReadRawByte(mStream, ref pointer);
                        pointer+=8;
                        continue;
                    }

                    // lineweight
                    case 23: {
                        subEntityProps.LWeight = ReadInt32( mStream, ref pointer );
                        continue;
                    }

                    // linetype scale
                    case 24: {
                        subEntityProps.LtScale = ReadDouble( mStream, ref pointer );
                        continue;
                    }

                    // proxy type and plot style index
                    case 26: {
                        subEntityProps.ProxyType = ReadInt32( mStream, ref pointer );
                        subEntityProps.PlotStyleIndex = ReadInt32( mStream, ref pointer );
                        continue;
                    }

                    // push transformation
                    case 29: {
                        // Reads 12 doubles in column order into a 4-row by 3-column layout, then
                        // skips a further 32 bytes that are not read.
                        if ( dMatrices == null ) {
                            dMatrices = new ArrayList();
                        }
                        CADIterate iterate = new CADIterate();
                        for ( int column = 0; column < 3; column++ ) {
                            for ( int row = 0; row < 4; row++ ) {
                                iterate.matrix[ row, column ] = ReadDouble( mStream, ref pointer );
                            }
                        }
                        // Multiplying by the current top stores the nested result, so
                        // GetTransformPoint needs only the last entry.
                        if ( dMatrices.Count > 0 ) {
                            int lastIndex = dMatrices.Count - 1;
                            iterate.matrix = CADMatrix.MatXMat( iterate.matrix, ( (CADIterate)dMatrices[ lastIndex ] ).matrix );
                        }
                        CADConst.DoScale2D( ref iterate );
                        dMatrices.Add( iterate );
                        pointer += 32 << 3;
                        continue;
                    }

                    // pop transformation
                    case 31: {
                        // Popping an empty or missing stack is ignored, so an unbalanced pop
                        // leaves points untransformed rather than failing.
                        if ( dMatrices != null && dMatrices.Count > 0 ) {
                            int lastIndex = dMatrices.Count - 1;
                            dMatrices.RemoveAt( lastIndex );
                        }
                        continue;
                    }

                    // polyline with normal
                    case 32: {
                        // The polyline is followed by a normal vector, which is read only to move
                        // the pointer.
                        ReadPolyline( proxy, mStream, ref pointer, dMatrices, ref subEntityProps, conv, false );
                        Read3RD( mStream, ref pointer );
                        continue;
                    }

                    // unicode text
                    case 38: {
                        // Same layout as block type 11, but each character is a 16-bit value, and
                        // more fixed fields follow the height and angles.
                        CADText cADText2 = new CADText();
                        cADText2.Point = GetTransformPoint( Read3RD( mStream, ref pointer ), dMatrices );
                        cADText2.Extrusion = Read3RD( mStream, ref pointer );
                        cADText2.Rotation = (float)(DPoint.GetAngle( DPoint.Empty, Read3RD( mStream, ref pointer ) ));
                        string text2 = string.Empty;
                        int readCount = 0;
                        while (true) {
                            int textChar = ReadInt16(mStream, ref pointer);
                            readCount++;
                            if (textChar == 0) {
                                break;
                            }
                            // ReadInt16 is signed, so codes from 0x8000 up arrive negative.
                            // Printable ASCII from 32 to 126 is added as it is. Other positive
                            // codes become a \U+XXXX escape; for example, 0x00E9 becomes
                            // "\U+00E9".
                            if (textChar < 0) {
                                if (IsValidChar(textChar)) {
                                    text2 += ((char)textChar).ToString();
                                }
                                else {
                                    text2 += "?";
                                }
                            }
                            else if (textChar > 31 && textChar < 127) {
                                text2 += ((char)textChar).ToString();
                            }
                            else {
                                text2 += "\\U+" + string.Format( "{0:X2}", textChar >> 8 ) + string.Format( "{0:X2}", textChar & 0xFF );
                            }
                        }
                        cADText2.Text = text2.Substring( 0, text2.Length );
                        // An odd number of 16-bit values, terminator included, is padded with one
                        // more value, so the string ends on a 4-byte boundary.
                        if ( ( readCount & 1 ) != 0 ) {
                            ReadInt16( mStream, ref pointer );
                        }
                        ReadInt32( mStream, ref pointer );
                        ReadInt32( mStream, ref pointer );
                        cADText2.Height = ScaleByTransform( ReadDouble( mStream, ref pointer ), dMatrices );
                        cADText2.WidthScale = (float)ReadDouble( mStream, ref pointer );
                        cADText2.ObliqueAngle = (float)(ReadDouble( mStream, ref pointer ) * 57.29577951308232);
                        cADText2.Rotation = (float)(DPoint.GetAngle( DPoint.Empty, Read3RD( mStream, ref pointer ) ) + cADText2.Rotation);
                        // Six 32-bit fields come before the style name; they are read and dropped.
                        ReadInt32( mStream, ref pointer );
                        ReadInt32( mStream, ref pointer );
                        ReadInt32( mStream, ref pointer );
                        ReadInt32( mStream, ref pointer );
                        ReadInt32( mStream, ref pointer );
                        ReadInt32( mStream, ref pointer );
                        text2 = string.Empty;
                        while (true) {
                            int styleChar = ReadInt16(mStream, ref pointer);
                            if (styleChar == 0) {
                                break;
                            }
                            text2 += ((char)styleChar).ToString();
                        }
                        cADText2.FontOverride = text2;
                        cADText2.SyncInsertPoint();
                        // Jumps to the block end before the entity is added.
                        pointer = subPointer2;
                        AddEntityToProxy( proxy, cADText2, ref subEntityProps, conv );
                        continue;
                    }
                }

                // Reached only by block types without a case: skips the payload, which is
                // blockSize minus the 8 header bytes, given in bits.
                pointer += ( ( blockSize - 8 ) << 3 );
            }
        }

        private static bool IsValidChar( int value ) {
            bool result = false;
            try {
                result = true;
            }
            catch {
                return result;
            }
            return result;
        }

        /// <summary>
        /// Reads count bytes starting at any bit offset. For each byte, two adjacent buffer bytes
        /// go into the word, and the word is shifted left by the offset, so Hi holds the 8 bits
        /// starting at that offset. For example, bytes 10110011 and 01000000 at offset 3 give
        /// 10011010. The caller's bitPosition moves by count × 8 up front. The stream's own
        /// Position is set to the byte after the last one read.
        /// </summary>
        private static byte[] ReadBytes( MemoryStream stream, ref long bitPosition, int count ) {
            CADImport.DWG.WordRec word= default(CADImport.DWG.WordRec);
            long bytePosition = bitPosition >> 3;
            byte shift = (byte)( bitPosition & 7L );
            byte[] result = new byte[ count ];
            byte[] buffer = stream.GetBuffer();
            bitPosition += count << 3;
            int index = 0;
            while ( count > 0 ) {
                word.Hi = buffer[ bytePosition ];
                bytePosition++;
                word.Low = buffer[ bytePosition ];
                word.Word <<= shift;
                result[ index ] = word.Hi;
                index++;
                count--;
            }
            stream.Position = bytePosition;
            return result;
        }

        /// <summary>
        /// A single byte taken from any bit offset.
        /// </summary>
        private static byte ReadRawByte( MemoryStream stream, ref long bitPosition ) {
            return ReadBytes( stream, ref bitPosition, 1 )[ 0 ];
        }

        /// <summary>
        /// The eight bytes are decoded by BitConverter in the platform's byte order.
        /// </summary>
        private static double ReadDouble( MemoryStream stream, ref long bitPosition ) {
            return BitConverter.ToDouble( ReadBytes( stream, ref bitPosition, 8 ), 0 );
        }

        /// <summary>
        /// Four bytes taken from any bit offset and decoded by BitConverter as a signed 32-bit
        /// integer.
        /// </summary>
        private static int ReadInt32( MemoryStream stream, ref long bitPosition ) {
            return BitConverter.ToInt32( ReadBytes( stream, ref bitPosition, 4 ), 0 );
        }

        /// <summary>
        /// Bits are counted from the most significant bit of each byte: offset 0 tests mask 0x80,
        /// and offset 7 tests 0x01.
        /// </summary>
        private static byte ReadBit( MemoryStream stream, ref long bitPosition ) {
            byte[] buffer = stream.GetBuffer();
            long bytePosition = bitPosition >> 3;
            byte mask = (byte)( (int)'\x80' >> (byte)(bitPosition & 7L) );
            bitPosition += 1;
            if ( ( mask & buffer[ bytePosition ] ) != 0 ) {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// The result is a signed 16-bit value widened to int, so values from 0x8000 up come back
        /// negative.
        /// </summary>
        private static int ReadInt16( MemoryStream stream, ref long bitPosition ) {
            return BitConverter.ToInt16( ReadBytes( stream, ref bitPosition, 2 ), 0 );
        }

        /// <summary>
        /// The centre lies on the line from mid1, the midpoint of start and middle, along xAxis.
        /// The code solves mid1 + t·xAxis = mid2 + s·bisector for t, using whichever coordinate
        /// pair has a determinant above 1e-15. If none does, no circle is found and the method
        /// returns false without adding vertices.
        /// </summary>
        private static bool AddArcThroughPoints( CADPolyLine poly, DPoint startPoint, DPoint middlePoint, DPoint endPoint, int segments, bool fullCircle ) {
            double epsilon = 1E-15;
            double[] det = new double[ 3 ];
            DPoint yAxis = CADExtrusion.Ort( new DPoint( middlePoint.X - startPoint.X, middlePoint.Y - startPoint.Y, middlePoint.Z - startPoint.Z ) );
            DPoint normal = CADExtrusion.Ort( CADExtrusion.Vector( yAxis, new DPoint( endPoint.X - startPoint.X, endPoint.Y - startPoint.Y, endPoint.Z - startPoint.Z ) ) );
            DPoint xAxis = CADExtrusion.Ort( CADExtrusion.Vector( yAxis, normal ) );
            DPoint bisector = CADExtrusion.Ort( CADExtrusion.Vector( new DPoint( endPoint.X - startPoint.X, endPoint.Y - startPoint.Y, endPoint.Z - startPoint.Z ), normal ) );
            DPoint mid1 = new DPoint( 0.5 * ( middlePoint.X + startPoint.X ), 0.5 * ( middlePoint.Y + startPoint.Y ), 0.5 * ( middlePoint.Z + startPoint.Z ) );
            DPoint mid2 = new DPoint( 0.5 * ( endPoint.X + startPoint.X ), 0.5 * ( endPoint.Y + startPoint.Y ), 0.5 * ( endPoint.Z + startPoint.Z ) );
            det[ 0 ] = xAxis.Y * bisector.X - xAxis.X * bisector.Y;
            det[ 1 ] = xAxis.Z * bisector.X - xAxis.X * bisector.Z;
            det[ 2 ] = xAxis.Z * bisector.Y - xAxis.Y * bisector.Z;
            double t;
            if ( Math.Abs( det[ 0 ] ) > epsilon ) {
                t = ( bisector.X * ( mid2.Y - mid1.Y ) - bisector.Y * ( mid2.X - mid1.X ) ) / det[ 0 ];
            }
            else if ( Math.Abs( det[ 1 ] ) > epsilon ) {
                t = ( bisector.X * ( mid2.Z - mid1.Z ) - bisector.Z * ( mid2.X - mid1.X ) ) / det[ 1 ];
            }
            else {
                if ( !( Math.Abs( det[ 2 ] ) > epsilon ) ) {
                    return false;
                }
                t = ( bisector.Y * ( mid2.Z - mid1.Z ) - bisector.Z * ( mid2.Y - mid1.Y ) ) / det[ 2 ];
            }
            // The centre is mid1 moved t units along xAxis, and the radius is its distance to the
            // start point.
            DPoint center = new DPoint( xAxis.X * t + mid1.X, xAxis.Y * t + mid1.Y, xAxis.Z * t + mid1.Z );
            double radius = Math.Sqrt( CADMath.Sqr( startPoint.X - center.X ) + CADMath.Sqr( startPoint.Y - center.Y ) + CADMath.Sqr( startPoint.Z - center.Z ) );
            double sweep;
            // A full circle keeps the xAxis and yAxis found above. An arc sets xAxis toward the
            // start point and takes the sweep from SGArcCos of the dot product of the start and
            // end directions. The middle point is not used in choosing the sweep.
            if ( fullCircle ) {
                sweep = 2 * Math.PI;
            }
            else {
                xAxis = CADExtrusion.Ort( new DPoint( startPoint.X - center.X, startPoint.Y - center.Y, startPoint.Z - center.Z ) );
                yAxis = CADExtrusion.Ort( CADExtrusion.Vector( normal, xAxis ) );
                DPoint startDir = CADExtrusion.Ort( new DPoint( startPoint.X - center.X, startPoint.Y - center.Y, startPoint.Z - center.Z ) );
                DPoint endDir = CADExtrusion.Ort( new DPoint( endPoint.X - center.X, endPoint.Y - center.Y, endPoint.Z - center.Z ) );
                sweep = CADConst.SGArcCos( startDir.X * endDir.X + startDir.Y * endDir.Y + startDir.Z * endDir.Z );
            }
            double angle = 0;
            double step = sweep / segments;
            // The loop runs segments + 1 times, so both the first and the last point of the arc
            // are included.
            for ( int i = 0; i <= segments; i++) {
                CADVertex vertex = new CADVertex();
                vertex.Point = new DPoint( 
                    center.X + radius * ( xAxis.X * Math.Cos( angle ) + yAxis.X * Math.Sin( angle ) ), 
                    center.Y + radius * ( xAxis.Y * Math.Cos( angle ) + yAxis.Y * Math.Sin( angle ) ), 
                    center.Z + radius * ( xAxis.Z * Math.Cos( angle ) + yAxis.Z * Math.Sin( angle ) ) );
                poly.AddEntity( vertex );
                angle = angle + step;
            }
            return true;
        }

        /// <summary>
        /// Vertex i is at center + radius·(axis·cos a + oZ·sin a), with a = i·sweep/segments. oZ is
        /// the unit vector that CADExtrusion gives for direction and axis. The method returns false
        /// only when an exception is thrown while the points are built.
        /// </summary>
        private static bool AddArcPoints( CADPolyLine poly, double radius, double sweep, DPoint center, DPoint direction, DPoint axis, int segments ) {
            try {
                DPoint oZ = CADExtrusion.Ort( CADExtrusion.Vector( direction, axis ) );
                double angle = 0;
                double step = sweep / segments;
                for ( int i = 0; i <= segments; i++ ) {
                    CADVertex vertex = new CADVertex();
                    vertex.Point = new DPoint(
                        center.X + radius * ( axis.X * Math.Cos( angle ) + oZ.X * Math.Sin( angle ) ), 
                        center.Y + radius * ( axis.Y * Math.Cos( angle ) + oZ.Y * Math.Sin( angle ) ), 
                        center.Z + radius * ( axis.Z * Math.Cos( angle ) + oZ.Z * Math.Sin( angle ) ) );
                    poly.AddEntity( vertex );
                    angle += step;
                }
            }
            catch {
                return false;
            }
            return true;
        }
    }
}
