using System;
using System.IO;
using System.Drawing;
using System.Collections;

using CADImport.Export.MetaExport;
using CADImport.Export.SimpleCADtoDXF;

namespace MetaRecords
{
    /// <summary>
    /// Holds the source rectangle of an EMF+ image draw and, once SplitImageData runs, the decoded
    /// image.
    /// </summary>
    internal class DrawImageRecord : RecordParser
    {
        internal int RecordType;
        internal GraphicsUnit Unit;
        internal float SourceX;
        internal float SourceY;
        internal float SourceWidth;
        internal float SourceHeight;

        /// <summary>
        /// Set only by SplitImageData; Dispose releases it.
        /// </summary>
        internal Image Picture;

        public DrawImageRecord()
        {
            Unit = GraphicsUnit.Display;
        }

        /// <summary>
        /// Clears Picture after disposing it, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (Picture != null)
            {
                Picture.Dispose();
                Picture = null;
            }
        }

        /// <summary>
        /// Offsets 0, 8, 12, 16 and 20 supply the type and the source rectangle as four 4-byte
        /// floats; bytes 4 to 7 are not read here.
        /// </summary>
        public override void ReadEMFPlusRecord(byte[] arr)
        {
            RecordType = RecordDataReader.GetInt32Value(arr, 0);

            SourceX = RecordDataReader.GetSingleValue(arr, 8);
            SourceY = RecordDataReader.GetSingleValue(arr, 12);
            SourceWidth = RecordDataReader.GetSingleValue(arr, 16);
            SourceHeight = RecordDataReader.GetSingleValue(arr, 20);
        }

        /// <summary>
        /// Only parses the record through the inherited ReadRecord; nothing is drawn.
        /// </summary>
        public void AddToDXF(byte[] arr, EmfTypeRecords emfTpRec)
        {
            ReadRecord(arr, emfTpRec);
        }

        /// <summary>
        /// The image kind is read from offset 4. Any value other than Bitmap or Metafile leaves
        /// Picture as it was, so the previous image or null is returned.
        /// </summary>
        public Image SplitImageData(byte[] arr)
        {
            DrawImageType dIT = (DrawImageType)RecordDataReader.GetInt32Value(arr, 4);

            switch (dIT)
            {
                case DrawImageType.Bitmap:
                    this.Picture = SplitBitmapData(arr);
                    break;
                case DrawImageType.Metafile:
                    this.Picture = SplitMetafileData(arr);
                    break;
            }

            return this.Picture;
        }

        private Image SplitMetafileData(byte[] arr)
        {
            Image trivalImage = null;
            MemoryStream bmpStr = new MemoryStream();
            // Everything from offset 16 to the end is treated as encoded image bytes; a 100-byte
            // array gives 84 bytes.
            int imSize = arr.Length - 16;

            bmpStr.Write(arr, 16, imSize);
            bmpStr.Position = 0;
            trivalImage = Image.FromStream(bmpStr);

            bmpStr.Close();

            return trivalImage;
        }

