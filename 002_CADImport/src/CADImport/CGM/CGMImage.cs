/*
 * Converts a Computer Graphics Metafile, in either its binary or its clear-text encoding, into
 * entities, styles, line types and a layer held by the CADImage converter. LoadFromStream copies
 * the whole stream into dataBytes and checks the first two bytes to choose the encoding. It then
 * builds the matching element lookup table and runs ParseBinary or ParseClearText, which read
 * elements in file order and send each one to a reader method. Attribute readers only change
 * shared fields, such as line, edge, fill and text properties, precisions, scaling and the
 * palette, so they must come before the geometry that uses them. Geometry readers build entities
 * and pass them through AddEntity or AddEntities, which apply those fields, add fills or hatches
 * and register the results. Binary segments are stored as byte copies and replayed by
 * RenderSegments after the main pass, which swaps dataBytes and position for each segment and
 * restores them at the end.
 */
#region Using directives

using System;
using System.Text;
using System.Drawing;
using System.Collections;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CADImport.CGM;

using CadDrawing;
#endregion

namespace CADImport.CGM
{
    /// <summary>
    /// Each instance parses one stream. ReleaseResource runs at the end of every LoadFromStream and
    /// sets decoder and elementTable to null, and the parsers depend on both.
    /// </summary>
    public class CGMImage : CADImage
    {
        #region Fields
        /// <summary>
        /// Keyword values compared against clear-text tokens. DIRECT selects mode 0 in
        /// ReadColorMode and ReadMarkerSizeMode. NOTFINAL keeps a text pending for later append
        /// elements. PIE picks a pie closure instead of a chord. CLOSEVIS starts a new polygon
        /// inside a clear-text polygon set.
        /// </summary>
        private static readonly string DirectValue = "DIRECT";
        private static readonly string NotFinalValue = "NOTFINAL";
        private static readonly string PieValue = "PIE";
        private static readonly string CloseVisibleValue = "CLOSEVIS";
        /// <summary>
        /// Must equal the length of boundaryTypes, because AddFill walks indices 0 to 4 of that
        /// array and switches on the index found.
        /// </summary>
        private const int BoundaryTypeCount = 5;

        /// <summary>
        /// Holds the VDC type and its real, index and integer precisions. Real drives ConvertReal
        /// for real-valued coordinates, widths and character heights, and Index is the precision of
        /// a tile's compression type.
        /// </summary>
        private VDCPrecision vdcPrecision;//VDC precision
        /// <summary>
        /// Precision used by ReadReal for tile cell sizes and by ReadCharExpansion for four-byte
        /// values. It is set by binary element 80.
        /// </summary>
        private RealPrecision realPrecision = RealPrecision.Fixed;
        /// <summary>
        /// Precision of plain integers for ReadInt and CopySegment. The IntPrecision value doubles
        /// as the number of bytes read, and ReadIntPrecision sets it to bits / 8.
        /// </summary>
        private IntPrecision integerPrecision = IntPrecision.ShortInt;
        /// <summary>
        /// Byte count of segment identifiers read by the segment begin and segment copy elements.
        /// </summary>
        private IntPrecision indexPrecision = IntPrecision.ShortInt;
        /// <summary>
        /// Used by BckColor and as the reference colour in CorrectColor. Palette entry zero, or the
        /// first entry of a new binary palette, replaces it until the picture body starts.
        /// </summary>
        private Color backgroundColor = Color.White;
        /// <summary>
        /// Stays -1 until a binary VDC integer precision element is read. ReadVdcRealPrecision
        /// compares it with 16.
        /// </summary>
        private int vdcIntegerPrecision;//VDC integer precision
        /// <summary>
        /// Holds the whole input, one byte longer than dataLength. While segments are replayed it
        /// temporarily points at one segment's bytes.
        /// </summary>
        private byte[] dataBytes;//file bytes array
        private long dataLength;//bytes array length
        private DRect charOrientation;
        /// <summary>
        /// Palette addressed by index. Clear text appends entries to it, while the binary colour
        /// table clears it and pads it with clByBlock up to the start index. Null means no palette
        /// yet, and ReadIndexedColor and ReadFillColorIndex handle index 3 differently in that
        /// case.
        /// </summary>
        private ArrayList paletteColors;//colors palette
        private int colorSelectionMode;
        /// <summary>
        /// Lower and upper component values from the binary colour value extent. NormalizeColor
        /// maps this range onto 0..255, so the defaults 0 and 255 leave components unchanged.
        /// </summary>
        private DPoint colorExtentMin = DPoint.Empty;
        private DPoint colorExtentMax = new DPoint(255d, 255d, 255d);
        /// <summary>
        /// Bytes per colour component: the binary colour precision in bits divided by 8, or in
        /// clear text the precision value divided by 255.
        /// </summary>
        private int colorPrecisionBytes = 1;
        /// <summary>
        /// Multiplier for masked long integer coordinates when the VDC type is not real. It is 1 by
        /// default, and description markers set it to 2⁻¹⁴.
        /// </summary>
        private double vdcScale;
        private EntProperty edgeProperty;
        /// <summary>
        /// Set by ReadByte whenever an offset falls at or past dataLength. SkipApsAttribute stops
        /// on it, and LoadFromStream recomputes it after a binary parse.
        /// </summary>
        private bool isEndOfData;
        private string metafileName;
        private Color fillColor = CADConst.clNone;
        /// <summary>
        /// Whether the current fill should be drawn. NeedFill reads it, and several colour readers
        /// clear it when no fill colour was set since the last fill.
        /// </summary>
        private bool fillVisible;
        /// <summary>
        /// Records that a fill colour was set explicitly. While it is false, line, edge and binary
        /// RGB colour readers clear fillVisible. AddFill resets it after each fill.
        /// </summary>
        private bool fillColorDefined;
        /// <summary>
        /// Width and Height keep the two field widths of the VDC real precision. MaskValue shifts
        /// only when they differ, and ReadVdcRealPrecision uses their sum to decide on long
        /// coordinates.
        /// </summary>
        private Size realPrecisionWidths;
        private int hatchIndex;
        /// <summary>
        /// Read cursor into dataBytes. In binary mode each reader starts with it on the element's
        /// two-byte header.
        /// </summary>
        private int position;
        /// <summary>
        /// Recorded segments by identifier. Each record holds the element bytes between the begin
        /// and end elements and the line and edge visibilities in force at the end.
        /// </summary>
        private Dictionary<int, SegmentRecord> segments;
        /// <summary>
        /// Segment copies queued together with the offset in force when the copy element was met.
        /// RenderSegments replays them in order, including copies appended during the replay.
        /// </summary>
        private List<KeyValuePair<DPoint, SegmentRecord>> segmentCopies;
        /// <summary>
        /// Offset of the first element after a segment begin. It is nonzero while a segment is
        /// being recorded, which makes AddEntity drop entities and CopySegment skip queueing.
        /// </summary>
        private int segmentStart;
        private int segmentId;
        /// <summary>
        /// Added to every point by TransformPoint before metric scaling, so replayed segment copies
        /// land at their offset.
        /// </summary>
        private DPoint segmentOffset = DPoint.Empty;
        /// <summary>
        /// Dispatch number of the element being handled. AddEntities and ReadPolygonBinary test it
        /// for 34 after dispatch, so it must not change while an element is being read.
        /// </summary>
        private int elementIndex;
        /// <summary>
        /// Interior style: clear text stores 0 for hollow or empty, 3 for hatch and 1 for any other
        /// keyword, while the binary path stores the raw integer. Bit 0 decides whether NeedFill
        /// may fill.
        /// </summary>
        private int interiorStyle;
        private bool isBinary;
        /// <summary>
        /// When true, coordinates are read as 32-bit values and converted through MaskValue and
        /// vdcScale. Precision, description and font-list heuristics set it.
        /// </summary>
        private bool isLongVdc;
        private bool isSignedVdc;
        /// <summary>
        /// True when the binary palette has exactly two entries. Indexed cell pixels are then one
        /// byte instead of two.
        /// </summary>
        private bool isTwoColorPalette;
        /// <summary>
        /// When true, scaleFactor multiplies points, widths, character height and any radius read
        /// with applyScaling.
        /// </summary>
        private bool isMetricScaling;
        /// <summary>
        /// Last token produced by ReadToken. Clear-text readers parse it right after each call.
        /// </summary>
        private string token;
        /// <summary>
        /// Clear text maps upper-case keywords to their insertion number, which is the dispatch
        /// number. Binary maps increasing keys from -1 to decoders holding header fields, so the
        /// list position that FindElement returns equals the insertion order.
        /// </summary>
        private SortedList elementTable;
        private CADLayer layer;//file uses only one default layer
        private EntProperty lineProperty;
        /// <summary>
        /// Scale given to the CGMType line types when they are created and again when ApplyProperty
        /// assigns one to an entity.
        /// </summary>
        private float lineTypeScale;
        /// <summary>
        /// Dash and gap lengths of the patterns that CreateLineTypes builds. A gap enters a pattern
        /// as a negative length.
        /// </summary>
        private double dashLength = 1.5;
        private double gapLength = 0.5;
        private int auxiliaryMode;
        /// <summary>
        /// NeedFill, AddFill and ReadPolygonBinary branch on it. The constructor sets it to 0.
        /// </summary>
        private int fillMode;
        /// <summary>
        /// Version number from the metafile version element. NeedFill, AddFill,
        /// ReadVdcRealPrecision and ReadEdgeVisibilityBinary behave differently for particular
        /// versions.
        /// </summary>
        private int metafileVersion;
        public CGMProgressEvent progress;
        /// <summary>
        /// Splits two header bytes into fields and combines bytes into integers.
        /// ReadParameterLength depends on the fields from the most recent header.
        /// </summary>
        private ParameterDecoder decoder;
        /// <summary>
        /// Profile string cut out of the binary metafile description. It is compared with
        /// CgmConstants markers to switch on long signed coordinates.
        /// </summary>
        private string profileId;
        /// <summary>
        /// Text entity waiting for append-text elements. It is added when a final flag arrives, or
        /// at the end of parsing if it is still open.
        /// </summary>
        private CADText pendingText;
        /// <summary>
        /// X keeps the horizontal and Y the vertical alignment code. Clear text stores the values
        /// for entity alignment directly, while ReadTextBinary maps binary codes first.
        /// </summary>
        private Point textAlignment;
        private Color textColor;
        private int textFontIndex;
        private double charHeight;
        private double charExpansion;
        /// <summary>
        /// Kind of element being turned into entities. AddEntities, NeedFill and AddFill read it,
        /// and AddEntities resets it to None afterwards, so each reader sets it before adding.
        /// </summary>
        private CGMTypeEntity currentType;
        /// <summary>
        /// Byte distance between progress reports, one thirtieth of the data length.
        /// </summary>
        private int progressStep;
        private int lastProgressPosition;
        /// <summary>
        /// Metric scale factor, stored in all three components by ReadScalingMode.
        /// </summary>
        private DPoint scaleFactor;
        /// <summary>
        /// A thousandth of the VDC extent size. ReadWidth multiplies scaled-mode widths by its X
        /// component when it is not one.
        /// </summary>
        private DPoint vdcExtentScale;
        /// <summary>
        /// Binary VDC type. A value of 1 means real coordinates, which are then read as 32-bit
        /// values and decoded by ConvertReal.
        /// </summary>
        private int vdcType;
        /// <summary>
        /// True between figure begin and end. Geometry then collects in figureEntities instead of
        /// being added on its own, and AddEntities uses the edge property.
        /// </summary>
        private bool inFigure;
        /// <summary>
        /// Set at the picture-body element. Before it, a colour table also sets the background
        /// colour.
        /// </summary>
        private bool pictureBodyStarted;
        /// <summary>
        /// Polylines collected for the current figure. EndFigure adds them together as one polygon
        /// group.
        /// </summary>
        private CADEntityCollection figureEntities = new CADEntityCollection();
        /// <summary>
        /// Entity types that AddFill can turn into boundary loops. Their order matches the switch
        /// cases in AddFill.
        /// </summary>
        private readonly EntityType[] boundaryTypes = new EntityType[] { EntityType.Polyline, EntityType.Circle, EntityType.Ellipse, EntityType.Spline, EntityType.Arc };
        private byte[] readBuffer;
        /// <summary>
        /// Number of bytes to read for each RealPrecision value, indexed by that value's number.
        /// </summary>
        private readonly byte[] realPrecisionSizes = new byte[] { 4, 4, 8, 4, 8 };
        /// <summary>
        /// End offset of each partition of the current binary element, filled by ReadElementHeader.
        /// ReadTile copies tile data up to each of these ends.
        /// </summary>
        private List<int> partitionEnds = new List<int>();
        /// <summary>
        /// Offset of the element after the current one. ParseBinary jumps there after every reader,
        /// so where a reader leaves position does not affect the next element.
        /// </summary>
        private int nextElementPosition;
        /// <summary>
        /// Tile array being assembled between the begin and end tile-array elements.
        /// </summary>
        private TileLayout tileLayout;
        /// <summary>
        /// Offset of the current cell array element. ReadPartitionHeader never searches back to or
        /// past it.
        /// </summary>
        private int cellArrayStart;
        /// <summary>
        /// Offset at which the current cell-array partition ends. ReadRun reads a new partition
        /// header when position reaches it.
        /// </summary>
        private int partitionEnd;
        private byte[] pixelBytes = new byte[3];
        /// <summary>
        /// Number of cells covered by the last run read by ReadRun.
        /// </summary>
        private int runLength;
        /// <summary>
        /// Cell representation code from the binary cell array. It chooses between run-length and
        /// packed decoding and between direct and indexed pixels.
        /// </summary>
        private int cellRepresentation;
        private Color pixelColor;
        /// <summary>
        /// True when pixels are three RGB bytes rather than palette indices.
        /// </summary>
        private bool directCellColors;
        /// <summary>
        /// Set when sizes or run lengths are out of range. The cell array is then not added.
        /// </summary>
        private bool cellArrayAborted;
        /// <summary>
        /// True when the first word of the cell data is negative. Each row then starts with two
        /// extra bytes.
        /// </summary>
        private bool cellsPartitioned;
        private Bitmap cellBitmap;
        /// <summary>
        /// Mirror origin for each axis: the last cell index when that axis runs reversed, else 0.
        /// The target pixel is then |origin − index|.
        /// </summary>
        private DPoint cellOrigin;
        /// <summary>
        /// Cell counts for each axis. They are decremented to last indices once the bitmap has been
        /// created.
        /// </summary>
        private DPoint cellCount;
        /// <summary>
        /// Corner points of the cell array after TransformPoint.
        /// </summary>
        private DPoint[] cellCorners = new DPoint[3];
        /// <summary>
        /// Byte length of the current polygon element. ReadPolygonSetBinary reuses it as its point
        /// count.
        /// </summary>
        private int parameterLength;
        /// <summary>
        /// Polyline that AddVertex appends to while a binary polygon or rectangle is read.
        /// </summary>
        private CADPolyLine currentPolyline;
        #endregion

        #region Constructor

        public CGMImage()
        {
            // Converter sections and font settings are prepared first, with SHX fonts off and
            // TrueType fonts on, so the default style and later font styles go into initialized
            // sections.
            Converter.InitializeSections();
            Converter.SHXSettings.UseSHXFonts = false;
            Converter.SHXSettings.UseMultyTTFFonts = true;
            Converter.SHXSettings.UseTTFFonts = true;
            progress = new CGMProgressEvent(OnProgress);
            token = string.Empty;
            dataLength = 0L;
            currentType = CGMTypeEntity.None;
            fillVisible = false;
            fillColorDefined = false;
            elementTable = new SortedList();
            isBinary = false;
            fillMode = 0;
            lineTypeScale = 1f;
            decoder = new ParameterDecoder();
            isLongVdc = false;
            pendingText = null;
            vdcScale = 1d;
            isTwoColorPalette = false;
            profileId = string.Empty;
            // -1 marks that no VDC integer precision has been read yet.
            vdcIntegerPrecision = -1;
            // Unequal widths make MaskValue apply its shift until a VDC real precision element
            // supplies other widths.
            realPrecisionWidths.Width = 16;
            realPrecisionWidths.Height = 0;
            // Each EntProperty gets its own width array, so the line and edge properties do not
            // share one.
            edgeProperty = default(EntProperty);
            edgeProperty.wdtArray = new double[4];
            lineProperty = default(EntProperty);
            lineProperty.wdtArray = new double[4];
            // Character height used until a height element is read. ReadScalingMode multiplies it
            // when metric scaling is found.
            charHeight = 40d;
            ResetTextAttributes();
            // Lines start visible and edges hidden, with no fill and hatch index 1.
            ApplyVisibility((short)1, (short)0);
            segments = new Dictionary<int, SegmentRecord>();
            segmentCopies = new List<KeyValuePair<DPoint, SegmentRecord>>();
            // VDC starts as real with fixed-point reals and two-byte indices and integers, until
            // precision elements change it.
            vdcPrecision.Type = VDCType.Real;
            vdcPrecision.Real = RealPrecision.Fixed;
            vdcPrecision.Index = IntPrecision.ShortInt;
            vdcPrecision.Integer = IntPrecision.ShortInt;
            // Runs last because it needs the sections prepared above.
            InitializeDefaultStyle();
        }

        /// <summary>
        /// Called at construction and before each segment is replayed, so a segment does not
        /// inherit text colour, alignment or expansion from the surrounding element stream.
        /// </summary>
        private void ResetTextAttributes()
        {
            textColor = CADConst.clByBlock;
            textAlignment = new Point(0, 0);
            charExpansion = 1d;
        }

        /// <summary>
        /// RenderSegments calls this with the visibilities saved in a segment record before
        /// replaying a copy. That also resets colours, interior style, fill and hatch index for the
        /// copy.
        /// </summary>
        private void ApplyVisibility(short lineVisibility, short edgeVisibility)
        {
            lineProperty.Color = CADConst.clByBlock;
            lineProperty.Visibility = lineVisibility;
            edgeProperty.Color = CADConst.clByBlock;
            edgeProperty.Visibility = edgeVisibility;
            interiorStyle = 0;
            fillColor = CADConst.clNone;
            hatchIndex = 1;
        }

        private void InitializeDefaultStyle()
        {
            // A text entity is loaded before Styles[0] is read. That first style, the one used
            // with the default font index 0, is then set to Arial.
            CADText text = new CADText();
            Converter.Loads(text);
            CADStyle cgmStyleEntity = (CADStyle)Converter.Styles[0];
            cgmStyleEntity.FontName = "Arial";
            cgmStyleEntity.PrimaryFont = "arial.ttf";
        }

        #endregion
        #region public override

        public override bool IsShowLineWeight
        {
            get { return false; }
        }
        #endregion
        #region Override Members

        internal override int BckColor
        {
            get
            {
                // Without correction the base class value is returned unchanged.
                if (!AllowColorCorrection)
                {
                    return base.BckColor;
                }
                // The component sum ranges from 0 to 765, and above 382, about half, the next
                // colour becomes black so it contrasts. White (765) gives black, and a grey of
                // (100,100,100) with sum 300 gives white.
                int sumColorBck = backgroundColor.R + backgroundColor.G + backgroundColor.B;
                Painter.SetNextColor(sumColorBck > 382 ? Color.Black : Color.White);
                return backgroundColor.ToArgb();
            }
        }

        public bool AllowColorCorrection
        { get; set; } = true;

        internal override Color PenColor
        {
            get
            {
                // A fill colour still at the default placeholder takes the current pen colour
                // before the base class computes the pen.
                if (Painter.fillColor == CADConst.defaultColor) { Painter.fillColor = Painter.curColor; }
                return base.PenColor;
            }
        }

        #endregion

        #region NonpublicMembers

        private Color GetPaletteColor(int index)
        {
            // Returns clByBlock when there is no palette or the index lies outside it, so bad
            // indices do not throw.
            if (paletteColors != null && index < paletteColors.Count && index > -1)
            {
                return (Color)paletteColors[index];
            }
            return CADConst.clByBlock;
        }

        private byte ReadByte(int offset)
        {
            // Reads past the end return 0 and raise isEndOfData instead of throwing, which lets
            // readers run off the end of truncated data.
            if (offset < dataLength)
            {
                return dataBytes[offset];
            }
            isEndOfData = true;
            return 0;
        }

        private short ReadInt16(int offset)
        {
            return decoder.TwoToOne(ReadByte(offset), ReadByte(offset + 1));
        }

        private int ReadInt32(int offset)
        {
            return decoder.FourToOne(ReadByte(offset), ReadByte(offset + 1), ReadByte(offset + 2), ReadByte(offset + 3));
        }

        /// <summary>
        /// Reversing the four stored bytes lets BitConverter.ToSingle, which uses host byte order,
        /// read a big-endian float on a little-endian host.
        /// </summary>
        private byte[] ReadReversedBytes(int offset)
        {
            return new byte[] { ReadByte(offset + 3), ReadByte(offset + 2), ReadByte(offset + 1), ReadByte(offset) };
        }

        private int ReadParameterLength()
        {
            // Expects position on the element header and decoder fields from that header. It skips
            // the two header bytes and returns the length in bytes, leaving position at the first
            // parameter byte.
            position += 2;
            int length = decoder.parameters.Param3;
            // A length field of 31 means the real length is in the next 16-bit word. The cursor
            // then moves 2 bytes, the word is read, and the cursor moves 2 more.
            if (length == 31)
            {
                length = decoder.TwoToOne(ReadByte(position), ReadByte(position + 1));
                position += 2;
            }
            return length;
        }

        /// <summary>
        /// Releases resources.
        /// </summary>
        private void ReleaseResource()
        {
            // Runs at the end of every LoadFromStream and in Dispose. Afterwards decoder,
            // elementTable and progress are null.
            if (paletteColors != null)
            {
                paletteColors.Clear();
            }
            paletteColors = null;
            metafileName = null;
            token = null;
            if (elementTable != null)
            {
                elementTable.Clear();
            }
            elementTable = null;
            layer = null;
            progress = null;
            decoder = null;
            profileId = null;
            pendingText = null;
        }

        public override void Dispose()
        {
            this.ReleaseResource();
            base.Dispose();
        }

