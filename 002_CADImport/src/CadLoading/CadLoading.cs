/*
 * Group-code readers that turn a stream of DXF-style code/value pairs into CAD objects. Each
 * reader gets the codes one at a time through ReadCode. It keeps some values in its own fields and
 * reads others from the base loader's slot arrays (dlq, dlr, dls, dlt) after passing the code
 * down. AssignToEntity then runs the base assignment and copies the collected values onto the
 * object held in dlp. EntityDataReader is the common parent for readers that keep codes they do
 * not interpret as typed records; its subclasses that return false from AddRecord send those codes
 * back to the base loader instead. ProxyDataReader gathers hex chunks into bytes that are decoded
 * at assignment, and MeshDataReader builds on it.
 */
namespace CadLoading
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using DwgObjects;

    using App.Registration;
    using CADImport;
    using CADImport.FaceModule;


    /// <summary>
    /// Reads an ACIS entity: text chunks go into its raw data, and the common entity fields are
    /// applied to its PenLine.
    /// </summary>
    internal class AcisEntityReader : a
    {
        internal override void AssignToEntity(GroupCode reader)
        {
            CADACISEntity acis = (CADACISEntity)this.dlp;
            // Point dlp at the pen line for the base call so the shared entity fields land on it
            // instead of on the ACIS wrapper; dlp must be restored afterwards because later steps
            // and callers expect the ACIS entity there.
            this.dlp = acis.PenLine;
            base.AssignToEntity(reader);
            this.dlp = acis;
            // The pen line received the handle during the base call, so the ACIS entity takes it
            // from there.
            acis.Handle = acis.PenLine.Handle;
        }

        internal override void ReadCode(GroupCode reader)
        {
            CADACISEntity acis = (CADACISEntity)this.dlp;
            int code = reader.Code;
            // Codes 1 and 3 both carry pieces of the raw data; appending them in arrival order
            // rebuilds the full text from several chunks.
            if (code == 1 || code == 3)
            {
                acis.RawData.Append(reader.Value);
            }
            else
            {
                base.ReadCode(reader);
            }
        }
    }


    /// <summary>
    /// Collects name-and-handle pairs plus a byte flag for an EntityRecord; codes it does not take
    /// itself go to the base loader and never into the record list.
    /// </summary>
    internal class HandleListReader : EntityDataReader
    {
        private List<HandleTextItem> handleItems;
        private byte flagValue;

        public HandleListReader() : base()
        {
            this.handleItems = new List<HandleTextItem>();
        }

        internal override void ReadCode(GroupCode r)
        {
            switch (r.Code)
            {
                // Code 280 (0x118) is caught here as a byte, so EntityDataReader's own 280
                // handling never runs for this reader.
                case 0x118:
                    this.flagValue = r.ByteValue;
                    break;

                // Code 281 goes into the inherited intValue, which EntityDataReader.AssignToEntity
                // writes to agh.
                case 0x119:
                    this.intValue = r.IntValue;
                    break;

                case 350:
                    this.dml(3, r.ULongValue);
                    break;

                default:
                    base.ReadCode(r);
                    break;
            }
        }

        internal override void AssignToEntity(GroupCode reader)
        {
            base.AssignToEntity(reader);
            EntityRecord record = (EntityRecord)this.dlp;
            record.ahb = this.handleItems;
            record.ahc = this.flagValue;
        }

        /// <summary>
        /// Returning false makes EntityDataReader.ReadCode forward every unclaimed code to the base
        /// loader instead of storing it as a record.
        /// </summary>
        protected override bool AddRecord(int code, GroupCode reader)
        {
            return false;
        }

        /// <summary>
        /// Pairs the text waiting in dlq[index] with the given link; an empty slot adds nothing,
        /// and the slot is cleared after use so one name is not paired with a second link.
        /// </summary>
        internal override void AddNamedHandle(int index, ulong link)
        {
            if (this.dlq[index] != string.Empty)
            {
                this.handleItems.Add(new HandleTextItem(this.dlq[index], link));
                this.dlq[index] = string.Empty;
            }
        }
    }


    /// <summary>
    /// Reads a list of 2D points, a base point with Z, some flags and scalars, and up to two 3x4
    /// matrices, then copies them into TransformedPointListData.
    /// </summary>
    internal class PointDataReader : EntityDataReader
    {
        private List<DPoint> points;
        private bool scaleFlag;
        private bool extraFlag;
        private double scaleValue;
        private double secondValue;
        private DPoint basePoint;
        private int kind;
        private List<double> matrixValues;
        private bool expectScale;
        private double pendingX = double.NaN;
        private double pendingY = double.NaN;

        public PointDataReader() : base()
        {
            this.points = new List<DPoint>();
            this.matrixValues = new List<double>();
        }

        internal override void ReadCode(GroupCode r)
        {
            switch (r.Code)
            {
                // Codes 10 and 11 both start a point by supplying its X.
                case 10:
                case 11:
                    this.pendingX = r.DoubleValue;
                    return;

                // Code 20 supplies Y and adds the pending pair as a point with Z = 0, then resets
                // both pending values.
                case 20:
                    this.pendingY = r.DoubleValue;
                    if ((this.pendingX != double.NaN) && (this.pendingY != double.NaN))
                    {
                        this.points.Add(new DPoint(this.pendingX, this.pendingY, 0.0));
                        this.pendingX = double.NaN;
                        this.pendingY = double.NaN;
                    }
                    return;

                // Code 21 only sets Y; the base point is completed by a following 31.
                case 21:
                    this.pendingY = r.DoubleValue;
                    return;

                // Code 31 (0x1f) is the Z of the base point, combined with the X and Y read just
                // before it.
                case 0x1f:
                    if ((this.pendingX != double.NaN) && (this.pendingY != double.NaN))
                    {
                        this.basePoint = new DPoint(this.pendingX, this.pendingY, r.DoubleValue);
                        this.pendingX = double.NaN;
                        this.pendingY = double.NaN;
                        return;
                    }
                    break;

                // After a 72 with value 1, the first 40 is the scale; every other 40 is appended
                // to the matrix values in order.
                case 40:
                    if (this.expectScale)
                    {
                        this.scaleValue = r.FloatValue;
                        this.expectScale = false;
                    }
                    else
                    {
                        this.matrixValues.Add(r.DoubleValue);
                    }
                    return;

                case 0x29:
                    this.secondValue = r.DoubleValue;
                    return;

                case 0x47:
                    this.kind = r.IntValue;
                    return;

                // Code 72 (0x48) records the flag and also arms the next 40 to be read as the
                // scale.
                case 0x48:
                    this.scaleFlag = r.IntValue == 1;
                    this.expectScale = this.scaleFlag;
                    return;

                case 0x49:
                    this.extraFlag = r.IntValue == 1;
                    return;

                default:
                    base.ReadCode(r);
                    return;
            }
        }

        internal override void AssignToEntity(GroupCode reader)
        {
            base.AssignToEntity(reader);
            TransformedPointListData data = (TransformedPointListData)this.dlp;
            data.agn = this.points;
            data.ago = this.dlv;
            data.agp = this.basePoint;
            data.agq = this.kind;
            data.agr = this.scaleFlag;
            data.ags = this.scaleValue;
            data.agt = this.extraFlag;
            data.agu = this.secondValue;
            data.agv = CADMatrix.Identity;
            data.agw = CADMatrix.Identity;
            // Matrices are built only when exactly 24 values arrived, 12 per matrix; any other
            // count leaves both as identity.
            if (this.matrixValues.Count == 24)
            {
                int index = 0;
                data.agv = this.ReadMatrix(ref index);
                data.agw = this.ReadMatrix(ref index);
            }
        }

        /// <summary>
        /// Reads 12 consecutive values into one matrix and advances i, so a second call continues
        /// where the first stopped. For each column j, three values go to Data[j], Data[4+j] and
        /// Data[8+j], and the fourth goes to Data[12+j]. For example, values v0..v3 land at 0, 4,
        /// 8, 12, and v4..v7 land at 1, 5, 9, 13.
        /// </summary>
        private CADMatrix ReadMatrix(ref int i)
        {
            CADMatrix matrix = default(CADMatrix);
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 3; k++)
                {
                    matrix.Data[(k * 4) + j] = this.matrixValues[i++];
                }
                matrix.Data[j + 12] = this.matrixValues[i++];
            }
            return matrix;
        }

        protected override bool AddRecord(int code, GroupCode reader)
        {
            return false;
        }
    }


    /// <summary>
    /// Reads a style name (300) and two doubles (140, 141) for TextValueData.
    /// </summary>
    internal class StyleDataReader : EntityDataReader
    {
        private string styleName;
        private double firstValue;
        private double secondValue;

        internal override void ReadCode(GroupCode r)
        {
            switch (r.Code)
            {
                case 0x8c:
                    this.firstValue = r.DoubleValue;
                    return;

                case 0x8d:
                    this.secondValue = r.DoubleValue;
                    return;

                case 300:
                    this.styleName = r.Value;
                    return;

                default:
                    base.ReadCode(r);
                    return;
            }
        }

        internal override void AssignToEntity(GroupCode reader)
        {
            base.AssignToEntity(reader);
            TextValueData data = (TextValueData)this.dlp;
            data.ahd = this.styleName;
            data.ahe = this.dlt[10];
            data.ahf = this.dlu == 1;
            // Code 141 ends up in ahh and 140 in ahg; ahe and ahf come from the base loader's
            // dlt[10] and dlu.
            data.ahh = this.secondValue;
            data.ahg = this.firstValue;
        }

        protected override bool AddRecord(int code, GroupCode reader)
        {
            return false;
        }
    }


    /// <summary>
    /// Passes only codes 5, 102 and 330 down the normal path. Every other code goes straight to
    /// AddRecord with its result ignored, so unrecognized codes are dropped and a 280 is always
    /// stored as a record rather than in intValue.
    /// </summary>
    internal class SubEntityReader : EntityDataReader
    {
        internal override void ReadCode(GroupCode r)
        {
            switch (r.Code)
            {
                case 5:
                case 0x66:
                case 330:
                    base.ReadCode(r);
                    return;
            }
            this.AddRecord(r.Code, r);
        }
    }


    /// <summary>
    /// Adds nothing to ProxyDataReader except routing AddToEntity to the inherited dml.
    /// </summary>
    internal class ProxyEntityReader : ProxyDataReader
    {
        internal override void ReadCode(GroupCode r)
        {
            base.ReadCode(r);
        }

        internal override void AssignToEntity(GroupCode reader)
        {
            base.AssignToEntity(reader);
        }

        internal override void AddToEntity(GroupCode o, CADEntity ent)
        {
            base.dml(o, ent);
        }
    }


    /// <summary>
    /// Reads mesh vertices (10/20/30) and a flat list of integer indices (90) into growable arrays,
    /// then trims them into a CADMesh on assignment.
    /// </summary>
    internal class MeshDataReader : ProxyDataReader
    {
        private DPoint[] vertices;
        private List<int> faceList;
        private int[] indices;
        private int vertexIndex;
        private int indexPosition;
        /// <summary>
        /// 0 sends a 90 to the base reader; 1, set after a 93, makes each 90 a vertex index; 2, set
        /// after a 94, skips 90 values.
        /// </summary>
        private int readMode;

        public MeshDataReader() : base()
        {
            this.faceList = new List<int>();
            this.vertices = new DPoint[0];
            this.indices = new int[0];
            this.vertexIndex = 0;
            this.indexPosition = 0;
            this.readMode = 0;
        }

        /// <summary>
        /// Grows items to at least index + 1, doubling when that is larger, so repeated appends
        /// rarely resize; writing indices 0 to 4 gives lengths 1, 2, 4, 4, 8.
        /// </summary>
        private static void EnsureIndex<T>(ref T[] items, int index)
        {
            if (index >= items.Length)
            {
                Array.Resize(ref items, Math.Max(index + 1, items.Length * 2));
            }
        }

        internal override void AssignToEntity(GroupCode reader)
        {
            base.AssignToEntity(reader);
            CADMesh mesh = (CADMesh)(this.dlp as CADMesh);
            if (mesh != null)
            {
                // Trim the spare capacity left by doubling, so only vertexIndex vertices and
                // indexPosition indices reach the mesh.
                Array.Resize(ref this.vertices, Math.Min(this.vertices.Length, this.vertexIndex));
                Array.Resize(ref this.indices, Math.Min(this.indices.Length, this.indexPosition));
                mesh.Vertices = new List<DPoint>(this.vertices);
                mesh.VertexIndices = new List<int>(this.indices);
            }
        }

        internal override void ReadCode(GroupCode r)
        {
            int code = r.Code;
            switch (code)
            {
                // Code 92 discards the vertices collected so far; its value is not read.
                case 0x5c:
                    this.vertices = new DPoint[0];
                    break;

                // Code 93 starts a fresh index list and makes the following 90 codes index values.
                case 0x5d:
                    this.indices = new int[0];
                    this.readMode = 1;
                    break;

                // Code 94 makes later 90 codes ignored until a 93 switches back.
                case 0x5e:
                    this.readMode = 2;
                    return;

                default:
                    if (code == 90)
                    {
                        int mode = this.readMode;
                        switch (mode)
                        {
                            case 1:
                                EnsureIndex(ref this.indices, this.indexPosition);
                                this.indices[this.indexPosition++] = r.IntValue;
                                return;

                            case 2:
                                return;
                        }
                        base.ReadCode(r);
                    }
                    else
                    {
                        // X and Y write into the current slot, and only Z (30) advances
                        // vertexIndex, so a vertex counts once its Z arrives.
                        if (code == 10)
                        {
                            EnsureIndex(ref this.vertices, this.vertexIndex);
                            this.vertices[this.vertexIndex].X = r.FloatValue;
                            return;
                        }
                        if (code == 20)
                        {
                            EnsureIndex(ref this.vertices, this.vertexIndex);
                            this.vertices[this.vertexIndex].Y = r.FloatValue;
                            return;
                        }
                        if (code == 30)
                        {
                            EnsureIndex(ref this.vertices, this.vertexIndex);
                            this.vertices[this.vertexIndex++].Z = r.FloatValue;
                            return;
                        }
                        base.ReadCode(r);
                    }
                    return;
            }
        }
    }


    /// <summary>
    /// Collects binary proxy data sent as hex text in 310 codes and decodes it into the CADProxy in
    /// dlp on assignment.
    /// </summary>
    internal class ProxyDataReader : EntityLoaderBase
    {
        private MemoryStream data = new MemoryStream();

        /// <summary>
        /// Turns each pair of hex digits into one byte and ignores an odd last character, e.g.
        /// "0A1" appends the single byte 0x0A. A non-hex pair makes byte.Parse throw.
        /// </summary>
        private void AppendHex(string hex)
        {
            byte num;
            int num2 = hex.Length >> 1;
            for (int i = 0; i < num2; i++)
            {
                num = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier);
                this.data.WriteByte(num);
            }
        }

        internal override void ReadCode(GroupCode r)
        {
            if (r.Code == 310)
            {
                this.AppendHex(r.Value);
            }
            else
            {
                base.ReadCode(r);
            }
        }

        internal override void AssignToEntity(GroupCode reader)
        {
            base.AssignToEntity(reader);
            // Decoding and registration are skipped when no 310 data arrived.
            if (this.data.Length != 0L)
            {
                long num = 0L;
                // Writing left the position at the end; rewinding lets ReadData start at the first
                // byte, with num as the running offset from 0.
                this.data.Seek(0L, SeekOrigin.Begin);
                DwgObjects.ProxyEntityReader.ReadData((CADProxy)this.dlp, this.data, ref num, reader.dkw);
                // The proxy is added to reader.dld only after its data has been read.
                reader.dld.Add(this.dlp);
            }
        }
    }


    /// <summary>
    /// Builds a CADMLine from its header fields and a sequence of vertices, each with its own
    /// parameter lists.
    /// </summary>
    internal class MLineReader : EntityLoaderBase
    {
        private MVertex vertex;
        private ulong mlineStyleHandle;

        public MLineReader() : base()
        {
        }

        /// <summary>
        /// Finishes the vertex in progress, if any, taking its point, direction and miter from
        /// dlr[1], dlr[2] and dlr[3], and adds it to the multiline. It always starts a new empty
        /// vertex afterwards.
        /// </summary>
        private void FlushVertex(ref CADEntity ent)
        {
            if (this.vertex != null)
            {
                this.vertex.Complete();
                this.vertex.Point = new DPoint(this.dlr[1]);
                this.vertex.Direction = new DPoint(this.dlr[2]);
                this.vertex.Miter = new DPoint(this.dlr[3]);
                ((CADMLine)this.dlp).AddEntity(this.vertex);
            }
            this.vertex = new MVertex();
        }

        internal override void AssignToEntity(GroupCode reader)
        {
            base.AssignToEntity(reader);
            // Flush the last vertex, which no further 11 will close; vertex is then nulled because
            // the fresh one FlushVertex created is not needed.
            this.FlushVertex(ref this.dlp);
            this.vertex = null;
            CADMLine mline = (CADMLine)(this.dlp as CADMLine);
            if (mline != null)
            {
                mline.Point = new DPoint(this.dlr[0]);
                mline.Extrusion = this.dlv;
                mline.ScaleFactor = this.dls[0];
                mline.Justify = (byte)this.dlt[10];
                mline.Flags = (byte)this.dlt[11];
                mline.aqm = this.dlq[2];
                mline.styleHandle = this.mlineStyleHandle;
            }
        }

        internal override void ReadCode(GroupCode r)
        {
            // Flushing before base.ReadCode matters: the 11 that opens the next vertex overwrites
            // dlr[1], so the previous vertex must take its values first.
            if (r.Code == 11)
            {
                this.FlushVertex(ref this.dlp);
            }
            base.ReadCode(r);
            switch (r.Code)
            {
                case 340:
                    this.mlineStyleHandle = r.ULongValue;
                    break;

                // base.ReadCode has just stored code 41 in dls[1], and it is appended to the
                // newest parameter list; this relies on an 11 having created the vertex and a 74
                // having opened a list.
                case 0x29:
                    this.vertex.Params[this.vertex.Params.Count - 1].Add(this.dls[1]);
                    break;

                // Code 74 opens a new parameter list on the current vertex.
                case 0x4a:
                    this.vertex.Complete();
                    this.vertex.Params.Add(new CADCollection<double>());
                    break;
            }
        }

        internal override void ProcessDocument(GroupCode o, CADEntity ent)
        {
            ent.aht(o.dkw);
        }
    }


    /// <summary>
    /// Reads a tolerance entity: text from code 1, two points, a style by handle and a dimension
    /// style by name, plus dimension overrides carried in extended data.
    /// </summary>
    internal class ToleranceReader : EntityLoaderBase
    {
        private int pendingCode;
        private ulong styleHandle;

        public ToleranceReader() : base()
        {
            // dlr[1] starts from this fixed value instead of the base default, and AssignToEntity
            // copies whatever dlr[1] then holds into Point1.
            this.dlr[1] = new DPoint(-9.382356058112E+13, -9.382356058112E+13, -9.382356058112E+13);
        }

        /// <summary>
        /// Replaces every occurrence of one character code with a text sequence, writing the result
        /// back through ref.
        /// </summary>
        private void ReplaceChar(ref string str, byte searched, string replacement)
        {
            string oldValue = new string((char)searched, 1);
            str = str.Replace(oldValue, replacement);
        }

        internal override void AssignToEntity(GroupCode reader)
        {
            base.AssignToEntity(reader);
            if (this.dlp is CADTolerance)
            {
                CADTolerance tolerance = this.dlp as CADTolerance;
                string str = this.dlq[1];
                this.ReplaceChar(ref str, 9, "^I");
                this.ReplaceChar(ref str, 10, "^J");
                tolerance.Text = str;
                tolerance.Point = new DPoint(this.dlr[0]);
                tolerance.Point1 = new DPoint(this.dlr[1]);
                tolerance.Extrusion = this.dlv;
                // With a zero handle the style lookup is skipped and Style is left as it was.
                if (this.styleHandle > 0L)
                {
                    tolerance.Style = reader.dkw.GetSection(ConvSection.Styles).Entities[this.styleHandle] as CADStyle;
                }
                tolerance.DimStyle = reader.dkw.DimensionStyleByName(this.dlq[3]);
            }
        }

        /// <summary>
        /// Extended data is read in pairs: a 1070 puts a variable code in pendingCode, and the next
        /// 1005, 1040 or 1070 supplies its value. For example, 1070 = 140 followed by 1040 = -2.5
        /// sets Height to 2.5, because lengths are taken as absolute values. Only the 176 branch
        /// clears pendingCode, and every group is also passed on to base.AddRecord.
        /// </summary>
        protected override void AddRecord(Xdata data)
        {
            CADTolerance tolerance = this.dlp as CADTolerance;
            int gc = data.bpq;
            switch (gc)
            {
                case 0x3ed:
                    if (this.pendingCode == 340)
                    {
                        this.styleHandle = (ulong)data.bpr;
                    }
                    break;

                case 0x410:
                    switch (this.pendingCode)
                    {
                        case 40:
                            tolerance.DimScaleOverall = (float)Math.Abs((double)data.bpr);
                            break;

                        case 140:
                            tolerance.Height = (float)Math.Abs((double)data.bpr);
                            break;
                    }
                    break;

                // A 1070 that follows pendingCode 176 is a color value rather than a new code.
                case 0x42e:
                    if (this.pendingCode == 176)
                    {
                        tolerance.DimlineColor = CADConst.IntToArgb(Convert.ToInt32(data.bpr));
                        this.pendingCode = 0;
                    }
                    else
                    {
                        this.pendingCode = Convert.ToInt32(data.bpr);
                    }
                    break;
            }
            base.AddRecord(data);
        }

        internal override void ReadCode(GroupCode r)
        {
            // Code 1 goes straight into dlq[1], the slot AssignToEntity reads the text from.
            if (r.Code == 1)
            {
                this.dlq[1] = r.Value;
            }
            else
            {
                base.ReadCode(r);
            }
        }
    }


    /// <summary>
    /// Reads a multiline style: header fields plus one entry per 49 code, each with an offset, a
    /// color and a line type.
    /// </summary>
    internal class MLineStyleReader : EntityDataReader
    {
        /// <summary>
        /// Counts the 49 codes seen; while it is zero there is no entry to flush.
        /// </summary>
        private int entryCount;

        public MLineStyleReader() : base()
        {
        }

        /// <summary>
        /// Adds the entry collected so far, using offset dls[9], color dlt[2] and the line type
        /// named in dlq[6], then clears those slots so the next entry starts empty. The line type
        /// is looked up only when its name differs from CADConst.t ignoring case; otherwise it
        /// stays null.
        /// </summary>
        private void FlushEntry(ref GroupCode reader)
        {
            CADLineType lineType = null;
            if (this.entryCount != 0)
            {
                if (this.dlq[6].ToUpper() != CADConst.t.ToUpper())
                {
                    lineType = reader.dkw.LTypeByName(this.dlq[6]);
                }
                CADMLineStyle style = this.dlp as CADMLineStyle;
                if (style != null)
                {
                    style.NewEntry(this.dls[9], CADConverter.IntToColor(this.dlt[2]), lineType, 1);
                }
                this.dlq[6] = string.Empty;
                this.dlt[2] = 0;
                this.dmb = Color.Empty;
            }
        }

        internal override void AssignToEntity(GroupCode reader)
        {
            // Flush the last entry, which no further 49 will close. Unlike most readers here, this
            // method does not call base.AssignToEntity.
            this.FlushEntry(ref reader);
            CADMLineStyle style = this.dlp as CADMLineStyle;
            if (style != null)
            {
                style.styleData.agf = this.dmf;
                style.styleData.agg = this.dme;
                style.Name = this.dlq[2];
                style.ahk = CADConst.gbe(this.dlq[5]);
                style.Flags = (short)this.dlt[10];
                CADTable section = reader.dkw.GetSection(ConvSection.MLine) as CADTable;
                // The style is added to the MLine section only when that section is a CADTable
                // with no CADMLineStyle under the same name, so a repeated name is not added
                // twice.
                if ((section != null) && !(section.aio[style.Name] is CADMLineStyle))
                {
                    reader.dkw.GetSection(ConvSection.MLine).AddEntity(style);
                    for (int i = 0; i < style.Count; i++)
                    {
                        CADMLineEntry entry = style.Entries[i] as CADMLineEntry;
                        if (entry != null)
                        {
                            CADMLine lineType = entry.LineType as CADMLine;
                            if (lineType != null)
                            {
                                lineType.Style = style;
                                reader.dkw.Loads(lineType);
                            }
                        }
                    }
                }
            }
        }

        internal override void ReadCode(GroupCode r)
        {
            // Flush before base.ReadCode stores the new 49 offset in dls[9], so the previous entry
            // keeps its own offset.
            if (r.Code == 0x31)
            {
                this.FlushEntry(ref r);
            }
            base.ReadCode(r);
            switch (r.Code)
            {
                case 0x31:
                    this.entryCount++;
                    break;

                case 0x47:
                    ((CADMLineStyle)this.dlp).Color = CADConverter.IntToColor(this.dlt[2]);
                    break;
            }
        }

        protected override bool AddRecord(int gc, GroupCode reader)
        {
            return false;
        }
    }


    /// <summary>
    /// Reads a shape into CADShape.
    /// </summary>
    internal class ShapeReader : EntityLoaderBase
    {
        public ShapeReader() : base()
        {
            // These defaults are set before any code is read: dlr[1] gets double.MaxValue and the
            // scale slot dls[1] gets 1.0, so a shape with no scale code keeps a scale of 1.
            this.dlr[1] = new DPoint(double.MaxValue, double.MaxValue, double.MaxValue);
            this.dls[1] = 1.0;
        }

        internal override void AssignToEntity(GroupCode reader)
        {
            base.AssignToEntity(reader);
            CADShape shape = this.dlp as CADShape;
            if (shape != null)
            {
                shape.ShapeName = this.dlq[2];
                // dlt[10] is cast to ushort for the shape number, and dls[10] and dls[11] become
                // the rotation and the oblique angle.
                shape.ShapeNumber = (ushort)this.dlt[10];
                shape.Point = new DPoint(this.dlr[0]);
                shape.Extrusion = this.dlv;
                shape.Height = this.dls[0];
                shape.Scale = (float)this.dls[1];
                shape.Rotation = (float)this.dls[10];
                shape.ObliqueAngle = (float)this.dls[11];
            }
        }
    }


    /// <summary>
    /// Base for readers that keep the codes they do not interpret as typed records in a
    /// DxfRecordList, alongside one leading 280 value.
    /// </summary>
    internal class EntityDataReader : EntityLoaderBase
    {
        private DxfRecordList records;
        protected int intValue;
        /// <summary>
        /// Set by the first 280 or by any stored record; once it is set, later 280 codes are stored
        /// as records.
        /// </summary>
        private bool hasValue;

        public EntityDataReader() : base()
        {
            this.records = new DxfRecordList();
        }

        internal override void ReadCode(GroupCode r)
        {
            int code = r.Code;
            switch (code)
            {
                // Codes 5, 100, 102, 105, 330 and 360 always go to the base loader, never into
                // records.
                case 5:
                case 100:
                case 102:
                case 105:
                case 330:
                case 360:
                    {
                        base.ReadCode(r);
                        break;
                    }
                // Only a 280 seen before any record becomes intValue. For example, 280 = 1 then
                // 280 = 2 gives intValue 1 and a record for 2; if a 70 record came first, even the
                // first 280 becomes a record and intValue stays 0.
                case 280:
                {
                    if (this.hasValue)
                    {
                        this.AddRecord(code, r);
                    }
                    else
                    {
                        this.intValue = r.IntValue;
                        this.hasValue = true;
                    }
                    break;
                }
                default:
                {
                    // Codes that AddRecord rejects fall back to the base loader.
                    if (!this.AddRecord(code, r))
                    {
                        base.ReadCode(r);
                    }
                    break;
                }
            }
        }

        internal override void AssignToEntity(GroupCode reader)
        {
            base.AssignToEntity(reader);
            HandledObject target = (HandledObject)this.dlp;
            target.agf = this.dmf;
            target.agg = this.dme;
            target.agh = this.intValue;
            target.agi = this.records;
            target.P();
        }

        /// <summary>
        /// Picks the value type from the group-code range, appends (code, value) to records and
        /// returns false for codes outside every range. The first match wins, so 1004 and 1005 are
        /// caught before the 999–1009 string range. For example, 1005 is stored as a ulong, 1000 as
        /// a parsed string and 1071 as an int.
        /// </summary>
        protected virtual bool AddRecord(int gc, GroupCode reader)
        {
            if (((gc >= 160) && (gc <= 169)) || ((gc >= 320) && (gc <= 369)) || ((gc >= 390) && (gc <= 399)) || ((gc >= 450) && (gc <= 459)) || (gc == 480) || (gc == 481) || (gc == 1005))
            {
                this.records.Add(new KeyValuePair<int, object>(gc, reader.ULongValue));
            }
            else if (((gc >= 310) && (gc <= 319)) || (gc == 1004))
            {
                this.records.Add(new KeyValuePair<int, object>(gc, reader.dln()));
            }
            else if (((gc >= 0) && (gc <= 9)) || ((gc >= 100) && (gc <= 109)) || ((gc >= 300) && (gc <= 309)) || ((gc >= 410) && (gc <= 419)) || ((gc >= 430) && (gc <= 439)) || ((gc >= 470) && (gc <= 479)) || ((gc >= 999) && (gc <= 1009)))
            {
                // String codes go through ParseUnicode with the document's SHX font setting.
                this.records.Add(new KeyValuePair<int, object>(gc, reader.dkw.entityHolder.ParseUnicode(reader.Value, false, reader.dkw.SHXSettings.UseSHXFonts)));
            }
            else if (((gc >= 10) && (gc <= 59)) || ((gc >= 110) && (gc <= 149)) || ((gc >= 210) && (gc <= 239)) || ((gc >= 460) && (gc <= 469)) || ((gc >= 1010) && (gc <= 1059)))
            {
                this.records.Add(new KeyValuePair<int, object>(gc, reader.DoubleValue));
            }
            else if ((gc >= 290) && (gc <= 299))
            {
                this.records.Add(new KeyValuePair<int, object>(gc, reader.ByteValue));
            }
            else if (((gc >= 60) && (gc <= 79)) || ((gc >= 170) && (gc <= 179)) || ((gc >= 270) && (gc <= 289)) || ((gc >= 370) && (gc <= 389)) || ((gc >= 400) && (gc <= 409)) || ((gc >= 1060) && (gc <= 1070)))
            {
                // Convert.ToInt16 throws OverflowException for values outside the 16-bit range.
                this.records.Add(new KeyValuePair<int, object>(gc, Convert.ToInt16(reader.IntValue)));
            }
            else if (((gc >= 90) && (gc <= 99)) || ((gc >= 420) && (gc <= 429)) || ((gc >= 440) && (gc <= 449)) || (gc == 1071))
            {
                this.records.Add(new KeyValuePair<int, object>(gc, reader.IntValue));
            }
            else
            {
                return false;
            }
            this.hasValue = true;
            return true;
        }

        /// <summary>
        /// Stores o as a record directly; a rejected code is dropped without notice.
        /// </summary>
        internal override void ReadRecord(GroupCode o)
        {
            this.AddRecord(o.Code, o);
        }
    }
}
