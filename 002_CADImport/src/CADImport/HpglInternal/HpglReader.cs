/*
 * Parses an HP-GL/2 plot held entirely in memory, possibly wrapped in PJL lines and PCL escape
 * sequences, and turns its two-letter commands into CAD entities on numbered page layouts of the
 * converter. ReadStream drives everything: it dispatches ESC sequences to ProcessEscape and the
 * image decoder, '@' lines to ReadPjl and letter pairs to ExecuteCommand, whose handlers read
 * their numbers with ReadParameters from one shared read position. The handlers share one plotter
 * state (pen position, user scale, P1/P2, rotation, polygon mode and pen table) and convert points
 * to page millimetres through ToWorld before passing entities to AddEntity. AddEntity routes each
 * entity to the polygon buffer, a merged line or hatch container, an open IW clip block or the
 * current layout, and creates the first page on demand. Reset must run before parsing, and both
 * the constructor and ReadStream call it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CADImport;
using CADImport.FaceModule;
using CADImport.HPGL2;
using App.Registration;

namespace CADImport.HpglInternal
{
    /// <summary>
    /// Owns the whole input buffer and a single read cursor that every parse helper advances, so
    /// handlers have to run in stream order and each consumes exactly its own parameters.
    /// Constructing it registers the reader on the converter, and Dispose releases the buffers and
    /// helper objects.
    /// </summary>
    internal class HpglReader : IDisposable
    {
        protected CADConverter Converter;
        private byte[] data;
        /// <summary>
        /// Read cursor into data. GetByte, GetChar, ReadParameter, SkipTo and the image decoder all
        /// advance it, and StepBack or a Position-- puts a byte back so the main loop sees it
        /// again.
        /// </summary>
        internal int Position;
        /// <summary>
        /// Number of bytes to parse. ReadStream sets it from data.Length after the header blocks
        /// are skipped, and GetChar, GetByte and IsEnd compare Position against it.
        /// </summary>
        internal long Length;
        private ushort command;
        private bool relative;
        private bool penDown;
        private bool hasError;
        private HPGLLayout layout;
        private string title;
        private string terminator;
        private int rotation;
        private bool scaled;
        /// <summary>
        /// Set when a scale or input-point command has stored one side of the user-to-plot mapping
        /// but the ratio has not been formed yet. The next IP or SC then calls ComputeScale and
        /// clears it.
        /// </summary>
        private bool scalePending;
        private float unitScale;
        private bool polygonMode;
        private DPoint plotSize;
        private DPoint polygonStart;
        /// <summary>
        /// Current pen location in plotter units (40 per millimetre, matching the 1/40 mm
        /// granularity used below). It already includes the user scale but not the P1 offset, which
        /// ToWorld adds.
        /// </summary>
        private DPoint penPos;
        private DPoint scale;
        private DPoint plotP1;
        private DPoint plotP2;
        private DPoint userP1;
        private DPoint userP2;
        private double shading;
        private double charHeight;
        private double charWidth;
        private float labelAngle;
        private DPoint labelOrigin;
        /// <summary>
        /// 256 pens indexed by pen number. IsValidPen accepts 0 to 255, and Reset restores their
        /// colours and the 0.35 width.
        /// </summary>
        internal PenStyle[] pens;
        private int currentPen;
        /// <summary>
        /// Numbers of the command being handled, filled by ReadParameters and read as X,Y pairs by
        /// GetPoint. Every handler clears and refills it, so values must be used before the next
        /// read.
        /// </summary>
        private ArrayList parameters;
        private int pageCount;
        private FlatPoly flatPoly;
        private int lastEntityPosition;
        private CADLineType lineType;
        /// <summary>
        /// Entities drawn between PM0 and PM2. FillPolygon and EdgePolygon read them, and the
        /// CADVPort items that PM1 adds mark subpath breaks.
        /// </summary>
        private ArrayList polygonBuffer;
        private FlatHatch flatHatch;
        /// <summary>
        /// Index in the paper-space list where the next FlatHatch container is inserted. StartPage
        /// resets it to 0 and AddImage moves it past the most recent image.
        /// </summary>
        private int hatchInsertIndex;
        private DPoint arcEnd;
        private DPoint arcStart;
        private CADSection section;
        private HpglImageDecoder imageDecoder;
        /// <summary>
        /// PS is ignored while this is false, and the constructor sets it to false.
        /// </summary>
        private bool usePlotSize;
        public static int HpglClipboardFormat = 0;
        private int fillCount;
        internal bool isPclMode;
        /// <summary>
        /// Clip insert opened by IW. While it is set, AddToPendingBlock diverts new entities into
        /// its block until FlushPendingBlock runs.
        /// </summary>
        internal BlockInsert pendingBlock;
        internal float obliqueAngle;
        internal byte horizontalAlign;
        /// <summary>
        /// Millimetres added along the page's vertical direction by ToWorld. Each FR command
        /// increases it so that later frames land further along the page.
        /// </summary>
        internal float verticalOffset;
        private char[] symbolChars;
        private SymbolSet commandSymbols;
        private SymbolSet separatorSymbols;
        /// <summary>
        /// Plotter units per inch (1016), used with the raster resolution. Their ratio turns image
        /// pixels into plotter units in AddImage, for example 1016 / 300 ≈ 3.39 units per dot.
        /// </summary>
        internal double unitsPerInch;
        internal int dotsPerInch;
        internal CADImageEnt lastImage;
        private PaperSize paperSize;
        public DPoint PenPos
        {
            get
            {
                return penPos;
            }
            set
            {
                penPos = value;
            }
        }
        public DPoint Scale
        {
            get
            {
                return scale;
            }
            set
            {
                scale = value;
            }
        }
        public int Rotation
        {
            get
            {
                return rotation;
            }
            set
            {
                rotation = value;
            }
        }
        /// <summary>
        /// True while the current layout has no entities. StartPage reuses such a layout instead of
        /// creating another, and AdvancePage does nothing while it is set.
        /// </summary>
        private bool pageEmpty = true;
        /// <summary>
        /// Links the reader to the converter; the converter must be an HpglConverter or the cast
        /// throws. All 256 pens are built before Reset writes their colours. symbolChars holds the
        /// 191 code points from 65 to 255, and each of the two sets (command and separator
        /// boundaries) then adds its own extra symbols.
        /// </summary>
        public HpglReader(CADConverter conv)
        {
            scale = DPoint.One;
            Converter = conv;
            ((HpglConverter)Converter).HPReader = this;
            pens = new PenStyle[256];
            for (int z = 0; z < pens.Length; z++)
            {
                pens[z] = new PenStyle();
            }
            section = new CADSection();
            parameters = new ArrayList();
            polygonBuffer = new ArrayList();
            imageDecoder = new HpglImageDecoder(this);
            usePlotSize = false;
            Reset();
            symbolChars = new char[191];
            for (int i = 65; i < 256; i++)
            {
                symbolChars[i - 65] = (char)i;
            }
            commandSymbols = new SymbolSet(symbolChars);
            commandSymbols.AddSymbols(CadConstants.symbs2);
            separatorSymbols = new SymbolSet(symbolChars);
            separatorSymbols.AddSymbols(CadConstants.symbs3);
            dotsPerInch = 300;
            unitsPerInch = 1016.0;
        }
        /// <summary>
        /// Copies the palette onto pens 0 to setting.Length-1. A palette longer than the 256 pens
        /// would run past the array.
        /// </summary>
        private void SetPenColors(Color[] setting)
        {
            for (int j = setting.Length, i = 0; i < j; i++)
            {
                pens[i].Color = setting[i];
            }
        }
        /// <summary>
        /// Maps a colour-space selector to a palette: -4, -3, 1 and 3 load the four palettes shown,
        /// and any other value keeps the current pen colours.
        /// </summary>
        internal void ApplyColorScheme(int csp)
        {
            switch (csp)
            {
                case -4:
                    SetPenColors(CadConstants.KcmyPalette);
                    break;
                case -3:
                    SetPenColors(CadConstants.CmyPalette);
                    break;
                case 1:
                    SetPenColors(CadConstants.KPalette);
                    break;
                case 3:
                    SetPenColors(CadConstants.RGB);
                    break;
            }
        }
        /// <summary>
        /// Opens the file read-only and parses it. Any exception is swallowed, so a missing or
        /// unreadable file yields no entities, and the finally block disposes the stream in every
        /// case.
        /// </summary>
        public void ReadFile(string path)
        {
            FileStream stream = null;
            try
            {
                stream = new FileStream(path, FileMode.Open, FileAccess.Read);
                ReadStream(stream);
            }
            catch (Exception)
            { }
            finally { CADConst.DisposeObject(stream); stream = null; }
        }
        /// <summary>
        /// Loads the whole stream into memory, skips HDI and BEGMF header blocks, resets plot state
        /// and dispatches byte by byte until the data ends or the converter's sortedFlag is set.
        /// After the loop it closes an open fill container, renders image data still held by the
        /// decoder and flushes an IW clip block. These end-of-data steps therefore run even when
        /// the last command left them open.
        /// </summary>
        public void ReadStream(Stream str)
        {
            byte ch;
            bool end = false;
            this.data = new byte[str.Length];
            str.Read(data, 0, (int)(str.Length));
            SkipHeaders();
            Length = data.Length;
            Reset();
            this.hasError = false;
            do
            {
                if (end || Converter.sortedFlag)
                {
                    break;
                }
                // GetByte returns 0 past the end, so NUL may mean end of data. ESC hands off to
                // escape handling, form feed (12) starts a page and '@' may begin a PJL line.
                // Other bytes are acted on only when they are letters.
                ch = this.GetByte();
                switch (ch)
                {
                    case 0:
                        if (IsEnd()) end = true;
                        break;
                    case 27:
                        ProcessEscape();
                        break;
                    case 12:
                        StartPage();
                        break;
                    case 64:
                        ReadPjl();
                        break;
                    default:
                        if (CadConstants.IsAsciiLetter((char)ch, false))
                        {
                            try
                            {
                                // Clearing bit 0x20 upper-cases an ASCII letter, so 'p' (0x70)
                                // becomes 'P' (0x50). Line breaks between the two letters are
                                // skipped.
                                command = (ushort)(ch & ~0x20);
                                ch = GetByteSkipEol();
                                // An ESC as the second byte is pushed back so the main loop
                                // handles it. A non-letter second byte drops the command.
                                if (ch == 27) this.Position--;
                                else if (CadConstants.IsAsciiLetter((char)ch, false))
                                {
                                    // Packs both letters into one ushort with the first in the
                                    // high byte. The mask clears only the 0x20 bit of the low
                                    // byte, so 'P','d' gives 0x5044, matching ('P' << 8) | 'D' in
                                    // ExecuteCommand.
                                    command = (ushort)(((command << 8) + ch) & ~0x20);
                                    ExecuteCommand(command);
                                }
                            }
                            catch
                            {
                                // A handler exception only sets hasError. Parsing continues with
                                // the next byte, at whatever Position the handler had reached.
                                this.hasError = true;
                            }
                        }
                        break;
                }
            } while ((this.Position < Length) && !Converter.sortedFlag);
            CloseFlatHatch();
            if (imageDecoder.Count > 0) imageDecoder.RenderBitmap();
            FlushPendingBlock();
        }
        /// <summary>
        /// Reports end of input. It is true for an empty buffer or when the converter's sortedFlag
        /// is set; otherwise it is true once Position has reached Length.
        /// </summary>
        private bool IsEnd()
        {
            bool ret = true;
            if ((data.Length != 0) && !Converter.sortedFlag)
                ret = this.Position >= Length;
            return ret;
        }
        /// <summary>
        /// Starts at byte 0 and skips, in this order, an optional HDI block and then an optional
        /// BEGMF block. Each is skipped only if it begins exactly at the current position.
        /// </summary>
        private void SkipHeaders()
        { //HDI
            this.Position = 0;
            SkipBlock("##HDI START", "##HDI END");
            SkipBlock("BEGMF", "ENDMF");
        }
        /// <summary>
        /// Compares the upper-cased start marker with the bytes at Position and, on a match,
        /// searches for the end marker in 1000-byte windows. Each miss steps forward by 1000 minus
        /// the marker length, so a marker straddling two windows is still found. With ##HDI END (9
        /// bytes), windows start at 11, 1002, 1993. If no end is found, Position stays at the start
        /// of the last window searched.
        /// </summary>
        private void SkipBlock(string start, string end)
        {
            if (Encoding.ASCII.GetString(data, this.Position, start.Length).ToUpper() == start.ToUpper())
            {
                this.Position += start.Length;
                int length = 1000;
                while (this.Position + length < data.Length)
                {
                    if (FindBlockEnd(length, end)) return;
                    this.Position = this.Position + length - end.Length;
                }
                FindBlockEnd(data.Length - this.Position, end);
            }
        }
        /// <summary>
        /// Searches length bytes from Position, upper-casing only the data side, and on success
        /// leaves Position just after the marker.
        /// </summary>
        private bool FindBlockEnd(int length, string end)
        {
            bool ret = false;
            int dec = Encoding.ASCII.GetString(data, this.Position, length).ToUpper().IndexOf(end);
            if (dec >= 0)
            {
                this.Position += dec + end.Length;
                ret = true;
            }
            return ret;
        }
        /// <summary>
        /// Returns the next byte as a char and advances. Past the end it returns char 0 without
        /// moving, which callers treat as an end mark.
        /// </summary>
        public char GetChar()
        {
            char GetChar_ret;
            if (this.Position >= this.Length)
            {
                GetChar_ret = (char)0;
            }
            else
            {
                GetChar_ret = (char)this.data[this.Position];
                this.Position++;
            }
            return GetChar_ret;
        }
        /// <summary>
        /// Same as GetChar but returns a byte. At end of data it returns 0 and keeps Position
        /// unchanged, so the main loop's NUL case detects the end.
        /// </summary>
        public byte GetByte()
        {
            byte GetByte_ret = 0;
            if (this.Position < this.Length)
            {
                GetByte_ret = this.data[this.Position];
                this.Position++;
            }
            return GetByte_ret;
        }
        /// <summary>
        /// Skips CR (13) and LF (10), so commands and encoded numbers may be split across lines. At
        /// end of data it returns 0.
        /// </summary>
        private byte GetByteSkipEol()
        {
            byte ret = 0;
            do
            {
                ret = GetByte();
            } while ((ret == 13) || (ret == 10));
            return ret;
        }
        /// <summary>
        /// Reads two bytes in BitConverter's byte order, which is the machine's. With fewer than
        /// two bytes left it returns 0 and consumes nothing.
        /// </summary>
        public ushort GetUShort()
        {
            ushort GetUShort_ret = 0;
            byte[] buf = new byte[2];
            if (this.Position + 1 < this.Length)
            {
                buf[0] = this.data[this.Position];
                this.Position++;
                buf[1] = this.data[this.Position];
                this.Position++;
                GetUShort_ret = BitConverter.ToUInt16(buf, 0);
            }
            return GetUShort_ret;
        }
        private char GetCharSkipEol()
        {
            char ret;
            do
            {
                ret = GetChar();
            } while ((ret == 13) || (ret == 10));
            return ret;
        }
        /// <summary>
        /// Entered after '@'. If the next char is not P, it skips to the next ESC or ';' and steps
        /// back onto an ESC so the main loop handles it. Otherwise it expects PJL, collects the
        /// rest of the line up to '@', CR or LF, and tests the first five CadConstants.PJLsConst
        /// keywords in turn. For a matching keyword, the text after '=' is reduced to its numeric
        /// characters and converted to an int. A conversion failure ends processing.
        /// </summary>
        private bool ReadPjl()
        {
            string tmp;
            char ch = '*';
            int ind;
            bool ret = false;
            tmp = new string(this.GetChar(), 1);
            if (tmp.ToUpper() != "P") // start PJL
            {
                SkipTo(ref ch, false, true, false, true, false);
                this.StepBack(ch, false, true, false, false, false);
                return ret;
            }
            for (int i = 1; i < 3; i++)
                tmp += this.GetChar().ToString();
            if (tmp.ToUpper() != "PJL")
                return ret;
            tmp = string.Empty;
            ch = '\x0';
            while ((ch != '@') && (ch != 13) && (ch != 10) && !IsEnd())
            {
                ch = this.GetChar();
                if ((byte)ch >= 0x0d)
                    tmp += ch.ToString();
            }
            // Keywords one and two set plot width and length to value × 1.411 and paper size to
            // that value divided by 40, choosing rotation 90 when length exceeds width. For
            // example, a width of 6000 gives plotSize.X 8466 and PAPERWIDTH 211. Keyword three
            // sets dotsPerInch, and unitScale by integer division, so 600 dpi gives 1016 / 600 =
            // 1.
            for (int j = 0; j < 5; j++)
            {
                if (tmp.IndexOf(CadConstants.PJLsConst[j]) >= 0)
                {
                    ind = tmp.IndexOf('=');
                    if (ind == -1)
                        return ret;
                    tmp = tmp.Remove(0, ind + 1);
                    if (tmp[0] == ' ')
                        for ( ; tmp[0] == ' '; tmp = tmp.Remove(0, 1)) { }
                    string tmp1 = string.Empty;
                    ind = 0;
                    for (; ind < tmp.Length; ind++)
                    {
                        if (IsNumeric(new string(tmp[ind], 1)))
                        {
                            tmp1 += tmp[ind].ToString();
                        }
                    }

                    try
                    {
                        if (CADConst.boa(tmp1))
                            ind = Convert.ToInt32(tmp1, 10);
                    }
                    catch (Exception)
                    { ind = int.MaxValue; }

                    // The fourth keyword switches to PCL mode when its text contains PCL. This
                    // check runs before the parsed number is tested.
                    if (((j + 1) == 4) && (tmp.IndexOf("PCL") != -1))
                        isPclMode = true;

                    if (ind == int.MaxValue)
                        return ret;
                    switch (j + 1)
                    {
                        case 1:
                            plotSize.X = ind * 1.411;
                            paperSize.PAPERWIDTH = (int)(plotSize.X / 40.0);
                            if (plotSize.Y > plotSize.X)
                                rotation = 90;
                            else rotation = 0;
                            return ret;
                        case 2:
                            plotSize.Y = ind * 1.411;
                            paperSize.PAPERLENGTH = (int)(plotSize.Y / 40.0);
                            if (plotSize.Y > plotSize.X)
                                rotation = 90;
                            else rotation = 0;
                            return ret;
                        case 3:
                            dotsPerInch = ind;
                            unitScale = 1016 / dotsPerInch;
                            return ret;
                        case 6:
                            this.Position = (int)(Length);
                            break;
                    }
                }
            }
            // Reached when the line was PJL and no width, length or resolution keyword returned
            // early.
            ret = true;
            return ret;
        }
        /// <summary>
        /// Accepts a non-empty string made only of digits, '+', '-', '.' and ','. A lone sign,
        /// point or comma is rejected: "-12.5" passes, while "1e3" and "-" do not.
        /// </summary>
        private bool IsNumeric(string ss)
        {
            char c;
            int i = ss.Length;
            bool res = (i != 0);
            if (res == true)
                for (int k = 0; k < i; k++)
                {
                    c = ss[k];
                    if ((char.IsNumber(c) == false) && (c != '+') && (c != '-') && (c != '.') && (c != ','))
                    {
                        res = false;
                        break;
                    }
                }
            if ((ss == "+") || (ss == "-") || (ss == ".") || (ss == ","))
                return false;
            return res;
        }
        /// <summary>
        /// Dispatches the packed two-letter code to its handler, and each handler reads its own
        /// parameters from Position onward. BP, DF and IN all call Reset. PA, PD, PR and PU set
        /// relative or pen state, call PlotPoints and then store the label origin for later CR
        /// handling. Unknown codes skip bytes until a character in commandSymbols, so their
        /// parameters are not mistaken for a new command.
        /// </summary>
        private void ExecuteCommand(ushort ss)
        {
            switch (ss)
            {
                case ('B' << 8) | 'P':
                    Reset();
                    BeginPlot();
                    break;
                case ('B' << 8) | 'Z':
                    Bezier(false);
                    break;
                case ('B' << 8) | 'R':
                    Bezier(true);
                    break;
                case ('C' << 8) | 'I':
                    Circle();
                    break;
                case ('D' << 8) | 'F':
                    Reset();
                    break;
                case ('D' << 8) | 'T':
                    terminator = this.GetChar().ToString();
                    break;
                case ('E' << 8) | 'P':
                    EdgePolygon();
                    break;
                case ('E' << 8) | 'A':
                    EdgeRectangle(false);
                    break;
                case ('E' << 8) | 'R':
                    EdgeRectangle(true);
                    break;
                case ('I' << 8) | 'N':
                    Reset();
                    break;
                case ('I' << 8) | 'P':
                    InputPoints();
                    break;
                case ('I' << 8) | 'W':
                    InputWindow();
                    break;
                case ('L' << 8) | 'B':
                    Label();
                    break;
                case ('P' << 8) | 'A':
                    relative = false;
                    PlotPoints();
                    StoreLabelOrigin();
                    break;
                case ('P' << 8) | 'C':
                    PenColor();
                    break;
                case ('P' << 8) | 'E':
                    PolylineEncoded();
                    break;
                case ('P' << 8) | 'D':
                    penDown = true;
                    PlotPoints();
                    StoreLabelOrigin();
                    break;
                case ('P' << 8) | 'M':
                    PolygonMode();
                    break;
                case ('P' << 8) | 'R':
                    relative = true;
                    PlotPoints();
                    StoreLabelOrigin();
                    break;
                case ('P' << 8) | 'S':
                    PlotSize();
                    break;
                case ('P' << 8) | 'U':
                    penDown = false;
                    PlotPoints();
                    StoreLabelOrigin();
                    break;
                case ('P' << 8) | 'W':
                    PenWidth();
                    break;
                case ('R' << 8) | 'O':
                    Rotate();
                    break;
                case ('S' << 8) | 'C':
                    ScaleCommand();
                    break;
                case ('S' << 8) | 'P':
                    SelectPenCommand();
                    break;
                case ('A' << 8) | 'A':
                    ArcCommand(true);
                    break;
                case ('A' << 8) | 'R':
                    ArcCommand(false);
                    break;
                case ('A' << 8) | 'T':
                    ArcThreePoint();
                    break;
                case ('P' << 8) | 'G':
                    AdvancePage();
                    break;
                case ('N' << 8) | 'R':
                    AdvancePage();
                    break;
                case ('F' << 8) | 'P':
                    FillPolygon();
                    break;
                case ('R' << 8) | 'A':
                    FillRectangle(false);
                    break;
                case ('R' << 8) | 'R':
                    FillRectangle(true);
                    break;
                case ('S' << 8) | 'I':
                    AbsoluteCharSize();
                    break;
                case ('D' << 8) | 'I':
                case ('D' << 8) | 'R':
                    LabelDirection();
                    break;
                case ('C' << 8) | 'P':
                    CharPlot();
                    break;
                case ('L' << 8) | 'T':
                    SetLineType();
                    break;
                case ('M' << 8) | 'C':
                    MergeControl();
                    break;
                case ('F' << 8) | 'T':
                    FillType();
                    break;
                case ('F' << 8) | 'R':
                    AdvanceFrame();
                    break;
                case ('L' << 8) | 'O':
                    SetLabelOrigin();
                    break;
                case ('S' << 8) | 'L':
                    SetSlant();
                    break;
                case ('S' << 8) | 'R':
                    RelativeCharSize();
                    break;
                default:
                    while ((this.Position < this.Length) && !commandSymbols.Contains((char)this.data[this.Position]))
                        this.Position++;
                    break;
            }
        }
        private void StoreLabelOrigin()
        {
            labelOrigin = this.PenPos;
        }

        /// <summary>
        /// FR moves later output by the given distance in plotter units, by default half the P1-P2
        /// width, converted to millimetres. For example, a width of 10160 gives 5080 units, which
        /// adds 127 mm to verticalOffset.
        /// </summary>
        private void AdvanceFrame()
        {
            this.ReadParameters(false, false);
            float dx;
            if (this.parameters.Count == 0)
                dx = (float)(plotP2.X - plotP1.X) / 2.0f;
            else dx = Convert.ToSingle(parameters[0]);
            verticalOffset += dx * 0.025f; // point granulatiry : 1/40 mm

        }
        /// <summary>
        /// LO uses only the horizontal part: positions 4-6 and 14-16 centre, 7-9 and 17-19
        /// right-align, and anything else (including no number) left-aligns. AddText keeps the
        /// vertical alignment at baseline.
        /// </summary>
        private void SetLabelOrigin()
        {
            hasError = ReadParameters(false, false);
            if (hasError) return;
            int i;
            if (parameters.Count == 0)
                i = 0;
            else
                i = (int)Math.Round(Convert.ToSingle(parameters[0]));
            switch (i)
            {
                case 4:
                case 5:
                case 6:
                case 14:
                case 15:
                case 16:
                    horizontalAlign = (byte)HEJustify.hejMiddle;
                    break;
                case 7:
                case 8:
                case 9:
                case 17:
                case 18:
                case 19:
                    horizontalAlign = (byte)HEJustify.hejRight;
                    break;
                default:
                    horizontalAlign = (byte)HEJustify.hejLeft;
                    break;
            }
        }
        /// <summary>
        /// SL takes the slant as a tangent and stores it in degrees, so 0.5 gives about 26.57. With
        /// no parameter the slant is cleared.
        /// </summary>
        private void SetSlant()
        {
            hasError = ReadParameters(false, false);
            if (hasError) return;
            if (parameters.Count == 0)
            {
                obliqueAngle = 0;
                return;
            }
            obliqueAngle = (float)Math.Atan(Convert.ToSingle(parameters[0])) * 180f / 3.1415925f;
        }
        /// <summary>
        /// AA (absolute) and AR (relative) read centre X, centre Y and the sweep angle. When
        /// scaling is on, ReadParameters has multiplied the third value by scale.X, so dividing by
        /// |scale.X| restores the angle but keeps any sign flip from a negative scale. Fewer than
        /// three numbers draw nothing.
        /// </summary>
        private void ArcCommand(bool rel)
        {
            hasError = (ReadParameters(scaled, !rel) || (parameters.Count < 3));
            if (hasError) return;
            double diameter = (double)parameters[2];
            if (scaled)
                diameter = diameter / Math.Abs(scale.X);
            AddArc(rel, GetPoint(0), diameter);
        }
        /// <summary>
        /// Builds an arc around the centre through the current pen. The radius is the pen-to-centre
        /// distance in world units, and the start angle is the pen's direction from the centre. rel
        /// true means the centre is absolute. The sweep is in degrees and is reversed by a mirrored
        /// scale (X and Y factors of opposite sign). A negative sweep becomes a positive one
        /// starting earlier, so EndParam exceeds StartParamValue. A zero sweep draws nothing.
        /// </summary>
        private void AddArc(bool rel, DPoint center, double diameter)
        {
            double diameter1 = diameter;
            if (diameter1 == 0.0) return;
            CADArc arc = new CADArc();
            DPoint last = penPos;
            arc.Point = ToWorld(!rel, center, ref last);
            DPoint cn = ToWorld(false, this.penPos, ref last);
            last = new DPoint(cn.X - arc.Point.X, cn.Y - arc.Point.Y);
            arc.Radius = Math.Sqrt((last.X) * (last.X) + (last.Y) * (last.Y));
            double start = 180.0 / Math.PI * Math.Atan2(last.Y, last.X);
            if (scaled)
                if (scale.X * scale.Y < 0)
                    diameter1 = -diameter1;

            bool swap = true;
            if (diameter1 < 0.0)
            {
                start += diameter1;
                diameter1 = -diameter1;
                swap = false;
            }
            arc.StartParamValue = start;
            arc.EndParam = start + diameter1;
            this.AddEntity(arc);
            // The pen ends at the arc's far end. For start 0 and sweep -90, the arc runs from -90
            // to 0 and the pen goes to its first point at -90. LoadEntity captured both ends in
            // millimetres, so ×40 returns to plotter units, and then the rotation and the P1
            // offset that ToWorld applied are reversed.
            if (swap)
                cn = arcEnd;
            else
                cn = arcStart;
            cn.X = cn.X * 40.0;
            cn.Y = cn.Y * 40.0;
            penPos = cn;

            switch (rotation)
            {
                case 90:
                    penPos.X = cn.Y;
                    penPos.Y = -cn.X;
                    break;
                case 180:
                    penPos.X = -cn.X;
                    penPos.Y = -cn.Y;
                    break;
                case 270:
                    penPos.X = -cn.Y;
                    penPos.Y = cn.X;
                    break;
            }
            if (scaled)
            {
                penPos.X = penPos.X - plotP1.X + userP1.X * scale.X;
                penPos.Y = penPos.Y - plotP1.Y + userP1.Y * scale.Y;
            }

        }
        /// <summary>
        /// CI draws a full circle centred at the pen. ReadParameters has already multiplied the
        /// radius by scale.X, and it is converted to millimetres here, so 400 units gives 10.
        /// Further numbers are ignored, and the pen does not move.
        /// </summary>
        private void Circle()
        {
            DPoint p = new DPoint(0, 0, 0);
            hasError = (ReadParameters(scaled, true) || (this.parameters.Count == 0));
            if (hasError) return;
            double r = (double)(parameters[0]);
            CADCircle circle = new CADCircle();
            DPoint cn = ToWorld(false, this.penPos, ref p);
            cn.Z = 0;
            circle.Point = cn;
            circle.Radius = r * 0.025; // point granulatiry : 1/40 mm
            this.AddEntity(circle);
        }
        /// <summary>
        /// Reuses the first converter layer whose line-type name and colour both match. Otherwise
        /// it creates one named from the current layer count, so PenN with N layers existing. With
        /// no line type selected, only layers whose LineTypeName is empty match.
        /// </summary>
        private CADLayer GetLayer(System.Drawing.Color penColor, CADLineType lt)
        {
            CADLayer layer;
            string strLType = string.Empty;
            if (lineType != null)
            {
                strLType = lt.Name;
            }
            int count = Converter.Layers.Count;
            for (int i = 0; i < count; i++)
            {
                layer = (CADLayer)Converter.Layers[i];
                if (layer.LineTypeName.Equals(strLType))
                    if (layer.Color.Equals(penColor))
                        return layer;
            }
            layer = Converter.LayerByName(string.Format("Pen{0}", count));
            layer.arh = lt;
            layer.Color = penColor;
            return layer;
        }
        /// <summary>
        /// Central sink for every drawn entity. It creates the first page on demand, gives the
        /// entity a layer from pen colour and line type, takes line weight from the current pen
        /// unless the entity is text, and loads it. In polygon mode the entity only goes to
        /// polygonBuffer. Otherwise the first of these that accepts it keeps it: the FlatPoly
        /// container, the FlatHatch container, the IW clip block, then the layout. OnCreate is
        /// raised for entities in the buffer, the block or the layout, but not for those merged
        /// into a container.
        /// </summary>
        private void AddEntity(CADEntity ent)
        {
            if (layout == null)
                StartPage(); // place the entities on first layer
            ent.PaperSpace = layout.PaperSpace;
            lastEntityPosition = Position;
            // Polygon fills get the shaded colour set by FT 10; other entities get the plain pen
            // colour.
            System.Drawing.Color penColor = GetPenColor(ent is CADPolyPolygon);
            ent.Color = CADConst.clByLayer;
            ent.Layer = GetLayer(penColor, lineType);
            ent.SetLType(this.lineType);
            if (ent.EntType != EntityType.Text)
            {
                ent.LineWeight = pens[currentPen].Width;
            }
            this.LoadEntity(ent);
            pageEmpty = false;
            if (polygonMode)
                polygonBuffer.Add(ent);
            else
            {
                if (AddToFlatPoly(ent)) return;
                if (AddToFlatHatch(ent)) return;
                if (!AddToPendingBlock(ent))
                    layout.AddEntity(ent);
            }
            if (Converter != null) Converter.OnCreate(ent);
        }
        /// <summary>
        /// Merges solid polylines that have at least one point into a shared FlatPoly. A new
        /// container starts when none is open, the open one refuses the polyline, or its layer
        /// differs. The container itself goes to the clip block or the layout once, when it is
        /// created. SelectPen, PM, IW and StartPage drop the open container, so later lines start a
        /// fresh one.
        /// </summary>
        private bool AddToFlatPoly(CADEntity ent)
        {
            CADPolylineBase poly = ent as CADPolylineBase;
            if (poly == null) return false;
            bool ret = (poly != null) && (poly.Lines.IsSolid() &&
                (poly.PolyPoints.Count > 0));
            if (ret == false) return ret;
            bool isnew = false;
            if (this.flatPoly == null) isnew = true;
            if (!isnew)
                isnew = !flatPoly.Accepts(poly) || (flatPoly.Layer != ent.Layer);
            if (isnew == true)
            {
                this.flatPoly = new FlatPoly();
                this.flatPoly.Layer = ent.Layer;
                if (!AddToPendingBlock(flatPoly))
                    this.layout.AddEntity(flatPoly);
                this.Converter.OnCreate(flatPoly);
            }
            flatPoly.Add(poly);
            return true;
        }
        /// <summary>
        /// FP turns the polygon buffer into one multi-loop fill. Each CADVPort from PM1 opens a new
        /// loop, and lines are replaced in the buffer by two-point polylines. Each polyline
        /// contributes every point except its first, because PlotPoints prepends the pen position
        /// where the previous piece ended. A result with a single empty loop is discarded. The
        /// buffer is kept, so EP can still outline it.
        /// </summary>
        private void FillPolygon()
        {
            if (this.polygonBuffer.Count == 0) return;
            fillCount++;
            CADPolyPolygon ent = new CADPolyPolygon();
            for (int i = 0; i < this.polygonBuffer.Count; i++)
            {
                CADEntity e = (CADEntity)polygonBuffer[i];
                if (e is CADVPort)
                {
                    ent.BoundaryLoops.Add(new CADCollection<CAD2DPoint>());
                }
                if (e is CADLine) { e = ConvertLineToPolyLine((CADLine)e); polygonBuffer[i] = e; }
                if (e is CADPolylineBase)
                {
                    CADCollection<DPoint> pts = ((CADPolylineBase)e).PolyPoints;
                    if (pts.Count == 0) continue;
                    if (ent.BoundaryLoops.Count == 0)
                    {
                        ent.BoundaryLoops.Add(new CADCollection<CAD2DPoint>());
                    }
                    for (int j = 1; j < pts.Count; j++)
                    {
                        DPoint pt = pts[j];

                        CAD2DPoint cap = new CAD2DPoint(pt.X, pt.Y);
                        ent.BoundaryLoops[ent.BoundaryLoops.Count - 1].Add(cap);
                    }
                }
            }
            if ((ent.BoundaryLoops.Count == 1) && (ent.BoundaryLoops[ent.BoundaryLoops.Count - 1].Count == 0))
            {
                ent = null;
                return;
            }
            AddEntity(ent);
        }
        /// <summary>
        /// Scales x and y by vert and converts them to millimetres, then orients them by quadrant
        /// cr: 2 and 3 negate X, 1 and 2 negate Y, and odd values swap the axes. For example, cr =
        /// 1 with scaled values (a, b) gives (-b, a).
        /// </summary>
        private DPoint TransformQuadrant(double x, double y, DPoint vert, int cr)
        {
            DPoint ret = new DPoint(x * vert.X * (0.025), y * vert.Y * (0.025), 0);
            if (cr > 1)
                ret.X = -ret.X;
            if (((cr + 1) & 2) != 0)
                ret.Y = -ret.Y;
            if ((cr & 1) != 0)
            {
                ret.Z = ret.X;
                ret.X = ret.Y;
                ret.Y = ret.Z;
                ret.Z = 0;
            }
            return ret;
        }
        /// <summary>
        /// Places a decoded raster as an image entity at the decoder's pen position. X is forced to
        /// 0 in PCL mode or when bit 0 of imageMode is clear. The size of a pixel comes from the
        /// user scale when scaling is on, otherwise from unitsPerInch / dotsPerInch with Y
        /// negative. For example, 600 px at 300 dpi unscaled is 600 × 3.387 × 0.025 = 50.8 mm.
        /// </summary>
        public double AddImage(Bitmap bm, int rop)
        {
            double item = 0;
            int tmp = rotation;
            DPoint ip = new DPoint(imageDecoder.PenPos.X, imageDecoder.PenPos.Y, 0);
            if (isPclMode || ((imageDecoder.imageMode & 1) == 0))
                ip.X = 0; // this flag disable ipx for PCL
            CADImageEnt ent = new CADImageEnt();
            ent.displayColor = rop;
            DPoint vect, r;
            r = new DPoint();
            if (scaled)
                vect = scale;
            else
                vect = new DPoint(unitsPerInch / (double)dotsPerInch, -unitsPerInch / (double)dotsPerInch, 1.0);
            ent.Point = ToWorld(false, ip, ref r);
            r.X = 1;
            r.Y = 1;
            // With bit value 2 of imageMode set, hatchX and hatchY stretch the image. A zero
            // factor is copied from the other axis, or set to 1 when both are zero.
            if ((imageDecoder.imageMode & 2) != 0)
            {
                r.X = (double)this.imageDecoder.hatchX / (double)bm.Width * dotsPerInch / 720.0;
                r.Y = (double)this.imageDecoder.hatchY / (double)bm.Height * dotsPerInch / 720.0;
                if (r.X == 0) r.X = r.Y;
                if (r.X == 0) r.X = 1;
                if (r.Y == 0) r.Y = r.X;
            }
            // Outside PCL, an unrotated page places this image as if rotated 90. The saved
            // rotation is restored before returning.
            if ((tmp == 0) && !isPclMode)
                rotation = 90;
            ent.Size = new DPoint(r.X * Math.Abs(bm.Width * vect.X * (0.025)),
                r.Y * Math.Abs(bm.Height * vect.Y * (0.025)), 0);
            if (Math.Abs(rotation) > 0)
            {
                ent.UVector = new DPoint(1, 0, 0);
                ent.UVector = ent.UVector.Rotate(rotation);
                ent.VVector = new DPoint(0, 1, 0);
                ent.VVector = ent.VVector.Rotate(rotation);
                DPoint off = new DPoint(0, ent.Size.Y, 0);
                off = off.Rotate(rotation);
                ent.Offset = new DPoint(ent.Offset.X - off.X, ent.Offset.Y - off.Y, 0);
            }

            // The return value is -r.Y in PCL mode, r.Y when scaling is on, and 0 otherwise.
            if (isPclMode)
            {
                item = -r.Y;
            }
            else if (scaled)
                item = r.Y;
            else
                item = 0;

            ent.SetImage(bm);
            ent.IsMonoChrome = bm.PixelFormat == PixelFormat.Format1bppIndexed;
            if ((lastImage != null) && SameImage(lastImage, ent)) ent = null;
            else
            {
                // After AddEntity assigned a pen layer, the image is moved to layer 0.
                // hatchInsertIndex moves to the layout's count, so later fill containers are
                // inserted after the image.
                lastImage = ent;
                AddEntity(ent);
                ent.Layer = Converter.LayerByName("0");
                lastImage = ent;
                hatchInsertIndex = layout.Count;
            }
            rotation = tmp;
            return item;
        }
        private bool SameImage(CADImageEnt oldent, CADImageEnt newent)
        {
            return false;
        }
        /// <summary>
        /// Handles PA, PD, PR and PU coordinates, which must come in pairs; an odd count neither
        /// draws nor moves. With the pen down or in polygon mode, it prepends the current pen as an
        /// absolute start and adds one polyline, treating later pairs as relative when relative is
        /// set. For example, PR10,0,0,10 from (100,100) gives (100,100), (110,100), (110,110). With
        /// the pen up, the pairs only move penPos through ToWorld.
        /// </summary>
        private void PlotPoints()
        {
            hasError = ReadParameters(scaled, relative);
            if ((hasError) || (parameters.Count == 0) || ((parameters.Count % 2) != 0))
                return;

            if (penDown || polygonMode)
            {
                double d = penPos.Y;
                parameters.Insert(0, d);
                d = penPos.X;
                parameters.Insert(0, d);
                CADPolyLine poly = new CADPolyLine();
                for (int i = 0; i < parameters.Count - 1; i += 2)
                {
                    bool bIW = (this.relative && (i > 0));
                    DPoint cn = ToWorld(bIW, GetPoint(i), ref penPos);
                    CADVertex ver = new CADVertex();
                    ver.Point = cn;
                    poly.AddEntity(ver);
                }
                AddEntity(poly);
                return;
            }
            for (int i = 0; i < parameters.Count - 1; i += 2)
            {
                DPoint cn = ToWorld(relative, GetPoint(i), ref penPos);
            }
        }
        /// <summary>
        /// EP outlines the polygon buffer. Points flagged Z = 1 (moves recorded with the pen up in
        /// polygon mode) are left out, and a CADVPort ends the current outline. When a later entity
        /// starts a new outline, its first point is skipped. FlushPolyLine adds an outline only if
        /// it has at least two vertices.
        /// </summary>
        private void EdgePolygon()
        {
            CADEntity e;
            CADCollection<DPoint> pts = new CADCollection<DPoint>();
            CADPolyLine pol = null;
            for (int i = 0; i < this.polygonBuffer.Count; i++)
            {
                e = (CADEntity)polygonBuffer[i];
                if (e is CADVPort) FlushPolyLine(ref pol);
                if (e is CADPolylineBase)
                {
                    pts = ((CADPolylineBase)e).DottedSingPoints;
                    if (!((pts == null) || (pts.Count == 0)))
                    {
                        for (int j = 0; j < pts.Count; j++)
                        {
                            if (pol == null)
                            {
                                pol = new CADPolyLine();
                                if (i > 0) continue;
                            }
                            DPoint t = pts[j];
                            if (t.Z == 0)
                            {
                                CADVertex ve = new CADVertex();
                                ve.Point = t;
                                pol.AddEntity(ve);
                            }
                        }
                    }
                }
            }
            FlushPolyLine(ref pol);
        }
        private void FlushPolyLine(ref CADPolyLine pol)
        {
            if (pol == null) return;
            if (pol.Count >= 2)
                AddEntity(pol);
            pol = null;
        }
        private bool IsTerminator(byte ch)
        {
            return ((ch == 0) || (ch == 59)); // null or ;
        }
        /// <summary>
        /// Decodes one PE number in base 64, or base 32 after the 7-bit flag. Bytes from 63 to
        /// offset-1 are continuation digits worth (ch-63) &lt;&lt; y, and the first byte at or
        /// above offset is the last digit, worth (ch-offset) &lt;&lt; y. The lowest bit is the
        /// sign. With offset 191, bytes 64 then 192 give 1 + (1 &lt;&lt; 6) = 65, which is odd, so
        /// -32; a single 196 gives 5, so -2. A byte below 63 among the digits sets pendown and
        /// returns 0.
        /// </summary>
        private int DecodeNumber(bool first, ref byte ch, ref byte offset, ref bool pendown, ref int precision)
        {
            int i;
            int y = 0;
            int result = 0;
            if (first)
            {
                ch = GetByteSkipEol();
            }
            while (ch < offset)
            {
                if (ch < 63)
                    pendown = true;
                if (pendown)
                    return 0;
                i = ch - 63;
                result = result + (i << y);
                y = y + precision;
                ch = GetByteSkipEol();
            }
            i = ch - offset;
            if (y > 0)
                result = result + (i << y);
            else
                result = i;
            if (result % 2 == 1)
            {
                result--;
                result = -result;
            }
            result = result / 2;
            return result;
        }
        /// <summary>
        /// PE decodes a compact stream of flag characters and coordinate pairs until ';' or NUL.
        /// polygonMode is switched off while decoding so each finished polyline reaches AddEntity
        /// normally, and ClosePolyLine restores it at the end, also after an exception, through
        /// finally. Coordinates are relative to prev unless '=' resets prev to the origin, and they
        /// are multiplied by the scale when scaling is on.
        /// </summary>
        private void PolylineEncoded()
        { //PolyPolygon
            CADPolyPolygon e = null;
            DPoint prev = this.penPos;
            bool pen = false;
            bool hatch = this.polygonMode;
            this.polygonMode = false;
            byte offset = 191;
            int precision = 6;
            bool pendown = false;
            bool poly = false;
            CADPolyLine polyline = null;
            try
            {
                byte ch;
                do
                {
                    ch = this.GetByte();
                    // Bytes whose low 7 bits are below 63 are flags. '>' (0x3E) is ignored, and
                    // ':' selects a pen after closing the current polyline. '<' lifts the pen for
                    // the next pair, and 0x39 lifts it and switches to rectangle pairs. '=' makes
                    // the next pair absolute, and '7' switches to base-32 digits.
                    if ((ch & 0x7F) < 63)
                    #region switch
                    {
                        switch (ch)
                        {
                            case 0x3E:
                                break;
                            case 0x3A:
                                int penNumber = DecodeNumber(true, ref ch, ref offset, ref pendown, ref precision);
                                if (!this.IsValidPen(penNumber))
                                    break;
                                ClosePolyLine(false, hatch, ref polyline, pendown);
                                this.currentPen = penNumber;
                                SelectPen(this.currentPen);
                                break;
                            case 0x3C:
                                pen = true;
                                poly = false;
                                break;
                            case 0x39:
                                poly = true;
                                pen = true;
                                break;
                            case 0x3D:
                                prev = new DPoint(0, 0, 0);
                                break;
                            case 0x37:// set precision
                                offset = 95;
                                precision = 5;
                                break;
                        }
                        continue;
                    }
                    #endregion switch
                    double nl = DecodeNumber(false, ref ch, ref offset, ref pendown, ref precision);
                    if (IsTerminator(ch))
                        return;
                    double nm = DecodeNumber(true, ref ch, ref offset, ref pendown, ref precision);
                    if (IsTerminator(ch))
                        return;
                    if (scaled)
                    {
                        nl *= scale.X;
                        nm *= scale.Y;
                    }
                    prev = new DPoint(prev.X + nl, prev.Y + nm);
                    // A pen-down point with no polyline open first places the current pen as the
                    // start. A pen-up point closes the open polyline and starts a new one at the
                    // target.
                    if (hatch || !pen)
                        if (polyline == null)
                            AddEncodedPoint(this.penPos, ref polyline, hatch, pen, e);
                    if (pen)
                        ClosePolyLine(false, hatch, ref polyline, pendown);

                    if (pen || !poly)
                        AddEncodedPoint(prev, ref polyline, hatch, pen, e);
                    else
                    {
                        DPoint p2 = this.penPos;
                        e = new CADPolyPolygon();
                        e.Boundaries.Add(new CADCollection<CAD2DPoint>());

                        AddEncodedPoint(new DPoint(prev.X, p2.Y), ref polyline, hatch, pen, e);
                        AddEncodedPoint(prev, ref polyline, hatch, pen, e);
                        AddEncodedPoint(new DPoint(p2.X, prev.Y), ref polyline, hatch, pen, e);
                        AddEncodedPoint(p2, ref polyline, hatch, pen, e);
                        AddEntity(e);
                        e = null;
                        prev = p2;
                    }
                    pen = !pen && poly;
                } while (!IsTerminator(ch));
            }
            finally
            {
                ClosePolyLine(true, hatch, ref polyline, pendown);
            }
        }

        /// <summary>
        /// Sets polygonMode to hatch for the duration of the add, so AddEntity buffers the polyline
        /// when PE runs inside PM. The polyline is added only if no pendown flag was raised and it
        /// has more than one vertex, or at least one vertex when this is the final close in polygon
        /// mode. Afterwards polygonMode is true only after the final close, which restores the PM
        /// state that PolylineEncoded saved.
        /// </summary>
        private void ClosePolyLine(bool def, bool hatch, ref CADPolyLine poly, bool pendown)
        {
            polygonMode = hatch;
            if (poly != null)
            {
                if ((!pendown) && (poly.Count > 1 - Convert.ToInt32(polygonMode && def)))
                    AddEntity(poly);
                poly = null;
            }
            polygonMode = hatch && def;
        }
        /// <summary>
        /// Appends a world-space vertex and marks Z = 1 for a pen-up move inside PM, so EdgePolygon
        /// can skip it. If a rectangle fill is given, the vertex is also copied into its last
        /// boundary. penPos moves to the unconverted target.
        /// </summary>
        private void AddEncodedPoint(DPoint dest, ref CADPolyLine poly, bool hatch, bool pen2,
    CADPolyPolygon ent)
        {
            if (poly == null) poly = new CADPolyLine();
            DPoint rel = new DPoint(0, 0, 0);
            CADVertex sv = new CADVertex();
            sv.Point = this.ToWorld(false, dest, ref rel);
            rel = sv.Point;
            rel.Z = Convert.ToInt32(hatch && pen2);
            sv.Point = rel;
            poly.AddEntity(sv);
            penPos = dest;
            if (ent != null)
            {
                CAD2DPoint ext = new CAD2DPoint();
                ext.X = rel.X;
                ext.Y = rel.Y;
                int k = ent.Boundaries.Count - 1;
                ent.Boundaries[k].Add(ext);
            }
        }
        /// <summary>
        /// EA and ER outline a closed rectangle from the pen to the given corner, absolute or
        /// relative. The corners go in the order current, (corner.X, current.Y), corner,
        /// (current.X, corner.Y). From (0,0), ER400,200 gives millimetre corners (0,0), (10,0),
        /// (10,5), (0,5). ToWorld reuses disp as scratch, and the pen does not move.
        /// </summary>
        private void EdgeRectangle(bool rel)
        {
            DPoint a, b;
            hasError = ReadParameters(scaled, rel);
            if (hasError || (parameters.Count != 2)) return;
            CADPolyLine poly = new CADPolyLine();
            poly.Closed = true;
            DPoint disp = new DPoint((double)parameters[0], (double)parameters[1]);
            DPoint cur = this.penPos;
            if (!rel)
                b = disp;
            else
                b = new DPoint(cur.X + disp.X, cur.Y + disp.Y);
            a = new DPoint(b.X, cur.Y);
            DPoint d = new DPoint(cur.X, b.Y);
            AddVertex(ToWorld(false, cur, ref disp), poly);
            AddVertex(ToWorld(false, a, ref disp), poly);
            AddVertex(ToWorld(false, b, ref disp), poly);
            AddVertex(ToWorld(false, d, ref disp), poly);
            AddEntity(poly);
        }
        private void AddVertex(DPoint pt, CADPolyLine poly)
        {
            CADVertex ve = new CADVertex();
            ve.Point = pt;
            poly.AddEntity(ve);
        }
        /// <summary>
        /// Converts pt to world units in place and appends it to the last boundary loop; rel only
        /// serves as scratch for ToWorld.
        /// </summary>
        private void AddBoundaryPoint(ref DPoint pt, ref DPoint rel, CADPolyPolygon poly)
        {
            pt = ToWorld(false, pt, ref rel);
            CAD2DPoint cap = new CAD2DPoint(pt.X, pt.Y);
            poly.BoundaryLoops[poly.BoundaryLoops.Count - 1].Add(cap);
        }
        /// <summary>
        /// RA and RR fill the same corner sequence as EdgeRectangle as a one-loop polygon fill,
        /// which AddEntity shades and may merge into a FlatHatch. The pen stays where it is.
        /// </summary>
        private void FillRectangle(bool rel)
        {
            DPoint a, b;
            DPoint drel, cur;
            hasError = ReadParameters(scaled, rel);
            if (hasError || (parameters.Count != 2)) return;
            drel = new DPoint((double)parameters[0], (double)parameters[1]);
            cur = penPos;
            if (!rel)
                b = drel;
            else
                b = new DPoint(cur.X + drel.X, cur.Y + drel.Y);
            a = new DPoint(b.X, cur.Y);
            DPoint c = new DPoint(cur.X, b.Y);
            CADPolyPolygon poly = new CADPolyPolygon();
            poly.BoundaryLoops.Add(new CADCollection<CAD2DPoint>());

            AddBoundaryPoint(ref cur, ref drel, poly);
            AddBoundaryPoint(ref a, ref drel, poly);
            AddBoundaryPoint(ref b, ref drel, poly);
            AddBoundaryPoint(ref c, ref drel, poly);

            AddEntity(poly);
        }
        private void AppendVertex(DPoint pt, CADPolyLine poly)
        {
            CADVertex ve = new CADVertex();
            ve.Point = pt;
            poly.AddEntity(ve);
        }
        private void AddPoint(CADCollection<DPoint> pts, DPoint pt)
        {
            pts.Add(pt);
        }
        /// <summary>
        /// BZ and BR read groups of three points per cubic segment, and BZ is relative as well
        /// while PR is in effect. The pen is prepended as the absolute start. In relative mode both
        /// control points and the end are relative to the segment start, because pt is reset to
        /// penPos after each point and penPos advances only at every third point (parameter index a
        /// multiple of 6). Two or fewer numbers draw nothing.
        /// </summary>
        private void Bezier(bool rel)
        {
            rel = (rel || relative);
            hasError = ReadParameters(scaled, rel);
            if (hasError || (parameters.Count <= 2)) return;
            DPoint pt, pt1;
            pt = this.penPos;
            double cur = penPos.Y;
            parameters.Insert(0, cur);
            cur = penPos.X;
            parameters.Insert(0, cur);
            int ii = 0;
            CADCollection<DPoint> pc = new CADCollection<DPoint>();
            for (; ii <= (parameters.Count - 2); ii += 2)
            {
                // always pen down in this method. if first pair - curve start and ii>0 - relative
                if (ii == 0)
                    pt1 = ToWorld(false, GetPoint(ii), ref pt);
                else pt1 = ToWorld(rel, GetPoint(ii), ref pt);
                AddPoint(pc, pt1);
                if ((ii % 6) == 0)
                    this.penPos = pt;
                else pt = this.penPos;
            }
            AddSpline(pc);
        }
        /// <summary>
        /// Accepts 4 + 3k points (one start plus three per segment) and builds a cubic spline; any
        /// other count adds nothing. The knots are four zeros, then groups of four repeating steps
        /// of 1/kc, then four ones. Interior segment joints are duplicated in the control list. For
        /// example, 4 points give knots 0,0,0,0,1,1,1,1 and 4 controls; 7 points give kc = 8, knots
        /// of four 0s, four 0.125s and four 1s, and 8 controls.
        /// </summary>
        private bool AddSpline(CADCollection<DPoint> pts)
        {
            bool result = false;
            if (((pts.Count - 4) % 3) != 0) return result;
            CADSpline sp = new CADSpline();
            int kc = pts.Count - 1 + (int)Math.Floor((double)pts.Count / 3);
            float kv = 1.0f / kc;
            float k = 0;
            for (int i = 0; i < kc; i += 4)
            {
                for (int j = 0; j < 4; j++)
                    sp.Knots.Add((double)k);
                k += kv;
            }
            k = 1;
            for (int i = 0; i < 4; i++)
                sp.Knots.Add((double)k);
            for (int ind = 0; ind < pts.Count; ind++)
            {
                AddPoint(sp.Controls, pts[ind]);
                if ((ind % 3) == 0)
                    if ((ind != 0) && (ind != pts.Count - 1))
                        AddPoint(sp.Controls, pts[ind]);
            }
            AddEntity(sp);
            return true;
        }
        /// <summary>
        /// LB reads text up to the label terminator and removes its first occurrence. Unless the
        /// latest entity is text, the pen becomes the carriage-return origin. The text is then
        /// split at CR and LF: CR moves the pen back to the origin's X, and LF moves it to the
        /// origin's Y, which AddText has already moved down one line. For A, B, CR, LF, C it adds
        /// AB, returns to the origin X, drops a line and adds C.
        /// </summary>
        private void Label()
        {
            string t;
            int carriage, ind;
            string EOL = ReadLabel();
            if (EOL.IndexOf(this.terminator, 0) > -1)
                EOL = EOL.Remove(EOL.IndexOf(this.terminator, 0), this.terminator.Length);
            int count = Converter.GetCounts(ConvSection.Entities);
            if (!((count != 0) && (Converter.Entities[count - 1] is CADText)))
                this.labelOrigin = this.penPos;
            while (EOL != string.Empty)
            {
                carriage = EOL.IndexOf('\r', 0); // Carriage Return
                ind = EOL.IndexOf('\n', 0); // Line Feed
                if (ind < 0) ind = carriage;
                if ((carriage < 0) || (carriage > ind)) carriage = ind;
                // With no break left, int.MaxValue makes the checks below take the rest of the
                // string as one piece.
                if (carriage < 0) carriage = int.MaxValue;
                if (carriage == 0)
                {
                    if (EOL[0] == 13)
                        this.penPos.X = this.labelOrigin.X;
                    else this.penPos.Y = this.labelOrigin.Y;
                    EOL = EOL.Remove(0, 1);
                    continue;
                }
                if (EOL == string.Empty) t = string.Empty;
                else
                    if ((carriage - 1) > EOL.Length)
                    t = EOL;
                else
                    t = EOL.Substring(0, carriage);
                if ((carriage - 1) > EOL.Length)
                    EOL = string.Empty;
                else
                    EOL = EOL.Remove(0, carriage);

                AddText(t);
            }
        }
        /// <summary>
        /// Skips pieces that are only whitespace. Text is placed at the pen using the page rotation
        /// plus the DI angle, the current size, the slant and the LO alignment. Afterwards the pen
        /// moves right by the text box width and the origin's Y moves by the box height, both ×40
        /// to go from millimetres back to plotter units.
        /// </summary>
        private void AddText(string tx)
        {
            if (tx.Trim() == string.Empty) return;
            CADText txt = (CADText)Activator.CreateInstance(CadConstants.TextClasses[0]);
            DPoint rel = new DPoint(0, 0, 0);
            txt.Point = this.ToWorld(false, penPos, ref rel);
            rel = txt.Point;
            txt.RotationAngle = rotation + labelAngle;
            txt.Point1 = new DPoint(rel.X, rel.Y);
            txt.BaseHeight = charHeight;
            txt.WidthScale = (float)charWidth;
            txt.ObliqueAngle = obliqueAngle;
            txt.HAlign = horizontalAlign; // left or right or middle
            txt.VAlign = (byte)HEJustify.hejBaseLine;
            txt.Text = tx;
            AddEntity(txt);
            penPos.X = penPos.X + 40.0 * (txt.Box.right - txt.Box.left);
            labelOrigin.Y = penPos.Y + 40.0 * (txt.Box.bottom - txt.Box.top);
        }
        private DPoint Subtract(DPoint sum, DPoint b)
        {
            return new DPoint(sum.X - b.X, sum.Y - b.Y, 0);
        }
        /// <summary>
        /// Computes the midpoint (x, y) of a and b and the perpendicular bisector as coef.X·X −
        /// coef.Y·Y = coef.Z, with coef.X = (a.X − b.X)/2 and coef.Y = (b.Y − a.Y)/2.
        /// </summary>
        private void Bisector(ref DPoint coef, DPoint a, DPoint b, ref double x, ref double y)
        {
            x = (a.X + b.X) * 0.5f;
            y = (a.Y + b.Y) * 0.5f;
            coef.X = x - b.X;
            coef.Y = b.Y - y;
            coef.Z = x * coef.X - y * coef.Y;
        }
        /// <summary>
        /// AT draws an arc from the pen through a middle point to an end point. The centre is where
        /// the bisectors of pen–middle and middle–end cross, found by Cramer's rule; parallel
        /// bisectors (three points on a line) draw nothing. The sweep is the angle from pen to end
        /// around the centre. Its sign is flipped when it disagrees with the turn given by the
        /// cross product of pen−middle and end−middle. AddArc then takes the centre as absolute.
        /// </summary>
        private void ArcThreePoint()
        {//ARC through three points
            double x = 0, y = 0;
            DPoint k1 = new DPoint(0, 0, 0);
            DPoint k2 = new DPoint(0, 0, 0);
            DPoint d = new DPoint(0, 0, 0);
            hasError = (ReadParameters(scaled, false)) | (parameters.Count < 4);
            if (hasError)
                return;

            Bisector(ref k1, penPos, GetPoint(0), ref x, ref y);
            Bisector(ref k2, GetPoint(0), GetPoint(2), ref x, ref y);
            d.Z = k1.X * k2.Y - k1.Y * k2.X;
            if (d.Z == 0)
                return;
            d.X = (k1.Z * k2.Y - k1.Y * k2.Z) / d.Z;
            d.Y = (k1.Z * k2.X - k1.X * k2.Z) / d.Z;
            d.Z = 0;

            k1 = Subtract(GetPoint(2), d);
            k2 = Subtract(penPos, d);
            x = Math.Atan2(k1.Y, k1.X) - Math.Atan2(k2.Y, k2.X);
            k1 = Subtract(penPos, GetPoint(0));
            k2 = Subtract(GetPoint(2), GetPoint(0));
            if (x * (k1.X * k2.Y - k1.Y * k2.X) > 0)
                x = -x;
            AddArc(true, d, x * 180 / Math.PI);
        }
        /// <summary>
        /// On PM2, a buffer holding exactly one piece is closed by repeating its first point when
        /// that differs from the last. A first point flagged as a move (Z = 1) is left open.
        /// Buffers with several pieces are left as they are.
        /// </summary>
        private void ClosePolygon()
        {//PM CLOSE
            if (this.polygonBuffer.Count == 1)
            {
                CADEntity e = (CADEntity)polygonBuffer[polygonBuffer.Count - 1];
                if (e is CADLine) { e = ConvertLineToPolyLine((CADLine)e); polygonBuffer[polygonBuffer.Count - 1] = e; }
                if (e is CADPolyLine)
                {
                    CADCollection<DPoint> pts = ((CADPolyLine)e).PolyPoints;
                    if (pts.Count > 0)
                    {
                        DPoint p0 = pts[0];
                        DPoint p1 = pts[pts.Count - 1];
                        if (p0.Z == 0)
                            if ((p0.X != p1.X) || (p0.Y != p1.Y))
                            {
                                DPoint n = p0;
                                pts.Add(n);
                            }
                    }
                }
            }
        }
        /// <summary>
        /// PM0 clears the buffer, enters polygon mode and remembers the pen. PM1 lifts the pen and
        /// inserts a CADVPort marker that starts a new subpath. PM2 closes a single-piece polygon,
        /// leaves polygon mode and puts the pen back at the remembered start. Other values do
        /// nothing, but the open FlatPoly is dropped in every case.
        /// </summary>
        private void PolygonMode()
        {//PM
            this.flatPoly = null;
            hasError = ReadParameters(false, true);
            if (hasError) return;
            int k;
            if (parameters.Count == 0)
                k = 0;
            else
                k = (int)Math.Round((double)parameters[0]);
            switch (k)
            {
                default:
                    return;
                case 0:
                    this.polygonMode = true;
                    ClearPolygonBuffer();
                    this.polygonStart = this.penPos;
                    break;
                case 1:
                    this.penDown = false;
                    this.polygonBuffer.Add(new CADVPort());
                    break;
                case 2:
                    ClosePolygon();
                    this.polygonMode = false;
                    this.penPos = this.polygonStart;
                    break;
            }
        }
        /// <summary>
        /// Consumes bytes up to and including the first stop character chosen by the flags: numbers
        /// matches a digit or '-', a matches ESC, b matches '@', c matches ';' and d matches form
        /// feed. ch receives that character. At end of data, ch keeps the last byte read.
        /// </summary>
        private void SkipTo(ref char ch, bool numbers, bool a, bool b, bool c, bool d)
        {
            bool finded = false;
            while (!finded && (this.Position < this.Length))
            {
                ch = (char)this.data[this.Position];
                this.Position++;
                if (numbers)
                    finded = char.IsNumber(ch) || (ch == '-');
                if (a)
                    finded = finded || (ch == (char)27);
                if (b)
                    finded = finded || (ch == '@');
                if (c)
                    finded = finded || (ch == ';');
                if (d)
                    finded = finded || (ch == (char)12);
            }
        }
        private bool IsStopChar(char ch, bool numbers, bool a, bool b, bool c, bool d)
        {
            bool finded = false;
            if (numbers)
                finded = char.IsNumber(ch);
            if (a)
                finded = finded || (ch == (char)27);
            if (b)
                finded = finded || (ch == '@');
            if (c)
                finded = finded || (ch == ';');
            if (d)
                finded = finded || (ch == (char)12);
            return finded;
        }
        /// <summary>
        /// If test is a stop character, moves Position back to the nearest stop character at or
        /// before it, normally the one SkipTo just consumed, so the main loop reads it again, such
        /// as the ESC of the next sequence. Here the numbers flag matches digits only, not '-'.
        /// </summary>
        private void StepBack(char test, bool numbers, bool a, bool b, bool c, bool d)
        { // Return previous symbol
            if (this.Position < this.data.Length)
                if (IsStopChar(test, numbers, a, b, c, d))
                    while ((this.Position > 0) && !(IsStopChar((char)this.data[this.Position], numbers, a, b, c, d)))
                        this.Position--;
        }
        /// <summary>
        /// Handles the byte after ESC. ESC E returns at once, and ESC . consumes one more byte. ESC
        /// *, ESC ( or ) and ESC &amp; go to the image decoder first, skipping to the next ESC if
        /// the decoder declines. ESC % reads a number and a letter: -12345X is followed by a PJL
        /// line; nB returns to HP-GL with the pen from before (0) or from the decoder (1); nA
        /// enters PCL, where 1 hands the pen to the decoder and a following form feed starts a
        /// page.
        /// </summary>
        private bool ProcessEscape()
        {
            char ch0;
            string str0;
            bool result = true;
            DPoint pt1;
            char ch = this.GetChar();
            pt1 = penPos;
            switch (ch)
            {
                default:
                    if (ch == 'E') return result;
                    SkipTo(ref ch, false, true, true, true, true);
                    break;
                case '.':
                    this.GetChar();
                    return result;
                case '%': // extended command!!!
                    SkipTo(ref ch, true, true, true, true, true);
                    ch0 = ch;
                    str0 = ch.ToString();
                    while (true)
                    {
                        ch = this.GetChar();
                        if (this.Position >= this.Length) return false;
                        if (CadConstants.IsAsciiLetter(ch, false))
                            break;
                        str0 += ch.ToString();
                    }
                    lastEntityPosition = Position;
                    if (ch == 'X')
                    {
                        // For ESC%-12345X@PJL, SkipTo stops at '-', the loop gathers 12345 up to
                        // X, and one GetChar consumes '@' before ReadPjl runs.
                        if (str0 == "-12345")
                        { this.GetChar(); ReadPjl(); }
                    }
                    else if (ch == 'B')
                    {
                        switch (ch0)
                        {
                            case '0':
                                penPos = pt1;
                                break;
                            case '1':
                                penPos = imageDecoder.PenPos;
                                break;
                            default:
                                break;
                        }
                        imageDecoder.hasPending = false;
                        return result;
                    }
                    else if (ch == 'A')
                    {
                        imageDecoder.hasPending = false;
                        if (ch0 == '1')
                        {
                            imageDecoder.PenPos = PenPos;
                            imageDecoder.hasPending = true;
                        }
                        if (data[Position] == 12)  // PJL Command: 0x1b%0B0A
                            StartPage();
                    }
                    SkipTo(ref ch, false, true, true, true, true);
                    break;
                case '*':
                    if (imageDecoder.Process(this)) break;
                    SkipTo(ref ch, false, true, false, false, false);
                    break;
                case '(':
                case ')':
                    if (imageDecoder.Font()) break;
                    SkipTo(ref ch, false, true, false, false, false);
                    break;
                case '&':
                    if (imageDecoder.Ampersand()) break;
                    SkipTo(ref ch, false, true, false, false, false);
                    break;
                case '\'':
                case '+':
                case ',':
                case '-':
                    SkipTo(ref ch, false, true, true, true, true);
                    break;
            }
            // Puts back the stop character that SkipTo reached, so the main loop dispatches it.
            StepBack(ch, false, true, true, true, true);
            lastEntityPosition = Position;
            return result;
        }
        private void ClearPolygonBuffer()
        {
            if (this.polygonBuffer == null) return;
            this.polygonBuffer.Clear();
        }
        /// <summary>
        /// Maps a plotter-unit point to millimetres on the page. With rel, what is added to to;
        /// otherwise to becomes what. Either way to is left holding the new position, which is how
        /// callers move the pen. When scaling is on, the P1 offset plotP1 − userP1·scale is added.
        /// Z is 1 for pen-up points inside PM. For example, to = (400, 800) gives (10, 20) at
        /// rotation 0 and (verticalOffset − 20, 10) at rotation 90.
        /// </summary>
        private DPoint ToWorld(bool rel, DPoint what, ref DPoint to)
        {
            DPoint ret = new DPoint();
            DPoint h = DPoint.Empty;
            if (this.scaled)
            {
                h.X = this.plotP1.X - this.userP1.X * scale.X;
                h.Y = this.plotP1.Y - this.userP1.Y * scale.Y;
            }
            if (rel)
            {
                to.X = to.X + what.X;
                to.Y = to.Y + what.Y;
            }
            else
                to = what;
            to.Z = 0;
            ret.X = to.X + h.X;
            ret.Y = to.Y + h.Y;
            ret.Z = Convert.ToInt32(this.polygonMode && (!this.penDown));
            ret.X = ret.X * 0.025;
            ret.Y = ret.Y * 0.025;
            DPoint t = ret;
            switch (rotation)
            {
                case 0:// Landscape
                    ret.Y = ret.Y + verticalOffset;
                    break;
                case 90:
                    ret.X = verticalOffset - t.Y;
                    ret.Y = t.X;
                    break;
                case 180:
                    ret.X = -t.X;
                    ret.Y = verticalOffset - t.Y;
                    break;
                case 270:
                    ret.X = verticalOffset + t.Y;
                    ret.Y = -t.X;
                    break;
            }
            return ret;
        }
        /// <summary>
        /// Reads parameters i and i+1 as a point. Callers check beforehand that both exist.
        /// </summary>
        private DPoint GetPoint(int i)
        {
            DPoint item = new DPoint();
            item.X = (double)this.parameters[i];
            item.Y = (double)this.parameters[i + 1];
            item.Z = (double)0;
            return item;
        }
        /// <summary>
        /// Restores plotter defaults for BP, DF, IN and each new stream: unscaled, pen up,
        /// absolute, rotation 0, ETX as label terminator, P1 at the origin and P2 at the default
        /// 8128 × 10160 plot size, with the user window equal to it. It also restores the default
        /// character size, sets pens 0 to 7 to a fixed palette and the rest to clNone, sets every
        /// width to 0.35 and selects pen 1. The layout, verticalOffset and PCL state are kept.
        /// </summary>
        private void Reset()
        {
            hasError = false;
            command = 0;
            terminator = ((char)0x3).ToString();
            title = string.Empty;
            penDown = false;
            rotation = 0;
            relative = false;
            scaled = false;
            scalePending = false;
            unitScale = 1;
            polygonMode = false;
            ClearPolygonBuffer();
            plotSize = new DPoint(8128, 10160);
            penPos = new DPoint(0, 0);
            scale = new DPoint(1, 1, 1);
            plotP1 = new DPoint(0, 0);
            plotP2 = new DPoint(plotSize.X, plotSize.Y);
            userP1 = plotP1;
            userP2 = plotP2;
            shading = 1.0f;
            charHeight = 4.057f;
            charWidth = 1.0f;
            labelAngle = 0.0f;
            for (int i = 0; i < pens.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        pens[i].Color = Color.White;
                        break;
                    case 1:
                        pens[i].Color = CADConst.clNone;
                        break;
                    case 2:
                        pens[i].Color = Color.Red;
                        break;
                    case 3:
                        pens[i].Color = Color.Green;
                        break;
                    case 4:
                        pens[i].Color = Color.Yellow;
                        break;
                    case 5:
                        pens[i].Color = Color.Blue;
                        break;
                    case 6:
                        pens[i].Color = Color.Purple;
                        break;
                    case 7:
                        pens[i].Color = Color.Aqua;
                        break;
                    default:
                        pens[i].Color = CADConst.clNone;
                        break;
                }
                pens[i].Width = 0.35f;
            }
            currentPen = 1;
        }
        /// <summary>
        /// BP collects every double-quoted string into title and stops at ';', end of data or an
        /// upper-case letter. Position is stepped back one byte so the main loop reads that letter
        /// or ';' again, and then a page is started or the empty one reused.
        /// </summary>
        private void BeginPlot()
        {
            char t;
            bool done = false;
            while (!done)
            {
                t = GetChar();
                if (t == '"')
                {
                    do
                    {
                        t = GetChar();
                        if ((t != '"') && (t != (char)0))
                            this.title += t.ToString();
                    } while ((t != '"') && (t != (char)0));
                }
                done = (t == ';') | (t == (char)0) | ((byte)t > 64) & ((byte)t < 91);
            }
            Position--;
            StartPage();
        }
        /// <summary>
        /// Skips spaces, CR and LF, then collects bytes into pszStr until ESC, space, comma, ';' or
        /// a byte from 65 to 254, which covers the letters.
        /// </summary>
        private void ReadToken(ref string pszStr)
        {
            int i = 0;
            byte item = (Position < data.Length) ? data[Position] : (byte)0;
            while ((Position < data.Length) && ((item == 32) || ((item == 13) || (item == 10))))
            {
                Position++;
                if (Position < data.Length)
                    item = data[Position];
            }
            int j = Position;
            while ((Position < data.Length) && (item != 27) && ((item != 32) && ((item != 44) && ((item != 59) && ((item <= 64) || (item >= (byte)255))))))
            {
                Position++;
                if (Position < data.Length)
                    item = data[Position];
            }
            pszStr = string.Empty;
            for (int k = j; k < Position; k++)
                pszStr = pszStr + ((char)data[k]).ToString();
            while (true)
            {
                pszStr.IndexOf('\n');
                if (i == -1)
                    i = pszStr.IndexOf('\r');
                if (i == 0)
                    break;
                pszStr = pszStr.Remove(i, 1);
            }
        }
        private void Order(ref double a, ref double b)
        {
            if (a > b)
            {
                double t = a;
                a = b;
                b = t;
            }
        }
        /// <summary>
        /// IW flushes any earlier clip block and closes the open fill and line containers before
        /// its count is checked, so even IW with no numbers ends the previous window. With four
        /// numbers it opens a new clip: the corners are sorted, scaled and converted to world
        /// units, then stored as the ClipBox of a block insert whose block is named from its hash
        /// code. Entities then collect in that block.
        /// </summary>
        private void InputWindow()
        {
            hasError = ReadParameters(false, false);
            if (hasError) return;
            FlushPendingBlock();
            CloseFlatHatch();
            flatPoly = null;
            if (parameters.Count != 4) return;
            DRect rect = DRect.BadRect;
            rect.TopLeft = GetPoint(0);
            rect.BottomRight = GetPoint(2);
            Order(ref rect.left, ref rect.right);
            Order(ref rect.bottom, ref rect.top);
            DPoint pt;
            pt = new DPoint();
            DRect clip = DRect.BadRect;
            clip.Expand(ToWorld(false, ApplyScale(rect.TopLeft), ref pt));
            clip.Expand(ToWorld(false, ApplyScale(rect.BottomRight), ref pt));
            CADBlock block = new CADBlock();
            block.Name = "0x" + block.GetHashCode().ToString("X");
            block.Offset = new DPoint(clip.left, clip.bottom);
            BlockInsert img = new BlockInsert();
            img.Point = block.Offset;
            img.Block = block;
            img.ClipBox = clip;
            pendingBlock = img;
        }
        /// <summary>
        /// Ends an IW clip, and drops the block when there is no layout. If the block is empty or
        /// its contents lie wholly inside the clip box, its entities move straight onto the layout.
        /// Otherwise the insert goes onto the layout and its block into the converter's block
        /// section.
        /// </summary>
        private void FlushPendingBlock()
        {
            if (layout == null)
                this.pendingBlock = null;
            if (pendingBlock == null) return;
            bool blc = this.pendingBlock.Block.Count == 0;
            if (!blc)
            {
                this.Converter.Loads(pendingBlock.Block);// block
                Converter.Loads(pendingBlock);
                DRect o = pendingBlock.ClipBox;
                DRect b = this.pendingBlock.Block.Box;
                bool inside = (b.left >= o.left) && (b.right <= o.right);
                inside = inside && (b.top <= o.top) && (b.bottom >= o.bottom);
                blc = inside;
            }
            if (blc)
                this.MoveBlockEntities();
            else
            {
                this.layout.AddEntity(pendingBlock);
                this.Converter.GetSection(ConvSection.Blocks).AddEntity(pendingBlock.Block);
            }
            this.pendingBlock = null;
        }
        private void MoveBlockEntities()
        {
            for (int i = 0; i < this.pendingBlock.Block.Count; i++)
                this.layout.AddEntity(pendingBlock.Block.Entities[i]);
            pendingBlock.Block.Entities.Clear();
        }
        /// <summary>
        /// IP with no numbers resets P1 and P2 to the plot size, two numbers move P1 and keep the
        /// P1–P2 size, and four numbers set both. One or three numbers are ignored. The scale is
        /// recomputed at once if scaling is on or pending; otherwise a non-empty IP leaves scaling
        /// pending.
        /// </summary>
        private void InputPoints()
        {
            hasError = ReadParameters(false, true);
            if ((hasError) | (parameters.Count == 1) | (parameters.Count == 3)) return;
            switch (parameters.Count)
            {
                case 0:
                    plotP1.X = 0;
                    plotP1.Y = 0;
                    plotP2.X = this.plotSize.X;
                    plotP2.Y = this.plotSize.Y;
                    userP1 = plotP1;
                    userP2 = plotP2;
                    break;
                case 2:
                    double a = plotP2.X - plotP1.X;
                    double b = plotP2.Y - plotP1.Y;
                    plotP1.X = (double)parameters[0];
                    plotP1.Y = (double)parameters[1];
                    plotP2.X = plotP1.X + a;
                    plotP2.Y = plotP1.Y + b;
                    break;
                default:
                    plotP1.X = (double)parameters[0];
                    plotP1.Y = (double)parameters[1];
                    plotP2.X = (double)parameters[2];
                    plotP2.Y = (double)parameters[3];
                    break;
            }
            if (scalePending | scaled)
            {
                scalePending = false;
                ComputeScale(plotP2, plotP1, userP2, userP1, ref scale);
            }
            else
                scalePending = (parameters.Count > 0);
        }
        /// <summary>
        /// Sets the scale to plot span over user span on each axis. A zero span on either side
        /// leaves the scale unchanged.
        /// </summary>
        private void UpdateScale()
        {
            if ((userP2.X == userP1.X) || (userP2.Y == userP1.Y)) return;
            if ((plotP2.X == plotP1.X) || (plotP2.Y == plotP1.Y)) return;
            scale = new DPoint((plotP2.X - plotP1.X) / (userP2.X - userP1.X), (plotP2.Y - plotP1.Y) / (userP2.Y - userP1.Y));
        }
        /// <summary>
        /// Sets the scale to the difference of the two old points over that of the two new points
        /// per axis; a zero span leaves it unchanged. With P1 (0,0), P2 (10160,7620) and user
        /// window (0,0)–(100,75), both axes get 101.6.
        /// </summary>
        private void ComputeScale(DPoint old1, DPoint old2, DPoint new1, DPoint new2, ref DPoint scale)
        {
            if ((new2.X == new1.X) || (new2.Y == new1.Y)) return;
            if ((old2.X == old1.X) || (old2.Y == old1.Y)) return;
            scale = new DPoint((old2.X - old1.X) / (new2.X - new1.X), (old2.Y - old1.Y) / (new2.Y - new1.Y), 0);
        }
        /// <summary>
        /// PC with one number colours the current pen from an eight-entry palette chosen by that
        /// number; other numbers leave it unchanged. With four numbers it sets pen N (the first
        /// number) to the given RGB, and black becomes clNone. Two or three numbers, or an invalid
        /// pen, are ignored.
        /// </summary>
        private void PenColor()
        {
            byte r = 0, g = 0, b = 0;
            hasError = ReadParameters(false, true);
            if (hasError) return;
            if (parameters.Count == 0) return;
            int ps = (int)Math.Round((double)parameters[0]);
            if (parameters.Count == 1)
                switch (ps)
                {
                    case 0:
                        pens[currentPen].Color = Color.White;
                        break;
                    case 1:
                        pens[currentPen].Color = CADConst.clNone;
                        break;
                    case 2:
                        pens[currentPen].Color = Color.Red;
                        break;
                    case 3:
                        pens[currentPen].Color = Color.Green;
                        break;
                    case 4:
                        pens[currentPen].Color = Color.Yellow;
                        break;
                    case 5:
                        pens[currentPen].Color = Color.Blue;
                        break;
                    case 6:
                        pens[currentPen].Color = Color.Fuchsia;
                        break;
                    case 7:
                        pens[currentPen].Color = Color.Aqua;
                        break;
                }
            else
            {
                if ((parameters.Count < 4) || (!IsValidPen(ps))) return;
                r = (byte)Math.Round((double)parameters[1]);
                g = (byte)Math.Round((double)parameters[2]);
                b = (byte)Math.Round((double)parameters[3]);
                pens[ps].Color = Color.FromArgb(r, g, b);
            }
            if ((parameters.Count > 1) && (r == 0) && (g == 0) && (b == 0))
                pens[ps].Color = CADConst.clNone;
        }
        /// <summary>
        /// PS reads exactly two numbers and, when length exceeds width, sets rotation 90. It does
        /// nothing while usePlotSize is false.
        /// </summary>
        private void PlotSize()
        {
            if (!this.usePlotSize) return;
            ReadParameters(false, true);
            if (parameters.Count != 2) return;
            this.plotSize.X = (double)parameters[parameters.Count - 2] / 1016.0f;
            this.plotSize.Y = (double)parameters[parameters.Count - 1] / 1016.0f;
            if (plotSize.Y > plotSize.X)
                rotation = 90;
        }
        /// <summary>
        /// PW sets the width for the pen named by the second number, or for the current pen when
        /// that number is absent or out of range. AddEntity uses it as line weight.
        /// </summary>
        private void PenWidth()
        {
            int p;
            hasError = ReadParameters(false, true);
            if (hasError || (parameters.Count == 0)) return;
            double w = (double)parameters[0];
            if (parameters.Count > 1)
            {
                p = (int)Math.Round((double)parameters[1]);
            }
            else p = this.currentPen;
            if (!IsValidPen(p))
            {
                p = currentPen;
            }
            pens[p].Width = w;
        }
        /// <summary>
        /// RO replaces the rotation with the angle when the plot size is landscape; otherwise the
        /// angle is added, so a portrait page already at 90 ends at 180 after RO90. ToWorld turns
        /// points for 90, 180 and 270 and leaves other values unturned.
        /// </summary>
        private void Rotate()
        {
            int phi;
            hasError = ReadParameters(false, true);
            if (hasError) return;
            if (parameters.Count > 0)
                phi = (int)Math.Round((double)parameters[0]);
            else
                phi = 0;
            if (plotSize.Y < plotSize.X)
                rotation = phi;
            else
                rotation = rotation + phi;
        }
        /// <summary>
        /// SC with no numbers, or with fewer than four, turns scaling off. Types 0 and 1 (fifth
        /// number below 2) set the user window from Xmin, Xmax, Ymin, Ymax and compute the scale at
        /// once. Type 2 takes the second and fourth numbers as factors from the user origin at the
        /// first and third: the user window spans one unit and P2 becomes the factors, so the scale
        /// equals them. Factors of 1 and 1 turn scaling off instead.
        /// </summary>
        private void ScaleCommand()
        {
            int num;
            hasError = this.ReadParameters(false, true);
            if (this.parameters.Count == 0)
            {
                this.scaled = false;
                return;
            }
            if (hasError)
                return;
            if (parameters.Count < 4)
            {
                scaled = false;
                scalePending = false;
                return;
            }
            if (parameters.Count > 4)
                num = (int)Math.Round((double)parameters[4]);
            else
                num = 0;
            if (num < 2)
            {
                userP1.X = (double)parameters[0];
                userP1.Y = (double)parameters[2];
                userP2.X = (double)parameters[1];
                userP2.Y = (double)parameters[3];
                scale.X = 1;
                scale.Y = 1;
                scalePending = true;
            }
            else
            {
                scale.X = 1;
                scale.Y = 1;
                if (((double)parameters[1] == 1) && ((double)parameters[3] == 1))
                {
                    scaled = false;
                    scalePending = false;
                    plotP1.X = (double)parameters[0];
                    plotP1.Y = (double)parameters[1];
                    return;
                }
                userP1.X = (double)parameters[0];
                userP1.Y = (double)parameters[2];
                userP2.X = userP1.X + 1;
                userP2.Y = userP1.Y + 1;
                plotP1.X = 0;
                plotP1.Y = 0;
                plotP2.X = (double)parameters[1];
                plotP2.Y = (double)parameters[3];
                scale.X = (double)parameters[1];
                scale.Y = (double)parameters[3];
            }
            if (scalePending || scaled)
            {
                ComputeScale(plotP2, plotP1, userP2, userP1, ref scale);
                scalePending = false;
            }
            else
            {
                scalePending = true;
            }
            scaled = true;
        }
        /// <summary>
        /// Skips LF, CR and spaces, then takes bytes up to the next separatorSymbols character and
        /// leaves Position on that separator. Reaching the end of data yields an empty token. CR
        /// and LF inside the token are removed.
        /// </summary>
        private void ReadParameter(ref string str0)
        {
            int b;
            StringBuilder a = new StringBuilder();
            while ((data[Position] == 10) || ((data[Position] == 13) || (data[Position] == 32)))
            {
                Position++;
                if (Position >= Length)
                {
                    str0 = string.Empty;
                    return;
                }
            }
            b = Position;
            while (!separatorSymbols.Contains((char)data[Position]))
            {
                Position++;
                if (Position >= Length)
                {
                    str0 = string.Empty;
                    return;
                }
            }
            if (Position > b)
            {
                a.Length = Position - b;
                for (int i = 0; i < a.Length; i++)
                    a[i] = (char)data[b + i];
                str0 = a.ToString();
            }
            else if (Position == b)
                str0 = string.Empty;
            while (true)
            {
                int i = str0.IndexOf('\n');
                if (i == -1) i = str0.IndexOf('\r');
                if (i == -1) break;
                str0 = str0.Remove(i, 1);
            }
        }
        /// <summary>
        /// Reads numbers into parameters until end of data or an empty token not followed by a
        /// comma, such as at ';' or a letter, then consumes one ';'. Commas between tokens are
        /// skipped. When scale is true, values alternate between scale.X and scale.Y, counting only
        /// non-empty tokens, so PD10,20,30,40 with scale (2,3) gives 20, 60, 60, 120.
        /// </summary>
        private bool ReadParameters(bool scale, bool flag)
        {
            string tk = string.Empty;
            double x = 0;
            bool b = false;
            parameters.Clear();
            try
            {
                while (true)
                {
                    ReadParameter(ref tk);
                    if ((Position >= Length) || ((tk == string.Empty) && (data[Position] != ','))) break;
                    if (data[Position] == ',')
                        Position++;
                    tk = tk.Trim();
                    if (tk == string.Empty)
                        continue;
                    b = !b;

                    if (IsNumeric(tk))
                        x = Convert.ToSingle(tk, CADConst.bno);
                    if (scale)
                    {
                        if (b)
                            x *= this.scale.X;
                        else
                            x *= this.scale.Y;
                    }
                    parameters.Add(x);
                }
            }
            catch
            {
                return false;
            }
            if ((Position < data.Length) && (data[Position] == ';'))
                Position++;
            return false;
        }
        /// <summary>
        /// Collects characters up to and including the terminator (ETX by default, changed by DT)
        /// or to end of data, then drops the last character read.
        /// </summary>
        private string ReadLabel()
        {
            char ch;
            string dest = string.Empty;
            do
            {
                ch = GetChar();
                dest += ch.ToString();
            } while ((ch.ToString() != this.terminator) && !IsEnd());
            dest = dest.Remove(dest.Length - 1, 1);
            return dest;
        }
        private void SelectPenCommand()
        {
            hasError = ReadParameters(false, true);
            if ((hasError) || (parameters.Count == 0)) return;
            SelectPen((int)Math.Round((double)parameters[0]));
        }
        /// <summary>
        /// An out-of-range pen becomes pen 1. Changing pens closes the open fill and line
        /// containers, so the next entity starts new ones.
        /// </summary>
        private void SelectPen(int c)
        {
            if (!IsValidPen(c))
                c = 1;
            if (c != currentPen)
            {
                this.CloseFlatHatch();
                flatPoly = null;
            }
            currentPen = c;
        }
        private bool IsValidPen(int p)
        {
            return (p < pens.Length) && !(p < 0);
        }
        /// <summary>
        /// SR gives sizes as percentages of the P1–P2 box and defaults to 0.75 and 1.5. The height
        /// in mm is percent × height / 100 / 40, so 1.5 × 7620 / 4000 = 2.86. The width scale is 1
        /// when P2 equals the plot size, otherwise twice width over height.
        /// </summary>
        private void RelativeCharSize()
        {
            ReadParameters(false, true);
            if (parameters.Count < 2)
            {
                parameters.Clear();
                parameters.Add(0.75);
                parameters.Add(1.5);
            }
            charHeight = (double)parameters[1] * (plotP2.Y - plotP1.Y) / 4000;
            charWidth = (plotP2 == plotSize) ? 1.0f : 2 * ((double)parameters[0] / (double)parameters[1]);
        }
        /// <summary>
        /// SI gives width and height in centimetres, and ×1016/40/2.54 equals ×10 to millimetres,
        /// so 0.375 cm becomes 3.75 mm. The width scale is twice width over height, so 0.285 and
        /// 0.375 give 1.52. Without two numbers the defaults come back.
        /// </summary>
        private void AbsoluteCharSize()
        {
            ReadParameters(false, true);
            if (parameters.Count < 2)
            {
                charHeight = 4.057f;
                charWidth = 1.0f;
                return;
            }
            charHeight = (double)parameters[1] * 1016.0 / 40.0 / 2.54;
            charWidth = 2 * ((double)parameters[0] / (double)(parameters[1]));
        }
        /// <summary>
        /// DI and DR both turn the run/rise pair into a label angle in degrees, so 0,1 gives 90.
        /// With fewer than two numbers, labels go back to horizontal.
        /// </summary>
        private void LabelDirection()
        {
            ReadParameters(false, true);
            if (parameters.Count < 2)
            {
                labelAngle = 0;
                return;
            }
            DPoint dd = GetPoint(0);
            labelAngle = (float)(Math.Atan2(dd.Y, dd.X) * 180 / Math.PI);
        }
        /// <summary>
        /// CP with no numbers acts as a line feed: the label origin drops by 1.7 character heights
        /// and the pen moves there. With two numbers it moves the pen by that many character spaces
        /// and lines, each worth 40 × charHeight units, turned by the label angle. The ToWorld call
        /// serves only to assign penPos.
        /// </summary>
        private void CharPlot()
        {
            hasError = ReadParameters(false, false);
            if (hasError) return;
            if (parameters.Count == 0)
            {
                labelOrigin.Y = (double)labelOrigin.Y - charHeight * 1.7; // cap/base line
                penPos = labelOrigin;
                return;
            }
            if (parameters.Count != 2) return;
            double dx, dy;
            DPoint pt1;
            pt1 = GetPoint(0);
            double b = Math.Sin(this.labelAngle * Math.PI / 180);
            double c = Math.Cos(this.labelAngle * Math.PI / 180);
            dx = 40.0 * pt1.X * charHeight;
            dy = 40.0 * pt1.Y * charHeight;
            pt1.X = penPos.X + dx * c - dy * b;
            pt1.Y = penPos.Y + dy * c + dx * b;

            ToWorld(false, pt1, ref penPos);
        }
        /// <summary>
        /// LT n selects Converter.LTypes[n + 8], so n from −8 to 8 maps to entries 0 to 16 and LT2
        /// gives entry 10. No number, or any value outside that range, means a solid line (null).
        /// </summary>
        private void SetLineType()
        {
            hasError = ReadParameters(false, false);
            if (hasError) return;
            int t;
            if (parameters.Count == 0)
                t = -1;
            else
            {
                t = (int)Math.Round((double)parameters[0]) + 8;
            }
            if ((t < 0) || (t > 16))
            {
                lineType = null;
                return;
            }
            lineType = (CADLineType)this.Converter.LTypes[t];
        }
        /// <summary>
        /// Every FT resets shading to full. Only type 10 keeps a level: its percentage is clamped
        /// to 0..100 and stored as 0..1, so FT10,30 gives 0.3.
        /// </summary>
        private void FillType()
        {
            this.shading = 1;
            hasError = ReadParameters(false, false);
            if (hasError || (this.parameters.Count < 2)) return;
            DPoint item = GetPoint(0);
            if (item.X != 10) return;
            item.Y = item.Y / 100.0;
            if (item.Y < 0)
                item.Y = 0;
            if (item.Y > 1)
                item.Y = 1;
            this.shading = item.Y;
        }
        /// <summary>
        /// Appends a 0 to the open container's Counts and then forgets the container, so the next
        /// fill starts a new one.
        /// </summary>
        private void CloseFlatHatch()
        {
            if (flatHatch != null) flatHatch.Counts.Add(0);
            flatHatch = null;
        }
        /// <summary>
        /// Block inserts are skipped. For arcs, the first and last dotted points are saved as
        /// arcStart and arcEnd, which AddArc uses to place the pen.
        /// </summary>
        private void LoadEntity(CADEntity ent)
        {
            if (ent is BlockInsert) return;
            this.Converter.Loads(ent);
            if (ent is CADArc)
            {
                arcStart = ((CADArc)ent).DottedSingPoints[0];
                arcEnd = ((CADArc)ent).DottedSingPoints[((CADArc)ent).DottedSingPoints.Count - 1];
            }
        }
        /// <summary>
        /// MC with two numbers passes the second, rounded, to the image decoder as its raster
        /// operation.
        /// </summary>
        private void MergeControl()
        {
            hasError = ReadParameters(false, false);
            if (hasError) return;
            if (parameters.Count == 2)
                this.imageDecoder.RasterOperation = (byte)Math.Round((double)parameters[1]);
        }
        /// <summary>
        /// PG and NR act only on a page that has content: the clip block is flushed and the layout
        /// released. The next entity or form feed then opens a new page through StartPage.
        /// </summary>
        private void AdvancePage()
        {
            if (!pageEmpty)
            {
                this.FlushPendingBlock();
                layout = null;
            }
        }
        /// <summary>
        /// Reuses the current layout if it is still empty, setting its atu to false. Otherwise it
        /// closes the containers, flushes the clip block from the second page on, and creates a
        /// layout named Page01 to Page09, then Page10 and up. The first two pages replace the
        /// converter's layouts at 0 and 1, and later pages are appended. hatchInsertIndex restarts
        /// at 0 so fills go to the front of the new page.
        /// </summary>
        internal void StartPage()
        {
            if (pageEmpty && (layout != null))
            {
                layout.atu = false;
                return;
            }
            this.pageCount++;
            CloseFlatHatch();
            this.flatPoly = null;
            if (pageCount > 1) this.FlushPendingBlock();
            this.layout = new HPGLLayout();
            this.layout.paperSize = this.paperSize;
            if (pageCount < 10) this.layout.Name = "Page0" + pageCount.ToString();
            else this.layout.Name = "Page" + pageCount.ToString();
            this.LoadEntity(this.layout);
            switch (pageCount)
            {
                case 1:
                    ((HpglConverter)this.Converter).ReplaceLayoutAt(0, this.layout);
                    break;
                case 2:
                    ((HpglConverter)this.Converter).ReplaceLayoutAt(1, this.layout);
                    break;
                default:
                    this.Converter.AddLayout(layout);
                    break;
            }
            this.layout.Space = CADSpace.S2D;
            this.pageEmpty = true;
            hatchInsertIndex = 0;
        }
        /// <summary>
        /// Blends one colour channel toward white by the shading level as 255 − round(shading ×
        /// (255 − c)), so channel 0 at shading 0.2 becomes 204. Only the low byte of pen is used.
        /// </summary>
        private byte Shade(int pen)
        {
            return (byte)(255 - (byte)Math.Round(shading * (255 - (pen & 0xff))));
        }
        /// <summary>
        /// Returns the current pen colour, shaded per channel for polygon fills when FT 10 set
        /// shading below 1. The alpha byte is forced to 255.
        /// </summary>
        private System.Drawing.Color GetPenColor(bool imt)
        {
            byte r, g, b;
            System.Drawing.Color col;
            col = pens[currentPen].Color;
            if ((!imt) || (shading >= 1))
                return col;

            r = Shade(col.ToArgb() >> 16);
            g = Shade(col.ToArgb() >> 8);
            b = Shade(col.ToArgb());
            return Color.FromArgb(~0xffffff | (r << 16) | (g << 8) | b);
        }
        /// <summary>
        /// Collects polygon fills into one FlatHatch per run of compatible fills on a layer. It
        /// reassigns the layer and reloads the fill, and starts a new container when none is open,
        /// the open one refuses the fill, or the layers differ. A new container goes into the IW
        /// block, or else is inserted into the paper-space list at hatchInsertIndex, which then
        /// advances, so successive containers keep their creation order there.
        /// </summary>
        private bool AddToFlatHatch(CADEntity e)
        {
            bool ret = e is CADPolyPolygon;
            if (!ret) return ret;
            CADPolyPolygon ent = (CADPolyPolygon)e;
            System.Drawing.Color penColor = GetPenColor(e is CADPolyPolygon);
            ent.Color = CADConst.clByLayer;
            ent.Layer = GetLayer(penColor, lineType);
            this.LoadEntity(ent);
            if ((flatHatch == null) || !(flatHatch.Accepts(ent) && (flatHatch.Layer == e.Layer)))
            {
                CloseFlatHatch();
                flatHatch = new FlatHatch();
                ent.Color = CADConst.clByLayer;
                flatHatch.Layer = ent.Layer;
                flatHatch.PaperSpace = ent.PaperSpace;
                if (!AddToPendingBlock(flatHatch))
                {
                    this.layout.PaperSpaceBlock.List.Insert(hatchInsertIndex, flatHatch);
                    hatchInsertIndex++;
                }
                this.Converter.OnCreate(flatHatch);
            }
            flatHatch.Add(ent);
            ent = null;
            return ret;
        }
        /// <summary>
        /// While an IW window is open, puts the entity into its block and runs the entity's Loaded
        /// step with the converter. Returns false when no window is open.
        /// </summary>
        private bool AddToPendingBlock(CADEntity ent)
        {
            if (pendingBlock == null)
                return false;
            pendingBlock.Block.AddEntity(ent);
            ent.Loaded(this.Converter);
            return true;
        }
        /// <summary>
        /// Applies the user scale only while scaling is on. IW uses it because its numbers are read
        /// unscaled.
        /// </summary>
        private DPoint ApplyScale(DPoint ord)
        {
            return new DPoint(ord.X * (scaled ? scale.X : 1), ord.Y * (scaled ? scale.Y : 1));
        }
        /// <summary>
        /// Copies a line's two end points, without Z, into a new polyline so polygon code can treat
        /// it like other pieces.
        /// </summary>
        internal CADPolyLine ConvertLineToPolyLine(CADLine s)
        {
            CADPolyLine ret = new CADPolyLine();
            this.AddPolyPoint(s.Point, ret);
            this.AddPolyPoint(s.Point1, ret);
            return ret;
        }
        private void AddPolyPoint(DPoint c, CADPolyLine poly)
        {
            DPoint item = new DPoint();
            item.X = c.X;
            item.Y = c.Y;
            poly.PolyPoints.Add(item);
        }
        #region IDisposable Members
        /// <summary>
        /// Clears and drops the buffers, pens, containers and parameter lists, and disposes the
        /// section, image decoder, clip block and both symbol sets.
        /// </summary>
        public void Dispose()
        {
            data = null;
            title = null;
            terminator = null;
            pens = null;
            if (parameters != null)
                parameters.Clear();
            parameters = null;
            this.flatPoly = null;
            this.lineType = null;
            if (polygonBuffer != null)
                polygonBuffer.Clear();
            polygonBuffer = null;
            flatHatch = null;
            CADConst.DisposeObject(section);
            CADConst.DisposeObject(imageDecoder);
            CADConst.DisposeObject(pendingBlock);
            section = null;
            imageDecoder = null;
            pendingBlock = null;
            this.symbolChars = null;
            CADConst.DisposeObject(commandSymbols);
            CADConst.DisposeObject(separatorSymbols);
            commandSymbols = null;
            separatorSymbols = null;
            lastImage = null;
        }

        #endregion
    }
}
