/*
 * Reads a DXF file, in text or binary form, as a stream of group code and value pairs and drives
 * entity loaders with them. The constructor picks the format. Read then pulls pairs through Next,
 * creates a loader for each group 0 name via Create, and feeds it the following pairs until the
 * next group 0 finishes it. Loaders whose objects own children stay on an owners stack until the
 * matching end marker, so children are attached before their parent completes. At the end, open
 * owners are closed and ResolveReferences passes image references and dld entities to dkw.Loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using App.Registration;
using CADImport;
using CADImport.DXF;

namespace CadLoading
{
    /// <summary>
    /// Чтение файла DXF (текстового или двоичного) парами "код группы - значение"
    /// и разбор объектов по загрузчикам
    /// </summary>
    internal class GroupCode
    {
        /// <summary>
        /// Начало двоичного DXF
        /// </summary>
        internal static readonly byte[] BinarySentinel = Encoding.ASCII.GetBytes("AutoCAD Binary DXF\r\n\x1A\0");

        /// <summary>
        /// Fixed list of header variable names, exposed unchanged through HeaderVarNames.
        /// </summary>
        private static readonly ArrayList headerVarNames = new ArrayList(new string[] {
            "$HANDSEED", "$DIMALT", "$DIMALTF", "$DIMAPOST", "$DIMCLRD", "$DIMCLRE", "$DIMCLRT", "$DIMEXE", "$DIMEXO",
            "$DIMGAP", "$DIMLFAC", "$DIMPOST", "$MEASUREMENT", "$UCSORG", "$UCSXDIR", "$UCSYDIR", "$DWGCODEPAGE", "$PDMODE",
            "$TILEMODE", "$LTSCALE", "$DIMASZ", "$DIMSCALE", "$DIMSTYLE", "$PDSIZE", "$ACADVER", "$CECOLOR", "$CLAYER",
            "$CELTYPE", "$CELTSCALE", "$CELWEIGHT", "$DIMDEC", "$DIMTAD", "$DIMTIH", "$DIMTIX", "$DIMTOH", "$DIMBLK",
            "$DIMBLK1", "$DIMBLK2", "$DIMLDRBLK", "$DIMTXT", "$TEXTSIZE", "$FILLETRAD", "$INSUNITS", "$DIMTXSTY",
            "$TEXTSTYLE", "$ATTMODE", "$PSLTSCALE", "$TITLE", "$SUBJECT", "$AUTHOR", "$KEYWORDS", "$COMMENTS",
            "$HYPERLINKBASE", "$LASTSAVEDBY", "$CUSTOMPROPERTYTAG", "$CUSTOMPROPERTY", "$LUPREC", "$XCLIPFRAME" });

        /// <summary>
        /// ISO-8859-1 maps each byte to the char of the same code and back, so raw text is kept
        /// byte for byte and Value can decode it again later.
        /// </summary>
        private static readonly Encoding latin1 = Encoding.GetEncoding(28591);

        internal CADConverter dkw;
        /// <summary>
        /// Entities passed to dkw.Loads in ResolveReferences after the whole file is read.
        /// </summary>
        internal List<CADEntity> dld = new List<CADEntity>();
        /// <summary>
        /// References whose image entities get their ImageDef by handle in ResolveReferences.
        /// </summary>
        internal List<DXFReference> dkx = new List<DXFReference>();
        internal bool dle = true;
        internal bool IsObjects;
        internal bool NeedTrim;
        internal bool AnonymousBlock;
        internal StreamReader Reader;
        private BinaryReader binary;
        private bool shortCodes;
        private int code;
        private string value;
        private int codePage;
        private Encoding encoding;
        private readonly List<EntityLoaderBase> owners = new List<EntityLoaderBase>();
        private readonly List<string> ownerNames = new List<string>();

        /// <summary>
        /// Читатель DXF из stream: двоичный, если файл начинается с BinarySentinel, иначе текстовый
        /// </summary>
        internal GroupCode(CADConverter converter, Stream stream)
        {
            dkw = converter;
            // Format detection reads ahead and then seeks back, so a stream that cannot seek is
            // first copied into memory.
            if (!stream.CanSeek)
            {
                MemoryStream copy = new MemoryStream();
                stream.CopyTo(copy);
                copy.Position = 0;
                stream = copy;
            }
            long start = stream.Position;
            // Two bytes beyond the sentinel are read so the first group code can be inspected.
            byte[] head = new byte[BinarySentinel.Length + 2];
            int n = stream.Read(head, 0, head.Length);
            int i = 0;
            while (i < BinarySentinel.Length && i < n && head[i] == BinarySentinel[i])
                i++;
            if (i == BinarySentinel.Length)
            {
                // The sentinel is followed by the first code, 0. With two-byte codes that is 00
                // 00, so head[i+1] is 0. With one-byte codes it is 00 followed by the text
                // "SECTION", so head[i+1] is nonzero and shortCodes is set. A short read keeps
                // two-byte codes.
                shortCodes = n == head.Length && head[i + 1] != 0;
                // Reading resumes right after the sentinel.
                stream.Position = start + i;
                binary = new BinaryReader(stream, latin1);
            }
            else
            {
                stream.Position = start;
                // Byte-order-mark detection is off, so every byte of the file arrives as one
                // Latin-1 char.
                Reader = new StreamReader(stream, latin1, false);
            }
        }

        internal CADConverter Converter
        {
            get { return dkw; }
        }

        internal IList HeaderVarNames
        {
            get { return headerVarNames; }
        }

        internal int Code
        {
            get { return code; }
        }

        /// <summary>
        /// Строковое значение в кодировке чертежа ($DWGCODEPAGE; с AC1021 - UTF-8)
        /// </summary>
        internal string Value
        {
            get
            {
                // With no encoding the raw text is returned, and pure ASCII is returned as is.
                // Otherwise the chars are turned back into bytes and decoded; for example, bytes
                // C3 A9 read as "Ã©" give "é" under UTF-8.
                Encoding enc = TextEncoding;
                if (enc == null)
                    return value;
                foreach (char c in value)
                    if (c > '\x7F')
                        return enc.GetString(latin1.GetBytes(value));
                return value;
            }
        }

        private Encoding TextEncoding
        {
            get
            {
                // Version 8 or higher always means UTF-8, whatever the code page.
                if (dkw.headerVars.Version >= 8)
                    return Encoding.UTF8;
                // The encoding is looked up again only when the code page changes. Because
                // codePage starts at 0, a header code page of 0 leaves encoding null and the text
                // raw.
                if (dkw.headerVars.CodePage != codePage)
                {
                    codePage = dkw.headerVars.CodePage;
                    try
                    {
                        // An unknown code page makes GetEncoding throw; the resulting null makes
                        // Value return raw text.
                        encoding = Encoding.GetEncoding(codePage);
                    }
                    catch (Exception)
                    {
                        encoding = null;
                    }
                }
                return encoding;
            }
        }

        internal double DoubleValue
        {
            // Parses with the invariant culture, so "1.5" works in any locale; non-numeric text
            // throws FormatException.
            get { return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture); }
        }

        internal float FloatValue
        {
            get { return (float)DoubleValue; }
        }

        internal int IntValue
        {
            get
            {
                long v;
                // Integer text is parsed as a long and cast to int, which drops the high bits when
                // out of range. Other text is parsed as a double and truncated toward zero, so
                // "2.7" gives 2.
                return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? (int)v : (int)DoubleValue;
            }
        }

        internal byte ByteValue
        {
            // Only the low 8 bits are kept, so 300 gives 44.
            get { return (byte)IntValue; }
        }

        /// <summary>
        /// Дескриптор (шестнадцатеричное число)
        /// </summary>
        internal ulong ULongValue
        {
            get { return CADConst.ParseHex(value); }
        }

        /// <summary>
        /// Двоичные данные (310-319, 1004): шестнадцатеричная строка в байты
        /// </summary>
        internal byte[] dln()
        {
            // Each two hex digits make one byte, so "0A1F" gives {0x0A, 0x1F}. An odd last digit
            // is ignored, and a non-hex pair throws FormatException.
            string s = value.Trim();
            byte[] bytes = new byte[s.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(s.Substring(i * 2, 2), 16);
            return bytes;
        }

        internal CADStyle TextStyleByHandle(ulong h)
        {
            // Returns null for handle 0, a missing style table, or an entry that is not a
            // CADStyle.
            return h == 0 || dkw.Styles == null ? null : dkw.Styles[h] as CADStyle;
        }

        /// <summary>
        /// Номер стрелки (CADConst.BlockNames) по дескриптору записи ее блока
        /// </summary>
        internal int GetArrowTypeByHandle(ulong h)
        {
            // The block record name is resolved first, then mapped with 0 as the second argument,
            // where DimStyleLoader passes 255.
            return dkw.GetArrowTypeByName(dkw.GetBlockRecordName(h), 0);
        }

        #region pairs
        /// <summary>
        /// Следующая пара; false в конце потока
        /// </summary>
        private bool Next()
        {
            // A text pair is two lines, code then value. A missing value line ends reading, so a
            // lone trailing code is dropped; int.Parse allows surrounding spaces, so a code line "
            // 0" reads as 0.
            if (binary != null)
                return NextBinary();
            string c = Reader.ReadLine();
            string v = c == null ? null : Reader.ReadLine();
            if (v == null)
                return false;
            code = int.Parse(c, NumberStyles.Integer, CultureInfo.InvariantCulture);
            value = v;
            return true;
        }

        private bool NextBinary()
        {
            // Only a stream ending between pairs returns false; running out inside a value makes
            // BinaryReader throw EndOfStreamException.
            int b = binary.BaseStream.ReadByte();
            if (b < 0)
                return false;
            // With one-byte codes, byte 255 escapes to a following 16-bit code. Otherwise a code
            // is two bytes, low byte first, so 0A 00 gives 10.
            code = shortCodes ? (b == 255 ? binary.ReadInt16() : b) : b | (binary.ReadByte() << 8);
            CultureInfo ci = CultureInfo.InvariantCulture;
            // Every value is turned into text so the same accessors serve both formats. Doubles
            // use "R" so DoubleValue recovers the exact value. Binary chunks (310-319, 1004) carry
            // a length byte and become hex text for dln.
            if ((code >= 10 && code < 60) || (code >= 110 && code < 150) || (code >= 210 && code < 240) || (code >= 460 && code < 470) || (code >= 1010 && code < 1060))
                value = binary.ReadDouble().ToString("R", ci);
            else if ((code >= 60 && code < 80) || (code >= 170 && code < 180) || (code >= 270 && code < 290) || (code >= 370 && code < 390) || (code >= 400 && code < 410) || (code >= 1060 && code <= 1070))
                value = binary.ReadInt16().ToString(ci);
            else if ((code >= 90 && code < 100) || (code >= 420 && code < 430) || (code >= 440 && code < 460) || code == 1071)
                value = binary.ReadInt32().ToString(ci);
            else if (code >= 160 && code < 170)
                value = binary.ReadInt64().ToString(ci);
            else if (code >= 290 && code < 300)
                value = binary.ReadByte().ToString(ci);
            else if ((code >= 310 && code < 320) || code == 1004)
                value = BitConverter.ToString(binary.ReadBytes(binary.ReadByte())).Replace("-", string.Empty);
            else
            {
                // Each byte becomes the char of the same code, as in Latin-1, so Value decodes
                // binary strings the same way as text ones.
                StringBuilder s = new StringBuilder();
                char ch;
                while ((ch = (char)binary.ReadByte()) != '\0')
                    s.Append(ch);
                value = s.ToString();
            }
            return true;
        }
        #endregion

        #region dispatching
        /// <summary>
        /// Читает файл до 0 EOF; обрыв файла внутри секции - EndOfStreamException
        /// </summary>
        internal void Read()
        {
            // current is the loader of the object being read, or null while the pairs of an object
            // Create skipped are ignored; name is its group 0 value.
            EntityLoaderBase current = null;
            string name = null;
            while (true)
            {
                if (!Next())
                {
                    // Running out with an object or owner still open throws; an empty stream
                    // simply stops.
                    if (current != null || owners.Count > 0)
                        throw new EndOfStreamException("DXF: unexpected end of file");
                    break;
                }
                if (code != 0)
                {
                    // Pairs that come before any group 0, or that belong to objects Create
                    // returned null for, are dropped.
                    if (current != null)
                        current.ReadCode(this);
                    continue;
                }
                // A group 0 ends the previous object, so that object is finished before the new
                // name is handled.
                if (current != null)
                    Finish(current, name);
                // Names are trimmed and uppercased invariantly, so " line" matches "LINE".
                name = value.Trim().ToUpperInvariant();
                current = null;
                // EOF stops reading, so pairs after it are never read.
                if (name == "EOF")
                    break;
                switch (name)
                {
                    case "ENDSEC":
                        Close("SECTION");
                        break;
                    case "ENDTAB":
                        Close("TABLE");
                        break;
                    case "ENDBLK":
                        Close("BLOCK");
                        break;
                    case "SEQEND":
                        // SEQEND completes only the top owner, and only when that owner is not a
                        // section, table or block.
                        Close(null);
                        break;
                    default:
                        current = Create(name);
                        break;
                }
            }
            // Open owners are closed starting from the oldest name. Close finds the last owner
            // with that name and completes it and everything above it. Each pass removes at least
            // one owner, so the loop ends.
            while (owners.Count > 0)
                Close(ownerNames[0]);
            ResolveReferences();
        }

        /// <summary>
        /// Объект прочитан; объект с подчиненными (секция, таблица, блок, POLYLINE, INSERT с 66=1)
        /// становится владельцем следующих объектов до своего завершения
        /// </summary>
        private void Finish(EntityLoaderBase loader, string name)
        {
            loader.FinishGroup(this);
            // A loader becomes an owner when it is cached or code 66 (dlt[6]) is nonzero; for
            // example, a POLYLINE with 66=1 collects the VERTEX objects up to SEQEND.
            if (loader.cached || loader.dlt[6] != 0)
            {
                owners.Add(loader);
                ownerNames.Add(name);
            }
            else
                Complete(loader);
        }

        /// <summary>
        /// Завершает владельцев до последнего, открытого группой start (null - POLYLINE/INSERT перед SEQEND)
        /// </summary>
        private void Close(string start)
        {
            // Example: with owners SECTION, BLOCK, POLYLINE, ENDBLK finds BLOCK at index 1 and
            // completes POLYLINE, then BLOCK, while SEQEND completes only POLYLINE. An end marker
            // with no matching owner does nothing.
            int i = ownerNames.Count - 1;
            if (start != null)
                i = ownerNames.LastIndexOf(start);
            else if (i < 0 || ownerNames[i] == "SECTION" || ownerNames[i] == "TABLE" || ownerNames[i] == "BLOCK")
                return;
            if (i < 0)
                return;
            while (owners.Count > i)
            {
                // Each loader is popped before Complete, so the new top is its parent and receives
                // it through AddEntity.
                EntityLoaderBase loader = owners[owners.Count - 1];
                owners.RemoveAt(owners.Count - 1);
                ownerNames.RemoveAt(ownerNames.Count - 1);
                Complete(loader);
            }
        }

        /// <summary>
        /// Добавляет объект к владельцу, вызывает обработчик документа и вычисляет объект
        /// </summary>
        private void Complete(EntityLoaderBase loader)
        {
            CADEntity e = loader.dlp;
            // When no owner is open, the entity is not added to any other entity.
            if (e != null && owners.Count > 0)
                owners[owners.Count - 1].AddEntity(loader);
            // AssignDocument runs even for a loader without an entity; the Loads call and the
            // layout checks below need one.
            loader.AssignDocument(this, e);
            if (e == null)
                return;
            dkw.Loads(e);
            CADBlock block = e as CADBlock;
            // Blocks named CADConst.StrSPACE and CADConst.StrPSPACE become the paper-space blocks
            // of layouts 0 and 1.
            if (block != null && block.Name.ToUpper() == CADConst.StrSPACE)
                dkw.Layouts[0].PaperSpaceBlock = block;
            if (block != null && block.Name.ToUpper() == CADConst.StrPSPACE)
                dkw.Layouts[1].PaperSpaceBlock = block;
        }

        /// <summary>
        /// Загрузчик и объект по имени группы 0 (null - объект пропускается)
        /// </summary>
        private EntityLoaderBase Create(string name)
        {
            // Several names share a loader or entity class; the three underlay types all become
            // CADInsert objects.
            switch (name)
            {
                case "SECTION": return New(new DxfSectionReader(), new CADSection());
                case "TABLE": return New(new DxfSectionReader(), new CADTable());
                case "LAYER": return New(new LayerLoader(), new CADLayer());
                case "LTYPE": return New(new LineTypeLoader(), new CADLineType());
                case "STYLE": return New(new TextStyleLoader(), new CADStyle());
                case "DIMSTYLE": return New(new DimStyleLoader(), new CADDimensionStyle());
                case "BLOCK_RECORD": return New(new StyleLoaderBase(), new CADBlockRecord());
                case "APPID": return New(new StyleLoaderBase(), new CADPenTableItem());
                case "VPORT": return New(new VPortLoader(), new CADVPort());
                case "BLOCK": return New(new BlockReader(), new CADBlock());
                case "LINE": return New(new LineReader(), new CADLine());
                case "RAY": return New(new RayReader(), new CADRay());
                case "XLINE": return New(new XLineReader(), new CADXLine());
                case "POINT": return New(new PointReader(), new CADPoint());
                case "SOLID": return New(new SolidReader(), new CADSolid());
                case "TRACE": return New(new TraceReader(), new CADTrace());
                case "3DFACE": return New(new Face3dReader(), new CAD3dFace());
                case "CIRCLE": return New(new CircleReader(), new CADCircle());
                case "ARC": return New(new ArcReader(), new CADArc());
                case "ELLIPSE": return New(new EllipseReader(), new CADEllipse());
                case "POLYLINE": return New(new PolyLineReader(), new CADPolyLine());
                case "VERTEX": return New(new VertexReader(), new CADVertex());
                case "LWPOLYLINE": return New(new LWPolylineReader(), new CADLWPolyLine());
                case "SPLINE": return New(new SplineReader(), new CADSpline());
                case "HELIX": return New(new HelixReader(), new CADHelix());
                case "LEADER": return New(new LeaderLoader(), new CADLeader());
                case "TEXT": return New(new TextLoader(), new CADText());
                case "ATTDEF": return New(new AttdefLoader(), new CADAttdef());
                case "ATTRIB": return New(new AttdefLoader(), new CADAttrib());
                case "MTEXT": return New(new MTextLoader(), new CADMText());
                case "INSERT": return New(new InsertReader(), new CADInsert());
                case "DIMENSION": return New(new DimensionReader(), new CADDimension());
                case "ARC_DIMENSION": return New(new DimensionReader(), new CADDimensionArc());
                case "LARGE_RADIAL_DIMENSION": return New(new RadialDimensionReader(), new CADDimensionRadialLarge());
                case "ACAD_TABLE": return New(new InsertReader(), new CADAcadTable());
                case "OLE2FRAME": return New(new Ole2FrameLoader(), new CADOLE2Frame());
                case "PDFUNDERLAY":
                case "DWFUNDERLAY":
                case "DGNUNDERLAY": return New(new NonDrawnReader(), new CADInsert());
                case "HATCH": return New(new HatchLoader(), new CADHatch());
                case "MPOLYGON": return New(new HatchLoader(), new CADMPolygon());
                case "IMAGE": return New(new WipeoutReferenceLoader(), new CADImageEnt());
                case "WIPEOUT": return New(new WipeoutLoader(), new CADWipeout());
                case "IMAGEDEF": return New(new ImageDefLoader(), new CADImageDef());
                case "WIPEOUTVARIABLES": return New(new WipeoutReader(), new HandledObject());
                case "VIEWPORT": return New(new ViewPortLoader(), new CADViewPort());
                case "LAYOUT": return New(new LayoutLoader(), new CADLayout());
                case "MLINE": return New(new MLineReader(), new CADMLine());
                case "MLINESTYLE": return New(new MLineStyleReader(), new CADMLineStyle());
                case "TOLERANCE": return New(new ToleranceReader(), new CADTolerance());
                case "SHAPE": return New(new ShapeReader(), new CADShape());
                case "3DSOLID": return New(new AcisEntityReader(), new CAD3DSolid());
                case "REGION": return New(new AcisEntityReader(), new CADRegion());
                case "BODY": return New(new AcisEntityReader(), new CADBody());
                case "SURFACE": return New(new AcisEntityReader(), new CADSurface());
                case "ACDSRECORD": return New(new AcisLoader(), new HandledObject());
                case "ACAD_PROXY_ENTITY": return New(new ProxyEntityReader(), new CADProxy());
                case "MESH": return New(new MeshDataReader(), new CADMesh());
                case "SORTENTSTABLE": return New(new SortEntsTableReader(), new CADSortEntsTable());
                case "DICTIONARY":
                case "ACDBDICTIONARYWDFLT": return New(new HandleListReader(), new EntityRecord());
                case "SPATIAL_FILTER": return New(new PointDataReader(), new TransformedPointListData());
                case "SCALE": return New(new StyleDataReader(), new TextValueData());
                case "XRECORD": return New(new SubEntityReader(), new HandledObject());
            }
            // When IsObjects is set, unknown names get a generic loader; otherwise null makes Read
            // skip all of the object's pairs.
            return IsObjects ? New(new EntityDataReader(), new HandledObject()) : null;
        }

        private EntityLoaderBase New(EntityLoaderBase loader, CADEntity e)
        {
            // The entity is bound and OnCreate is raised before any of its pairs are read.
            loader.dlp = e;
            dkw.OnCreate(e);
            return loader;
        }

        /// <summary>
        /// После чтения: ссылки изображений на их описания, объекты-заместители
        /// </summary>
        private void ResolveReferences()
        {
            foreach (DXFReference reference in dkx)
            {
                // An image whose ImageDefs table exists gets the entry for its handle, or null if
                // that entry is not a CADImageDef. Other entities keep their state, and every
                // reference's entity is passed to dkw.Loads.
                CADImageEnt image = reference.Entity as CADImageEnt;
                if (image != null && dkw.ImageDefs != null)
                    image.ImageDef = dkw.ImageDefs[reference.Handle] as CADImageDef;
                dkw.Loads(reference.Entity);
            }
            // Entities in dld are loaded after all references.
            foreach (CADEntity proxy in dld)
                dkw.Loads(proxy);
        }
        #endregion
    }
}