        /// <summary>
        /// reset fields
        /// </summary>
        private void resetVariables()
        {
            // Per-load reset of the coordinate and scaling state that description, precision and
            // scaling elements change.
            isEndOfData = false;
            isLongVdc = false;
            vdcScale = 1d;
            isSignedVdc = false;
            lastProgressPosition = 0;
            // Unit factors mean no extra scaling until a scaling mode or VDC extent element is
            // read.
            scaleFactor = new DPoint(1d, 1d, 1d);
            isMetricScaling = false;
            vdcExtentScale = new DPoint(1d, 1d, 1d);
        }
        #endregion
        #region Loading from file

        /// <summary>
        /// This function loads CGM from file.
        /// </summary>
        /// <param name="path"></param>
        public override void LoadFromFile(string path)
        {
            System.IO.Stream sourceStream = null;
            try
            {
                // Any exception from opening or parsing is swallowed, and the stream is disposed
                // in every case.
                sourceStream = System.IO.File.OpenRead(path);
                this.LoadFromStream(sourceStream);
                GetExtents();
            }
            catch (Exception)
            {
            }
            finally
            {
                CADConst.DisposeObject(sourceStream);
                sourceStream = null;
            }
        }

        public override void LoadFromStream(System.IO.Stream stream)
        {
            try
            {
                if (CADImage.IsTest())
                    this.isTestFile = true;

                dataLength = 0L;
                dataBytes = null;
                dataLength = stream.Length;
                // One extra byte is allocated beyond the stream length, but ReadByte still stops
                // at dataLength.
                dataBytes = new byte[dataLength + 1L];
                stream.Read(dataBytes, 0, (int)dataLength);

                if (dataLength > 0L)
                {
                    position = 0;
                    resetVariables();
                    // Gives about thirty progress steps: a 3000-byte file has a step of 100 bytes.
                    progressStep = (int)Math.Round(dataLength / 30d);
                    OnProgress(ProgressStage.Starting, 1, (int)dataLength);
                    // The encoding must be known before the element table is built, because the
                    // two tables differ.
                    DetectBinaryFormat();
                    InitializeElementTable();
                    if (isBinary)
                    {
                        ParseBinary();
                        // Segments are replayed only after the main pass, when all definitions and
                        // queued copies are known.
                        RenderSegments();
                        // After the replay the cursor is back at the end of the main pass.
                        // isEndOfData is true unless at least two bytes remain there and they are
                        // 0 followed by 64.
                        isEndOfData = position >= dataLength - 1L || ReadByte(position) != 0 || !(ReadByte(position + 1) == 64);
                    }
                    else
                    {
                        ParseClearText();
                    }
                    OnProgress(ProgressStage.Ending, position, (int)dataLength);
                    this.FinishLoading(Converter);
                    GetExtents();
                }
                else
                {
                    isEndOfData = false;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs even when parsing threw, and the exception itself is discarded.
                ReleaseResource();
                this.UnMapping();
            }
        }
        #endregion

        #region Clear text encoding

        private void ParseClearText()
        {
            pendingText = null;
            // Each pass reads one keyword token. A status of 0 (end of data) or a set sortedFlag
            // on the converter stops the loop.
            for (byte result = ReadToken(); result > 0 && !Converter.sortedFlag; result = ReadToken())
            {
                // The SortedList keeps keys in alphabetical order, so IndexOfKey gives a list
                // position and GetByIndex turns it into the number stored at insertion, which the
                // cases below use. For example, BEGPIC was the third keyword added, so it maps to
                // 2 and calls CreateLineTypes.
                elementIndex = elementTable.IndexOfKey(token.ToUpper());
                if (elementIndex > -1)
                {
                    elementIndex = Convert.ToInt32(elementTable.GetByIndex(elementIndex));
                }
                else if (result == 1)
                {
                    SkipApsAttribute(); // parameters of an element not in the table (MFDESC ...) are not keywords
                }
                // Numbers without a case, such as 4 for CHARCODING, have no handler. Their
                // parameters are met as tokens by the following passes.
                switch (elementIndex)
                {
                    case 0:
                        ReadBackgroundColor();
                        break;
                    case 1:
                        ReadMetafileName();
                        break;
                    case 2:
                        CreateLineTypes();
                        break;
                    case 3:
                        pictureBodyStarted = true;
                        break;
                    case 5:
                        ReadCharHeight();
                        break;
                    case 9:
                        ReadCharOrientation();
                        break;
                    case 11:
                        ReadColorPrecision();
                        break;
                    case 12:
                        ReadColorMode();
                        break;
                    case 13:
                        ReadLine();
                        break;
                    case 14:
                        ReadWidthMode(ref lineProperty);
                        break;
                    case 15:
                        ReadMarkerSizeMode();
                        break;
                    case 16:
                        ReadEdgeColor();
                        break;
                    case 17:
                        ReadEdgeType();
                        break;
                    case 18:
                        ReadEdgeVisibility();
                        break;
                    case 19:
                        ReadEdgeWidth();
                        break;
                    case 20:
                        ReadWidthMode(ref edgeProperty);
                        break;
                    case 22:
                        ReadMetafileVersion();
                        break;
                    case 23:
                        ReadEllipse();
                        break;
                    case 26:
                        ReadFillColor();
                        break;
                    case 27:
                        ReadFontList();
                        break;
                    case 30:
                        ReadInteriorStyle();
                        break;
                    case 31:
                        ReadPolygon();
                        break;
                    case 32:
                        ReadRectangle();
                        break;
                    case 33:
                        ReadScaleMode();
                        break;
                    case 34:
                        ReadTextColor();
                        break;
                    case 35:
                        ReadTextFontIndex();
                        break;
                    case 39:
                        ReadRestrictedText();
                        break;
                    case 40:
                        ReadLineType();
                        break;
                    case 41:
                        ReadLineColor();
                        break;
                    case 42:
                        ReadLineWidth();
                        break;
                    case 43:
                        ReadCircle();
                        break;
                    case 44:
                        ReadPolyBezier();
                        break;
                    case 45:
                        inFigure = true;
                        break;
                    case 46:
                        inFigure = false;
                        break;
                    case 50:
                        ReadColorTable();
                        break;
                    case 51:
                        ReadEllipticalArc();
                        break;
                    case 52:
                        ReadAppendText();
                        break;
                    case 53:
                        ReadCellArray();
                        break;
                    case 54:
                        ReadDisjointLine();
                        break;
                    case 55:
                        ReadMarkerType();
                        break;
                    case 56:
                        ReadMarkerSize();
                        break;
                    case 57:
                        ReadMarkerColor();
                        break;
                    case 58:
                        ReadMarker();
                        break;
                    case 59:
                        ReadText();
                        break;
                    case 60:
                        ReadPolygonSet();
                        break;
                    case 61:
                        ReadArc3Point();
                        break;
                    case 62:
                        // Closed arc forms are read as figure members, so AddEntities applies the
                        // edge property to them and may add a fill.
                        inFigure = true;
                        ReadArc3PointClose();
                        inFigure = false;
                        break;
                    case 63:
                        ReadArcCenter();
                        break;
                    case 64:
                        inFigure = true;
                        ReadArcCenterClose();
                        inFigure = false;
                        break;
                    case 65:
                        inFigure = true;
                        ReadEllipticalArcClose();
                        inFigure = false;
                        break;
                    case 66:
                        ReadHatchIndex();
                        break;
                    case 67:
                        ReadTextAlign();
                        break;
                    case 68:
                        SkipApsAttribute();
                        break;
                }
                ReportProgress();
            }
            // Text still waiting for a NOTFINAL continuation when the data ends is added as it
            // stands.
            if (pendingText != null)
            {
                this.AddEntity(pendingText);
            }
        }

        private void SkipApsAttribute()
        {
            char symbol = ' ';
            // Consumes bytes up to and including the next ';', or until ReadByte reports the end
            // of data.
            while (symbol != ';' && !isEndOfData)
            {
                symbol = (char)ReadByte(position++);
            }
        }

        private void ReadTextFontIndex()
        {
            ReadToken();
            // A non-numeric index falls back to 0, the first style.
            textFontIndex = CADConst.StrToIntDef(token, 0);
        }

        private void ReadTextColor()
        {
            textColor = ReadColorValue();
        }

        private void ReadScaleMode()
        {
            // Consumes the mode token and the factor token.
            ReadToken();
            ReadToken();
            ParseDouble(token);
        }

        private void ReadText()
        {
            // Reuses a text left pending by an earlier NOTFINAL element. Its point, string, style
            // and other attributes are overwritten below.
            if (pendingText == null)
            {
                pendingText = new CADText();
            }
            ReadPoint(ref pendingText.TextPoint);
            ReadToken();
            // The flag token comes before the quoted string. Any flag other than NOTFINAL
            // completes the text.
            string flag = token.ToUpper();
            pendingText.Text = this.ReadQuotedString();
            // Font indices beyond the loaded styles are clamped to the last style. For example,
            // index 7 with five styles becomes 4.
            if (textFontIndex >= Converter.GetCounts(CADImport.FaceModule.ConvSection.Styles))
            {
                textFontIndex = Converter.GetCounts(CADImport.FaceModule.ConvSection.Styles) - 1;
            }
            pendingText.Style = (CADStyle)Converter.Styles[textFontIndex];
            pendingText.Height = charHeight;
            pendingText.Color = textColor;
            ApplyCharOrientation(pendingText);
            pendingText.HAlign = (byte)textAlignment.X;
            pendingText.VAlign = (byte)textAlignment.Y;
            pendingText.InsertionPoint = pendingText.TextPoint;
            if (flag != NotFinalValue)
            {
                currentType = CGMTypeEntity.Text;
                this.AddEntity(pendingText);
                pendingText = null;
            }
        }

        private void ReadTextAlign()
        {
            // For the horizontal keyword, CTR gives 1, RIGHT gives 2 and anything else 0. The
            // vertical keyword then gives 2 for HALF, 3 for TOP and 1 otherwise. These numbers go
            // straight into HAlign and VAlign of clear-text entities.
            ReadToken();
            switch (token)
            {
                case "CTR":
                    textAlignment.X = 1;
                    break;
                case "RIGHT":
                    textAlignment.X = 2;
                    break;
                default:
                    textAlignment.X = 0;
                    break;
            }
            ReadToken();
            switch (token)
            {
                case "HALF":
                    textAlignment.Y = 2;
                    break;
                case "TOP":
                    textAlignment.Y = 3;
                    break;
                default:
                    textAlignment.Y = 1;
                    break;
            }
        }

        private void ReadRestrictedText()
        {
            DPoint extent = default(DPoint);
            DPoint point = default(DPoint);
            currentType = CGMTypeEntity.Text;
            // Always starts a new pending text, replacing any previous one. The first point read
            // is not placed on the entity; the second becomes its Point and Point1.
            pendingText = new CADText();
            ReadPoint(ref extent);
            ReadPoint(ref point);
            ReadToken();
            string flag = token.ToUpper();
            pendingText.Point = point;
            pendingText.Point1 = point;
            pendingText.HAlign = (byte)textAlignment.X;
            pendingText.VAlign = (byte)textAlignment.Y;
            pendingText.Text = this.ReadQuotedString();
            if (textFontIndex >= Converter.GetCounts(CADImport.FaceModule.ConvSection.Styles))
            {
                textFontIndex = Converter.GetCounts(CADImport.FaceModule.ConvSection.Styles) - 1;
            }
            pendingText.Style = (CADStyle)Converter.Styles[textFontIndex];
            pendingText.Height = charHeight;
            pendingText.Color = textColor;
            ApplyCharOrientation(pendingText);
            if (flag != NotFinalValue)
            {
                this.AddEntity(pendingText);
                pendingText = null;
            }
        }

        private void ReadRectangle()
        {
            DPoint corner = default(DPoint);
            DPoint first = default(DPoint);
            DPoint second = default(DPoint);
            currentType = CGMTypeEntity.Rectangle;
            CADVertex vertex;
            CADPolyLine polyline = new CADPolyLine();
            // Builds a closed four-vertex polyline from two opposite corners. For example, (0,0)
            // and (2,1) give (0,0), (2,0), (2,1) and (0,1).
            ReadPoint(ref first);
            ReadPoint(ref second);
            vertex = new CADVertex();
            vertex.Point = first;
            polyline.AddEntity(vertex);
            vertex = new CADVertex();
            corner.X = second.X;
            corner.Y = first.Y;
            vertex.Point = corner;
            polyline.AddEntity(vertex);
            vertex = new CADVertex();
            corner.X = second.X;
            corner.Y = second.Y;
            vertex.Point = corner;
            polyline.AddEntity(vertex);
            vertex = new CADVertex();
            corner.X = first.X;
            corner.Y = second.Y;
            vertex.Point = corner;
            polyline.AddEntity(vertex);
            polyline.Closed = true;
            this.AddEntity(polyline);
        }

        private void ReadDisjointLine()
        {
            currentType = CGMTypeEntity.DisjtPolyline;
            CADLine line;
            int result = 1;
            CADEntityCollection lines = new CADEntityCollection();
            // Points are read in pairs, and the loop ends when a status other than 1 arrives. If
            // the element ends on a pair's first point, that unfinished line is dropped; if it
            // ends on the second point, the line is kept.
            while (result == 1)
            {
                line = new CADLine();
                result = ReadPoint(ref line.BasePoint);
                if (result == 1)
                {
                    result = ReadPoint(ref line.SecondPoint);
                    lines.Add(line);
                }
                else
                {
                    line = null;
                }
            }
            AddEntities(lines);
            lines.Clear();
        }

        private void ReadPolygonSet()
        {
            currentType = CGMTypeEntity.Polygone;
            CADVertex vertex;
            int result = 1;
            CADPolyLine polyline = new CADPolyLine();
            CADEntityCollection polygons = new CADEntityCollection();
            polygons.Add(polyline);
            polyline.Closed = true;
            // Each vertex is followed by a flag token, and a flag containing CLOSEVIS closes the
            // current polygon and starts another. The vertex whose read ends the element is still
            // added.
            while (result == 1)
            {
                vertex = new CADVertex();
                result = ReadPoint(ref vertex.VertexPoint);
                polyline.AddEntity(vertex);
                if (result == 1)
                {
                    result = ReadToken();
                    if (result == 1 && token.ToUpper().IndexOf(CloseVisibleValue) > -1)
                    {
                        polyline = new CADPolyLine();
                        polygons.Add(polyline);
                        polyline.Closed = true;
                    }
                }
            }
            // Drops any polygon that has no vertices before the group is added.
            for (int i = polygons.Count - 1; i >= 0; i--)
            {
                if (((CADPolyLine)polygons[i]).Count < 1)
                {
                    polygons.RemoveAt(i);
                }
            }
            AddEntities(polygons);
            polygons.Clear();
        }

        private void ReadPolygon()
        {
            currentType = CGMTypeEntity.Polygone;
            CADVertex vertex;
            int result = 1;
            CADPolyLine polyline = new CADPolyLine();
            polyline.Closed = true;
            // Reads points until the status leaves 1, and the point that ended the element is
            // added too. "POLYGON 0 0 1 0 1 1;" therefore gives three vertices.
            while (result == 1)
            {
                vertex = new CADVertex();
                result = ReadPoint(ref vertex.VertexPoint);
                polyline.AddEntity(vertex);
            }
            this.AddEntity(polyline);
        }

        private void ReadLine()
        {
            currentType = CGMTypeEntity.Polyline;
            CADVertex vertex;
            int result = 1;
            CADPolyLine polyline = new CADPolyLine();
            polyline.Closed = false;
            // Same point loop as ReadPolygon, but the polyline stays open.
            while (result == 1)
            {
                vertex = new CADVertex();
                result = ReadPoint(ref vertex.VertexPoint);
                polyline.AddEntity(vertex);
            }
            this.AddEntity(polyline);
        }

        private void ReadPolyBezier()
        {
            // The first parameter token is read and dropped before the points.
            ReadToken();
            currentType = CGMTypeEntity.PolyBezier;
            CADVertex vertex, copy;
            byte result;
            CADSpline spline = new CADSpline();
            result = 1;
            CADCollection<CADVertex> vertices = new CADCollection<CADVertex>();
            // Every fourth collected vertex is followed by a copy of itself, so consecutive
            // four-point groups share an endpoint: points p0..p6 become p0 p1 p2 p3 | p3 p4 p5 p6.
            // When the fourth point is the element's last one, peeking at the next keyword stops
            // the loop before a copy is made.
            while (result == 1)
            {
                vertex = new CADVertex();
                vertices.Add(vertex);
                result = ReadPoint(ref vertex.VertexPoint);
                if (vertices.Count % 4 == 0)
                {
                    if (IsNextTokenWord())
                    {
                        break;
                    }
                    copy = new CADVertex();
                    copy.Point = vertex.Point;
                    vertices.Add(copy);
                }
            }
            BuildBezierSpline(spline, vertices);
            this.AddEntity(spline);
        }

        private void ReadMetafileVersion()
        {
            ReadToken();
            // A non-numeric version becomes 0.
            metafileVersion = CADConst.StrToIntDef(token, 0);
        }

        private void ReadMarkerSizeMode()
        {
            ReadToken();
            // Stores 0 when the token is DIRECT and 1 otherwise.
            auxiliaryMode = Convert.ToInt32(!(token == DirectValue));
        }

        private void ReadMarkerColor()
        {
            // Marker colour and type share lineProperty with lines, so whichever element comes
            // last sets the value for both.
            lineProperty.Color = ReadColorValue();
        }

        private void ReadMarkerSize()
        {
            ReadToken();
        }

        private void ReadMarkerType()
        {
            ReadToken();
            // Writes the same shared field as LINETYPE.
            lineProperty.TypeLine = CADConst.StrToIntDef(token, 0);
        }

        private void ReadMarker()
        {
            currentType = CGMTypeEntity.Marker;
            DPoint point = default(DPoint);
            ReadPoint(ref point);
            // Markers fill with the line colour by default, and type 1 turns that fill off. Types
            // 1 and 4 draw a circle, 2 a square, 3 three squares 30° apart and 5 two squares 45°
            // apart. Any other type draws nothing. The marker size comes from the line width.
            fillColorDefined = true;
            fillColor = lineProperty.Color;
            CADEntityCollection entities = new CADEntityCollection();
            switch (lineProperty.TypeLine)
            {
                case 1:
                    fillColorDefined = false;
                    AddCircleMarker(entities, point);
                    break;
                case 2:
                    AddSquareMarker(entities, point);
                    break;
                case 3:
                    AddRotatedSquares(3, 30, entities, point);
                    break;
                case 4:
                    AddCircleMarker(entities, point);
                    break;
                case 5:
                    AddRotatedSquares(2, 45, entities, point);
                    break;
            }
            fillVisible = fillColorDefined;
            AddEntities(entities);
            entities.Clear();
        }

        private DPoint PolarPoint(double angle, DPoint center, double distance)
        {
            // Returns the point at a given distance along a direction in degrees. Angle 90 and
            // distance 2 from (1,1) give (1,3).
            double radians = CADMath.Radian(angle);
            double sin = Math.Sin(radians);
            double cos = Math.Cos(radians);
            return new DPoint(center.X + cos * distance, center.Y + sin * distance, center.Z);
        }

        private void AddRotatedSquares(int count, int angleStep, CADEntityCollection entities, DPoint center)
        {
            CADSolid solid;
            // Each square has its corners at 45°, 135°, 225° and 315° plus i·angleStep, at
            // distance width·√2, so its half side equals the line width. Count 3 with step 30
            // gives squares turned by 0°, 30° and 60°.
            double distance = lineProperty.Width * 1.4142135623730951;
            for (int i = 0; i < count; i++)
            {
                solid = new CADSolid();
                entities.Add(solid);
                solid.Point = PolarPoint((double)(i * angleStep + 45), center, distance);
                solid.Point1 = PolarPoint((double)(i * angleStep + 135), center, distance);
                solid.Point3 = PolarPoint((double)(i * angleStep + 225), center, distance);
                // As in AddSquareMarker, Point and Point3 are diagonal corners, as are Point1 and
                // Point2.
                solid.Point2 = PolarPoint((double)(i * angleStep + 315), center, distance);
            }
        }

        private void AddSquareMarker(CADEntityCollection entities, DPoint center)
        {
            CADSolid solid = new CADSolid();
            entities.Add(solid);
            // Axis-aligned square with a side of twice the line width, centred on the point.
            solid.Point = new DPoint(center.X - lineProperty.Width, center.Y - lineProperty.Width, center.Z);
            solid.Point1 = new DPoint(center.X + lineProperty.Width, center.Y - lineProperty.Width, center.Z);
            solid.Point2 = new DPoint(center.X - lineProperty.Width, center.Y + lineProperty.Width, center.Z);
            solid.Point3 = new DPoint(center.X + lineProperty.Width, center.Y + lineProperty.Width, center.Z);
        }

        private void AddCircleMarker(CADEntityCollection entities, DPoint center)
        {
            CADCircle circle = new CADCircle();
            entities.Add(circle);
            circle.Point = center;
            // Circle radius is the line width.
            circle.Radius = lineProperty.Width;
        }

        private void ReadLineWidth()
        {
            ReadToken();
            lineProperty.Width = ParseDouble(token);
        }

        private void ReadLineType()
        {
            ReadToken();
            lineProperty.TypeLine = CADConst.StrToIntDef(token, 0);
        }

        private void ReadLineColor()
        {
            lineProperty.Color = ReadColorValue();
            // Without an explicit fill colour since the last fill, a new line colour turns the
            // fill off.
            if (!fillColorDefined)
            {
                fillVisible = false;
            }
        }

        private void ReadHatchIndex()
        {
            ReadToken();
            // The index is kept only while the interior style is hatch (3); otherwise it resets to
            // 1. INTSTYLE must therefore come before HATCHINDEX.
            if (interiorStyle == 3)
            {
                hatchIndex = CADConst.StrToIntDef(token, 0);
                return;
            }
            hatchIndex = 1;
        }

        private void ReadInteriorStyle()
        {
            ReadToken();
            // EMPTY and HOLLOW give 0 and HATCH gives 3. Any other keyword gives 1, which
            // IsInteriorFilled treats as filled.
            if (token == "EMPTY" || token == "HOLLOW")
            {
                interiorStyle = 0;
                return;
            }
            if (token == "HATCH")
            {
                interiorStyle = 3;
                return;
            }
            interiorStyle = 1;
        }

        private void ReadFontList()
        {
            string styleName;
            string fonts = string.Empty;
            // All tokens are concatenated, and the spaces and commas that ReadToken treats as
            // separators are lost. Names are then cut out between double quotes: "Arial","Times"
            // becomes "Arial""Times" and yields Arial and Times.
            while (ReadToken() == 1)
            {
                fonts = string.Format("{0}{1}", fonts, token);
            }
            fonts += token;
            try
            {
                int start;
                int end = -1;
                int length = fonts.Length;
                while (end < length)
                {
                    // IndexOfChar returns the same position as string.IndexOf. An unclosed quote
                    // takes the rest of the string, and empty quotes get a generated ClearStyleN
                    // name, where N is the current style count.
                    start = IndexOfChar('"', fonts, end + 1);
                    if (start < 0)
                    {
                        break;
                    }
                    end = IndexOfChar('"', fonts, start + 1);
                    if (end < 1)
                    {
                        end = length;
                    }
                    if (end - start - 1 > 0)
                    {
                        styleName = fonts.Substring(start + 1, end - start - 1);
                    }
                    else
                    {
                        styleName = string.Format("ClearStyle{0}", Converter.GetCounts(CADImport.FaceModule.ConvSection.Styles).ToString());
                    }
                    AddFontStyle(styleName);
                }
            }
            catch (Exception)
            {
            }
        }

        private void ReadFillColor()
        {
            fillColor = ReadColorValue();
            // Setting a fill colour also makes the fill visible and marks it as explicitly
            // defined.
            fillVisible = true;
            fillColorDefined = true;
        }

        private void ReadEllipticalArcClose()
        {
            DPoint[] points = new DPoint[5];
            currentType = CGMTypeEntity.EllipticalArc;
            // Reads the centre, two conjugate diameter endpoints, the start and end vectors and a
            // close type. The longer conjugate becomes the major axis, and the shorter/longer
            // length ratio becomes the minor ratio.
            ReadPoint(ref points[0]);
            ReadPoint(ref points[1]);
            ReadPoint(ref points[2]);
            ReadPoint(ref points[3]);
            ReadPoint(ref points[4]);
            ReadToken();
            double firstDistance, secondDistance;
            string closeType = token.ToUpper();
            double secondAngle;
            CADEntityCollection entities = new CADEntityCollection();
            currentType = CGMTypeEntity.EllipticalArc;
            CADEllipse ellipse = new CADEllipse();
            entities.Add(ellipse);
            ellipse.Point = points[0];
            firstDistance = DPoint.Distance(points[1], points[0]);
            secondDistance = DPoint.Distance(points[2], points[0]);
            if (firstDistance > secondDistance)
            {
                ellipse.Ratio = secondDistance / firstDistance;
                ellipse.MajorAxis = new DPoint(points[1].X - points[0].X, points[1].Y - points[0].Y, 0d);
            }
            else
            {
                ellipse.Ratio = firstDistance / secondDistance;
                ellipse.MajorAxis = new DPoint(points[2].X - points[0].X, points[2].Y - points[0].Y, 0d);
            }
            double firstAngle = GetAngle(DPoint.Empty, points[1]);
            secondAngle = GetAngle(DPoint.Empty, points[2]);
            // Which vector becomes the start depends on which conjugate point has the larger angle
            // seen from the origin.
            if (firstAngle > secondAngle)
            {
                ellipse.StartParam = EllipseParam(ellipse, points[3]);
                ellipse.EndParam = EllipseParam(ellipse, points[4]);
            }
            else
            {
                ellipse.StartParam = EllipseParam(ellipse, points[4]);
                ellipse.EndParam = EllipseParam(ellipse, points[3]);
            }
            // PIE in the close type gives a pie closure through the centre; any other value gives
            // a chord.
            entities.Add(CreateChord(ellipse, closeType.IndexOf(PieValue) == -1));
            AddEntities(entities);
            entities.Clear();
        }

        private void ReadEllipticalArc()
        {
            DPoint[] points = new DPoint[5];
            currentType = CGMTypeEntity.EllipticalArc;
            ReadPoint(ref points[0]);
            ReadPoint(ref points[1]);
            ReadPoint(ref points[2]);
            ReadPoint(ref points[3]);
            ReadPoint(ref points[4]);
            currentType = CGMTypeEntity.EllipticalArc;
            double firstDistance, secondDistance, secondAngle;
            CADEllipse ellipse = new CADEllipse();
            ellipse.Point = points[0];
            firstDistance = DPoint.Distance(points[1], points[0]);
            secondDistance = DPoint.Distance(points[2], points[0]);
            if (firstDistance > secondDistance)
            {
                ellipse.Ratio = secondDistance / firstDistance;
                ellipse.MajorAxis = new DPoint(points[1].X - points[0].X, points[1].Y - points[0].Y, 0d);
            }
            else
            {
                ellipse.Ratio = firstDistance / secondDistance;
                ellipse.MajorAxis = new DPoint(points[2].X - points[0].X, points[2].Y - points[0].Y, 0d);
            }
            double firstAngle = GetAngle(DPoint.Empty, points[1]);
            secondAngle = GetAngle(DPoint.Empty, points[2]);
            if (firstAngle > secondAngle)
            {
                ellipse.StartParam = EllipseParam(ellipse, points[3]);
                ellipse.EndParam = EllipseParam(ellipse, points[4]);
            }
            else
            {
                ellipse.StartParam = EllipseParam(ellipse, points[4]);
                ellipse.EndParam = EllipseParam(ellipse, points[3]);
            }
            // An open elliptical arc is never filled.
            fillVisible = false;
            this.AddEntity(ellipse);
        }

        private void ReadEllipse()
        {
            double ratio, firstDistance, secondDistance;
            DPoint[] points = new DPoint[3];
            currentType = CGMTypeEntity.Ellipse;
            CADEllipse ellipse = new CADEllipse();
            int index = 0;
            for (; index < 3; index++)
            {
                ReadPoint(ref points[index]);
            }
            // The longer conjugate distance gives the major axis. For example, centre (0,0) with
            // (4,0) and (0,2) gives major axis (4,0) and ratio 0.5.
            firstDistance = DPoint.Distance(points[1], points[0]);
            secondDistance = DPoint.Distance(points[2], points[0]);
            ellipse.Point = points[0];
            if (firstDistance > secondDistance)
            {
                index = 1;
                ratio = secondDistance / firstDistance;
            }
            else
            {
                index = 2;
                ratio = firstDistance / secondDistance;
            }
            ellipse.MajorAxis = new DPoint(points[index].X - points[0].X, points[index].Y - points[0].Y, 0d);
            ellipse.Ratio = ratio;
            this.AddEntity(ellipse);
        }

        private void ReadWidthMode(ref EntProperty property)
        {
            ReadToken();
            string mode = token;
            // Only ABS and SCALED change the mode; any other keyword keeps the previous one.
            if (mode == "ABS")
            {
                property.WidthSpecificationMode = SpecificationMode.absolute;
                return;
            }
            if (mode == "SCALED")
            {
                property.WidthSpecificationMode = SpecificationMode.scaled;
            }
        }

        private void ReadEdgeWidth()
        {
            ReadToken();
            edgeProperty.Width = ParseDouble(token);
        }

        private void ReadEdgeVisibility()
        {
            ReadToken();
            // ON gives 1; any other token gives 0.
            edgeProperty.Visibility = Convert.ToInt16(token == "ON");
        }

        private void ReadEdgeType()
        {
            ReadToken();
            edgeProperty.TypeLine = CADConst.StrToIntDef(token, 0);
        }

        private void ReadColorTable()
        {
            byte[] values = new byte[3];
            // The first token is read before the loop, and only its status decides whether any
            // entries follow. Each pass then reads an RGB triple and appends it, so repeated
            // tables extend the palette.
            byte result = ReadToken();
            if (paletteColors == null)
            {
                paletteColors = new ArrayList();
            }
            while (result != 2 && result != 0)
            {
                for (int i = 0; i < 3; i++)
                {
                    result = ReadToken();
                    values[i] = (byte)CADConst.StrToIntDef(token, 0);
                    // A triple cut short by the element end keeps its remaining components from
                    // the previous entry.
                    if (result == 2)
                    {
                        break;
                    }
                }
                pixelColor = Color.FromArgb(values[0], values[1], values[2]);
                paletteColors.Add(pixelColor);
            }
            // Before the picture body, the first palette entry also becomes the background.
            if (!pictureBodyStarted && paletteColors.Count > 0)
            {
                backgroundColor = (Color)paletteColors[0];
            }
        }

        private void ReadCellColor(byte[] values)
        {
            ReadToken();
            values[0] = (byte)CADConst.StrToIntDef(token, 0);
            // Direct mode reads an RGB triple; indexed mode looks up the palette at index + 1.
            if (colorSelectionMode == 0)
            {
                ReadToken();
                values[1] = (byte)CADConst.StrToIntDef(token, 0);
                ReadToken();
                values[2] = (byte)CADConst.StrToIntDef(token, 0);
                pixelColor = Color.FromArgb(values[0], values[1], values[2]);
                return;
            }
            pixelColor = GetPaletteColor(values[0] + 1);
        }

        private void ReadCellArray()
        {
            DPoint[] points = new DPoint[5];
            byte[] values = new byte[3];
            int row;
            Bitmap bitmap;
            CADImageEnt image;
            // Reads four integer pairs: three corner points and then the cell counts in X and Y.
            for (int i = 0; i < 4; i++)
            {
                ReadToken();
                points[i].X = CADConst.StrToIntDef(token, 0);
                ReadToken();
                points[i].Y = CADConst.StrToIntDef(token, 0);
            }
            values[2] = 0;
            try
            {
                bitmap = new Bitmap((int)points[3].X, (int)points[3].Y);
                points[3].X--;
                points[3].Y--;
                // Mirror origins: X runs reversed when the first corner lies right of the second,
                // and Y when it lies below. With 3 columns and corner X values 10 and 0, source
                // columns 0, 1 and 2 land in bitmap columns 2, 1 and 0.
                points[4].X = points[3].X * Convert.ToInt32(points[0].X > points[1].X);
                points[4].Y = points[3].Y * Convert.ToInt32(points[0].Y < points[1].Y);
                // One token is read and dropped before the cell colours.
                ReadToken();
                for (int y = 0; y <= points[3].Y; y++)
                {
                    row = (int)Math.Abs(points[4].Y - y);
                    for (int x = 0; x <= points[3].X; x++)
                    {
                        ReadCellColor(values);
                        bitmap.SetPixel((int)Math.Abs(points[4].X - x), row, pixelColor);
                    }
                }
                image = new CADImageEnt();
                // The image is placed at the first corner, with U along X to the second corner's X
                // and V along Y to its Y.
                image.Point = new DPoint(points[0].X, points[0].Y, 0d);
                image.Point1 = new DPoint(points[1].X - points[0].X, 0d, 0d);
                image.Point2 = new DPoint(0d, points[1].Y - points[0].Y, 0d);
                image.Point3 = DPoint.One;
                image.SetImage(bitmap);
                // Added directly to the entities section, so the properties, layer and fill logic
                // of AddEntities are not applied.
                Converter.GetSection(CADImport.FaceModule.ConvSection.Entities).AddEntity(image);
                Converter.OnCreate(image);
                Converter.Loads(image);
            }
            catch (Exception)
            {
                return;
            }
            bitmap.Dispose();
        }

        private void ReadEdgeColor()
        {
            edgeProperty.Color = ReadColorValue();
            if (!fillColorDefined)
            {
                fillVisible = false;
            }
        }

        private void ReadColorPrecision()
        {
            ReadToken();
            // Integer division by 255, so a precision of 255 gives one byte per component.
            colorPrecisionBytes = Convert.ToInt32(token) / 255;
        }

        private void ReadColorMode()
        {
            ReadToken();
            // 0 for DIRECT and 1 for indexed; ReadCellColor depends on it.
            colorSelectionMode = Convert.ToInt32(!(token == DirectValue));
        }

        private Color ReadColorValue()
        {
            Color color;
            byte[] values = new byte[3];
            int i = 0;
            // Reads up to three tokens, stopping when one ends the element. If the element ended
            // on its first or second token, the first value is a palette index, as in "LINECOLR
            // 5;". Otherwise the values are an RGB triple.
            for (; i < 3; i++)
            {
                byte result = ReadToken();
                values[i] = (byte)CADConst.StrToIntDef(token, 0);
                if (result == 2)
                {
                    break;
                }
            }
            if (i >= 2)
            {
                color = Color.FromArgb(values[0], values[1], values[2]);
            }
            else
            {
                color = GetPaletteColor(values[0]);
            }
            CorrectColor(ref color);
            return color;
        }

        private void ReadCircle()
        {
            DPoint center = default(DPoint);
            ReadPoint(ref center);
            ReadToken();
            double radius = ParseDouble(token);
            CADCircle circle = new CADCircle();
            circle.Point = center;
            circle.Radius = radius;
            this.AddEntity(circle);
        }

        private void ReadCharOrientation()
        {
            ReadToken();
            charOrientation.left = ParseDouble(token);
            ReadToken();
            charOrientation.top = ParseDouble(token);
            ReadToken();
            charOrientation.right = ParseDouble(token);
            ReadToken();
            charOrientation.bottom = ParseDouble(token);
            charOrientation.z1 = 0d;
            charOrientation.z2 = 0d;
        }

        private void ReadCharHeight()
        {
            ReadToken();
            charHeight = ParseDouble(token);
        }

        private void ReadMetafileName()
        {
            metafileName = "";
            // Joins all tokens of the element without separators.
            while (ReadToken() == 1)
            {
                metafileName += token;
            }
            metafileName += token;
            metafileName.Remove(0, 1);
            metafileName.Remove(metafileName.Length - 1, 1);
        }

        private void ReadArcCenterClose()
        {
            DPoint[] points = new DPoint[3];
            currentType = CGMTypeEntity.CircularArcCenterClose;
            // Reads the centre, start vector, end vector, radius and close type. A PIE close adds
            // a polyline from the start point through the centre to the end point; other close
            // types add only the arc.
            ReadPoint(ref points[0]);
            ReadPoint(ref points[1]);
            ReadPoint(ref points[2]);
            ReadToken();
            double radius = ParseDouble(token);
            ReadToken();
            string closeType = token.ToUpper();
            CADEntityCollection entities = new CADEntityCollection();
            CADArc arc = new CADArc();
            entities.Add(arc);
            arc.Radius = radius;
            arc.Point = points[0];
            // Angles are taken from the vectors themselves, measured from the origin rather than
            // from the centre.
            arc.StartParam = GetAngle(DPoint.Empty, points[1]);
            arc.EndParam = GetAngle(DPoint.Empty, points[2]);
            if (closeType.IndexOf(PieValue) > -1)
            {
                CADPolyLine polyline = new CADPolyLine();
                entities.Add(polyline);
                CADVertex vertex = new CADVertex();
                polyline.AddEntity(vertex);
                vertex.Point = PointOnCircle(arc.Point, arc.Radius, arc.StartParam);
                vertex = new CADVertex();
                polyline.AddEntity(vertex);
                vertex.Point = arc.Point;
                vertex = new CADVertex();
                polyline.AddEntity(vertex);
                vertex.Point = PointOnCircle(arc.Point, arc.Radius, arc.EndParam);
            }
            AddEntities(entities);
            entities.Clear();
        }

        private DPoint PointOnCircle(DPoint center, double radius, double angle)
        {
            // Converts degrees to radians, since 0.0174532925… is π/180. Angle 180 with radius 2
            // around (0,0) gives (−2,0).
            double radians = angle * 0.017453292519943295;
            double sin = Math.Sin(radians);
            double cos = Math.Cos(radians);
            return new DPoint(center.X + cos * radius, center.Y + sin * radius, center.Z);
        }

        private void ReadBackgroundColor()
        {
            byte[] values = new byte[3];
            // The background is an RGB triple here, and the fill colour switches to clByBlock.
            for (int i = 0; i < 3; i++)
            {
                ReadToken();
                values[i] = (byte)CADConst.StrToIntDef(token, 0);
            }
            backgroundColor = Color.FromArgb(values[0], values[1], values[2]);
            fillColor = CADConst.clByBlock;
        }

        private void ReadArcCenter()
        {
            DPoint[] points = new DPoint[3];
            currentType = CGMTypeEntity.CircularArcCenter;
            ReadPoint(ref points[0]);
            ReadPoint(ref points[1]);
            ReadPoint(ref points[2]);
            ReadToken();
            CADArc arc = new CADArc();
            arc.Radius = ParseDouble(token);
            arc.Point = points[0];
            arc.StartParam = GetAngle(DPoint.Empty, points[1]);
            arc.EndParam = GetAngle(DPoint.Empty, points[2]);
            this.AddEntity(arc);
        }

        private void ReadArc3PointClose()
        {
            DPoint[] points = new DPoint[4];
            currentType = CGMTypeEntity.Arc;
            ReadPoint(ref points[0]);
            ReadPoint(ref points[1]);
            ReadPoint(ref points[2]);
            ReadToken();
            string closeType = token.ToUpper();
            CADEntityCollection entities = new CADEntityCollection();
            CADArc arc = new CADArc();
            entities.Add(arc);
            // For an arc through three points, the radius comes from CircumRadius and the centre
            // from ArcCenter. The arc starts at the first point and ends at the third, seen from
            // the centre.
            arc.Radius = CircumRadius(points[0], points[1], points[2]);
            points[3] = ArcCenter(arc.Radius, points[0], points[1], points[2]);
            arc.Point = points[3];
            arc.StartParam = GetAngle(points[3], points[0]);
            arc.EndParam = GetAngle(points[3], points[2]);
            // A PIE close adds lines through the centre; any other close type adds a chord. Both
            // are built by CreateChord.
            entities.Add(CreateChord(arc, closeType.IndexOf(PieValue) == -1));
            AddEntities(entities);
            entities.Clear();
        }

        private void ReadArc3Point()
        {
            DPoint[] points = new DPoint[4];
            currentType = CGMTypeEntity.Arc;
            ReadPoint(ref points[0]);
            ReadPoint(ref points[1]);
            ReadPoint(ref points[2]);
            CADArc arc = new CADArc();
            arc.Radius = CircumRadius(points[0], points[1], points[2]);
            points[3] = ArcCenter(arc.Radius, points[0], points[1], points[2]);
            arc.Point = points[3];
            arc.StartParam = GetAngle(points[3], points[0]);
            arc.EndParam = GetAngle(points[3], points[2]);
            fillVisible = false;
            this.AddEntity(arc);
        }

        private bool IsCenterOnLeft(DPoint first, DPoint second, DPoint third)
        {
            // Reduces to: the third point is at least as far right and at least as far up as the
            // second (third.X ≥ second.X and third.Y ≥ second.Y).
            return first.X - second.X >= first.X - third.X && first.Y - second.Y >= first.Y - third.Y;
        }

        private DPoint ArcCenter(double radius, DPoint first, DPoint second, DPoint third)
        {
            // The centre lies on the perpendicular bisector of the chord from first to second, at
            // height √(r² − (chord/2)²) from its midpoint. The offset (|dy|,
            // −dx·sign(dy))·height/chord is perpendicular to the chord, and IsCenterOnLeft picks
            // which side. For example, first (0,0), second (2,0) and r = √2 give height 1, offset
            // (0,1) and centre (1,−1) or (1,1).
            double middleX = (first.X + second.X) * 0.5;
            double middleY = (first.Y + second.Y) * 0.5;
            double chordSquare = CADMath.Sqr(first.X - second.X) + CADMath.Sqr(first.Y - second.Y);
            double height = Math.Sqrt(radius * radius - chordSquare * 0.25);
            double dx = first.X - second.X;
            double dy = first.Y - second.Y;
            double chordLength = Math.Sqrt(dx * dx + dy * dy);
            double offsetX = height * Math.Abs(dy) / chordLength;
            double offsetY = -height * dx * (dy < 0d ? -1d : 1d) / chordLength;
            if (IsCenterOnLeft(first, second, third))
            {
                return new DPoint(middleX - offsetX, middleY - offsetY, 0d);
            }
            return new DPoint(middleX + offsetX, middleY + offsetY, 0d);
        }

        private double CircumRadius(DPoint first, DPoint second, DPoint third)
        {
            // Uses Heron's formula for the area K, then R = abc/(4K). A 3-4-5 triangle has K = 6
            // and R = 60/24 = 2.5. Collinear points give K = 0, and the division then yields
            // infinity or NaN.
            double a = Math.Sqrt(CADMath.Sqr(first.X - second.X) + CADMath.Sqr(first.Y - second.Y));
            double b = Math.Sqrt(CADMath.Sqr(first.X - third.X) + CADMath.Sqr(first.Y - third.Y));
            double c = Math.Sqrt(CADMath.Sqr(second.X - third.X) + CADMath.Sqr(second.Y - third.Y));
            double halfPerimeter = (a + b + c) * 0.5;
            double area = Math.Sqrt(halfPerimeter * (halfPerimeter - a) * (halfPerimeter - b) * (halfPerimeter - c));
            return a * b * c / (4d * area);
        }

        private string ReadQuotedString()
        {
            char symbol;
            string result = string.Empty;
            // Collects raw bytes up to the next ';' without consuming it, so quoted text may
            // contain spaces and commas. The following ReadToken skips that ';' because its token
            // is still empty.
            for (symbol = (char)ReadByte(position); position < dataLength && symbol != ';'; symbol = (char)ReadByte(position))
            {
                position++;
                result += symbol.ToString();
            }
            // Drops the first and last collected characters, the quotes, then trims the result:
            // 'Hi' gives Hi.
            result = result.Substring(1, result.Length - 2).Trim();
            return result;
        }

        private void ReadAppendText()
        {
            ReadToken();
            string text;
            // The flag comes first, then the string. An append with no pending text is read and
            // dropped.
            string flag = token.ToUpper();
            text = this.ReadQuotedString();
            if (pendingText != null)
            {
                pendingText.Text = pendingText.Text + text;
            }
            else
            {
                return;
            }
            if (flag != NotFinalValue)
            {
                currentType = CGMTypeEntity.Text;
                this.AddEntity(pendingText);
                pendingText = null;
            }
        }

        private byte ReadPoint(ref DPoint point)
        {
            // The status returned is that of the Y token: 1 means more parameters follow, 2 that
            // the element ended and 0 that the data ended. Z is always set to 0.
            ReadToken();
            point.X = ParseDouble(token);
            byte result = ReadToken();
            point.Y = ParseDouble(token);
            point.Z = 0d;
            return result;
        }

        private double ParseDouble(string value)
        {
            try
            {
                // Parses with CADConst.FormatProvider; any text that fails to parse becomes 0.
                return double.Parse(value, CADConst.FormatProvider);
            }
            catch (Exception)
            {
                return 0d;
            }
        }

        private bool IsNextTokenWord()
        {
            // Peeks at one token and then restores position. The result is true when every
            // character is a letter, so keywords count as words and numbers do not. An empty token
            // at the end of data also gives true.
            int savedPosition = position;
            ReadToken();
            position = savedPosition;
            string word = token;
            for (int i = 0; i < word.Length; i++)
            {
                if (!char.IsLetter(word[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the next clear text token. Returns 0 at the end of data, 2 at the end of an element, 1 otherwise.
        /// </summary>
        private byte ReadToken()
        {
            char symbol;
            byte result = 0;
            token = "";
            while (true)
            {
                if (position >= dataLength)
                {
                    result = 0;
                    break;
                }
                symbol = (char)ReadByte(position);
                position++;
                result = 1;
                switch (symbol)
                {
                    // These separators end a non-empty token, with ';' giving status 2 for the
                    // element end and the others 1. Separators before a token are skipped.
                    case '\n':
                    case '\r':
                    case ' ':
                    case '(':
                    case ',':
                    case ';':
                        if (token.Length <= 0)
                        {
                            continue;
                        }
                        result = (byte)(1 + Convert.ToByte(symbol == ';'));
                        return result;
                    // ')' ends a token, and it reports the element end only when the byte right
                    // after it is ';' (code 59) and at least two bytes remain.
                    case ')':
                        if (token.Length <= 0)
                        {
                            continue;
                        }
                        result = (byte)(1 + Convert.ToByte(position + 1 < dataLength && ReadByte(position) == 59));
                        return result;
                    // A '%' inside a token is kept as a character. At a token start it opens a
                    // comment that runs to the next '%', and both markers are skipped.
                    case '%':
                        if (token.Length > 0)
                        {
                            token += symbol.ToString();
                            continue;
                        }
                        do
                        {
                            position++;
                            symbol = (char)ReadByte(position);
                        } while (position < dataLength && symbol != '%');
                        position++;
                        continue;
                }
                token += symbol.ToString();
            }
            return result;
        }

        private void ReportProgress()
        {
            if (position - lastProgressPosition >= progressStep)
            {
                lastProgressPosition = position;
                OnProgress(ProgressStage.Starting, position, (int)dataLength);
            }
        }

        private int FindElement(ParametrsFld fields)
        {
            // Linear scan comparing the first two header fields. The list position found is the
            // ParseBinary case number, or -1 when the element is unknown.
            int index = 0;
            for (; index < elementTable.Count && ((ParameterDecoder)elementTable.GetByIndex(index)).parameters.FirstTwoParams != fields.FirstTwoParams; index++)
            {
            }
            if (index >= elementTable.Count)
            {
                index = -1;
            }
            return index;
        }

        private void CreateLineTypes()
        {
            // Registers four patterns named CGMType2 to CGMType5, which ApplyProperty looks up by
            // type number. They are dashes, dots (zero-length dashes), dash-dot and dash-dot-dot,
            // all separated by gaps of gapLength.
            CADLineType lineType = new CADLineType();
            lineType.Name = "CGMType2";
            lineType.Lines.Scale = lineTypeScale;
            lineType.Lines.Initialize(new double[] { dashLength, -gapLength });
            Converter.Loads(lineType);
            Converter.GetSection(CADImport.FaceModule.ConvSection.LTypes).AddEntity(lineType);
            lineType = new CADLineType();
            lineType.Name = "CGMType3";
            lineType.Lines.Scale = lineTypeScale;
            lineType.Lines.Initialize(new double[] { 0d, -gapLength });
            Converter.Loads(lineType);
            Converter.GetSection(CADImport.FaceModule.ConvSection.LTypes).AddEntity(lineType);
            lineType = new CADLineType();
            lineType.Name = "CGMType4";
            lineType.Lines.Scale = lineTypeScale;
            lineType.Lines.Initialize(new double[] { dashLength, -gapLength, 0d, -gapLength });
            Converter.Loads(lineType);
            Converter.GetSection(CADImport.FaceModule.ConvSection.LTypes).AddEntity(lineType);
            lineType = new CADLineType();
            lineType.Name = "CGMType5";
            lineType.Lines.Scale = lineTypeScale;
            lineType.Lines.Initialize(new double[] { dashLength, -gapLength, 0d, -gapLength, 0d, -gapLength });
            Converter.Loads(lineType);
            Converter.GetSection(CADImport.FaceModule.ConvSection.LTypes).AddEntity(lineType);
        }
        #endregion

        #region Binary encoding

        private bool IsEven(int value)
        {
            // Shifting right then left clears the low bit, so only even values are unchanged: 6
            // gives true and 7 gives false.
            return value >> 1 << 1 == value;
        }

        /// <summary>
        /// No body is needed because ParseBinary moves to nextElementPosition after every element.
        /// </summary>
        private void SkipElement()
        {
        }

        private int ReadInteger(ref int value)
        {
            // Lengths 1, 2 and 4 are read as integers, and any other length gives 0. The length is
            // returned so callers can recognise a four-byte value.
            int length = ReadParameterLength();
            switch (length)
            {
                case 1:
                    value = ReadByte(position);
                    break;
                case 2:
                    value = ReadInt16(position);
                    break;
                case 4:
                    value = ReadInt32(position);
                    break;
                default:
                    value = 0;
                    break;
            }
            position += length - 1;
            position += Convert.ToInt32(this.IsEven(position));
            return length;
        }

        private void ReadMetafileDescription()
        {
            // Copies the parameter bytes into a string, upper-cases it and looks for CgmConstants
            // markers. These markers switch on long signed coordinates with vdcScale 2⁻¹⁴, so a
            // raw 16384 becomes 1.0.
            int length = ReadParameterLength();
            int offset = position;
            position += length - 1;
            position += Convert.ToInt32(this.IsEven(position));
            string description = string.Empty;
            for (int i = 1; i <= length; i++)
            {
                description += Convert.ToChar(ReadByte(offset)).ToString();
                offset++;
            }
            if (description.Length > 0)
            {
                int start;
                for (int i = 1; i < description.Length; i++)
                {
                    if (description[i] < ' ')
                    {
                        description.Insert(i, " ");
                    }
                }
                description = description.ToUpper();
                if (description.IndexOf(CgmConstants.cnstFormat1) > -1 && description.IndexOf(CgmConstants.cnstFormat2) > -1 || description.IndexOf(CgmConstants.cnstFormat4) > -1)
                {
                    vdcScale = 6.103515625e-05;
                    isLongVdc = true;
                    isSignedVdc = true;
                }
                // The profile identifier is the text between the marker and the next double quote.
                start = description.IndexOf(CgmConstants.constProfileId);
                if (start > -1)
                {
                    start += CgmConstants.constProfileId.Length;
                    length = IndexOfChar('"', description, start);
                    if (length > -1 && length - start > 0 && description.Length > length + start)
                    {
                        profileId = description.Substring(start, length - start);
                    }
                }
                if (profileId == CgmConstants.cnstFormat5)
                {
                    vdcScale = 6.103515625e-05;
                    isLongVdc = true;
                    isSignedVdc = true;
                }
            }
        }

        private int IndexOfChar(char symbol, string text, int startIndex)
        {
            // The result equals string.IndexOf, because the tail length is length − index and
            // |(length − index) − length| = index. "abc\"d" searched for '"' gives 3.
            int index = text.IndexOf(symbol, startIndex);
            if (index == -1)
            {
                return -1;
            }
            return Math.Abs(text.Substring(index, text.Length - index).Length - text.Length);
        }

        private void ReadVdcType()
        {
            ReadInteger(ref vdcType);
            // Type 1 also marks coordinates as signed.
            isSignedVdc |= vdcType == 1;
        }

        private void AddFontStyle(string name)
        {
            int index;
            // The style goes into the section before it is named and loaded.
            CADStyle style = new CADStyle();
            Converter.GetSection(CADImport.FaceModule.ConvSection.Styles).AddEntity(style);
            string fontName = MakeFontName(name);
            // A " BT " word is moved to just before the " (TrueType)" suffix, and " PS " is
            // removed. Swiss721BT-Roman becomes "Swiss 721 BT Roman (TrueType)" and then "Swiss
            // 721 Roman BT (TrueType)".
            index = fontName.IndexOf(" BT ");
            if (index > -1)
            {
                fontName = fontName.Remove(index, 3);
                index = fontName.IndexOf(" (");
                fontName = fontName.Insert(index, " BT");
            }
            index = fontName.IndexOf(" PS ");
            if (index > -1)
            {
                fontName = fontName.Remove(index, 3);
            }
            style.PrimaryFont = fontName;
            if (style.PrimaryFont.Length == 0)
            {
                style.PrimaryFont = "Arial.ttf";
            }
            style.FontName = fontName;
            style.Name = MakeStyleName(name);
            Converter.Loads(style);
        }

        private string MakeStyleName(string name)
        {
            // Replaces slashes, backslashes, hash marks, question marks, colons and spaces with
            // underscores, so "Times New" becomes "Times_New".
            char[] invalidChars = new char[] { '/', '\\', '#', '?', ':', ' ' };
            string result = name;
            if (result.Length > 0)
            {
                for (int i = 0; i < invalidChars.Length; i++)
                {
                    result = result.Replace(invalidChars[i], '_');
                }
            }
            return result;
        }

        private string MakeFontName(string name)
        {
            // kind records the class of the previous character: 1 for lower case, 2 for upper
            // case, 3 for a digit and 0 for anything else. A space is inserted before an
            // upper-case letter that does not follow another upper-case one, and before the first
            // digit of a number. Other characters are dropped, so Swiss721BT-Roman gives "Swiss
            // 721 BT Roman (TrueType)".
            int length, kind;
            string result = string.Empty;
            kind = 2;
            length = name.Length;
            char symbol;
            for (int i = 0; i < length; i++)
            {
                symbol = name[i];
                if (char.IsLetter(symbol))
                {
                    if (char.IsLower(symbol))
                    {
                        kind = 1;
                        result += name[i].ToString();
                    }
                    else
                    {
                        if (kind != 2 && i != length)
                        {
                            result += " ";
                        }
                        kind = 2;
                        result += name[i].ToString();
                    }
                }
                else if (char.IsNumber(symbol))
                {
                    if (kind != 3)
                    {
                        result += " ";
                    }
                    kind = 3;
                    result += name[i].ToString();
                }
                else
                {
                    kind = 0;
                }
            }
            result += " (TrueType)";
            return result;
        }

        private void ReadFontListBinary()
        {
            try
            {
                // Nothing is read when position is at or past the last byte.
                if (position > dataLength - 1L)
                {
                    return;
                }
                byte nameLength;
                ushort length;
                int end;
                string name;
                bool isHershey = false;
                // The parameters are a list of length-prefixed names, and count tracks the bytes
                // consumed against the parameter length.
                length = Convert.ToUInt16(ReadParameterLength());
                end = position + length - 1;
                end += Convert.ToInt32(this.IsEven(end));
                int count = 0;
                while (count < length)
                {
                    nameLength = ReadByte(position);
                    position++;
                    count++;
                    name = "";
                    for (int i = 0; i < nameLength; i++)
                    {
                        name += Convert.ToChar(ReadByte(position)).ToString();
                        position++;
                        count++;
                    }
                    if (name.Length == 0)
                    {
                        name = "ClearStyle" + Converter.GetCounts(CADImport.FaceModule.ConvSection.Styles).ToString();
                    }
                    AddFontStyle(name);
                    // A name containing HERSHEY switches on long signed coordinates. Later names
                    // are not checked once one has matched.
                    if (!isHershey)
                    {
                        isHershey = name.ToUpper().IndexOf("HERSHEY") > -1;
                        isLongVdc |= isHershey;
                        isSignedVdc |= isHershey;
                    }
                }
                position = end;
            }
            catch (Exception)
            {
            }
        }

        private void ReadScalingMode()
        {
            int offset;
            byte[] bytes;
            // A nonzero first word means metric scaling, with a four-byte big-endian float as the
            // factor. A factor of 0 is taken as 1. The factor goes into X, Y and Z and is applied
            // at once to the character height already set.
            int length = ReadParameterLength();
            offset = position;
            position += length - 1;
            position += Convert.ToInt32(this.IsEven(position));
            isMetricScaling = Convert.ToBoolean(ReadInt16(offset));
            offset += 2;
            bytes = ReadReversedBytes(offset);
            if (isMetricScaling)
            {
                scaleFactor.Z = BitConverter.ToSingle(bytes, 0);
                if (scaleFactor.Z == 0d)
                {
                    scaleFactor.Z = 1d;
                }
                scaleFactor.X = scaleFactor.Z;
                scaleFactor.Y = scaleFactor.Z;
                charHeight *= scaleFactor.X;
                return;
            }
            // The non-metric branch stores 4133 in every component. TransformPoint ignores it
            // because isMetricScaling stays false, but ReadCharExpansion multiplies by
            // scaleFactor.X regardless.
            scaleFactor = new DPoint(4133d, 4133d, 4133d);
        }

        private void ReadVdcExtent()
        {
            int length = ReadParameterLength();
            int end = position + length - 1;
            end += Convert.ToInt32(this.IsEven(end));
            // Only a 16-byte parameter is used. A thousandth of the transformed extent size
            // becomes vdcExtentScale, so (0,0) to (20000,10000) gives (20,10).
            if (length == 16)
            {
                DRect extent = DRect.Empty;
                extent.TopLeft = TransformPoint(ReadRawPoint());
                extent.BottomRight = TransformPoint(ReadRawPoint());
                vdcExtentScale = extent.BottomRight - extent.TopLeft;
                vdcExtentScale.Scale(0.001, 0.001, 0.001);
            }
            position = end;
        }

        private void ReadBackgroundColorBinary()
        {
            // The background is read without CorrectColor, which compares other colours against
            // it.
            ReadColorBinary(ref backgroundColor, true);
            fillColor = CADConst.clByBlock;
            // The only layer is created here, so entities added before this element get a null
            // layer.
            layer = new CADLayer();
            layer.Name = "Layer1";
            layer.Visible = true;
            layer.Flags = 8;
            layer.Color = CADConst.clByBlock;
            Converter.Loads(layer);
            Converter.GetSection(CADImport.FaceModule.ConvSection.Layers).AddEntity(layer);
            Converter.Loads(layer);
        }

        private void ReadVdcIntegerPrecision()
        {
            ReadInteger(ref vdcIntegerPrecision);
            // Converts bits to bytes: 16 gives precision value 2. A value of 32 also switches on
            // long coordinates, and any other value resets the real widths to 16 and 0.
            vdcPrecision.Integer = (IntPrecision)(byte)(vdcIntegerPrecision / 8);
            isLongVdc = vdcIntegerPrecision == 32;
            if (!isLongVdc)
            {
                realPrecisionWidths.Width = 16;
                realPrecisionWidths.Height = 0;
            }
        }

        private void ReadVdcRealPrecision()
        {
            int offset = position;
            // ReadRealPrecision sets vdcPrecision.Real first. The cursor is then rewound, and the
            // same parameters are read again to get the raw numbers.
            ReadRealPrecision(ref vdcPrecision.Real);
            position = offset;
            int value = ReadParameterLength();
            offset = position;
            position += value - 1;
            position += Convert.ToInt32(this.IsEven(position));
            // A 10-byte parameter has a 16-bit form word and two 32-bit widths, and it always
            // means long coordinates. Otherwise the parameter holds three 16-bit words.
            if (value == 10)
            {
                isLongVdc = true;
                value = ReadInt16(offset);
                offset += 2;
                realPrecisionWidths.Width = ReadInt32(offset);
                offset += 4;
                realPrecisionWidths.Height = ReadInt32(offset);
            }
            else
            {
                value = ReadInt16(offset);
                offset += 2;
                realPrecisionWidths.Width = (int)ReadInt16(offset);
                offset += 2;
                realPrecisionWidths.Height = (int)ReadInt16(offset);
            }
            // More conditions for long coordinates: a profile marker; for version 1, widths 9 and
            // 23; for other versions, form times the width sum equal to 32 while the VDC integer
            // precision is not 16, as with form 1 and widths 16 and 16.
            isLongVdc = isLongVdc || profileId == CgmConstants.cnstFormat3;
            if (metafileVersion == 1)
            {
                isLongVdc = isLongVdc || realPrecisionWidths.Width == 9 && realPrecisionWidths.Height == 23;
            }
            else
            {
                isLongVdc = isLongVdc || value * (realPrecisionWidths.Width + realPrecisionWidths.Height) == 32 && !(vdcIntegerPrecision == 16);
            }
            // For long fixed-point reals (form 1), coordinates are signed when the two widths
            // differ.
            if (isLongVdc && value == 1)
            {
                isSignedVdc = !(realPrecisionWidths.Width == realPrecisionWidths.Height);
            }
        }

        private void ReadMetafileNameBinary()
        {
            int length = ReadParameterLength();
            metafileName = "";
            // Reads one character per parameter byte.
            for (int i = 0; i < length; i++)
            {
                metafileName += Convert.ToChar(ReadByte(position)).ToString();
                position++;
            }
            position += Convert.ToInt32(!this.IsEven(position)) - 1;
        }

        private void ReadPolyline(CGMTypeEntity entityType)
        {
            currentType = entityType;
            CADVertex vertex;
            bool isContinued;
            CADPolyLine polyline = new CADPolyLine();
            // The parameter length is in bytes. Each point takes 4 bytes, or 8 for long or real
            // coordinates, so 40 bytes give 10 or 5 points.
            int count = ReadParameterLength();
            do
            {
                // A length above 32704 is treated as partitioned: 32704 bytes are read, and the
                // 16-bit word that follows gives the next partition's length, until a length fits.
                isContinued = count > 32704;
                if (isContinued)
                {
                    count = 32704;
                }
                byte isWide = Convert.ToByte(isLongVdc || vdcType == 1);
                // (isWide + 1) << 2 gives the point size, because + binds more tightly than <<.
                count = (int)Math.Round((double)count / (double)(isWide + 1 << 2));
                for (int i = 0; i < count; i++)
                {
                    vertex = new CADVertex();
                    vertex.Point = TransformPoint(ReadRawPoint());
                    polyline.AddEntity(vertex);
                }
                if (isContinued)
                {
                    count = ReadInt16(position);
                    position += 2;
                }
            } while (isContinued);
            position--;
            polyline.Closed = entityType == CGMTypeEntity.Polygone;
            // Only one of these two calls acts: inside a figure the polyline joins figureEntities,
            // and outside a figure it is added at once.
            AddFigurePolyline(polyline);
            this.AddOutsideFigure(polyline);
        }

        private void AddFigurePolyline(CADPolyLine polyline)
        {
            if (!inFigure)
            {
                return;
            }
            // A polyline that starts within 1e-9 of the previous figure polyline's last point is
            // appended to that polyline, so connected pieces form one boundary. Otherwise it
            // starts a new boundary.
            if (figureEntities.Count > 0)
            {
                CADPolyLine lastPolyline = figureEntities[figureEntities.Count - 1] as CADPolyLine;
                DPoint lastPoint = (lastPolyline.Entities[lastPolyline.Count - 1] as CADVertex).Point;
                if (DPoint.Distance((polyline.Entities[0] as CADVertex).Point, lastPoint) < 1e-09)
                {
                    lastPolyline.Entities.AddRange(polyline.Entities);
                    return;
                }
            }
            figureEntities.Add(polyline);
        }

        private double MaskValue(double value)
        {
            // The sign is dropped only for coordinates that are neither long nor signed.
            if (!isLongVdc && !isSignedVdc)
            {
                value = Math.Abs(value);
            }
            // With unequal widths, the value goes through a one-bit left shift and an arithmetic
            // right shift on a 64-bit long, which leaves values within 62 bits unchanged. In
            // either case the fraction is truncated.
            int shift = Convert.ToInt32(!(realPrecisionWidths.Width == realPrecisionWidths.Height));
            return (long)value << shift >> shift;
        }

        private double ConvertReal(RealPrecision precision, double value)
        {
            double result = 0d;
            // Reinterprets a raw integer in the chosen real format. An unknown precision gives 0.
            switch (precision)
            {
                case RealPrecision.Fixed:
                    result = FixedToDouble((int)value);
                    break;
                case RealPrecision.Fixed64:
                    result = Fixed64ToDouble((long)value);
                    break;
                case RealPrecision.Single:
                    result = IntBitsToSingle((int)value);
                    break;
                case RealPrecision.Double:
                    result = LongBitsToDouble((long)value);
                    break;
            }
            return result;
        }

        private double ScaleValue(double value, bool applyScaling)
        {
            double result = 0d;
            // Long or real values are masked, and the sign is −1 when masking changed the value
            // and +1 otherwise. Real VDC then goes through ConvertReal, and long integers through
            // vdcScale.
            if (isLongVdc || vdcType == 1)
            {
                double masked = MaskValue(value);
                double sign = 1 - (Convert.ToInt32(!(masked == value)) << 1);
                if (vdcType == 1)
                {
                    result = sign * ConvertReal(vdcPrecision.Real, masked);
                }
                else
                {
                    result = vdcScale * masked * sign;
                }
            }
            else
            {
                result = value;
            }
            // applyScaling lets segment copy offsets skip the metric factor, because
            // TransformPoint applies it after adding the offset.
            if (isMetricScaling & applyScaling)
            {
                result *= scaleFactor.X;
            }
            return result;
        }

        private DPoint TransformPoint(DPoint point)
        {
            DPoint result = new DPoint(0d, 0d, 0d);
            // Converts each axis the same way as ScaleValue, then adds segmentOffset and applies
            // the metric factor. With vdcScale 2⁻¹⁴, raw (32768,16384) and offset (1,0) give (3,1)
            // before scaling.
            if (isLongVdc || vdcType == 1)
            {
                DPoint masked = new DPoint(MaskValue(point.X), MaskValue(point.Y), 0d);
                DPoint sign = new DPoint((double)(1 - (Convert.ToInt32(!(masked.X == point.X)) << 1)), (double)(1 - (Convert.ToInt32(!(masked.Y == point.Y)) << 1)), 0d);
                if (vdcType == 1)
                {
                    result.X = sign.X * ConvertReal(vdcPrecision.Real, masked.X);
                    result.Y = sign.Y * ConvertReal(vdcPrecision.Real, masked.Y);
                }
                else
                {
                    result.X = vdcScale * masked.X * sign.X;
                    result.Y = vdcScale * masked.Y * sign.Y;
                }
            }
            else
            {
                result.X = point.X;
                result.Y = point.Y;
            }
            result.X += segmentOffset.X;
            result.Y += segmentOffset.Y;
            if (isMetricScaling)
            {
                result.X *= scaleFactor.X;
                result.Y *= scaleFactor.Y;
            }
            return result;
        }

        private double FixedToDouble(int value)
        {
            // The high 16 bits are the integer part, kept signed by the arithmetic shift, and the
            // low 16 bits divided by 65535 are the fraction. 0x00018000 gives 1 + 32768/65535 ≈
            // 1.5.
            return (value >> 16) + ((uint)value & 0xFFFFu) / 65535d;
        }

        private double Fixed64ToDouble(long value)
        {
            // Same split as FixedToDouble, with 32-bit halves and 4294967295 as the divisor.
            return (value >> 32) + ((ulong)value & 0xFFFFFFFFUL) / 4.294967295e+09;
        }

        private double IntBitsToSingle(int value)
        {
            // Reuses the integer's bytes as a float. GetBytes and ToSingle both use host byte
            // order, so the bit pattern is kept.
            return BitConverter.ToSingle(BitConverter.GetBytes(value), 0);
        }

        private double LongBitsToDouble(long value)
        {
            return BitConverter.ToDouble(BitConverter.GetBytes(value), 0);
        }

        private void AddOutsideFigure(CADEntity entity)
        {
            if (inFigure)
            {
                return;
            }
            this.AddEntity(entity);
        }

        private void AddEntity(CADEntity entity)
        {
            // Entities met while a segment is being recorded are dropped here. They are created
            // when the segment bytes are replayed.
            if (segmentStart != 0)
            {
                return;
            }
            CADEntityCollection entities = new CADEntityCollection();
            entities.Add(entity);
            AddEntities(entities);
        }

        private bool IsInteriorFilled()
        {
            // Tests bit 0: styles 1 and 3 fill, and style 0 does not.
            return Convert.ToBoolean(interiorStyle & 1);
        }

        private bool NeedFill()
        {
            bool result = false;
            // Version 3 fills when the style allows it and either the fill is visible or the
            // element is a polygon. Other versions fill polygons whenever the style allows, and
            // other elements when the fill is visible or they are not polylines. In version 2, an
            // open polyline with fillVisible false gets no fill even with a solid style.
            if (fillMode == 0)
            {
                if (metafileVersion == 3)
                {
                    result = (fillVisible || currentType == CGMTypeEntity.Polygone) && IsInteriorFilled();
                }
                else if (currentType == CGMTypeEntity.Polygone)
                {
                    result = IsInteriorFilled();
                }
                else
                {
                    result = (fillVisible || currentType != CGMTypeEntity.Polyline) && IsInteriorFilled();
                }
            }
            else if (fillVisible)
            {
                result = true;
            }
            return result;
        }

        private CADEntityCollection SplitByVisibility(CADEntityCollection entities)
        {
            CADEntityCollection result = new CADEntityCollection();
            Predicate<CADEntity> isInvisible = new Predicate<CADEntity>(IsInvisibleVertex);
            Predicate<CADEntity> isVisible = new Predicate<CADEntity>(this.IsVisibleVertex);
            for (int i = 0; i < entities.Count; i++)
            {
                CADPolyLine polyline = entities[i] as CADPolyLine;
                if (polyline != null)
                {
                    // Walks the vertex flags kept in PrimHard. A part starts at a vertex with
                    // PrimHard 0 and ends at the next vertex with PrimHard 1, or at the last
                    // vertex; that end vertex is set to 0 and closes the part. Flags 1,0,0,1 give
                    // one part made of vertices 1 to 3. Only these parts are returned, not the
                    // input entities.
                    int end = 0;
                    int start = 0;
                    int last = polyline.Count - 1;
                    while (start < last)
                    {
                        start = polyline.vertexEntities.FindIndex(start, isInvisible);
                        if (start == -1)
                        {
                            break;
                        }
                        end = polyline.vertexEntities.FindIndex(start, isVisible);
                        if (end == -1)
                        {
                            end = last;
                        }
                        (polyline.Entities[end] as CADVertex).PrimHard = 0;
                        CADPolyLine part = new CADPolyLine();
                        ApplyProperty(part, edgeProperty);
                        for (int j = start; j < end; j++)
                        {
                            part.Entities.Add(polyline.vertexEntities[j]);
                        }
                        part.vertexEntities.Add(polyline.Entities[end]);
                        result.Add(part);
                        start = end + 1;
                    }
                }
            }
            return result;
        }

        private bool IsInvisibleVertex(CADEntity entity)
        {
            CADVertex vertex = entity as CADVertex;
            return vertex != null && vertex.PrimHard == 0;
        }

        private bool IsVisibleVertex(CADEntity entity)
        {
            CADVertex vertex = entity as CADVertex;
            return vertex != null && vertex.PrimHard == 1;
        }

        /// <summary>
        /// Applies the current properties to the entities, fills them if needed and adds them to the drawing.
        /// </summary>
        private void AddEntities(CADEntityCollection entities)
        {
            // Any exception is swallowed, which drops the rest of this collection and leaves
            // currentType unchanged.
            try
            {
                CADEntity entity;
                bool usesEdge = false;
                for (int i = 0; i < entities.Count; i++)
                {
                    entity = entities[i];
                    // Text and images keep their own colours. Other entities take lineProperty
                    // when they are line-like and outside a figure, and edgeProperty otherwise,
                    // which also makes a fill possible.
                    if (currentType != CGMTypeEntity.Text && currentType != CGMTypeEntity.Image)
                    {
                        if (IsLineElement() && !inFigure)
                        {
                            ApplyProperty(entity, lineProperty);
                        }
                        else
                        {
                            usesEdge = true;
                            ApplyProperty(entity, edgeProperty);
                        }
                    }
                    entity.Layer = layer;
                    CADCircle circle = entity as CADCircle;
                    if (circle != null)
                    {
                        circle.PrimHard = true;
                    }
                    // Entities are created and loaded before AddFill runs, because it reads
                    // entities[0].Box.
                    Converter.OnCreate(entity);
                    Converter.Loads(entity);
                }
                if (NeedFill() & usesEdge)
                {
                    AddFill(entities);
                }
                // For element 34, only the visibility-split edge parts are added to the drawing,
                // after any fill.
                if (elementIndex == 34)
                {
                    entities = SplitByVisibility(entities);
                }
                for (int i = 0; i < entities.Count; i++)
                {
                    entity = entities[i];
                    if (entity != null)
                    {
                        Converter.Loads(entity);
                        Converter.GetSection(CADImport.FaceModule.ConvSection.Entities).AddEntity(entity);
                    }
                }
                // Because of this reset to None, every reader must set currentType before it adds
                // entities.
                currentType = CGMTypeEntity.None;
            }
            catch (Exception)
            {
            }
        }

        private void AddHatchLine(float angle, int offsetY, CADCollection<HatchPatternData> patterns, DPoint basePoint)
        {
            // Adds one solid line family at the given angle through basePoint, spaced by the
            // offset (1, offsetY).
            HatchPatternData pattern = new HatchPatternData();
            patterns.Add(pattern);
            pattern.baseP = basePoint;
            pattern.offset = new DPoint(1d, (double)offsetY, 0d);
            pattern.lineAngle = angle;
            pattern.isDash = false;
            pattern.lines = null;
            pattern.dashNum = 0;
        }

        private void SetHatchPattern(CADCurvePolygon polygon, DPoint basePoint)
        {
            // A plain CADCurvePolygon is a solid fill and needs no pattern; anything else is cast
            // to ScalableHatch.
            if (polygon.EntType == EntityType.CurvePolygon)
            {
                return;
            }
            CADCollection<HatchPatternData> patterns = (polygon as ScalableHatch).HatchPatternData;
            // Hatch index 1 gives horizontal lines, 2 vertical lines, 3 and 4 the two diagonals,
            // and 5 and 6 the matching crosses. Any other value gives the 45° diagonal.
            switch (hatchIndex)
            {
                case 1:
                    AddHatchLine(0f, 1, patterns, basePoint);
                    break;
                case 2:
                    AddHatchLine(90f, 1, patterns, basePoint);
                    break;
                case 3:
                    AddHatchLine(45f, -1, patterns, basePoint);
                    break;
                case 4:
                    AddHatchLine(-45f, 1, patterns, basePoint);
                    break;
                case 5:
                    AddHatchLine(0f, 1, patterns, basePoint);
                    AddHatchLine(90f, 1, patterns, basePoint);
                    break;
                case 6:
                    AddHatchLine(45f, -1, patterns, basePoint);
                    AddHatchLine(-45f, 1, patterns, basePoint);
                    break;
                default:
                    AddHatchLine(45f, -1, patterns, basePoint);
                    break;
            }
        }

        private bool IsClosed(CADPolyLine polyline)
        {
            DPoint lastPoint;
            // A polyline counts as closed if its flag says so, or if its first and last vertex
            // points are exactly equal.
            bool isClosedLine = polyline.Closed;
            if (!isClosedLine && polyline.Count > 1)
            {
                DPoint firstPoint = ((CADVertex)polyline.Entities[0]).Point;
                lastPoint = ((CADVertex)polyline.Entities[polyline.Count - 1]).Point;
                isClosedLine = firstPoint == lastPoint;
            }
            return isClosedLine;
        }

        /// <summary>
        /// Creates a filled or hatched polygon bounded by the entities.
        /// </summary>
        private void AddFill(CADEntityCollection entities)
        {
            // Centre arcs and open polylines get no fill.
            if (currentType == CGMTypeEntity.CircularArcCenter)
            {
                return;
            }
            if (currentType == CGMTypeEntity.Polyline && !IsClosed((CADPolyLine)entities[0]))
            {
                return;
            }
            // Hatch style 3 gives a ScalableHatch, and any other style a solid CADCurvePolygon.
            // The pattern is anchored at the top-left of the first entity's box.
            CADCurvePolygon polyBoundary = interiorStyle == 3 ? new ScalableHatch() : new CADCurvePolygon();
            SetHatchPattern(polyBoundary, entities[0].Box.TopLeft);
            polyBoundary.Color = fillColor;
            polyBoundary.Layer = layer;
            int count = entities.Count;
            EntityType currentEntity;
            for (int i = 0; i < count; i++)
            {
                CADEntity entity = entities[i];
                // Each entity becomes its own boundary loop, and a type missing from boundaryTypes
                // leaves its loop empty. Polyline loops get flags 7; others keep 1.
                CAD2DBoundaryList boundary = new CAD2DBoundaryList();
                polyBoundary.BoundaryData.Add(boundary);
                boundary.boundaryFlags = 1;
                currentEntity = entity.EntType;
                for (int j = 0; j < BoundaryTypeCount; j++)
                {
                    if (currentEntity == boundaryTypes[j])
                    {
                        switch (j)
                        {
                            case 0:
                                AddBoundary(boundary, (CADPolyLine)entity);
                                break;
                            case 1:
                                AddBoundary(boundary, (CADCircle)entity);
                                break;
                            case 2:
                                AddBoundary(boundary, (CADEllipse)entity);
                                break;
                            case 3:
                                AddBoundary(boundary, (CADSpline)entity);
                                break;
                            case 4:
                                AddBoundary(boundary, (CADArc)entity);
                                break;
                        }
                        break;
                    }
                }
            }
            // Outside figures in version 3, the fill is switched off after use. Otherwise only the
            // explicit-colour flag is cleared, so a later line or edge colour can still hide the
            // fill.
            if (!inFigure && fillMode == 0 && metafileVersion == 3)
            {
                fillColorDefined = false;
                fillVisible = false;
            }
            else
            {
                fillColorDefined = false;
            }
            // Added directly, not through AddEntities, with fillColor and the shared layer.
            Converter.GetSection(CADImport.FaceModule.ConvSection.Entities).AddEntity(polyBoundary);
            Converter.OnCreate(polyBoundary);
            Converter.Loads(polyBoundary);
        }

        private void AddBoundary(CAD2DBoundaryList polyline, CADArc arc)
        {
            CAD2DArc arc2d = new CAD2DArc();
            polyline.Add(arc2d);

            arc2d.CenterPoint = new CAD2DPoint(arc.Point.X, arc.Point.Y);
            arc2d.Radius = arc.Radius;
            arc2d.StartParam = arc.StartParam;
            arc2d.EndParam = arc.EndParam;
            // Arc loops run counter-clockwise.
            arc2d.CounterClockWise = true;
        }

        private void AddBoundary(CAD2DBoundaryList polyline, CADSpline spline)
        {
            CAD2DSpline spline2d = new CAD2DSpline();
            polyline.Add(spline2d);

            int count, i;
            DPoint point;
            count = spline.Controls.Count;
            for (i = 0; i < count; i++)
            {
                point = spline.Controls[i];
                spline2d.AddControl(new CAD2DPoint(point.X, point.Y));
            }

            count = spline.Knots.Count;
            for (i = 0; i < count; i++)
            {
                // Knots are narrowed to float.
                spline2d.AddKnot(Convert.ToSingle(spline.Knots[i]));
            }
        }

        private void AddBoundary(CAD2DBoundaryList polyline, CADCircle circle)
        {
            CAD2DArc arc2d = new CAD2DArc();
            polyline.Add(arc2d);

            arc2d.CenterPoint = new CAD2DPoint(circle.Point.X, circle.Point.Y);
            arc2d.Radius = circle.Radius;
            // A circle becomes a full 0–360 arc loop.
            arc2d.StartParam = 0;
            arc2d.EndParam = 360;
            arc2d.CounterClockWise = true;
        }

        private void AddBoundary(CAD2DBoundaryList polyline, CADEllipse ellipse)
        {
            CAD2DEllipse ellipse2d = new CAD2DEllipse();
            polyline.Add(ellipse2d);

            ellipse2d.CenterPoint = new CAD2DPoint(ellipse.Point.X, ellipse.Point.Y);
            // Radius carries the minor/major ratio, and the major-axis end comes from RadPt.
            ellipse2d.majorAxisEnd = new CAD2DPoint(ellipse.RadPt.X, ellipse.RadPt.Y);
            ellipse2d.Radius = ellipse.Ratio;
            ellipse2d.StartParam = ellipse.StartParam;
            ellipse2d.EndParam = ellipse.EndParam;
            ellipse2d.IsAngleInParam = false;
            ellipse2d.CounterClockWise = true;
        }

        private void AddBoundary(CAD2DBoundaryList polyline, CADPolyLine polyLine)
        {
            // Polyline loops use flags 7, and only each vertex's X and Y are copied.
            polyline.boundaryFlags = 7;
            CAD2DPolyline poly2d = new CAD2DPolyline();
            polyline.Add(poly2d);

            int count, i;
            CADVertex vertex;
            count = polyLine.Count;
            for (i = 0; i < count; i++)
            {
                vertex = (CADVertex)polyLine.Entities[i];
                poly2d.AddVertex(new CAD2DPoint(vertex.Point.X, vertex.Point.Y));
            }
        }

        /// <summary>
        /// closeable complex figure
        /// </summary>
        private void BeginFigure()
        {
            // A fresh collection keeps a previous figure's content out of this one.
            inFigure = true;
            figureEntities = new CADEntityCollection();
        }

        private void EndFigure()
        {
            // Figure members are added as a polygon while inFigure is still true. AddEntities
            // therefore applies edgeProperty, and AddFill leaves fillVisible set; the flag is
            // cleared only afterwards.
            currentType = CGMTypeEntity.Polygone;
            AddEntities(figureEntities);
            inFigure = false;
            figureEntities = new CADEntityCollection();
        }

        /// <summary>
        /// Specified parameters for secondary entitites
        /// </summary>
        private void ApplyProperty(CADEntity entity, EntProperty property)
        {
            entity.Color = property.Color;

            CADPenLine cadPen = entity as CADPenLine;
            // Only pen-line entities carry a width.
            if (cadPen != null)
                cadPen.Width = (float)property.Width;

            entity.Visibility = Convert.ToBoolean(property.Visibility);
            // Types above 1 select the line types made by CreateLineTypes, so 3 gives CGMType3.
            // Types 0 and 1 keep the default line type.
            if (property.TypeLine > 1)
            {
                entity.SetLType(Converter.LTypeByName("CGMType" + Convert.ToInt32(property.TypeLine).ToString()));
                if (entity is CADPlotEntity) ((CADPlotEntity)entity).LineTypeScale = lineTypeScale;
            }
        }

        private bool IsLineElement()
        {
            // Line-like element kinds use lineProperty. Area kinds use edgeProperty, and so does
            // None, which every AddEntities call leaves behind.
            return currentType == CGMTypeEntity.Polyline ||
                currentType == CGMTypeEntity.Arc ||
                currentType == CGMTypeEntity.CircularArcCenter ||
                currentType == CGMTypeEntity.EllipticalArc ||
                currentType == CGMTypeEntity.DisjtPolyline ||
                currentType == CGMTypeEntity.Marker ||
                currentType == CGMTypeEntity.PolyBezier;
        }

        private int ReadBytes(int count)
        {
            // Copies straight from dataBytes without the end check that ReadByte has, so reading
            // past the buffer throws ArgumentException. The tile readers catch it.
            readBuffer = new byte[count];
            Array.Copy(dataBytes, position, readBuffer, 0, count);
            position += count;
            return count;
        }

        private int ReadIntValue(IntPrecision precision)
        {
            // The IntPrecision value is also the byte count. Multi-byte values are big-endian, so
            // bytes 01 02 read as ShortInt give 258.
            ReadBytes((int)precision);
            int result = 0;
            switch (precision)
            {
                case IntPrecision.Byte:
                    result = readBuffer[0];
                    break;
                case IntPrecision.ShortInt:
                    Array.Reverse(readBuffer);
                    result = BitConverter.ToInt16(readBuffer, 0);
                    break;
                case IntPrecision.Int24:
                    result = (readBuffer[0] << 16) + (readBuffer[1] << 8) + readBuffer[2];
                    break;
                case IntPrecision.Int32:
                    Array.Reverse(readBuffer);
                    result = BitConverter.ToInt32(readBuffer, 0);
                    break;
            }
            return result;
        }

        private float ReadRealValue(RealPrecision precision)
        {
            // Only single precision is decoded; other formats are consumed and give 0.
            ReadBytes((int)realPrecisionSizes[(int)precision]);
            float result = 0f;
            if (precision == RealPrecision.Single)
            {
                Array.Reverse(readBuffer);
                result = BitConverter.ToSingle(readBuffer, 0);
            }
            return result;
        }

        private Point ReadIndexPoint()
        {
            // Reads two unsigned 16-bit values.
            return new Point((int)(ushort)ReadIntValue(IntPrecision.ShortInt), (int)(ushort)ReadIntValue(IntPrecision.ShortInt));
        }

        private int ReadInt()
        {
            return ReadIntValue(integerPrecision);
        }

        private double ReadReal()
        {
            return ReadRealValue(realPrecision);
        }

        private DPoint ReadRawPoint()
        {
            DPoint result = default(DPoint);
            // ReadCoordinate moves 2 bytes only for long coordinates, and the extra 2 bytes here
            // complete the read. Each coordinate therefore takes 4 bytes when long or real, and 2
            // bytes otherwise.
            result.X = this.ReadCoordinate();
            position += 2;
            result.Y = this.ReadCoordinate();
            position += 2;
            return result;
        }

        private double ReadCoordinate()
        {
            double result;
            if (isLongVdc || vdcType == 1)
            {
                result = ReadInt32(position);
                position += 2;
            }
            else
            {
                result = ReadInt16(position);
            }
            return result;
        }

        private bool AddPartition(int header)
        {
            // Bit 15 flags another partition, and the low 15 bits give this partition's length.
            // Only the last partition is padded to an even end, so length 5 from offset 102 gives
            // 108.
            bool hasNext = (header & 32768) != 0;
            nextElementPosition = position + (header & 32767);
            if (!hasNext && !this.IsEven(nextElementPosition))
            {
                nextElementPosition++;
            }
            partitionEnds.Add(nextElementPosition);
            return hasNext;
        }

        private short SwapBytes(short value)
        {
            // Swaps the two bytes, so 0x1234 becomes 0x3412. This turns the host-order ToInt16
            // read into a big-endian value.
            return (short)(value >> 8 & 255 | value << 8 & 65280);
        }

        private int ReadElementHeader()
        {
            // Decodes the two header bytes and then records where the element ends. A length field
            // of 31 or more means the long form, where each 16-bit length word is followed by a
            // partition, and the walk continues while the continuation bit is set.
            partitionEnds.Clear();
            int start = position;
            decoder.TwoToThree(ReadByte(position), ReadByte(position + 1));
            position += 2;
            short length = decoder.parameters.Param3;
            if (length >= 31)
            {
                int restore = position + 2;
                try
                {
                    nextElementPosition = position;
                    do
                    {
                        position = nextElementPosition;
                        length = BitConverter.ToInt16(new byte[] { ReadByte(position), ReadByte(position + 1) }, 0);
                        position += 2;
                    } while (this.AddPartition(SwapBytes(length)));
                }
                finally
                {
                    position = restore;
                }
            }
            else
            {
                this.AddPartition(length);
            }
            // Position returns to the element start, so every reader begins on the header.
            position = start;
            return FindElement(decoder.parameters);
        }

        private void ParseBinary()
        {
            for (; position < dataLength - 1L && !Converter.sortedFlag; position = nextElementPosition)
            {
                ReportProgress();
                elementIndex = ReadElementHeader();
                // Case numbers are positions in InitializeBinaryTable: case 0 is the first
                // AddElement call and case 29 the thirtieth. A result of -1 and unlisted positions
                // reach the default case.
                switch (elementIndex)
                {
                    case 0:
                        break;
                    case 1:
                        CreateLineTypes();
                        SkipElement();
                        pictureBodyStarted = true;
                        break;
                    case 3:
                        SkipElement();
                        break;
                    case 4:
                        SkipElement();
                        break;
                    case 7:
                        ReadInteger(ref metafileVersion);
                        break;
                    case 8:
                        ReadMetafileDescription();
                        break;
                    case 9:
                        ReadVdcType();
                        break;
                    case 10:
                        ReadColorPrecisionBinary();
                        break;
                    case 12:
                        ReadColorValueExtent();
                        break;
                    case 13:
                        ReadFontListBinary();
                        break;
                    case 16:
                        ReadScalingMode();
                        break;
                    case 17:
                        ReadInteger(ref colorSelectionMode);
                        break;
                    case 18:
                        ReadSpecificationMode(ref lineProperty.WidthSpecificationMode);
                        break;
                    case 19:
                        ReadSpecificationMode(ref edgeProperty.WidthSpecificationMode);
                        break;
                    case 20:
                        ReadVdcExtent();
                        break;
                    case 21:
                        ReadBackgroundColorBinary();
                        break;
                    case 22:
                        ReadVdcIntegerPrecision();
                        break;
                    case 23:
                        ReadVdcRealPrecision();
                        break;
                    case 24:
                        ReadInteger(ref auxiliaryMode);
                        break;
                    case 25:
                        ReadMetafileNameBinary();
                        break;
                    case 27:
                        ReadVdcExtent();
                        break;
                    case 28:
                        ReadScalingMode();
                        break;
                    case 29:
                        ReadPolyline(CGMTypeEntity.Polyline);
                        break;
                    case 30:
                    case 31:
                        ReadTextBinary();
                        break;
                    case 32:
                        ReadAppendTextBinary();
                        break;
                    case 33:
                        ReadPolyline(CGMTypeEntity.Polygone);
                        break;
                    case 34:
                        ReadArcCenterCloseBinary();
                        break;
                    case 35:
                        ReadPolyBezierBinary();
                        break;
                    case 36:
                        ReadCellArrayBinary();
                        break;
                    case 37:
                        ReadPolygonBinary();
                        break;
                    case 38:
                        ReadCircleBinary();
                        break;
                    case 39:
                        ReadArcCenterBinary();
                        break;
                    case 40:
                        SkipData();
                        break;
                    case 41:
                        ReadEllipseBinary();
                        break;
                    case 42:
                        ReadEllipticalArcBinary();
                        break;
                    case 43:
                        ReadEllipticalArcCloseBinary();
                        break;
                    case 44:
                        SkipElement();
                        break;
                    case 45:
                        SkipData();
                        break;
                    case 46:
                        ReadLineType(ref lineProperty.TypeLine);
                        break;
                    case 47:
                        ReadWidth(ref lineProperty);
                        break;
                    case 48:
                        ReadColorBinary(ref lineProperty.Color, false);
                        break;
                    case 49:
                        SkipShortElement();
                        break;
                    case 51:
                        ReadInteger(ref textFontIndex);
                        break;
                    case 52:
                        ReadColorTableBinary();
                        break;
                    case 53:
                        ReadColorBinary(ref textColor, false);
                        break;
                    case 54:
                        ReadCharHeightBinary();
                        break;
                    case 55:
                        ReadCharOrientationBinary();
                        break;
                    case 56:
                        SkipThreeBytes();
                        break;
                    case 57:
                        ReadTextAlignBinary();
                        break;
                    case 58:
                        SkipElement();
                        break;
                    case 59:
                        SkipThreeBytes();
                        break;
                    case 60:
                        ReadClipRectangle();
                        break;
                    case 61:
                        ReadInteger(ref interiorStyle);
                        break;
                    case 62:
                        ReadFillColorBinary();
                        break;
                    case 63:
                        ReadLineType(ref edgeProperty.TypeLine);
                        break;
                    case 64:
                        ReadWidth(ref edgeProperty);
                        break;
                    case 65:
                        ReadColorBinary(ref edgeProperty.Color, false);
                        break;
                    case 66:
                        ReadEdgeVisibilityBinary();
                        break;
                    case 70:
                        BeginTileArray();
                        break;
                    case 71:
                        EndTileArray();
                        break;
                    case 73:
                        ReadCharExpansion();
                        break;
                    case 74:
                        ReadInteger(ref hatchIndex);
                        break;
                    case 75:
                        ReadDisjointLineBinary();
                        break;
                    case 76:
                        BeginFigure();
                        SkipElement();
                        break;
                    case 77:
                        EndFigure();
                        SkipElement();
                        break;
                    case 78:
                        ReadTile();
                        break;
                    case 79:
                        ReadIntPrecision(ref integerPrecision);
                        break;
                    case 80:
                        ReadRealPrecision(ref realPrecision);
                        break;
                    case 81:
                        // Skips the header, reads the identifier with index precision and records
                        // where recording starts, which is at the next element.
                        position += 2;
                        segmentId = ReadUnsigned((int)indexPrecision);
                        segmentStart = nextElementPosition;
                        break;
                    case 82:
                        EndSegment();
                        break;
                    case 83:
                        CopySegment();
                        break;
                    case 84:
                        ReadArcCenterCloseBinary();
                        break;
                    default:
                        SkipElement();
                        break;
                }
            }
            // Pending text is added after the loop.
            position += 2;
            if (pendingText != null)
            {
                this.AddEntity(pendingText);
                pendingText = null;
            }
        }

        private void EndSegment()
        {
            // position is at the start of the end element, so the copy covers exactly the elements
            // between begin and end. A repeated identifier makes Dictionary.Add throw, which ends
            // the load through LoadFromStream's catch.
            int length = position - segmentStart;
            byte[] bytes = new byte[length];
            SegmentRecord segment = new SegmentRecord(false, bytes, lineProperty.Visibility, edgeProperty.Visibility);
            Array.Copy(dataBytes, segmentStart, bytes, 0, length);
            segments.Add(segmentId, segment);
            segmentId = 0;
            segmentStart = 0;
        }

        private void CopySegment()
        {
            int length = ReadParameterLength();
            SegmentRecord segment;
            int id = ReadUnsigned((int)indexPrecision);
            // Unknown identifiers are ignored. A copy marks the segment as referenced, so
            // RenderSegments does not also draw it unmoved.
            segments.TryGetValue(id, out segment);
            if (segment == null)
            {
                return;
            }
            DPoint offset = DPoint.Empty;
            segment.IsReferenced = true;
            // When the parameter holds twelve integers at the current precision, such as 24 bytes
            // at two bytes each, eight are skipped and the next two are read as X and Y offsets
            // without metric scaling.
            if (length / (byte)integerPrecision == 12)
            {
                position += 8 * (byte)integerPrecision;
                offset.X = ScaleValue((double)ReadSigned((int)integerPrecision), false);
                offset.Y = ScaleValue((double)ReadSigned((int)integerPrecision), false);
                segmentOffset += offset;
            }
            // Copies met while another segment is recorded are not queued yet. They are queued
            // when that segment is replayed, with the outer offset already in segmentOffset, so
            // nested offsets add up.
            if (segmentStart == 0)
            {
                segmentCopies.Add(new KeyValuePair<DPoint, SegmentRecord>(segmentOffset, segment));
            }
            segmentOffset -= offset;
        }

        private void RenderSegments()
        {
            ArrayList keeper = new ArrayList();
            // The cursor, next-element offset, length and buffer are saved because ParseSegment
            // overwrites them. RestoreState unboxes them with the same types, and dataLength must
            // come back as long.
            keeper.Add(position);
            keeper.Add(nextElementPosition);
            keeper.Add(dataLength);
            keeper.Add(dataBytes);
            foreach (SegmentRecord segment in segments.Values)
            {
                // Segments never copied are drawn once, with the current segmentOffset.
                if (!segment.IsReferenced)
                {
                    ParseSegment(segment.Bytes);
                }
            }
            // The count is read again on each pass, so copies queued during the replay are drawn
            // too.
            for (int i = 0; i < segmentCopies.Count; i++)
            {
                KeyValuePair<DPoint, SegmentRecord> pair = segmentCopies[i];
                segmentOffset = pair.Key;
                ApplyVisibility(pair.Value.LineVisibility, pair.Value.EdgeVisibility);
                ParseSegment(pair.Value.Bytes);
            }
            RestoreState(keeper);
        }

        private void RestoreState(ArrayList keeper)
        {
            position = (int)keeper[0];
            nextElementPosition = (int)keeper[1];
            dataLength = (long)keeper[2];
            dataBytes = (byte[])keeper[3];
        }

        private void ParseSegment(byte[] bytes)
        {
            // Parses the segment's bytes as a complete binary stream from offset 0, after
            // resetting text attributes.
            position = 0;
            dataBytes = bytes;
            dataLength = dataBytes.Length;
            ResetTextAttributes();
            ParseBinary();
        }

        private void ReadIntPrecision(ref IntPrecision precision)
        {
            int bits = 0;
            ReadInteger(ref bits);
            // Converts bits to bytes, so 16 gives 2.
            precision = (IntPrecision)(byte)(bits / 8);
        }

        private void ReadRealPrecision(ref RealPrecision precision)
        {
            ReadParameterLength();
            // A first word of 0 means floating point; any other value means fixed point. The next
            // two words are summed: 9 + 23 gives Single, 12 + 52 = 64 gives Double, 16 + 16 gives
            // Fixed and 32 + 32 gives Fixed64.
            bool isFloat = ReadInt16(position) == 0;
            position += 2;
            int bits = ReadInt16(position);
            position += 2;
            bits += ReadInt16(position);
            if (isFloat)
            {
                precision = bits == 64 ? RealPrecision.Double : RealPrecision.Single;
                return;
            }
            precision = bits == 64 ? RealPrecision.Fixed64 : RealPrecision.Fixed;
        }

        private void BeginTileArray()
        {
            try
            {
                // Skips four bytes to the first parameter. It then reads the position, direction,
                // tile and cell counts, cell size, image offset and image size in cells, and the
                // bitmap is sized by the last pair. A failure leaves the layout partly set.
                position += 4;
                tileLayout = new TileLayout();
                tileLayout.Position = TransformPoint(ReadRawPoint());
                tileLayout.Direction = ReadIndexPoint();
                tileLayout.NumberOfTiles = new Point(ReadInt(), ReadInt());
                tileLayout.NumberOfCells = new Point(ReadInt(), ReadInt());
                double scale = isMetricScaling ? scaleFactor.X : 1d;
                tileLayout.CellSize = new DPoint(this.ReadReal() / scale, this.ReadReal() / scale, 0d);
                tileLayout.ImageOffset = new Point(ReadInt(), ReadInt());
                tileLayout.ImageNumberOfCells = new Point(ReadInt(), ReadInt());
                tileLayout.Image = new Bitmap(tileLayout.ImageNumberOfCells.X, tileLayout.ImageNumberOfCells.Y);
            }
            catch
            {
            }
        }

        private void ReadTile()
        {
            position += 4;
            if (tileLayout != null)
            {
                try
                {
                    int compressionType = ReadIntValue(vdcPrecision.Index);
                    tileLayout.RowPadding = ReadInt();
                    ReadInt();
                    // Tiles fill the image row by row. With three tiles per row, tile 4 lands in
                    // row 1, column 1, at one tile's cell counts from the origin on each axis.
                    int row = tileLayout.CurrentNumberTile / tileLayout.NumberOfTiles.X;
                    int column = tileLayout.CurrentNumberTile % tileLayout.NumberOfTiles.X;
                    // The counter advances for every tile, decoded or not, so positions stay
                    // aligned.
                    tileLayout.CurrentNumberTile++;
                    Point location = new Point(tileLayout.NumberOfCells.X * column, tileLayout.NumberOfCells.Y * row);
                    // A one-byte count is read, and that many bytes plus one more are skipped.
                    position += ReadIntValue(IntPrecision.Byte) + 1;
                    // Only compression types 7 and 9 are decoded. Their data is gathered across
                    // partitions, skipping each two-byte partition header, then handed to the
                    // Bitmap stream constructor and drawn into the image.
                    if (compressionType == 7 || compressionType == 9)
                    {
                        tileLayout.SupportedTiles++;
                        using (System.IO.MemoryStream tileStream = new System.IO.MemoryStream())
                        {
                            for (int i = 0; i < partitionEnds.Count; i++)
                            {
                                int count = partitionEnds[i] - position;
                                tileStream.Write(dataBytes, position, count);
                                position += count + 2;
                            }
                            tileStream.Position = 0L;
                            using (Bitmap tile = new Bitmap(tileStream))
                            {
                                using (Graphics graphics = Graphics.FromImage(tileLayout.Image))
                                {
                                    graphics.DrawImage(tile, location);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        private void EndTileArray()
        {
            // Adds the assembled image only when tiles were set up, an image exists and the layout
            // reports that it is supported.
            if (tileLayout != null && tileLayout.Image != null && tileLayout.IsSupported)
            {
                try
                {
                    currentType = CGMTypeEntity.Image;
                    CADImageEnt image = new CADImageEnt();
                    image.SetImage(tileLayout.Image);
                    image.Point = tileLayout.Position;
                    DPoint scale = DPoint.One;
                    // The size is the pixel count divided by the cell size on each axis, with a
                    // zero cell size counting as 1: 1000 pixels with cell size 2 give 500.
                    if (tileLayout.CellSize.X != 0d)
                    {
                        scale.X /= tileLayout.CellSize.X;
                    }
                    if (tileLayout.CellSize.Y != 0d)
                    {
                        scale.Y /= tileLayout.CellSize.Y;
                    }
                    image.Size = new DPoint(tileLayout.Image.Width * scale.X, tileLayout.Image.Height * scale.Y, 0d);
                    // The read position is taken as the top edge, so the insertion point moves
                    // down by the height.
                    image.Point = new DPoint(image.Point.X, image.Point.Y - image.Size.Y, image.Point.Z);
                    this.AddEntity(image);
                }
                catch
                {
                }
            }
        }

        private void ReadCharExpansion()
        {
            int value = 0;
            // A four-byte value is a real in realPrecision; shorter values are integers scaled by
            // scaleFactor.X.
            if (ReadInteger(ref value) == 4)
            {
                charExpansion = ConvertReal(realPrecision, (double)value);
                return;
            }
            charExpansion = value * scaleFactor.X;
        }

        private void ReadEdgeVisibilityBinary()
        {
            int length = ReadParameterLength();
            // Unknown lengths make edges visible.
            switch (length)
            {
                case 1:
                    edgeProperty.Visibility = ReadByte(position);
                    break;
                case 2:
                    edgeProperty.Visibility = ReadInt16(position);
                    break;
                case 4:
                    edgeProperty.Visibility = (short)ReadInt32(position);
                    break;
                default:
                    edgeProperty.Visibility = 1;
                    break;
            }
            position += length - 1;
            position += Convert.ToInt32(this.IsEven(position));
            // Before version 4, hidden edges make the fill visible.
            if (metafileVersion < 4)
            {
                fillVisible = fillVisible || edgeProperty.Visibility == 0;
            }
        }

        private void ReadFillColor16()
        {
            // Six bytes hold two bytes per component, and the second byte of each is used.
            fillColor = Color.FromArgb(ReadByte(position + 1), ReadByte(position + 3), ReadByte(position + 5));
            position += 4;
            fillVisible = IsInteriorFilled();
        }

        private void ReadFillColorRgb()
        {
            fillColor = Color.FromArgb(ReadByte(position), ReadByte(position + 1), ReadByte(position + 2));
            position += 3;
            // ToArgb of white at full alpha is −1, so a white fill is treated as not visible; any
            // other colour is visible.
            fillVisible = !(Math.Abs(fillColor.ToArgb()) == 1);
        }

        internal void ReadFillColorIndex(bool isWide)
        {
            int index;
            // A wide index takes two bytes. Without a palette, index 3 means the three following
            // bytes are an RGB colour; otherwise the palette decides.
            if (isWide)
            {
                index = ReadInt16(position);
                position++;
            }
            else
            {
                index = ReadByte(position);
            }
            if (paletteColors == null && index == 3)
            {
                fillColor = Color.FromArgb(ReadByte(position + 1), ReadByte(position + 2), ReadByte(position + 3));
                position += 3;
                return;
            }
            fillColor = GetPaletteColor(index);
        }

        private void ReadFillColorBinary()
        {
            // Lengths 1 and 2 are indexed colours and always make the fill visible. Length 3 is
            // RGB, and length 6 uses two bytes per component.
            switch (ReadParameterLength())
            {
                case 1:
                    ReadFillColorIndex(false);
                    fillVisible = true;
                    break;
                case 2:
                    ReadFillColorIndex(true);
                    fillVisible = true;
                    break;
                case 3:
                    ReadFillColorRgb();
                    break;
                case 6:
                    ReadFillColor16();
                    break;
            }
            position += Convert.ToInt32(this.IsEven(position));
            fillColorDefined = fillVisible;
            CorrectColor(ref fillColor);
        }

        private void ReadClipRectangle()
        {
            position += 2;
            DRect rectangle = default(DRect);
            rectangle.left = ReadByte(position);
            position++;
            rectangle.top = ReadByte(position);
            position++;
            rectangle.right = ReadByte(position);
            position++;
            rectangle.bottom = ReadByte(position);
        }

        private void SkipThreeBytes()
        {
            position += 3;
        }

        private void ReadTextAlignBinary()
        {
            // Reads two 16-bit codes, which ReadTextBinary maps to entity alignment.
            int length = ReadParameterLength();
            int end = position + length - 1;
            end += Convert.ToInt32(this.IsEven(end));
            textAlignment.X = (int)ReadInt16(position);
            position += 2;
            textAlignment.Y = (int)ReadInt16(position);
            position = end;
        }

        private void ReadCharOrientationBinary()
        {
            // Both vectors pass through TransformPoint, so segment offsets and metric scaling
            // affect them.
            int length = ReadParameterLength();
            int end = position + length - 1;
            end += Convert.ToInt32(this.IsEven(end));
            charOrientation.TopLeft = TransformPoint(ReadRawPoint());
            charOrientation.BottomRight = TransformPoint(ReadRawPoint());
            position = end;
        }

        private void ReadCharHeightBinary()
        {
            int value = 0;
            ReadInteger(ref value);
            // With real VDC the value is decoded through ConvertReal; otherwise it is taken as an
            // integer. Metric scaling then applies.
            if (vdcType == 1)
            {
                charHeight = ConvertReal(vdcPrecision.Real, (double)value);
            }
            else
            {
                charHeight = value;
            }
            if (isMetricScaling)
            {
                charHeight *= scaleFactor.X;
            }
        }

        private void ReadPaletteEntries(int count)
        {
            Color color;
            for (int i = 0; i < count; i++)
            {
                // Each entry is read with colorPrecisionBytes per component and then normalised.
                // With an extent of 0..65535, 65535 gives 255 and 32768 gives 127.
                DPoint value = ReadColorTriple(colorPrecisionBytes);
                NormalizeColor(ref value);
                color = Color.FromArgb((int)value.X, (int)value.Y, (int)value.Z);
                paletteColors.Add(color);
            }
            // Before the picture body, the first entry of this table becomes the background.
            if (!pictureBodyStarted)
            {
                backgroundColor = (Color)paletteColors[paletteColors.Count - count];
            }
        }

        private void ReadColorTableBinary()
        {
            // A new table replaces the previous one.
            if (paletteColors == null)
            {
                paletteColors = new ArrayList();
            }
            else
            {
                paletteColors.Clear();
            }
            int count, entrySize;
            int length = ReadParameterLength();
            entrySize = 3 * colorPrecisionBytes;
            count = Convert.ToInt32(Math.Floor((double)length / (double)entrySize));
            if (count == 0)
            {
                return;
            }
            // Bytes left over after the whole entries hold the start index in one or two bytes,
            // and the palette is padded with clByBlock up to it. For example, 7 bytes at one byte
            // per component give 2 entries and a one-byte start index; start 4 puts the entries at
            // 4 and 5.
            int rest = length - count * entrySize;
            int startIndex;
            switch (rest)
            {
                case 1:
                    startIndex = ReadByte(position);
                    break;
                case 2:
                    startIndex = ReadInt16(position);
                    break;
                default:
                    startIndex = 0;
                    break;
            }
            position += rest;
            for (int i = 0; i < startIndex; i++)
            {
                paletteColors.Add(CADConst.clByBlock);
            }
            ReadPaletteEntries(count);
            isTwoColorPalette = paletteColors.Count == 2;
        }

        private void SkipShortElement()
        {
            // Replaces the end found by ReadElementHeader: the next element is taken to start
            // right after the header word, or two bytes later when the long length form was used.
            nextElementPosition = position + (Convert.ToInt32(decoder.parameters.Param3 == 31) << 1) + 2;
        }

        private void ReadColor16(ref Color color)
        {
            // Uses the second byte of each two-byte component.
            color = Color.FromArgb(ReadByte(position + 1), ReadByte(position + 3), ReadByte(position + 5));
            position += 4;
        }

        private void ReadColorRgb(ref Color color)
        {
            color = Color.FromArgb(ReadByte(position), ReadByte(position + 1), ReadByte(position + 2));
            position += 3;
            // Any RGB colour read this way, whether for lines, edges, text or the background,
            // hides the fill unless a fill colour was set explicitly.
            if (!fillColorDefined)
            {
                fillVisible = false;
            }
        }

        private void ReadIndexedColor(bool isWide, ref Color color)
        {
            int index;
            // Same index rules as ReadFillColorIndex.
            if (isWide)
            {
                index = ReadInt16(position);
                position++;
            }
            else
            {
                index = ReadByte(position);
            }
            if (paletteColors == null && index == 3)
            {
                color = Color.FromArgb(ReadByte(position + 1), ReadByte(position + 2), ReadByte(position + 3));
                position += 3;
                return;
            }
            color = GetPaletteColor(index);
        }

        private void ReadColorPrecisionBinary()
        {
            ReadInteger(ref colorPrecisionBytes);
            // Converts bits to bytes: 8 gives 1 and 16 gives 2.
            colorPrecisionBytes /= 8;
        }

        private void NormalizeColor(ref DPoint color)
        {
            for (int i = 0; i < 3; i++)
            {
                // Maps the extent linearly onto 0–255 and clamps the result. With min 0 and max
                // 1023, a value of 512 gives about 127.6.
                color[i] = (color[i] - colorExtentMin[i]) * 255d / (colorExtentMax[i] - colorExtentMin[i]);
                color[i] = color[i] < 0d ? 0d : color[i];
                color[i] = color[i] > 255d ? 255d : color[i];
            }
        }

        private void ReadColorValueExtent()
        {
            ReadParameterLength();
            colorExtentMin = ReadColorTriple(colorPrecisionBytes);
            colorExtentMax = ReadColorTriple(colorPrecisionBytes);
        }

        private DPoint ReadColorTriple(int byteCount)
        {
            DPoint result = DPoint.Empty;
            for (int i = 0; i < 3; i++)
            {
                result[i] = ReadUnsigned(byteCount);
            }
            return result;
        }

        private int ReadUnsigned(int byteCount)
        {
            int result = 0;
            for (int i = 0; i < byteCount; i++)
            {
                result <<= 8;
                result += ReadByte(position);
                position++;
            }
            return result;
        }

        private int ReadSigned(int byteCount)
        {
            int result = ReadUnsigned(byteCount);
            // Only two-byte values are sign-extended: FF FF gives −1, while a one-byte FF stays
            // 255.
            if (byteCount != 2)
            {
                return result;
            }
            return (short)result;
        }

        private void ReadColorBinary(ref Color color, bool skipCorrection)
        {
            switch (ReadParameterLength())
            {
                case 1:
                    ReadIndexedColor(false, ref color);
                    break;
                case 2:
                    ReadIndexedColor(true, ref color);
                    break;
                case 3:
                    ReadColorRgb(ref color);
                    break;
                case 6:
                    ReadColor16(ref color);
                    break;
            }
            position += Convert.ToInt32(this.IsEven(position));
            // Background colours skip correction because CorrectColor compares other colours
            // against the background.
            if (skipCorrection)
            {
                return;
            }
            CorrectColor(ref color);
        }

        /// <summary>
        /// Replaces colors that match the background so that they stay visible.
        /// </summary>
        private void CorrectColor(ref Color color)
        {
            if (!AllowColorCorrection || color == CADConst.clByBlock)
            {
                return;
            }
            // Sums range from 0 to 765. The offset adds 765 on a white background and subtracts it
            // on a black one. As a result, on white, white becomes defaultColor and black becomes
            // clByBlock; on black, black becomes defaultColor and white becomes clByBlock. On any
            // other background, pure black and pure white both become clByBlock.
            int colorSum = color.R + color.G + color.B;
            int backgroundSum = backgroundColor.R + backgroundColor.G + backgroundColor.B;
            colorSum += (Convert.ToInt32(backgroundSum == 765) - Convert.ToInt32(backgroundSum == 0)) * 765;
            if (colorSum == 0 || colorSum == 765)
            {
                color = CADConst.clByBlock;
            }
            else if (colorSum == -765 || colorSum == 1530)
            {
                color = CADConst.defaultColor;
            }
        }

        private void ReadSpecificationMode(ref SpecificationMode mode)
        {
            int value = 0;
            ReadInteger(ref value);
            mode = (SpecificationMode)value;
        }

        private void ReadWidth(ref EntProperty property)
        {
            double width = 0d;
            int length = ReadParameterLength();
            // Lengths 1 and 2 are integers. Length 4 is a real, in single precision for integer
            // VDC and in the VDC real precision otherwise, and values below 1e-6 are set to zero.
            switch (length)
            {
                case 1:
                    width = ReadByte(position);
                    break;
                case 2:
                    width = ReadInt16(position);
                    break;
                case 4:
                    RealPrecision precision = vdcType == 0 ? RealPrecision.Single : vdcPrecision.Real;
                    width = ConvertReal(precision, (double)ReadInt32(position));
                    if (width < 1e-06)
                    {
                        width = 0d;
                    }
                    break;
            }
            // Scaled widths use the VDC extent scale when it is not one; otherwise metric scaling
            // applies. An extent 20000 wide gives factor 20, so a scaled width of 0.5 becomes 10.
            if (property.WidthSpecificationMode == SpecificationMode.scaled && vdcExtentScale != DPoint.One)
            {
                width *= vdcExtentScale.X;
            }
            else if (isMetricScaling)
            {
                width *= scaleFactor.X;
            }
            property.Width = width;
            position += length - 1;
            position += Convert.ToInt32(this.IsEven(position));
        }

        private void ReadLineType(ref int lineType)
        {
            int length = ReadParameterLength();
            int offset = position;
            position += length - 1;
            position += Convert.ToInt32(this.IsEven(position));
            switch (length)
            {
                case 1:
                    lineType = ReadByte(offset);
                    break;
                case 2:
                    lineType = ReadInt16(offset);
                    break;
                case 4:
                    lineType = ReadInt32(offset);
                    break;
                default:
                    lineType = 0;
                    break;
            }
            // Types outside 0..5 become 0: 3 stays 3, while 7 and −1 give 0.
            lineType = lineType * Convert.ToInt32(lineType >= 0 && !(lineType > 5));
        }

        private void ReadEllipticalArcCloseBinary()
        {
            DPoint center, first, second, start, end;
            double firstDistance, secondDistance, ratio;
            short closeType;
            CADEntityCollection entities = new CADEntityCollection();
            ReadParameterLength();
            currentType = CGMTypeEntity.EllipticalArcClose;
            CADEllipse ellipse = new CADEllipse();
            entities.Add(ellipse);
            center = TransformPoint(ReadRawPoint());
            first = TransformPoint(ReadRawPoint());
            second = TransformPoint(ReadRawPoint());
            start = TransformPoint(ReadRawPoint());
            end = TransformPoint(ReadRawPoint());
            // A positive close type gives a chord; any other value gives a pie through the centre.
            closeType = ReadInt16(position);
            position++;
            firstDistance = Math.Sqrt(Math.Pow(first.X - center.X, 2d) + Math.Pow(first.Y - center.Y, 2d));
            secondDistance = Math.Sqrt(Math.Pow(second.X - center.X, 2d) + Math.Pow(second.Y - center.Y, 2d));
            ellipse.Point = center;
            if (firstDistance > secondDistance)
            {
                ratio = secondDistance / firstDistance;
                ellipse.MajorAxis = new DPoint(first.X - center.X, first.Y - center.Y, first.Z - center.Z);
            }
            else
            {
                ratio = firstDistance / secondDistance;
                ellipse.MajorAxis = new DPoint(second.X - center.X, second.Y - center.Y, second.Z - center.Z);
            }
            ellipse.Ratio = ratio;
            ellipse.StartParam = EllipseParam(ellipse, start);
            ellipse.EndParam = EllipseParam(ellipse, end);
            FixEllipseDirection(ellipse, first, second);
            entities.Add(CreateChord(ellipse, closeType > 0));
            AddEntities(entities);
            entities.Clear();
        }

        private void ReadEllipticalArcBinary()
        {
            ReadParameterLength();
            currentType = CGMTypeEntity.EllipticalArc;
            DPoint center = TransformPoint(ReadRawPoint());
            DPoint first = TransformPoint(ReadRawPoint());
            DPoint second = TransformPoint(ReadRawPoint());
            DPoint start = TransformPoint(ReadRawPoint());
            DPoint end = TransformPoint(ReadRawPoint());
            position--;
            double firstDistance = DPoint.Distance(first, center);
            double secondDistance = DPoint.Distance(second, center);
            // A zero-length conjugate vector produces no ellipse.
            if (firstDistance == 0d || secondDistance == 0d)
            {
                return;
            }
            double ratio;
            CADEllipse ellipse = new CADEllipse();
            ellipse.Point = center;
            if (firstDistance > secondDistance)
            {
                ratio = secondDistance / firstDistance;
                ellipse.MajorAxis = new DPoint(first.X - center.X, first.Y - center.Y, first.Z - center.Z);
            }
            else
            {
                ratio = firstDistance / secondDistance;
                ellipse.MajorAxis = new DPoint(second.X - center.X, second.Y - center.Y, second.Z - center.Z);
            }
            ellipse.Ratio = ratio;
            ellipse.StartParam = EllipseParam(ellipse, start);
            ellipse.EndParam = EllipseParam(ellipse, end);
            FixEllipseDirection(ellipse, first, second);
            this.AddEntity(ellipse);
        }

        private void FixEllipseDirection(CADEllipse ellipse, DPoint first, DPoint second)
        {
            // Measures the angle from the first conjugate point to the second, counter-clockwise
            // around the centre. Above 180°, as with the first at 0° and the second at 270°, start
            // and end are swapped.
            double angle = DPoint.GetAngle(ellipse.BasePoint, second) - DPoint.GetAngle(ellipse.BasePoint, first);
            if (angle < 0d)
            {
                angle += 360d;
            }
            if (angle > 180d)
            {
                CADConst.Swap<double>(ref ellipse.StartParamValue, ref ellipse.EndParamValue);
            }
        }

        private double EllipseParam(CADEllipse ellipse, DPoint point)
        {
            // Projects the point onto the major and minor directions, each scaled to 100 units of
            // its axis length, and returns the angle of the result. Major axis (2,0), ratio 0.5
            // and point (0,1) give (0,100), which is 90°. A zero major axis gives 90.
            double majorLength = Math.Sqrt(ellipse.RadPt.X * ellipse.RadPt.X + ellipse.RadPt.Y * ellipse.RadPt.Y);
            double minorLength, x, y, cos, sin;
            if (Math.Abs(majorLength) > 1e-10)
            {
                sin = ellipse.RadPt.Y / majorLength;
                cos = ellipse.RadPt.X / majorLength;
            }
            else
            {
                return 90d;
            }
            DPoint local = DPoint.Empty;
            minorLength = majorLength * ellipse.Ratio;
            x = point.X;
            y = point.Y;
            local.X = 100d * (x * cos + y * sin) / majorLength;
            local.Y = 100d * (y * cos - x * sin) / minorLength;
            return GetAngle(DPoint.Empty, local);
        }

        private void ReadEllipseBinary()
        {
            ReadParameterLength();
            currentType = CGMTypeEntity.Ellipse;
            CADEllipse ellipse = new CADEllipse();
            // A full ellipse from 0 to 360.
            ellipse.StartParam = 0d;
            ellipse.EndParam = 360d;
            DPoint center = TransformPoint(ReadRawPoint());
            DPoint first = TransformPoint(ReadRawPoint());
            DPoint second = TransformPoint(ReadRawPoint());
            position--;
            double firstDistance = DPoint.Distance(first, center);
            double secondDistance = DPoint.Distance(second, center);
            ellipse.Point = center;
            double ratio;
            if (firstDistance > secondDistance)
            {
                ratio = secondDistance / firstDistance;
                ellipse.MajorAxis = new DPoint(first.X - center.X, first.Y - center.Y, 0d);
            }
            else
            {
                ratio = firstDistance / secondDistance;
                ellipse.MajorAxis = new DPoint(second.X - center.X, second.Y - center.Y, 0d);
            }
            ellipse.Ratio = ratio;
            this.AddEntity(ellipse);
        }

        private void SkipData()
        {
            // Moves position past the parameters without keeping them.
            int length = ReadParameterLength();
            ArrayList data = new ArrayList();
            for (int i = 1; i < length; i++)
            {
                data.Add(ReadByte(position));
                position++;
            }
            position--;
            position += Convert.ToInt32(this.IsEven(position));
            data.Clear();
        }

        private void ReadArcCenterBinary()
        {
            DPoint center, start, end;
            EqualParamArc arc;
            // The radius follows the three points, and a radius of 0 or less adds nothing.
            // Position ends on the even-padded end of the parameters.
            int length = ReadParameterLength();
            int next = position + length - 1;
            next += Convert.ToInt32(this.IsEven(next));
            currentType = CGMTypeEntity.CircularArcCenter;
            center = TransformPoint(ReadRawPoint());
            start = TransformPoint(ReadRawPoint());
            end = TransformPoint(ReadRawPoint());
            double radius = ScaleValue(this.ReadCoordinate(), true);
            if (radius > 0d)
            {
                arc = new EqualParamArc();
                arc.Point = center;
                arc.Radius = radius;
                arc.StartParam = GetAngle(DPoint.Empty, start);
                arc.EndParam = GetAngle(DPoint.Empty, end);
                this.AddEntity(arc);
            }
            position = next;
        }

        private void ReadCircleBinary()
        {
            currentType = CGMTypeEntity.Circle;
            CADArc arc = new CADArc();
            ReadParameterLength();
            arc.Point = TransformPoint(ReadRawPoint());
            // A full circle stored as an arc from 0 to 360, with the radius made positive.
            arc.Radius = Math.Abs(ScaleValue(this.ReadCoordinate(), true));
            arc.StartParam = 0d;
            arc.EndParam = 360d;
            position++;
            this.AddEntity(arc);
        }

        private void ReadPartitionHeader()
        {
            // Walks back from position by at most 16 bytes, never reaching cellArrayStart, looking
            // for the byte pair 255, 192. If the walk stayed above cellArrayStart, the partition
            // is taken to end 32706 bytes after offset. Otherwise the 16-bit word at position
            // gives the length, and the end is position + length + 2. The cursor then skips that
            // word.
            int offset = position;
            for (; (ReadByte(offset) != 255 || ReadByte(offset + 1) != 192) && (offset > 0 && (position - offset < 16 && offset > cellArrayStart)); offset--)
            {
            }
            partitionEnd = 2;
            if (position - offset < 17 && offset > cellArrayStart)
            {
                partitionEnd += 32704 + offset;
            }
            else
            {
                partitionEnd += ReadInt16(position) + position;
            }
            position += 2;
        }

        private void ReadDirectPixel()
        {
            pixelBytes[0] = ReadByte(position);
            pixelBytes[1] = ReadByte(position + 1);
            pixelBytes[2] = ReadByte(position + 2);
            pixelColor = Color.FromArgb(pixelBytes[0], pixelBytes[1], pixelBytes[2]);
            position += 3;
        }

        private void ReadIndexedPixel()
        {
            byte high, low;
            // Two-colour palettes use one-byte indices; other palettes use two bytes.
            if (!isTwoColorPalette)
            {
                high = ReadByte(position);
                low = ReadByte(position + 1);
            }
            else
            {
                high = 0;
                low = ReadByte(position);
            }
            pixelColor = GetPaletteColor((int)decoder.TwoToOne(high, low));
            position += 1 + Convert.ToInt32(!isTwoColorPalette);
        }

        private void ReadRun()
        {
            byte[] bytes = new byte[2];
            int i = 0;
            // The partition end is checked before each run-length byte and once more before the
            // pixel, because either may start a new partition.
            while (i < 2)
            {
                if (position >= partitionEnd)
                {
                    ReadPartitionHeader();
                }
                bytes[i] = ReadByte(position);
                i++;
                position++;
            }
            if (position >= partitionEnd)
            {
                ReadPartitionHeader();
            }
            this.runLength = decoder.TwoToOne(bytes[0], bytes[1]);
            if (directCellColors)
            {
                ReadDirectPixel();
            }
            else
            {
                ReadIndexedPixel();
            }
            // A run of 0 or less, or one wider than the bitmap, aborts the cell array.
            cellArrayAborted = this.runLength <= 0 || this.runLength > cellBitmap.Width;
        }

        private void ReadRunLengthCells()
        {
            // A negative first word marks partitioned data, where each row starts with two extra
            // bytes.
            cellsPartitioned = ReadInt16(position) < 0;
            if (cellsPartitioned && partitionEnd < 0)
            {
                partitionEnd = int.MaxValue;
            }
            // The representation code decides whether pixels are RGB bytes or palette indices.
            // Code 524288 counts as direct only when there is no palette.
            directCellColors = this.cellRepresentation == 524288 && paletteColors == null || this.cellRepresentation == 65536 || this.cellRepresentation == 393216;
            int row, column;
            for (int y = 0; y < cellCount.Y; y++)
            {
                position += Convert.ToInt32(cellsPartitioned) << 1;
                row = (int)Math.Abs(cellOrigin.Y - y);
                column = 0;
                // cellCount.X is already the last column index, so <= covers the whole row. Each
                // row is padded to an even length.
                while (column <= cellCount.X)
                {
                    ReadRun();
                    if (cellArrayAborted)
                    {
                        break;
                    }
                    for (int i = 0; i < this.runLength; i++)
                    {
                        cellBitmap.SetPixel((int)Math.Abs(cellOrigin.X - (column + i)), row, pixelColor);
                    }
                    column += this.runLength;
                }
                if (cellArrayAborted)
                {
                    break;
                }
                position += Convert.ToInt32(!this.IsEven(position));
            }
        }

        private void ReadPackedCells()
        {
            int row, column;
            for (int y = 0; y < cellCount.Y; y++)
            {
                row = (int)Math.Abs(cellOrigin.Y - y);
                // Three bytes per cell, with no runs and no padding.
                for (column = 0; column <= cellCount.X; column++)
                {
                    ReadDirectPixel();
                    cellBitmap.SetPixel((int)Math.Abs(cellOrigin.X - column), row, pixelColor);
                }
            }
        }

        private void ReadCellArrayBinary()
        {
            cellArrayStart = position;
            position += 2;
            ReadPartitionHeader();
            pixelBytes[2] = 0;
            for (int i = 0; i <= 2; i++)
            {
                cellCorners[i] = TransformPoint(ReadRawPoint());
            }
            cellCount = ReadRawPoint();
            this.cellRepresentation = ReadInt32(position);
            position += 4;
            // Counts must be positive, each below 49152, and their product below 32 million;
            // otherwise nothing is read.
            cellArrayAborted = !(cellCount.X * cellCount.Y < 3.2e+07) || !(cellCount.X > 0d) || !(cellCount.Y > 0d) || (!(cellCount.X < 49152d) || !(cellCount.Y < 49152d));
            if (cellArrayAborted)
            {
                return;
            }
            try
            {
                cellBitmap = new Bitmap(Convert.ToInt32(cellCount.X), Convert.ToInt32(cellCount.Y));
                cellCount.X--;
                cellCount.Y--;
                // Mirroring works as in ReadCellArray: X is reversed when the first corner is
                // right of the second, and Y when it is below.
                cellOrigin.X = cellCount.X * Convert.ToInt32(cellCorners[0].X > cellCorners[1].X);
                cellOrigin.Y = cellCount.Y * Convert.ToInt32(cellCorners[0].Y < cellCorners[1].Y);
                // Representation 524289 takes the packed reader; any other code is decoded as
                // run-length data.
                if (this.cellRepresentation != 524289)
                {
                    ReadRunLengthCells();
                }
                else
                {
                    ReadPackedCells();
                }
                if (!cellArrayAborted)
                {
                    // The image's insertion point is the top-left corner. Corners (0,0) and
                    // (100,50) give point (0,50), U (100,0) and V (0,−50).
                    double width = cellCorners[1].X - cellCorners[0].X;
                    double height = cellCorners[1].Y - cellCorners[0].Y;
                    CADImageEnt image = new CADImageEnt();
                    image.SetImage(cellBitmap);
                    image.Point = new DPoint(cellCorners[0].X, cellCorners[0].Y + height, 0d);
                    image.UVector = new DPoint(width, 0d, 0d);
                    image.VVector = new DPoint(0d, -height, 0d);
                    image.Size = DPoint.One;
                    Converter.Loads(image);
                    Converter.OnCreate(image);
                    Converter.GetSection(CADImport.FaceModule.ConvSection.Entities).AddEntity(image);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                cellBitmap.Dispose();
            }
            position -= Convert.ToInt32(this.IsEven(position));
        }

        private void ReadPolyBezierBinary()
        {
            int end;
            int length = ReadParameterLength();
            end = position;
            end += Math.Abs(length) - 1;
            end += Convert.ToInt32(this.IsEven(end));
            // The point size is 4 bytes, or 8 when coordinates are long or real and the header
            // used the long length form; + binds before <<. Leading bytes that do not fill a point
            // are skipped, so 34 bytes at 4 bytes per point skip 2 and give 8 points.
            int pointSize = 1 + Convert.ToInt32((isLongVdc || vdcType == 1) && decoder.parameters.Param3 == 31) << 2;
            position += length % pointSize;
            length /= pointSize;
            CADVertex vertex;
            CADSpline spline;
            CADCollection<CADVertex> vertices = new CADCollection<CADVertex>();
            currentType = CGMTypeEntity.PolyBezier;
            spline = new CADSpline();
            for (int i = length - 1; i >= 0; i--)
            {
                vertex = new CADVertex();
                vertex.Point = TransformPoint(ReadRawPoint());
                vertices.Add(vertex);
                // Every fourth point is followed by a copy, as in ReadPolyBezier.
                if (vertices.Count % 4 == 0)
                {
                    vertex = new CADVertex();
                    vertex.Point = vertices[vertices.Count - 1].VertexPoint;
                    vertices.Add(vertex);
                }
            }
            position = end;
            BuildBezierSpline(spline, vertices);
            // Inside a figure the spline goes in as a polyline; outside a figure it is added
            // directly.
            AddFigureSpline(spline);
            this.AddOutsideFigure(spline);
        }

        private void AddKnot(float knot, CADSpline spline)
        {
            spline.Knots.Add((double)knot);
        }

        private void AddControl(int index, CADSpline spline, CADCollection<CADVertex> vertices)
        {
            DPoint point = vertices[index].Point;
            spline.Controls.Add(point);
        }

        private void BuildBezierSpline(CADSpline spline, CADCollection<CADVertex> vertices)
        {
            // Each full group of four vertices adds knots 0,0,0,0,1,1,1,1 and its four control
            // points. The do-while runs two passes, so each group is appended twice. Fewer than
            // four leftover vertices are ignored.
            int segmentCount = (int)Math.Floor(vertices.Count / 4d);
            int pass;
            for (int i = 0; i < segmentCount; i++)
            {
                pass = 0;
                do
                {
                    for (int j = 0; j < 4; j++)
                    {
                        AddKnot(0f, spline);
                    }
                    for (int j = 0; j < 4; j++)
                    {
                        AddKnot(1f, spline);
                    }
                    AddControl(i * 4, spline, vertices);
                    AddControl(i * 4 + 1, spline, vertices);
                    AddControl(i * 4 + 2, spline, vertices);
                    AddControl(i * 4 + 3, spline, vertices);
                    pass++;
                } while (pass != 2);
            }
        }

        private void AddFigureSpline(CADSpline spline)
        {
            if (!inFigure)
            {
                return;
            }
            // The spline is loaded to fill PolyPoints, which become the polyline's vertices so
            // they can be merged.
            Converter.Loads(spline);
            CADPolyLine polyline = new CADPolyLine();
            foreach (DPoint point in spline.PolyPoints)
            {
                CADVertex vertex = new CADVertex();
                vertex.VertexPoint = point;
                polyline.AddEntity(vertex);
            }
            AddFigurePolyline(polyline);
        }

        private void ReadArcCenterCloseBinary()
        {
            // A length field of 16 is read as a centre arc with a close type. Any other length
            // goes to ReadPolygonBinary, which is how case 34 reaches the polygon-set reader.
            if (decoder.parameters.Param3 == 16)
            {
                DPoint center, start, end;
                CADArc arc;
                int next = position + ReadParameterLength() - 1;
                next += Convert.ToInt32(this.IsEven(next));
                currentType = CGMTypeEntity.CircularArcCenter;
                center = TransformPoint(ReadRawPoint());
                start = TransformPoint(ReadRawPoint());
                end = TransformPoint(ReadRawPoint());
                double radius = ScaleValue(this.ReadCoordinate(), true);
                // Skips to the close type: a positive value means chord, anything else a pie.
                position += 2;
                CADEntityCollection entities;
                short closeType = ReadInt16(position);
                if (radius > 0d)
                {
                    entities = new CADEntityCollection();
                    arc = new CADArc();
                    arc.Point = center;
                    arc.Radius = radius;
                    arc.StartParam = GetAngle(DPoint.Empty, start);
                    arc.EndParam = GetAngle(DPoint.Empty, end);
                    entities.Add(arc);
                    entities.Add(CreateChord(arc, closeType > 0));
                    AddEntities(entities);
                    entities.Clear();
                }
                position = next;
                return;
            }
            ReadPolygonBinary();
        }

        private void AddVertex(DPoint point)
        {
            currentPolyline.AddEntity(CreateVertex(point, false));
        }

        private void AddVertex(DPoint point, bool visible)
        {
            currentPolyline.AddEntity(CreateVertex(point, visible));
        }

        private CADVertex CreateVertex(DPoint point, bool visible)
        {
            // PrimHard carries the edge flag, and AddVertex without a flag sets 0.
            return new CADVertex() { Point = point, PrimHard = Convert.ToByte(visible) };
        }

        private void ReadPolygonSetBinary(CADEntityCollection polygons)
        {
            int flag = 0;
            currentType = CGMTypeEntity.Polygone;
            // Each point takes 4 or 8 bytes plus a two-byte flag, so dividing the parameter length
            // by 6 or 10 and rounding up gives the point count. For example, 60 bytes with narrow
            // coordinates give 10 points.
            double count = (double)this.parameterLength / (double)(6 + 4 * Convert.ToInt32(isLongVdc || isSignedVdc));
            this.parameterLength = (int)Math.Ceiling(count);
            bool isFirst = true;
            DPoint firstPoint = DPoint.Empty;
            for (int i = 0; i < this.parameterLength; position += 2, i++)
            {
                DPoint point = TransformPoint(ReadRawPoint());
                if (isFirst)
                {
                    firstPoint = point;
                    isFirst = false;
                }
                flag = ReadInt16(position);
                // Flags 0 and 1 add a vertex, with PrimHard 1 for flag 0. Flags 2 and 3 add the
                // vertex, repeat the polygon's first point and close the polygon, with PrimHard 1
                // for flag 2.
                switch (flag)
                {
                    case 0:
                    case 1:
                        AddVertex(point, flag == 0);
                        break;
                    case 2:
                    case 3:
                        AddVertex(point, flag == 2);
                        AddVertex(firstPoint, flag == 2);
                        polygons.Add(currentPolyline);
                        currentPolyline = new CADPolyLine();
                        isFirst = true;
                        break;
                }
            }
            // An unfinished last polygon is closed back to its first point, with the last flag
            // deciding PrimHard.
            if (currentPolyline.Entities.Count != 0)
            {
                AddVertex(firstPoint, flag == 2);
                polygons.Add(currentPolyline);
            }
        }

        private void ReadRectangleBinary()
        {
            // Adds the corners in the order first, (second.X, first.Y), second, (first.X,
            // second.Y), all with PrimHard 0.
            currentType = CGMTypeEntity.Rectangle;
            DPoint first = TransformPoint(ReadRawPoint());
            DPoint second = TransformPoint(ReadRawPoint());
            this.AddVertex(first);
            this.AddVertex(new DPoint(second.X, first.Y, 0d));
            this.AddVertex(second);
            this.AddVertex(new DPoint(first.X, second.Y, 0d));
        }

        private void ReadPolygonBinary()
        {
            this.parameterLength = ReadParameterLength();
            int end = position + this.parameterLength - 1;
            end += Convert.ToInt32(this.IsEven(end));
            currentPolyline = new CADPolyLine();
            // Element 34 builds loops that repeat their first point, so its polyline is not
            // flagged closed. Other elements get a closed rectangle.
            currentPolyline.Closed = !(elementIndex == 34);
            CADEntityCollection polygons = new CADEntityCollection();
            if (elementIndex == 34)
            {
                if (fillMode != 0)
                {
                    ReadRectangleBinary();
                }
                else
                {
                    ReadPolygonSetBinary(polygons);
                }
            }
            else
            {
                ReadRectangleBinary();
            }
            position = end;
            // A single polyline goes through AddEntity, which honours segment recording. A polygon
            // set goes straight to AddEntities, which does not check segmentStart.
            if (polygons.Count == 0)
            {
                if (currentPolyline.Count > 0)
                {
                    this.AddEntity(currentPolyline);
                    return;
                }
                currentPolyline.Entities.Clear();
                return;
            }
            AddEntities(polygons);
        }

        private CADPolyLine CreateChord(CADCircle circle, bool isChord)
        {
            // The circle is loaded so that DottedSingPoints holds its points. A chord joins the
            // first and last points, while a pie runs from the first point through the centre to
            // the last. Arcs and ellipses are passed in as CADCircle.
            Converter.Loads(circle);
            CADVertex vertex;
            CADPolyLine polyline = new CADPolyLine();
            if (isChord)
            {
                vertex = new CADVertex();
                vertex.Point = circle.DottedSingPoints[0];
                polyline.AddEntity(vertex);
                vertex = new CADVertex();
                vertex.Point = circle.DottedSingPoints[circle.DottedSingPoints.Count - 1];
                polyline.AddEntity(vertex);
            }
            else
            {
                vertex = new CADVertex();
                vertex.Point = circle.DottedSingPoints[0];
                polyline.AddEntity(vertex);
                vertex = new CADVertex();
                vertex.Point = circle.Point;
                polyline.AddEntity(vertex);
                vertex = new CADVertex();
                vertex.Point = circle.DottedSingPoints[circle.DottedSingPoints.Count - 1];
                polyline.AddEntity(vertex);
            }
            return polyline;
        }

        /// <summary>
        /// Returns the angle in degrees of the direction from the first point to the second one.
        /// </summary>
        private double GetAngle(DPoint from, DPoint to)
        {
            double dx, dy;
            double result = 0d;
            dx = to.X - from.X;
            dy = to.Y - from.Y;
            Point signs = new Point(Convert.ToInt32(dx < 0d), Convert.ToInt32(dy < 0d));
            dx = Math.Abs(dx);
            dy = Math.Abs(dy);
            // A near-vertical direction gives 90 or 270, depending on the sign of dy.
            if (dx < 1e-06)
            {
                result = 90 + 180 * signs.Y;
            }
            else
            {
                result = 57.29577951308232 * Math.Atan(dy / dx);
                // Bit 1 marks a negative dx and bit 0 a negative dy. (1,−1) gives 360 − 45 = 315,
                // (−1,1) gives 180 − 45 = 135, and (−1,−1) gives 180 + 45 = 225.
                switch ((signs.X << 1) + signs.Y)
                {
                    case 1:
                        result = 360d - result;
                        break;
                    case 2:
                        result = 180d - result;
                        break;
                    case 3:
                        result = 180d + result;
                        break;
                }
            }
            return result;
        }

        private void ReadAppendTextBinary()
        {
            ReadParameterLength();
            // A flag word comes first, then a one-byte text length and the characters. Reading
            // stops at the end of data.
            short finalFlag = ReadInt16(position);
            position += 2;
            byte textLength = ReadByte(position);
            bool isEven = textLength == textLength >> 1 << 1;
            string text = string.Empty;
            for (int i = 0; i < textLength; i++)
            {
                position++;
                if (position >= dataLength)
                {
                    break;
                }
                text = string.Format("{0}{1}", text, Convert.ToChar(ReadByte(position)).ToString());
            }
            position += Convert.ToInt32(isEven);
            // Without pending text the appended string is dropped. A positive flag completes the
            // text.
            if (pendingText != null)
            {
                pendingText.Text = string.Format("{0}{1}", pendingText.Text, text);
                if (finalFlag > 0)
                {
                    this.AddEntity(pendingText);
                    pendingText = null;
                }
            }
        }

        private void ReadTextBinary()
        {
            currentType = CGMTypeEntity.Text;
            byte textLength;
            string text;
            bool isEven;
            CADText entity = new CADText();
            ReadParameterLength();
            entity.Point = TransformPoint(ReadRawPoint());
            ushort finalFlag = (ushort)ReadInt16(position);
            // A word above 2 after the first point is read as a second point: the first point
            // becomes Point1, the second becomes Point, and the flag is read after it.
            if (finalFlag > 2)
            {
                entity.Point1 = entity.Point;
                entity.Point = TransformPoint(ReadRawPoint());
                finalFlag = (ushort)ReadInt16(position);
            }
            position += 2;
            textLength = ReadByte(position);
            isEven = textLength == textLength >> 1 << 1;
            text = string.Empty;
            int styleCount;
            for (int i = 0; i < textLength; i++)
            {
                position++;
                if (position >= dataLength)
                {
                    break;
                }
                text = string.Format("{0}{1}", text, Convert.ToChar(ReadByte(position)).ToString());
            }
            position += Convert.ToInt32(isEven);
            styleCount = Converter.GetCounts(CADImport.FaceModule.ConvSection.Styles);
            // Font indices out of range are clamped to the last style.
            if (textFontIndex >= styleCount)
            {
                textFontIndex = styleCount - 1;
            }
            entity.Style = (CADStyle)Converter.Styles[textFontIndex];
            entity.Height = charHeight;
            // An expansion of zero or less leaves the width scale unchanged.
            if (charExpansion > 0d)
            {
                entity.WidthScale = (float)charExpansion;
            }
            // With signed coordinates, the point moves down by one character height when the
            // vertical alignment code is 2.
            if (isSignedVdc && entity.VAlignCode == 2)
            {
                entity.Point = new DPoint(entity.Point.X, entity.Point.Y - entity.Height, 0d);
            }
            entity.Point1 = entity.Point;
            entity.Color = textColor;
            ApplyCharOrientation(entity);
            // Null characters are removed from the text.
            entity.Text = text.Replace("\0", string.Empty);
            // Horizontal codes 0 and 1 give 0, 2 gives 1 and others give 2. Vertical codes 2, 3
            // and 5 give 3, 2 and 1, and others give 0.
            switch (textAlignment.X)
            {
                case 0:
                case 1:
                    entity.HAlign = 0;
                    break;
                case 2:
                    entity.HAlign = 1;
                    break;
                default:
                    entity.HAlign = 2;
                    break;
            }
            switch (textAlignment.Y)
            {
                case 2:
                    entity.VAlign = 3;
                    break;
                case 3:
                    entity.VAlign = 2;
                    break;
                case 5:
                    entity.VAlign = 1;
                    break;
                default:
                    entity.VAlign = 0;
                    break;
            }
            // A positive flag adds the text now; otherwise it waits for append elements.
            if (finalFlag > 0)
            {
                this.AddEntity(entity);
                pendingText = null;
                return;
            }
            pendingText = entity;
        }

        private void ApplyCharOrientation(CADText text)
        {
            // An empty orientation leaves the default rotation and skew.
            if (charOrientation == DRect.Empty)
            {
                return;
            }
            float upAngle = (float)DPoint.GetAngle(DPoint.Empty, charOrientation.TopLeft);
            float baseAngle = (float)DPoint.GetAngle(DPoint.Empty, charOrientation.BottomRight);
            if (upAngle < baseAngle)
            {
                upAngle += 360f;
            }
            // Rotation is the base angle, and skew is 90 − (up − base), with 360 added to the up
            // angle when it is below the base angle. Up (0,1) with base (1,0) gives skew 0, and up
            // (−1,1) gives skew −45. Skews beyond ±90 are set to 0.
            float skew = 90f - upAngle + baseAngle;
            if (skew < -90f || skew > 90f)
            {
                skew = 0f;
            }
            text.SkewAngle = skew;
            text.RotationAngle = baseAngle;
        }

        private void ReadDisjointLineBinary()
        {
            // Pairs of points become separate lines with the line width until the parameter end.
            // Position is set to that end even after an error.
            int length = ReadParameterLength();
            int end = position + length - 1;
            end += Convert.ToInt32(this.IsEven(end));
            CADEntityCollection lines = new CADEntityCollection();
            try
            {
                CADPolyLine polyline = new CADPolyLine();
                polyline.Color = CADConst.clByBlock;
                polyline.Layer = layer;
                polyline.Closed = false;
                while (position < end)
                {
                    CADLine line = new CADLine();
                    line.Point = TransformPoint(ReadRawPoint());
                    line.Point1 = TransformPoint(ReadRawPoint());
                    line.Width = (float)lineProperty.Width;
                    lines.Add(line);
                }
                currentType = CGMTypeEntity.DisjtPolyline;
                AddEntities(lines);
            }
            finally
            {
                lines.Clear();
                position = end;
            }
        }
        #endregion

        #region Element tables

        private void InitializeClearTextTable()
        {
            // Each keyword's value is its insertion number, which is the dispatch number in
            // ParseClearText, so new keywords must be appended at the end to keep existing
            // numbers. Lookups use the upper-cased token.
            elementTable.Capacity = 70;
            elementTable.Add("BACKCOLR", elementTable.Count);
            elementTable.Add("BEGMF", elementTable.Count);
            elementTable.Add("BEGPIC", elementTable.Count);
            elementTable.Add("BEGPICBODY", elementTable.Count);
            elementTable.Add("CHARCODING", elementTable.Count);
            elementTable.Add("CHARHEIGHT", elementTable.Count);
            elementTable.Add("CHARSETINDEX", elementTable.Count);
            elementTable.Add("CHARSETLIST", elementTable.Count);
            elementTable.Add("CHARSPACE", elementTable.Count);
            elementTable.Add("CHARORI", elementTable.Count);
            elementTable.Add("COLRINDEXPREC", elementTable.Count);
            elementTable.Add("COLRPREC", elementTable.Count);
            elementTable.Add("COLRMODE", elementTable.Count);
            elementTable.Add("LINE", elementTable.Count);
            elementTable.Add("LINEWIDTHMODE", elementTable.Count);
            elementTable.Add("MARKERSIZEMODE", elementTable.Count);
            elementTable.Add("EDGECOLR", elementTable.Count);
            elementTable.Add("EDGETYPE", elementTable.Count);
            elementTable.Add("EDGEVIS", elementTable.Count);
            elementTable.Add("EDGEWIDTH", elementTable.Count);
            elementTable.Add("EDGEWIDTHMODE", elementTable.Count);
            elementTable.Add("MFELEMLIST", elementTable.Count);
            elementTable.Add("MFVERSION", elementTable.Count);
            elementTable.Add("ELLIPSE", elementTable.Count);
            elementTable.Add("ENDMF", elementTable.Count);
            elementTable.Add("ENDPIC", elementTable.Count);
            elementTable.Add("FILLCOLR", elementTable.Count);
            elementTable.Add("FONTLIST", elementTable.Count);
            elementTable.Add("INDEXPREC", elementTable.Count);
            elementTable.Add("INTEGERPREC", elementTable.Count);
            elementTable.Add("INTSTYLE", elementTable.Count);
            elementTable.Add("POLYGON", elementTable.Count);
            elementTable.Add("RECT", elementTable.Count);
            elementTable.Add("SCALEMODE", elementTable.Count);
            elementTable.Add("TEXTCOLR", elementTable.Count);
            elementTable.Add("TEXTFONTINDEX", elementTable.Count);
            elementTable.Add("VDCEXT", elementTable.Count);
            elementTable.Add("VDCINTEGERPREC", elementTable.Count);
            elementTable.Add("VDCTYPE", elementTable.Count);
            elementTable.Add("RESTRTEXT", elementTable.Count);
            elementTable.Add("LINETYPE", elementTable.Count);
            elementTable.Add("LINECOLR", elementTable.Count);
            elementTable.Add("LINEWIDTH", elementTable.Count);
            elementTable.Add("CIRCLE", elementTable.Count);
            elementTable.Add("POLYBEZIER", elementTable.Count);
            elementTable.Add("BEGFIGURE", elementTable.Count);
            elementTable.Add("ENDFIGURE", elementTable.Count);
            elementTable.Add("NEWREGION", elementTable.Count);
            elementTable.Add("EDGECAP", elementTable.Count);
            elementTable.Add("EDGEJOIN", elementTable.Count);
            elementTable.Add("COLRTABLE", elementTable.Count);
            elementTable.Add("ELLIPARC", elementTable.Count);
            elementTable.Add("APNDTEXT", elementTable.Count);
            elementTable.Add("CELLARRAY", elementTable.Count);
            elementTable.Add("DISJTLINE", elementTable.Count);
            elementTable.Add("MARKERTYPE", elementTable.Count);
            elementTable.Add("MARKERSIZE", elementTable.Count);
            elementTable.Add("MARKERCOLR", elementTable.Count);
            elementTable.Add("MARKER", elementTable.Count);
            elementTable.Add("TEXT", elementTable.Count);
            elementTable.Add("POLYGONSET", elementTable.Count);
            elementTable.Add("ARC3PT", elementTable.Count);
            elementTable.Add("ARC3PTCLOSE", elementTable.Count);
            elementTable.Add("ARCCTR", elementTable.Count);
            elementTable.Add("ARCCTRCLOSE", elementTable.Count);
            elementTable.Add("ELLIPARCCLOSE", elementTable.Count);
            elementTable.Add("HATCHINDEX", elementTable.Count);
            elementTable.Add("TEXTALIGN", elementTable.Count);
            elementTable.Add("APSATTR", elementTable.Count);
        }

        private void AddElement(byte first, byte second, byte third)
        {
            // The header bytes are decoded by the shared decoder, and the result is stored under
            // the key Count − 1. Keys therefore rise from −1 in insertion order, and the
            // SortedList position equals the insertion position.
            decoder.TwoToThree(first, second);
            ParameterDecoder element = new ParameterDecoder();
            element.parameters = decoder.parameters;
            element.parameters.Param4 = third;
            elementTable.Add(elementTable.Count - 1, element);
        }

        private void InitializeBinaryTable()
        {
            // Each call registers one header byte pair, and its zero-based place in this list is
            // the ParseBinary case number, so entries must only be appended.
            elementTable.Capacity = 75;
            AddElement(0, 160, 0);
            AddElement(0, 128, 0);
            AddElement(0, 106, 0);
            AddElement(85, 66, 0);
            AddElement(2, 177, 0);
            AddElement(2, 194, 0);
            AddElement(2, 224, 0);
            AddElement(16, 34, 0);
            AddElement(16, 95, 0);
            AddElement(16, 98, 0);
            AddElement(16, 226, 0);
            AddElement(17, 2, 0);
            AddElement(17, 70, 0);
            AddElement(17, 191, 0);
            AddElement(17, 200, 0);
            AddElement(18, 48, 0);
            AddElement(32, 38, 0);
            AddElement(32, 66, 0);
            AddElement(32, 98, 0);
            AddElement(32, 162, 0);
            AddElement(32, 208, 0);
            AddElement(32, 227, 0);
            AddElement(48, 34, 0);
            AddElement(48, 70, 0);
            AddElement(48, 130, 0);
            AddElement(0, 63, 0);
            AddElement(48, 194, 0);
            AddElement(48, 200, 0);
            AddElement(60, 128, 0);
            AddElement(64, 63, 0);
            AddElement(64, 159, 0);
            AddElement(64, 191, 0);
            AddElement(64, 223, 0);
            AddElement(64, 255, 0);
            AddElement(65, 16, 0);
            AddElement(67, 95, 0);
            AddElement(65, 63, 0);
            AddElement(65, 104, 0);
            AddElement(65, 134, 0);
            AddElement(65, 236, 0);
            AddElement(65, 252, 0);
            AddElement(66, 44, 0);
            AddElement(66, 84, 0);
            AddElement(66, 118, 0);
            AddElement(67, 159, 0);
            AddElement(69, 95, 0);
            AddElement(80, 66, 0);
            AddElement(80, 100, 0);
            AddElement(80, 131, 0);
            AddElement(17, 159, 0);
            AddElement(80, 226, 0);
            AddElement(81, 66, 0);
            AddElement(84, 68, 0);
            AddElement(81, 195, 0);
            AddElement(81, 226, 0);
            AddElement(82, 8, 0);
            AddElement(82, 34, 0);
            AddElement(82, 76, 0);
            AddElement(82, 98, 0);
            AddElement(82, 130, 0);
            AddElement(82, 164, 0);
            AddElement(82, 194, 0);
            AddElement(82, 227, 0);
            AddElement(83, 98, 0);
            AddElement(83, 130, 0);
            AddElement(83, 163, 0);
            AddElement(83, 194, 0);
            AddElement(83, 228, 0);
            AddElement(81, 98, 0);
            AddElement(84, 40, 0);
            AddElement(2, 63, 0);
            AddElement(2, 64, 0);
            AddElement(80, 194, 0);
            AddElement(81, 159, 0);
            AddElement(83, 31, 0);
            AddElement(64, 95, 0);
            AddElement(1, 0, 0);
            AddElement(1, 32, 0);
            AddElement(67, 191, 0);
            AddElement(16, 130, 0);
            AddElement(16, 162, 0);
            AddElement(0, 194, 0);
            AddElement(0, 224, 0);
            AddElement(128, 56, 0);
            AddElement(66, 16, 0);
        }

        private void InitializeElementTable()
        {
            // DetectBinaryFormat must run before this, because it sets isBinary.
            if (isBinary)
            {
                InitializeBinaryTable();
                return;
            }
            InitializeClearTextTable();
        }

        internal void DetectBinaryFormat()
        {
            // Binary when the first byte is 0 and the second is above 32. Text that starts with a
            // keyword letter has a nonzero first byte.
            isBinary = ReadByte(0) == 0 && ReadByte(1) > 32;
        }

        internal void OnProgress(ProgressStage stage, int current, int total)
        {
        }
        #endregion
    }
}