        /// <summary>
        /// The bitmap header holds width, height, stride, pixel format and a nonzero-means-encoded
        /// flag at offsets 8 to 24, and pixel data starts at 28.
        /// </summary>
        private Image SplitBitmapData(byte[] arr)
        {
            int width = RecordDataReader.GetInt32Value(arr, 8);
            int height = RecordDataReader.GetInt32Value(arr, 12);
            int stride = RecordDataReader.GetInt32Value(arr, 16);
            System.Drawing.Imaging.PixelFormat pixFor = (System.Drawing.Imaging.PixelFormat)RecordDataReader.GetInt32Value(arr, 20);
            int bmpAr = RecordDataReader.GetInt32Value(arr, 24);
            Image trivalImage;
            int imSize = arr.Length - 28;

            // A nonzero flag means the bytes after the header form an encoded image that
            // Image.FromStream can decode.
            if (bmpAr != 0)
            {
                MemoryStream bmpStr = new MemoryStream();
                bmpStr.Write(arr, 28, imSize);
                bmpStr.Position = 0;
                trivalImage = Image.FromStream(bmpStr);

                bmpStr.Close();
            }
            else
            {
                // Raw pixels are copied into unmanaged memory because this Bitmap constructor
                // reads pixels through a pointer, using the given stride for each row.
                IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(imSize);

                System.Runtime.InteropServices.Marshal.Copy(arr, 28, ptr, imSize);

                using (Bitmap wrapped = new Bitmap(width, height, stride, pixFor, ptr))
                {
                    // The copy owns its own pixels, so the result stays valid after the wrapping
                    // Bitmap is disposed and ptr is freed below.
                    trivalImage = new Bitmap(wrapped);
                }
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            }

            return trivalImage;
        }
    }

    internal abstract class PointRecordReader
    {
        /// <summary>
        /// The 16-bit value at offset 2 becomes the Point's first coordinate and the value at
        /// offset 0 its second.
        /// </summary>
        public static Point ReadWMFRecord(byte[] arr)
        {
            int y = RecordReader.ReadInt16(arr, 2);
            int x = RecordReader.ReadInt16(arr, 0);

            return new Point(y, x);
        }

        /// <summary>
        /// Two 32-bit values: x at offset 0, y at offset 4.
        /// </summary>
        public static Point ReadEMFRecord(byte[] arr)
        {
            int x = RecordReader.ReadInt32(arr, 0);
            int y = RecordReader.ReadInt32(arr, 4);

            return new Point(x, y);
        }

        public static Point ReadEMFPlusRecord(byte[] arr)
        {
            return Point.Empty;
        }

        /// <summary>
        /// An EmfTypeRecords value outside the three cases returns Point.Empty.
        /// </summary>
        public static Point ReadRecord(byte[] arr, EmfTypeRecords emfTpRec)
        {
            Point p = Point.Empty;

            switch (emfTpRec)
            {
                case EmfTypeRecords.Wmf:
                    p = ReadWMFRecord(arr);
                    break;
                case EmfTypeRecords.Emf:
                    p = ReadEMFRecord(arr);
                    break;
                case EmfTypeRecords.EmfPlus:
                    p = ReadEMFPlusRecord(arr);
                    break;
            }

            return p;
        }
    }

    internal abstract class PointRecordHelper
    {
        /// <summary>
        /// Reads the same layouts as PointRecordReader: WMF as two 16-bit values in reverse order,
        /// EMF as two 32-bit values.
        /// </summary>
        public static Point ReadWMFRecord(byte[] arr)
        {
            int first = RecordReader.ReadInt16(arr, 2);
            int second = RecordReader.ReadInt16(arr, 0);

            return new Point(first, second);
        }

        public static Point ReadEMFRecord(byte[] arr)
        {
            int x = RecordReader.ReadInt32(arr, 0);
            int y = RecordReader.ReadInt32(arr, 4);

            return new Point(x, y);
        }

        public static Point ReadEMFPlusRecord(byte[] arr)
        {
            return Point.Empty;
        }

        public static Point ReadRecord(byte[] arr, EmfTypeRecords emfTpRec)
        {
            Point result = Point.Empty;

            switch (emfTpRec)
            {
                case EmfTypeRecords.Wmf:
                    result = ReadWMFRecord(arr);
                    break;
                case EmfTypeRecords.Emf:
                    result = ReadEMFRecord(arr);
                    break;
                case EmfTypeRecords.EmfPlus:
                    result = ReadEMFPlusRecord(arr);
                    break;
            }

            return result;
        }
    }

    internal abstract class DxfRecordReader
    {
        /// <summary>
        /// WMF layout: style at 0, width at 2, colour at 6, with the colour converted to a DXF
        /// colour value; mf is not used.
        /// </summary>
        public static BrushInfo ReadWMFRecord(byte[] arr, MetaForm mf)
        {
            BrushInfo p = new BrushInfo();

            p.PenStyle = RecordReader.ReadInt16(arr, 0);
            p.PenWidth = RecordReader.ReadInt16(arr, 2);
            p.PenColor = DXFExport.ColorToDXF(RecordReader.ReadColor(arr, 6));

            return p;
        }

        /// <summary>
        /// EMF layout: Id at 0, then style, width and colour at 4, 8 and 16.
        /// </summary>
        public static BrushInfo ReadEMFRecord(byte[] arr, MetaForm mf)
        {
            BrushInfo p = new BrushInfo();

            p.Id = RecordReader.ReadInt64(arr, 0);
            p.PenStyle = RecordReader.ReadInt32(arr, 4);
            p.PenWidth = RecordReader.ReadInt32(arr, 8);
            p.PenColor = DXFExport.ColorToDXF(RecordReader.ReadColor(arr, 16));

            return p;
        }

        public static BrushInfo ReadEMFPlusRecord(byte[] arr, MetaForm mf)
        {
            return null;
        }

        /// <summary>
        /// Returns null for EMF+ and for unknown kinds, so callers must check the result before
        /// using it.
        /// </summary>
        public static BrushInfo ReadRecord(byte[] arr, MetaForm mf, EmfTypeRecords emfTpRec)
        {
            BrushInfo p = null;

            switch (emfTpRec)
            {
                case EmfTypeRecords.Wmf:
                    p = ReadWMFRecord(arr, mf);
                    break;
                case EmfTypeRecords.Emf:
                    p = ReadEMFRecord(arr, mf);
                    break;
                case EmfTypeRecords.EmfPlus:
                    p = ReadEMFPlusRecord(arr, mf);
                    break;
            }

            return p;
        }
    }

    internal abstract class ShapeRecordReader
    {
        /// <summary>
        /// WMF layout: style at 0, colour at 2, hatch at 6.
        /// </summary>
        public static PenInfo ReadWMFRecord(byte[] arr, MetaForm mf)
        {
            PenInfo b = new PenInfo();

            b.style = RecordReader.ReadInt16(arr, 0);
            b.colorDXF = DXFExport.ColorToDXF(RecordReader.ReadColor(arr, 2));
            b.hatch = RecordReader.ReadInt16(arr, 6);

            return b;
        }

        public static PenInfo ReadEMFRecord(byte[] arr, MetaForm mf)
        {
            PenInfo b = new PenInfo();

            b.Id = (int)RecordReader.ReadInt64(arr, 0);
            b.style = RecordReader.ReadInt32(arr, 4);
            b.colorDXF = DXFExport.ColorToDXF(RecordReader.ReadColor(arr, 8));
            // The hatch field is only read when style is 2; any other style stores -1.
            b.hatch = b.style == 2 ? RecordReader.ReadInt32(arr, 12) : -1;

            return b;
        }

        public static PenInfo ReadEMFPlusRecord(byte[] arr, MetaForm mf)
        {
            return null;
        }

        /// <summary>
        /// Any format outside the three cases returns null.
        /// </summary>
        public static PenInfo ReadRecord(byte[] arr, MetaForm mf, EmfTypeRecords emfTpRec)
        {
            switch (emfTpRec)
            {
                case EmfTypeRecords.Wmf:
                    return ReadWMFRecord(arr, mf);
                case EmfTypeRecords.Emf:
                    return ReadEMFRecord(arr, mf);
                case EmfTypeRecords.EmfPlus:
                    return ReadEMFPlusRecord(arr, mf);
            }

            return null;
        }
    }

    internal class FontRecordReader
    {
        /// <summary>
        /// Size is a float at 4 and the style bits are at 12; the name follows from offset 24 to
        /// the end of the array.
        /// </summary>
        public static FontInfo ReadEMFPlusRecord(byte[] arr)
        {
            FontInfo font = new FontInfo();
            string strg = string.Empty;

            // Each pair of bytes is one 16-bit character code appended to the name, so a name of n
            // characters takes 2n bytes.
            for (int i = 24; i < arr.Length; i += 2)
            {
                strg += System.Convert.ToChar(RecordDataReader.GetInt16Value(arr, i));
            }

            // An empty name keeps whatever default FontInfo already holds.
            if (strg != string.Empty)
            {
                font.fontName = strg;
            }

            font.text_size = RecordDataReader.GetSingleValue(arr, 4);
            font.text_style = RecordDataReader.GetInt32Value(arr, 12);

            return font;
        }

        public static FontInfo ReadWMFRecord(byte[] arr)
        {
            FontInfo font = new FontInfo();

            // Math.Abs makes the height positive whatever its sign in the record.
            font.text_size = Math.Abs(RecordReader.ReadInt16(arr, 0));
            font.m_bItalic = RecordReader.ReadByte(arr, 10) != 0;
            font.m_bUnderlined = RecordReader.ReadByte(arr, 11) != 0;
            font.m_bStrikeout = RecordReader.ReadByte(arr, 12) != 0;
            font.m_weight = RecordReader.ReadInt16(arr, 8);
            font.m_escapement = RecordReader.ReadInt16(arr, 4);

            // The face name is 32 bytes from offset 18, decoded with CADConst.unicode;
            // RecordReader.EmptyString is then stripped from it.
            byte[] subarr = RecordReader.ReadBytes(arr, 18, 32);
            font.fontName = CADImport.CADConst.unicode.GetString(subarr);
            font.fontName = font.fontName.Replace(RecordReader.EmptyString, "");

            // Only italic reaches text_style; underline, strikeout and weight stay in their own
            // fields.
            if (font.m_bItalic)
            {
                font.text_style = (int)FontStyle.Italic;
            }

            return font;
        }

        /// <summary>
        /// EMF layout: Id, height at 4, escapement at 12, weight at 20, flag bytes at 24 to 26, and
        /// a 32-character name at 32.
        /// </summary>
        public static FontInfo ReadEMFRecord(byte[] arr)
        {
            FontInfo font = new FontInfo();
            font.Id = (int)RecordReader.ReadInt64(arr, 0);
            font.text_size = Math.Abs(RecordReader.ReadInt32(arr, 4));
            font.m_bItalic = RecordReader.ReadByte(arr, 24) != 0;
            font.m_bUnderlined = RecordReader.ReadByte(arr, 25) != 0;
            font.m_bStrikeout = RecordReader.ReadByte(arr, 26) != 0;
            font.m_weight = RecordReader.ReadInt32(arr, 20);
            font.m_escapement = RecordReader.ReadInt32(arr, 12);
            font.fontName = new string(RecordReader.ReadChars(arr, 32, 32));
            font.fontName = font.fontName.Replace(RecordReader.EmptyString, "");

            return font;
        }

        public static FontInfo ReadRecord(byte[] arr, EmfTypeRecords emfTpRec)
        {
            switch (emfTpRec)
            {
                case EmfTypeRecords.Wmf:
                    return ReadWMFRecord(arr);
                case EmfTypeRecords.Emf:
                    return ReadEMFRecord(arr);
                case EmfTypeRecords.EmfPlus:
                    return ReadEMFPlusRecord(arr); 
            }
            return null;
        }

    }

    /// <summary>
    /// Only EMF records give a transform; WMF and EMF+ return null.
    /// </summary>
    internal class TransformRecordReader
    {
        public static TransformData ReadEMFPlusRecord(byte[] arr)
        {
            return null;
        }
        public static TransformData ReadWMFRecord(byte[] arr)
        {
            return null;
        }
        public static TransformData ReadEMFRecord(byte[] arr)
        {
            TransformData xf = new TransformData();

            xf.xform = RecordReader.ReadTransform(arr, 0);
            // Flags start at 24, the byte just past six 4-byte values read from offset 0.
            xf.Flags = RecordReader.ReadInt32(arr, 24);

            return xf;
        }

        public static TransformData ReadRecord(byte[] arr, EmfTypeRecords emfTpRec)
        {
            switch (emfTpRec)
            {
                case EmfTypeRecords.Wmf:
                    return ReadWMFRecord(arr);
                case EmfTypeRecords.Emf:
                    return ReadEMFRecord(arr);
                case EmfTypeRecords.EmfPlus:
                    return ReadEMFPlusRecord(arr);

            }
            return null;
        }
    }

    /// <summary>
    /// Holds a point list with one type byte per point; AddToDXF replays them as moves, straight
    /// segments and cubic Béziers.
    /// </summary>
    internal class PolyBezierRecord2 : RecordParser
    {
        /// <summary>
        /// Values of a type byte once its low bit is masked off.
        /// </summary>
        private const int MoveLine = 6;
        private const int polyLine = 2;
        private const int bezierLine = 4;

        int PolyPointsCount;
        int[] m_x;
        int[] m_y;
        byte[] m_type;

        /// <summary>
        /// True means coordinates are 16-bit pairs taking 4 bytes per point, false means 32-bit
        /// pairs taking 8 bytes.
        /// </summary>
        bool flag;

        public PolyBezierRecord2(bool b16Bits)
        {
            this.flag = b16Bits;
        }

        public override void ReadEMFRecord(byte[] arr)
        {
            // The point count is read at offset 16 and sizes all three arrays.
            PolyPointsCount = (int)RecordReader.ReadInt64(arr, 16);
            m_x = new int[PolyPointsCount];
            m_y = new int[PolyPointsCount];
            m_type = new byte[PolyPointsCount];

            // Points start at offset 20; with 16-bit points and a count of 3 they fill bytes 20 to
            // 31, and the type bytes begin at 32.
            int index = 20;
            //read the points
            for (int i = 0; i < this.PolyPointsCount; ++i)
            {
                if (this.flag)
                {
                    m_x[i] = (int)RecordReader.ReadInt16(arr, index);
                    m_y[i] = (int)RecordReader.ReadInt16(arr, index + 2);

                    index += 4;
                }
                else
                {
                    m_x[i] = (int)RecordReader.ReadInt32(arr, index);
                    m_y[i] = (int)RecordReader.ReadInt32(arr, index + 4);

                    index += 8;
                }
            }
            // read the types
            m_type = RecordReader.ReadBytes(arr, index, PolyPointsCount);
        }

        /// <summary>
        /// Walks the points while tracking the current start point; each segment or curve begins
        /// there.
        /// </summary>
        public void AddToDXF(byte[] arr, MetaForm mf, EmfTypeRecords emfTpRec)
        {
            ReadRecord(arr, emfTpRec);

            // Kept in record coordinates and converted only where a segment or curve is emitted.
            int last_MoveLine_x = 0;
            int last_MoveLine_y = 0;
                 
            for (int i = 0; i < PolyPointsCount; i++)
            {
                // The low bit is a separate flag; the remaining bits choose the case, and types
                // outside the three cases are skipped.
                bool bezieNext = ((m_type[i] & 0x01) == 0x01);
                int pointtype = m_type[i] & 0xFE;

                int curr_x = m_x[i];
                int curr_y = m_y[i];

                switch (pointtype)
                {
                    case MoveLine:
                        last_MoveLine_x = curr_x;
                        last_MoveLine_y = curr_y;
                        break;
                    case polyLine:
                        mf.AddLineSegment(new PointF(mf.ToDocumentX(last_MoveLine_x), mf.ToDocumentY(last_MoveLine_y)), new PointF(mf.ToDocumentX(curr_x), mf.ToDocumentY(curr_y)));

                        // When the flag is set the start point stays put, so the next segment also
                        // begins at the same start.
                        if (bezieNext)
                        {
                            continue;
                        }

                        last_MoveLine_x = curr_x;
                        last_MoveLine_y = curr_y;
                        break;
                    // A Bézier entry uses this point and the next two, so two more entries must
                    // follow it.
                    case bezierLine:
                        //Next point is a bezier
                        int startbezier_x = mf.ToDocumentX(curr_x);
                        int startbezier_y = mf.ToDocumentY(curr_y);

                        int ctrlbezier1_x = mf.ToDocumentX(m_x[i + 1]);
                        int ctrlbezier1_y = mf.ToDocumentY(m_y[i + 1]);

                        // The flag from either following point also counts for the whole curve.
                        bezieNext |= ((m_type[i + 1] & 0x01) == 0x01);

                        int ctrlbezier2_x = mf.ToDocumentX(m_x[i + 2]);
                        int ctrlbezier2_y = mf.ToDocumentY(m_y[i + 2]);

                        bezieNext |= ((m_type[i + 2] & 0x01) == 0x01);

                        // The curve points are the start point, then the three consumed points in
                        // order, all at Z = 0.
                        DXFPoint[] pt = new DXFPoint[4];
                        pt[0] = new DXFPoint(mf.ToDocumentX(last_MoveLine_x), mf.ToDocumentY(last_MoveLine_y), 0);
                        pt[1] = new DXFPoint((float)startbezier_x, (float)startbezier_y, 0);
                        pt[2] = new DXFPoint((float)ctrlbezier1_x, (float)ctrlbezier1_y, 0);
                        pt[3] = new DXFPoint((float)ctrlbezier2_x, (float)ctrlbezier2_y, 0);

                        DrawBezier(mf, pt);

                        // Without any flag, the curve's last point becomes the new start, stored
                        // raw like the other start values.
                        if (!bezieNext)
                        {
                            last_MoveLine_x = m_x[i + 2];
                            last_MoveLine_y = m_y[i + 2];
                        }

                        // Together with the loop's i++, this moves past the two extra points
                        // consumed by the curve.
                        i += 2;
                        break;
                }
            }
        }

        /// <summary>
        /// Emits one polybezier through mf.dxfExport using the current brush's colour and width.
        /// </summary>
        void DrawBezier(MetaForm mf, DXFPoint[] points)
        {
            // The points list is replaced before the brush check, so it ends up empty even when
            // nothing is drawn.
            mf.dxfData.points = new ArrayList();

            if (mf.currentBrush == null)
            {
                return;
            }

            for (int i = 0; i < points.Length; i++)
            {
                mf.dxfData.points.Add(points[i]);
            }

            mf.dxfData.color = mf.currentBrush.PenColor;
            mf.dxfData.thickness = mf.currentBrush.PenWidth;

            mf.dxfExport.AddPolyBezier(mf.dxfData, 0);
        }
    }

    internal class RectangleRecord : RecordParser
    {
        internal Rectangle Bounds;

        public override void ReadEMFRecord(byte[] arr)
        {
            // Read out the dimensions
            Bounds = RecordReader.ReadRectangle32(arr, 0);
        }

        /// <summary>
        /// WMF stores bottom, right, top, left; left 10, top 20, right 110, bottom 70 gives
        /// Rectangle(10, 20, 100, 50).
        /// </summary>
        public override void ReadWMFRecord(byte[] arr)
        {
            int bottom = RecordReader.ReadInt16(arr, 0);
            int right = RecordReader.ReadInt16(arr, 2);
            int top = RecordReader.ReadInt16(arr, 4);
            int left = RecordReader.ReadInt16(arr, 6);

            Bounds = new Rectangle(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// WMF rectangles are parsed but only EMF ones are drawn, and only when a current pen
        /// exists to supply the colour.
        /// </summary>
        public void AddToDXF(byte[] arr, MetaForm mf, EmfTypeRecords emfTpRec)
        {
            ReadRecord(arr, emfTpRec);

            if (emfTpRec == EmfTypeRecords.Emf)
            {
                if (mf.currentPen == null)
                {
                    return;
                }

                mf.dxfData.color = mf.currentPen.colorDXF;
                mf.AddRectangle(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height, true);
            }            
        }
    }

    internal class TransformData
    {
        public int Flags;
        /// <summary>
        /// Starts as 1, 0, 0, 1, 0, 0 until ReadEMFRecord replaces it.
        /// </summary>
        public float[] xform = new float[] { 1f, 0f, 0f, 1f, 0f, 0f };
    }

    internal abstract class RecordDataReader
    {

        // Various byte conversion functions
        public static float GetSingleValue(byte[] arr, int beginIndex)
        {
            // Copies four bytes and decodes them in the machine's byte order through BitConverter;
            // beginIndex + 3 must lie inside arr.
            return System.BitConverter.ToSingle(new byte[] { arr[beginIndex], arr[beginIndex + 1], arr[beginIndex + 2], arr[beginIndex + 3] }, 0);
        }

        public static int GetInt32Value(byte[] arr, int beginIndex)
        {
            return System.BitConverter.ToInt32(new byte[] { arr[beginIndex], arr[beginIndex + 1], arr[beginIndex + 2], arr[beginIndex + 3] }, 0);
        }

        public static int GetInt16Value(byte[] arr, int beginIndex)
        {
            return System.BitConverter.ToInt16(new byte[] { arr[beginIndex], arr[beginIndex + 1] }, 0);
        }

        /// <summary>
        /// Shifts flag right by cn and subtracts 1; flag 0x300 with cn 8 gives 2.
        /// </summary>
        public static TypeObject GetTypeObject(int flag, byte cn)
        {
            return (TypeObject)((flag >> cn) - 1);
        }

        public static int GetTypeObjectInt(int flag, byte cn)
        {
            return (flag >> cn);
        }

        /// <summary>
        /// The colour is read 8 bytes past cn.
        /// </summary>
        public static int SplitBrushData(byte[] arr, int cn)
        {
            return RecordUtils.ReadColor(arr, EmfTypeRecords.EmfPlus, cn + 8);
        }

        /// <summary>
        /// Returns the offset just past a variable-length pen block whose optional fields are
        /// flagged by the nibbles of val, starting from a fixed 0x14.
        /// </summary>
        public static int SplitPenData(byte[] arr, int val)
        {
            // The low nibble, the next nibble and the third nibble are each shifted down to 0 to
            // 15; penSize keeps every bit from 12 up.
            int penAli = val & 0x0F;
            int penJon = GetTypeObjectInt(val & 0xF0, 4);
            int penDa = GetTypeObjectInt(val & 0xF00, 8);
            int penSize = GetTypeObjectInt(val, 12);
            int cn = 0x14;

            // Bit 0 of the low nibble adds 24 bytes; each other bit checked below adds 4.
            if ((penAli & 0x01) != 0)
            {
                cn += 0x18;
            }
            if ((penAli & 0x02) != 0)
            {
                cn += 4;
            }
            if ((penAli & 0x04) != 0)
            {
                cn += 4;
            }
            if ((penAli & 0x08) != 0)
            {
                cn += 4;
            }
            if ((penJon & 0x01) != 0)
            {
                cn += 4;
            }
            if ((penJon & 0x02) != 0)
            {
                cn += 4;
            }
            if ((penJon & 0x04) != 0)
            {
                cn += 4;
            }
            if ((penJon & 0x08) != 0)
            {
                cn += 4;
            }
            // Counted fields read a 32-bit count at cn, then skip the count plus either count × 4
            // bytes or count bytes.
            if ((penDa & 0x01) != 0)
            {
                int arr1 = 0;
                // A count that would run past the array is taken as 0, but cn still moves on by 4.
                if (cn + 4 <= arr.Length)
                {
                    arr1 = GetInt32Value(arr, cn);
                }
                cn += 4;
                cn += arr1 * 4;
            }
            if ((penDa & 0x02) != 0)
            {
                cn += 4;
            }
            if ((penDa & 0x04) != 0)
            {
                int arr2 = 0;
                if (cn + 4 <= arr.Length)
                {
                    arr2 = GetInt32Value(arr, cn);
                }
                cn += 4;
                cn += arr2 * 4;
            }
            if ((penDa & 0x08) != 0)
            {
                int arr3 = 0;
                if (cn + 4 <= arr.Length)
                {
                    arr3 = GetInt32Value(arr, cn);
                }
                cn += 4;
                cn += arr3;
            }
            // Only a value of exactly 1 above bit 12, that is val from 0x1000 to 0x1FFF, adds this
            // counted field.
            if (penSize == 1)
            {
                int arr4 = 0;
                if (cn + 4 <= arr.Length)
                {
                    arr4 = GetInt32Value(arr, cn);
                }
                cn += 4;
                cn += arr4;
            }

            // For val 0x103 and a count of 2 at offset 48: 20 + 24 + 4 = 48, then 48 + 4 + 8 = 60.
            return cn;
        }
    }

    /// <summary>
    /// Record count, bounds and resolution for a metafile; resolution is 96 in each axis until set.
    /// </summary>
    internal class MetafileHeader
    {
        public int m_numRecords;
        public Rectangle m_bounds;
        public int m_dpiX = 96;
        public int m_dpiY = 96;
    }
}
