/*
 * Loads shape-font files of three header kinds (normal, big and unicode), keeps one record per
 * shape with its file offset, and turns a shape's byte program into a list of vertices with pen
 * state and bulge. The static Measure* entry points find or load a font pair through an
 * SHXFontList and can remap secondary text with SetTextString. They then either emit glyph
 * vertices with LayoutText or measure extents with TextSize. ParsePrimShape reads a shape's bytes
 * on demand through the AllocShapeFile* methods, decodes them in ParseShapeBytes, and caches the
 * resulting polygon and metrics on the ShapeRecord. Parsing relies on instance state (position
 * stack, scale stack, current scale, addXoff/addYoff) that PrepareToParse resets, so parses on one
 * instance must not interleave.
 */
namespace CADImport
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using App.Registration;
    /// <summary>
    /// Represents the SHX font used by AutoCAD when displaying text.
    /// </summary>
    [Serializable]
    public class SHXFont : IDisposable
    {
        #region Constants
        internal static readonly int FileVersion = 2001;

        /// <summary>
        /// Load reads this many leading bytes to identify the file kind; ReadNormal also uses it as
        /// the upper bound on shape-name length in indexed fonts.
        /// </summary>
        internal static readonly int HeaderLength = 129;

        /// <summary>
        /// Load compares the first ShapeHeader11.Length characters of the file with this string and
        /// with ShapeHeader10; either match selects the normal-font reader.
        /// </summary>
        internal static readonly string ShapeHeader11 = "AutoCAD-86 shapes 1.1";

        internal static readonly string ShapeHeader10 = "AutoCAD-86 shapes 1.0";

        /// <summary>
        /// A header that starts with this text selects ReadBig, followed by SetbigScaleMultiplier.
        /// </summary>
        internal static readonly string BigFontHeader = "AutoCAD-86 bigfont 1.0";

        /// <summary>
        /// A header that starts with this text selects ReadUnicode; in that kind, subshape
        /// references in ParseShapeBytes take two bytes instead of one.
        /// </summary>
        internal static readonly string UnicodeFontHeader = "AutoCAD-86 unifont 1.0";

        /// <summary>
        /// Fraction of the font's modes value used to offset decoration lines from the start y;
        /// with modes 10 the underline sits 2 units below the start and the overline 12 units above
        /// it.
        /// </summary>
        internal static readonly float UnderlineFactor = 0.2f;

        /// <summary>
        /// Both ends of a decoration line are moved left by this fraction of the glyph's advance; a
        /// glyph from x 0 to x 10 gets a line from -1.5 to 8.5.
        /// </summary>
        internal static readonly float MarginFactor = 0.15f;

        /// <summary>
        /// Code points that the static constructor turns into SymbolChars; SetTextString never
        /// substitutes a character found in that string.
        /// </summary>
        static uint[] controls = new uint[] { 176, 177, 184, 181 };

        internal static readonly string SymbolChars;

        /// <summary>
        /// Snapshot of Encoding.GetEncodings taken once in the static constructor, so
        /// IsValidCodePage scans a fixed array instead of querying the platform on every character.
        /// </summary>
        private static EncodingInfo[] systemEncodings;

        /// <summary>
        /// Opcodes of the shape byte program as ParseShapeBytes dispatches them; any byte of 16 or
        /// more is not an opcode but a packed length and direction vector.
        /// </summary>
        private const byte EndOfShape = 0;
        private const byte PenDownCode = 1;
        private const byte PenUpCode = 2;
        private const byte DivideScaleCode = 3;
        private const byte MultiplyScaleCode = 4;
        private const byte PushPositionCode = 5;
        private const byte PopPositionCode = 6;
        private const byte SubShapeCode = 7;
        private const byte DisplacementCode = 8;
        private const byte DisplacementListCode = 9;
        private const byte OctantArcCode = 10;
        private const byte FractionalArcCode = 11;
        private const byte BulgeArcCode = 12;
        private const byte BulgeArcListCode = 13;
        private const byte VerticalOnlyCode = 14;
        #endregion
        #region Fields
        /// <summary>
        /// GetLineFeed returns any nonzero value stored here as is; zero means the line feed is
        /// measured from a newline shape.
        /// </summary>
        internal double CachedLineFeed;

        /// <summary>
        /// Code ranges of a big font: rows 1 through numberOfBases hold the low bound in column 1
        /// and the high bound in column 2, and IsCodeInRange scans only those rows.
        /// </summary>
        private ushort[,] baseChars = new ushort[65, 3];

        /// <summary>
        /// Direct lookup for normal fonts: entry n holds the list index of shape number n as a
        /// byte, and AllocShapes fills every entry with 255 to mean absent.
        /// </summary>
        private byte[] validShapeNumbers = new byte[256];

        /// <summary>
        /// Shape records; ReadBig and ReadUnicode sort them by shapeNumber so that GetShapeIndex
        /// can binary-search them.
        /// </summary>
        private CADCollection<ShapeRecord> shapes;

        /// <summary>
        /// Read from the byte after the name in the header shape; serves as the cap height in
        /// SetMaxCapHeight, GetHeightMult and GetFontRatio, and as the unit for decoration offsets.
        /// </summary>
        private int modes;

        /// <summary>
        /// Cap height of a big font as set by SetbigScaleMultiplier; TextSize and LayoutText divide
        /// by it to scale big-font glyphs.
        /// </summary>
        private double maxCapHeight;

        /// <summary>
        /// Read from the second byte after the header name; SetMaxCapHeight reports it as the
        /// descender and GetFontRatio divides it by modes.
        /// </summary>
        private int fontType;

        private string fontName;

        /// <summary>
        /// Number of records read from the file; ReadBig replaces it with the count actually kept,
        /// and AddNewShape increments it.
        /// </summary>
        private ushort numShapes;

        /// <summary>
        /// Chooses the reader in Load, hash or binary lookup in GetShapeIndex, and the width of
        /// subshape numbers in ParseShapeBytes.
        /// </summary>
        private SHXKinds SHXType;

        internal bool IsLoaded;

        private byte aboveBaseLine;

        private byte belowBaseLine;

        private byte ascDscLen;

        /// <summary>
        /// Number of rows in baseChars that hold valid ranges; it stays zero for non-big fonts, so
        /// IsCodeInRange returns false for them.
        /// </summary>
        private ushort numberOfBases;

        /// <summary>
        /// Set by ReadBig when the header shape has exactly five bytes after its name terminator;
        /// enables the extended subshape form in ParseShapeBytes.
        /// </summary>
        internal bool IsExtended;

        /// <summary>
        /// Denominators of the per-axis scale that an extended subshape reference carries.
        /// </summary>
        private byte bigScaleMultiplier;

        private byte bigScaleDivider;

        /// <summary>
        /// Set by ReadNormal when no shape numbered 0 exists; indexed fonts skip the code-page
        /// round trip on characters and do not compound scale or multiply offsets.
        /// </summary>
        internal bool IsIndexed;

        /// <summary>
        /// Stack of per-axis scales pushed for extended big-font subshapes; PrepareToParse leaves
        /// exactly one identity entry, and ParsePrimShape forces a re-parse while more than one is
        /// present.
        /// </summary>
        private List<DPoint> scales;

        /// <summary>
        /// Current per-axis multiplier that AddVector applies to every plain vector, always equal
        /// to the top of scales.
        /// </summary>
        private DPoint scale;

        /// <summary>
        /// Position stack with four levels; column 1 holds x and column 2 holds y, and column 0 is
        /// unused.
        /// </summary>
        private double[,] stack;

        private int stackPtr;

        /// <summary>
        /// Offsets that indexed fonts add to positions pushed while a nested shape is parsed;
        /// ParsePrimShape adds the caller's origin before parsing and subtracts it after.
        /// </summary>
        private double addXoff;

        private double addYoff;
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SHXFont" /> class.
        /// </summary>
        /// <param name="aFontPath">
        /// A font path.
        /// </param>
        public SHXFont(string aFontPath)
        {
            // The constructor only records the path and resets metrics; nothing is read until Load
            // is called.
            fontName = aFontPath;
            shapes = new CADCollection<ShapeRecord>();
            modes = 0;
            fontType = 0;
            numShapes = 0;
            SHXType = SHXKinds.NormSHX;
            aboveBaseLine = 0;
            belowBaseLine = 0;
            ascDscLen = 0;
            IsLoaded = false;
            CachedLineFeed = 0;
            IsIndexed = false;
        }

        /// <summary>
        /// Runs once per process and builds the encoding snapshot and SymbolChars before any
        /// instance is used.
        /// </summary>
        static SHXFont()
        {
            systemEncodings = Encoding.GetEncodings();

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < controls.Length; ++i)
            {
                sb.Append(((char)controls[i]).ToString());
            }

            SymbolChars = sb.ToString();
        }

        #endregion
        #region Properties

        /// <summary>
        /// Recomputed on each read through GetLineFeed unless CachedLineFeed has been set.
        /// </summary>
        internal double LineFeed { get { return GetLineFeed(); } }

        internal bool isNormal { get { return SHXType == SHXKinds.NormSHX; } }

        /// <summary>
        /// Replacing the list bypasses the sorting and the lookup table that GetShapeIndex relies
        /// on.
        /// </summary>
        internal CADCollection<ShapeRecord> Shapes { get { return shapes; } set { shapes = value; } }

        public bool Loaded { get { return IsLoaded; } }

        public string Name { get { return fontName; } }

        /// <summary>
        /// Returns numShapes, which counts the header shape as well.
        /// </summary>
        public ushort NumChars { get { return numShapes; } }

        #endregion
        #region Methods

        /// <summary>
        /// Searches specified shape by shape number or shape name.
        /// </summary>
        /// <param name="i">
        /// Shape number. If shapeName is defined, this is ignored.
        /// </param>
        /// <param name="j">
        /// Shape name. If defined, overrides shapeNumber.
        /// </param>
        /// <returns>
        /// Returns true if shape is found.
        /// </returns>
        private bool FindShapeInAnonSHX(ref ushort i, ref string j)
        {
            bool returnValue = false;

            // Shape names in indexed fonts are uppercased by ReadNormal, so the name is uppercased
            // here before comparing; an empty name selects lookup by number.
            if (j != String.Empty) j = j.ToUpper();
            // In a one-shape font, number 0 is treated as a request for shape number 1.
            if (i == 0 && numShapes == 1) i = 1;

            // The scan is linear and stops at the first hit; a match by number writes its name
            // back into j, and a match by name writes its number back into i.
            for (int counter = 0; counter < this.NumChars; ++counter)
            {
                ShapeRecord shape = this.Shapes[counter];
                if (shape != null)
                {
                    if (j == String.Empty)
                    {
                        if (shape.shapeNumber == i)
                        {
                            returnValue = true;
                            j = shape.shapeName;
                            return returnValue;
                        }
                    }
                    else
                    {
                        if (shape.shapeName == j)
                        {
                            returnValue = true;
                            i = shape.shapeNumber;
                            return returnValue;
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Searches specified shape by shape number or shape name in font list SHXList.
        /// </summary>
        /// <param name="shxList">
        /// SHX font list where search is made.
        /// </param>
        /// <param name="shapeNumber">
        /// Shape number in SHX font.
        /// </param>
        /// <param name="shapeName">
        /// Shape name in SHX font.
        /// </param>
        /// <param name="fontName">
        /// Font name to search shape in.
        /// </param>
        /// <returns>
        /// Returns true if shape is found.
        /// </returns>
        public static bool FindShape(SHXFontList shxList, ref ushort shapeNumber, ref string shapeName, ref string fontName)
        {
            // Fonts are tried in list order and the first font that contains the shape wins; if
            // fontName is given, only fonts whose file name matches it are searched.
            bool returnValue = false;

            int i = 0;
            if (shxList.ShapeFonts.Count <= 0) return false;

            SHXFont shxFont;
            string temp;

            for (i = 0; i < shxList.ShapeFonts.Count; ++i)
            {
                object obj = shxList.ShapeFonts[i];
                if (obj != null)
                {
                    shxFont = obj as SHXFont;
                    if (shxFont != null)
                    {
                        if (fontName != String.Empty)
                        {
                            // temp is uppercased but fontName is compared as given, so the match
                            // is by file name without extension with the caller's casing.
                            temp = Path.GetFileName(shxFont.Name).ToUpper();
                            if (Path.GetFileNameWithoutExtension(temp) == Path.GetFileNameWithoutExtension(fontName))
                            {
                                returnValue = shxFont.FindShapeInAnonSHX(ref shapeNumber, ref shapeName);
                            }
                            else
                            {
                                returnValue = false;
                            }
                        }
                        else
                        {
                            returnValue = shxFont.FindShapeInAnonSHX(ref shapeNumber, ref shapeName);
                        }
                        if (returnValue)
                        {
                            // On success fontName is replaced with the full path of the font that
                            // held the shape.
                            fontName = shxFont.Name;
                            break;
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Measures a newline string with this font alone and no big font; the result is TextSize's
        /// textHeight, which is ymax minus ymin for that single shape.
        /// </summary>
        private double GetLineFeed()
        {
            if (CachedLineFeed != 0)
            {
                return CachedLineFeed;
            }

            double capHeight = 0, descender = 0, width = 0, height = 0, xmin = 0, ymin = 0, xmax = 0, ymax = 0, advance = 0;

            TextSize(this, null, "\n", "", false,
                System.Drawing.FontStyle.Regular, false,
                ref capHeight, ref descender, ref width, ref height, ref xmin, ref ymin, ref xmax, ref ymax, ref advance, null);

            return height;
        }

        /// <summary>
        /// Convert ascii code to unicode.
        /// </summary>
        private static ushort AscToUni(char i, bool bunicode16)
        {
            // When the caller marks the character as a 16-bit code, the character value is used
            // unchanged; otherwise it takes a round trip through CADConst.unicode.
            if (bunicode16)
            {
                return i;
            }

            byte[] tmp = System.Text.Encoding.Convert(
                System.Text.Encoding.UTF8, CADConst.unicode, System.Text.Encoding.UTF8.GetBytes(i.ToString()));
            // Only the first byte of the converted sequence is kept and checked against the
            // original character by the overload below.
            return AscToUni((char)tmp[0], i);
        }

        /// <summary>
        /// If the converted value differs from the original and is below 128, the original is kept
        /// when it is below 256 and becomes a question mark otherwise; a converted 63 for an
        /// original 300 yields a question mark.
        /// </summary>
        private static char AscToUni(char unicodeChar, char asciiChar)
        {
            if (unicodeChar != asciiChar && unicodeChar < 128)
            {
                if (asciiChar < 256)
                {
                    unicodeChar = asciiChar;
                }
                else
                {
                    unicodeChar = '?';
                }
            }

            return unicodeChar;
        }

        /// <summary>
        /// Returns the big font's modes divided by the default font's when the big font is at least
        /// as tall; modes 12 over 8 gives 1.5, and 8 over 12 gives 1.
        /// </summary>
        private static double GetHeightMult(SHXFont font, SHXFont bigFont)
        {
            if (bigFont.modes >= font.modes)
            {
                return (double)bigFont.modes / font.modes;
            }

            return 1;
        }

        /// <summary>
        /// Measures text without drawing it: each glyph's cached metrics are scaled and summed
        /// along the line. A shape is parsed here only to fill its cached firstDown, lastDown, top,
        /// bottom and xoff when no polygon exists yet.
        /// </summary>
        private static void TextSize(
            SHXFont defFont,
            SHXFont bigFont,
            string primaryText,
            string secondaryText,
            bool vertical,
            System.Drawing.FontStyle fontStyle,
            bool isShape,
            ref double capHeight,
            ref double descender,
            ref double textWidth,
            ref double textHeight,
            ref double xmin,
            ref double ymin,
            ref double xmax,
            ref double ymax,
            ref double advance,
            List<SHXSymbolType> PrimaryMapping)
        {
            bool underline = false;

            bool overline = false;

            // Underline lowers ymin by the underline offset, and Strikeout is passed on as the
            // overline flag when a shape has to be parsed.
            if (((int)fontStyle & (int)System.Drawing.FontStyle.Underline) > 0)
            {
                underline = true;
            }

            if (((int)fontStyle & (int)System.Drawing.FontStyle.Strikeout) > 0)
            {
                overline = true;
            }

            // Every output but advance is zeroed first, so empty input reports a zero box and
            // leaves advance as the caller passed it.
            capHeight = 0;
            descender = 0;
            textWidth = 0;
            textHeight = 0;
            xmin = 0;
            ymin = 0;
            xmax = 0;
            ymax = 0;

            if (primaryText == "" && secondaryText == "")
            {
                return;
            }

            bool useBigFont = false;

            // Sets the text string according to the SHX font type.
            string text = ResolveTextCodes(defFont, bigFont, primaryText, secondaryText, ref useBigFont, PrimaryMapping);

            // Glyph heights are balanced only if a big-font code is present: with modes 8 and
            // maxCapHeight 16 the ratio is 0.5, default-font glyphs get factor 2, and big-font
            // glyphs get 1, or 0.5 in an extended font.
            double heightRatio = 1;
            if (useBigFont)
            {
                heightRatio = defFont.modes / bigFont.maxCapHeight;
            }

            // ResolveTextCodes emits two characters per glyph, a '0' or '1' font flag followed by
            // the code, so the glyph count is half the length.
            int count = text.Length / 2;

            double xcurrent = 0, width = 0, h = 0;

            ShapeRecord shape = null;

            if (!vertical)
            {
                // Sentinels make the first measured glyph set the vertical range; if no glyph is
                // found at all they remain, and textHeight comes out as -200000.
                ymin = 100000;
                ymax = -100000;
                for (int i = 0; i < count; ++i)
                {
                    // Get character from text string.
                    ushort number = AscToUni(text[(i * 2) + 1], text[i * 2] == '1' || defFont.SHXType == SHXKinds.UnicodeSHX || defFont.IsIndexed);
                    SHXFont shx = null;
                    double height = 1;
                    if (text[i * 2] == '0' || bigFont == null)
                    {
                        shx = defFont;
                        height = 1 / ((heightRatio < 1 && heightRatio != 0) ? heightRatio : 1);
                    }
                    else
                    {
                        shx = bigFont;
                        height = (heightRatio > 1) ? heightRatio : ((bigFont.IsExtended) ? heightRatio : 1);
                    }

                    // Normal fonts look up by the byte table and the others by binary search; a
                    // missing glyph falls back to shape 63 of the default font at height 1.
                    int ptr = shx.GetShapeIndex(number, shx.SHXType == SHXKinds.NormSHX);
                    if (ptr < 0)
                    {
                        ptr = defFont.GetShapeIndex((ushort)63, defFont.SHXType == SHXKinds.NormSHX);
                        shx = defFont;
                        height = 1d;
                    }
                    if (ptr >= 0)
                    {
                        shape = shx.shapes[ptr];
                        CADCollection<SHXVertex> polys = shape.shapePoly;
                        // A null polygon means the shape was never parsed; parsing fills the
                        // cached metrics, and the temporary vertices are then cleared, so
                        // GetBulgeSize sees an empty list for shapes parsed in this call.
                        if (polys == null)
                        {
                            double x = 0;
                            double y = 0;
                            polys = new CADCollection<SHXVertex>();
                            if (!shx.ParsePrimShape(shape.shapeNumber, x, y, vertical, false, underline, overline, isShape, polys, ref x, ref y))
                            {
                                Clear(polys);
                                continue;
                            }
                            Clear(polys);
                        }
                        // firstDown and lastDown are the leftmost and rightmost pen-down x values;
                        // GetBulgeSize widens them where arc segments bulge past their end points.
                        double first = shape.firstDown;
                        double last = shape.lastDown;
                        GetBulgeSize(polys, ref first, ref last);


                        // A space at the start or end of the text counts only its advance, with
                        // first at 0 and last at the advance, so a leading or trailing space has
                        // no inked edge.
                        if (number == 32)
                        {
                            if (i == 0 || i == (count - 1))
                            {
                                h = ((shape.xoff * height));
                                first = 0;
                                last = h;
                            }
                            else
                            {
                                last = last * height;

                                // The step is the larger of the advance and the inked right edge;
                                // an advance of 10 with ink reaching 12 at height 1 moves the next
                                // glyph by 12.
                                h = hmax(shape.xoff * height, last);
                                first = first * height;
                            }
                        }
                        else
                        {
                            last = last * height;

                            h = hmax(shape.xoff * height, last);
                            first = first * height;
                        }

                        // The first glyph sets xmin and starts the sums, middle glyphs add their
                        // step, and the last adds its inked edge to width but its full step to
                        // advance; three glyphs of step 10 with last ink at 8 give width 28 and
                        // advance 30.
                        if (i == 0)
                        {
                            xmin = first;
                            xcurrent = h;
                            width = h;
                            advance = xcurrent;
                            xmax = last;
                        }
                        else if (i == (count - 1))
                        {
                            xcurrent += h;
                            width += last;
                            xmax = width;
                            advance = xcurrent;
                        }
                        else
                        {
                            xcurrent += h;
                            width += h;
                        }
                        // Vertical extent comes from the cached bottom and top of each glyph
                        // scaled by its height factor; underline adds a descent of 0.2 times
                        // modes.
                        ymin = hmin(ymin, shape.bottom * height);
                        if (underline)
                        {
                            ymin = hmin(ymin, -UnderlineFactor * defFont.modes * height);
                        }

                        ymax = hmax(ymax, shape.top * height);
                    }
                }

                textWidth = width;
                textHeight = ymax - ymin;
            }
            else
            {
                // Vertical layout takes x extents from firstDown and lastDown; ymin starts at 0
                // and adds each glyph's yoff, so two glyphs with yoff -10 give ymin -20 and a
                // height of 20.
                xmin = 100000;
                xmax = -100000;
                for (int i = 0; i < count; ++i)
                {
                    ushort Number = AscToUni(text[i * 2 + 1], text[i * 2] == '1' || defFont.SHXType == SHXKinds.UnicodeSHX || defFont.IsIndexed);
                    SHXFont shx = null;
                    double height = 1;
                    if (text[i * 2] == '0' || bigFont == null)
                    {
                        shx = defFont;
                        height = 1 / ((heightRatio < 1 && heightRatio != 0) ? heightRatio : 1);
                    }
                    else
                    {
                        shx = bigFont;
                        height = (heightRatio > 1) ? heightRatio : 1;
                    }

                    int Ptr = shx.GetShapeIndex(Number, shx.SHXType == SHXKinds.NormSHX);
                    if (Ptr < 0)
                    {
                        Ptr = defFont.GetShapeIndex((ushort)63, defFont.SHXType == SHXKinds.NormSHX);
                        shx = defFont;
                        height = 1 / ((heightRatio < 1 && heightRatio != 0) ? heightRatio : 1);
                    }
                    if (Ptr >= 0)
                    {
                        shape = shx.shapes[Ptr];
                        // Vertical text keeps its own polygon cache, because code 14 commands
                        // change the outline in vertical mode.
                        CADCollection<SHXVertex> polys = shape.shapePolyVert;
                        if (polys == null)
                        {
                            double x = 0;
                            double y = 0;
                            polys = new CADCollection<SHXVertex>();
                            if (!shx.ParsePrimShape(shape.shapeNumber, x, y, vertical, false, underline, overline, isShape, polys, ref x, ref y))
                            {
                                Clear(polys);
                                continue;
                            }
                            Clear(polys);

                        }
                        xmin = hmin(xmin, shape.firstDown * height);
                        xmax = hmax(xmax, shape.lastDown * height);
                        ymin = hmin(ymin, (ymin + shape.yoff * height));
                    }
                }
                textWidth = xmax - xmin;
                textHeight = ymax - ymin;
            }

            // Cap height and descender do not come from the glyphs: SetMaxCapHeight takes them
            // from font header values, chosen by whether any big-font code was present.
            SetMaxCapHeight(defFont, bigFont, useBigFont, ref capHeight, ref descender);
        }

        /// <summary>
        /// For each vertex with a bulge, rebuilds the arc from the previous vertex, finds its
        /// midpoint, and widens [first, last] by that midpoint's x. For a bulge of 1 from (0,0) to
        /// (2,0), the center is (1,0), the radius is 1, and the midpoint x is 1, so the range stays
        /// [0,2].
        /// </summary>
        private static void GetBulgeSize(CADCollection<SHXVertex> polys, ref double first, ref double last)
        {
            for (int i = 0; i < polys.Count; ++i)
            {
                // A bulge describes the arc that ends at its vertex, so index 0 has no preceding
                // point and is skipped.
                if (polys[i].bulge != 0 && i >= 1)
                {
                    SHXVertex v1, v2;
                    double bulge = polys[i].bulge;
                    v1 = polys[i - 1];
                    v2 = polys[i];

                    double x = (v1.x + v2.x) / 2;
                    double y = (v1.y + v2.y) / 2;

                    double dx = v1.x - x;
                    double dy = v1.y - y;

                    double c0 = x - bulge * dy;
                    double c1 = y + bulge * dx;

                    // The center lies off the chord midpoint along its perpendicular, at (1 -
                    // bulge²) / (2 * bulge) times half the chord vector; a bulge of 1 puts it on
                    // the chord.
                    double b = (1 - bulge * bulge) / 2 / bulge;

                    x = x + b * dy;
                    y = y - b * dx;

                    c0 = c0 - x;
                    c1 = c1 - y;

                    // c0 and c1 now point from the center to the arc apex, so their length is the
                    // radius.
                    b = Math.Sqrt(c0 * c0 + c1 * c1);

                    double a1 = GetAngle(x, y, v1.x, v1.y);
                    double a2 = GetAngle(x, y, v2.x, v2.y);

                    // The end angles are unwrapped so that the sweep runs counterclockwise for a
                    // positive bulge and clockwise for a negative one, before the mid angle is
                    // taken.
                    if (bulge > 0.0 && a1 > a2)
                    {
                        a1 -= (Math.PI * 2.0);
                    }

                    if (bulge < 0.0 && a1 < a2)
                    {
                        a2 -= (Math.PI * 2.0);
                    }

                    a2 = (a1 - a2) / 2;

                    x += b * (Math.Cos(a1 - a2));

                    first = Math.Min(first, x);

                    last = Math.Max(last, x);
                }
            }
        }

        /// <summary>
        /// Returns the angle from center to point normalized to [0, 2π); a point straight below the
        /// center gives 3π/2 instead of -π/2.
        /// </summary>
        private static double GetAngle(double centerX, double centerY, double pointX, double pointY)
        {
            double returnValue = Math.Atan2(pointY - centerY, pointX - centerX);

            if (returnValue < 0.0)
            {
                returnValue += Math.PI * 2.0;
            }

            return returnValue;
        }

        /// <summary>
        /// Linear scan of the encoding snapshot; GetCharCode uses it so that only code pages the
        /// platform lists are requested.
        /// </summary>
        private static bool IsValidCodePage(int aCodePage)
        {
            int i;
            int endencodCount = systemEncodings.Length;

            for (i = 0; i < endencodCount; ++i)
            {
                if (systemEncodings[i].CodePage == aCodePage)
                {
                    return true;
                }
            }

            return false;
        }

        private static ushort GetCharCode(char[] chars, int aCodePage)
        {
            // Only one or two characters are encoded; longer input returns 0.
            if (chars.Length > 2)
            {
                return 0;
            }

            Encoding encoding;

            if (IsValidCodePage(aCodePage))
            {
                encoding = Encoding.GetEncoding(aCodePage);
            }
            else
            {
                // Unknown code pages fall back to Encoding.Default.
                encoding = Encoding.Default;
            }

            byte[] bytes = encoding.GetBytes(chars);

            ushort returnValue = 0;
            // A two-byte result is packed high byte first: bytes 0x81 and 0x40 give 0x8140, and a
            // single byte is returned as is.
            if (bytes.Length > 1)
            {
                returnValue = Convert.ToUInt16(bytes[0] * 256 + bytes[1]);
            }
            else
            {
                returnValue = bytes[0];
            }

            return returnValue;
        }

        /// <summary>
        /// Substitutes each secondary-text character with its code-page code wherever the big font
        /// has a shape for that code or for the raw character, and records the decision in
        /// PrimaryMapping. PrimaryMapping must hold at least one entry per character, because it is
        /// indexed before its count is checked.
        /// </summary>
        private static string SetTextString(SHXFont defFont, SHXFont bigFont, string primaryText, int aCodePage, List<SHXSymbolType> PrimaryMapping, bool IsTextShape)
        {
            if (bigFont == null)
            {
                return primaryText;
            }

            // A code page registered for the big font's file name overrides the one passed in.
            aCodePage = SetMapping(aCodePage, bigFont.fontName);

            StringBuilder returnValue = new StringBuilder();
            bool defMapping = true;
            for (int i = 0; i < primaryText.Length; i++)
            {
                ushort charExists = GetCharCode(new char[] { primaryText[i] }, aCodePage);
                // A character counts as covered if the big font has either its encoded code or its
                // raw value.
                bool inDef = bigFont.HasShape(charExists) || bigFont.HasShape(primaryText[i]);
                // Entries marked Encoded and characters in SymbolChars are never replaced; a
                // covered character becomes its encoded code and is marked Normal.
                if (PrimaryMapping[i] != SHXSymbolType.Encoded && !SymbolChars.Contains(primaryText[i].ToString()) && inDef && PrimaryMapping.Count > 0)
                {
                    returnValue.Append((char)charExists);
                    PrimaryMapping[i] = SHXSymbolType.Normal;
                    // defMapping stays true only while every substituted code is 32.
                    defMapping = defMapping && (charExists == 32);
                }
                else
                {
                    returnValue.Append(primaryText[i]);
                    // Characters that are kept are marked Undefined if they were Normal or the big
                    // font lacks them, so LayoutText sends them to the default font.
                    if (PrimaryMapping[i] == SHXSymbolType.Normal || !inDef) PrimaryMapping[i] = SHXSymbolType.Undefined;
                }
            }

            // For text shapes where every substitution was a space, all Normal marks revert to
            // Undefined and the whole string is drawn by the default font.
            if (IsTextShape & defMapping)
            {
                for (int i = 0; i < primaryText.Length; ++i)
                {
                    if (PrimaryMapping[i] == SHXSymbolType.Normal)
                        PrimaryMapping[i] = SHXSymbolType.Undefined;
                }
            }

            return returnValue.ToString();
        }

        private static int SetMapping(int aCodePage, string FontName)
        {
            // The lookup key is the lowercased file name without directory, so the same font in
            // different folders maps to the same code page.
            string name = Path.GetFileName(FontName).ToLower();
            if (CADConst.BigFontCodePages.ContainsKey(name))
            {
                return CADConst.BigFontCodePages[name];
            }

            return aCodePage;
        }

        /// <summary>
        /// Draws text for a TextStyle into points and reports its box: xmin 0, ymin the negated
        /// descender, ymax the cap height, xmax the final pen x. A font slot that is null is
        /// created and registered, and one that is not loaded is reloaded from the style path; any
        /// failure returns with the outputs unchanged.
        /// </summary>
        internal static void MeasureStyledText(SHXFontList shxList, TextStyle textStyle, string primaryText, string secondaryText, bool text3d, bool doMirrorText,
            CADCollection<SHXVertex> points, System.Drawing.FontStyle fontStyle, bool isShape,
            ref double height, ref double descender, ref double xmin, ref double ymin, ref double xmax, ref double ymax,
            int aCodePage, List<SHXSymbolType> PrimaryMapping)
        {
            SHXFont font, bigFont;
            double xTemp = 0, yTemp = 0;

            bool unicode = false;

            // A font index past the end of Fonts returns at once, before anything is loaded or
            // measured.
            if (textStyle.fontIndex >= shxList.Fonts.Count)
            {
                return;
            }

            font = shxList.Fonts[textStyle.fontIndex] as SHXFont;
            if (font == null)
            {
                // New fonts are appended to Fonts and FontNames together, keeping the two lists
                // parallel for FindFont, which maps a name index to a font index.
                font = new SHXFont(textStyle.fontPath);
                shxList.Fonts.Add(font);

                shxList.FontNames.Add(textStyle.fontPath);

                if (!font.Load())
                {
                    return;
                }
            }
            else if (!font.Loaded)
            {
                font.fontName = textStyle.fontPath;
                if (!font.Load())
                {
                    return;
                }
            }

            if (textStyle.bigFontIndex < 0)
            {
                bigFont = null;
            }
            else
            {
                if (textStyle.bigFontIndex >= shxList.Fonts.Count)
                {
                    return;
                }

                bigFont = shxList.Fonts[textStyle.bigFontIndex] as SHXFont;
                if (bigFont == null)
                {
                    bigFont = new SHXFont(textStyle.bigFontPath);
                    shxList.Fonts.Add(bigFont);

                    shxList.FontNames.Add(textStyle.bigFontPath);

                    if (!bigFont.Load())
                    {
                        return;
                    }
                }
                else if (!bigFont.Loaded)
                {
                    bigFont.fontName = textStyle.bigFontPath;
                    if (!bigFont.Load())
                    {
                        return;
                    }
                }
            }

            // The secondary text is remapped for the big font before layout; PrimaryMapping is
            // updated in place, and LayoutText reads it.
            string secondaryString = SetTextString(font, bigFont, secondaryText, aCodePage, PrimaryMapping, false);

            LayoutText(font, bigFont, primaryText, secondaryString, textStyle.vertical,
                textStyle.backwards || textStyle.upSideDown,
                fontStyle, isShape, ref xTemp, ref yTemp, points, ref unicode, PrimaryMapping);

            // unicode comes back from LayoutText as true when any big-font glyph was drawn, which
            // decides whose header values set the height.
            SetMaxCapHeight(font, bigFont, unicode, ref height, ref descender);

            xmin = 0;
            ymin = -descender;
            ymax = height;
            xmax = xTemp;
        }

        /// <summary>
        /// Without big-font glyphs, the default font's modes and fontType are used; with them, the
        /// larger modes and the smaller fontType; modes 8 and 12 with fontType 2 and 0 give 12 and
        /// 0.
        /// </summary>
        private static void SetMaxCapHeight(SHXFont font, SHXFont bigFont, bool unicode, ref double maxCapHeight, ref double aDescender)
        {
            if (!unicode || bigFont == null)
            {
                maxCapHeight = font.modes;
                aDescender = font.fontType;
                return;
            }

            maxCapHeight = Math.Max(bigFont.modes, font.modes);
            aDescender = Math.Min(bigFont.fontType, font.fontType);
        }

        /// <summary>
        /// Ratio of descender to cap height from the header, for example 2 / 8 = 0.25; 0 if the
        /// font cannot be found or loaded. FindOrLoadFont loads a fresh instance each call.
        /// </summary>
        internal static double GetFontRatio(SHXFontList shxList, string aName)
        {
            SHXFont shx = FindOrLoadFont(shxList, aName);
            if (shx == null)
            {
                return 0;
            }

            return (((double)shx.fontType) / shx.modes);
        }

        public bool Load()
        {
            // Loading happens once; later calls return true without touching the file.
            if (IsLoaded)
            {
                return true;
            }

            if (!System.IO.File.Exists(fontName))
                return false;

            bool retval = false;
            string tmp = "";
            int tempHeaderLength;
            bool tmp10, tmp11;

            using (FileStream fs = File.OpenRead(fontName))
            using (BinaryReader reader = new BinaryReader(fs))
            {
                try
                {
                    reader.BaseStream.Position = 0;
                    // A file shorter than the header makes Substring throw; the catch turns that
                    // into a false result, and IsLoaded stays false.
                    byte[] tmp1 = reader.ReadBytes(HeaderLength);
                    for (int i = 0; i < tmp1.Length; ++i)
                    {
                        // Each byte becomes one char of the same value, so the header compares
                        // byte for byte against the constant strings.
                        tmp += ((char)tmp1[i]).ToString();
                    }

                    tempHeaderLength = ShapeHeader11.Length;
                    tmp11 = (tmp.Substring(0, tempHeaderLength) == ShapeHeader11.Substring(0, tempHeaderLength));
                    tmp10 = (tmp.Substring(0, tempHeaderLength) == ShapeHeader10.Substring(0, tempHeaderLength));

                    if (tmp11 || tmp10)
                    {
                        SHXType = SHXKinds.NormSHX;
                    }
                    else if (tmp.Substring(0, BigFontHeader.Length) == BigFontHeader)
                    {
                        SHXType = SHXKinds.BigSHX;
                    }
                    else if (tmp.Substring(0, UnicodeFontHeader.Length) == UnicodeFontHeader)
                    {
                        SHXType = SHXKinds.UnicodeSHX;
                    }
                    else
                    {
                        return retval;
                    }
                }
                catch
                {
                    return retval;
                }

                // The readers run outside the try, so exceptions from reading the shape table
                // reach the caller.
                switch (SHXType)
                {
                    case SHXKinds.NormSHX:
                        ReadNormal(reader);
                        break;

                    case SHXKinds.BigSHX:
                        ReadBig(reader);
                        // Big fonts also need maxCapHeight, which may require parsing shapes and
                        // so can only run after the table is read.
                        SetbigScaleMultiplier();
                        break;

                    case SHXKinds.UnicodeSHX:
                        ReadUnicode(reader);
                        break;
                }
            }

            // IsLoaded is set only after a reader has finished, so a failed header check leaves
            // the font unloaded and able to retry.
            retval = true;
            IsLoaded = true;

            return retval;
        }

        private void ReadNormal(BinaryReader aReader)
        {
            int i, counter; // loop counters
            long positionInFile = 0;
            // The shape count sits at a fixed offset; after it come numShapes pairs of shape
            // number and body length, and then the bodies back to back.
            aReader.BaseStream.Seek(28, SeekOrigin.Begin);
            numShapes = aReader.ReadUInt16();

            AllocShapes(shapes, true);

            for (i = 0; i < numShapes; ++i)
            {
                shapes[i].shapeNumber = aReader.ReadUInt16();
                shapes[i].defBytes = aReader.ReadUInt16();
                // Only numbers 1 through 255 enter the byte table, and each index is stored
                // through a byte cast.
                if ((shapes[i].shapeNumber > 0) && (shapes[i].shapeNumber < 256))
                {
                    validShapeNumbers[shapes[i].shapeNumber] = (byte)i;
                }
            }

            // Body offsets accumulate from the end of the table: if the table ends at 100 and the
            // lengths are 20 and 30, the bodies start at 100 and 120.
            positionInFile = aReader.BaseStream.Position;
            ShapeRecord shape;
            bool isAnonSHX = true;
            for (i = 0; i < numShapes; ++i)
            {
                shape = shapes[i];
                shape.bytesPos = (uint)positionInFile;
                // Shape 0 is the header: a zero-terminated name followed by bytes for modes,
                // fontType and aboveBaseLine, read from just after the terminator.
                if (shape.shapeNumber == 0)
                {
                    isAnonSHX = false;
                    byte[] tmp2 = aReader.ReadBytes((int)shape.defBytes);
                    for (int k = 0; k < shape.defBytes; ++k)
                    {
                        shape.shapeBytes += ((char)tmp2[k]).ToString();
                    }

                    shape.shapeName = "";
                    for (counter = 0; counter < shape.shapeBytes.Length; ++counter)
                    {
                        if (shape.shapeBytes[counter] == 0)
                            break;

                        shape.shapeName += shape.shapeBytes[counter].ToString();
                    }

                    // counter is the index of the terminator, so the metric bytes are at counter +
                    // 1 through counter + 3.
                    modes = (byte)shape.shapeBytes[counter + 1];
                    fontType = (byte)shape.shapeBytes[counter + 2];
                    aboveBaseLine = (byte)shape.shapeBytes[counter + 3];
                }
                positionInFile += shape.defBytes;
            }
            // Without a header shape the font is indexed: every shape is read again by offset, and
            // its uppercased name becomes the key for FindShapeInAnonSHX.
            if (isAnonSHX)
            {
                IsIndexed = isAnonSHX;
                for (i = 0; i < numShapes; ++i)
                {
                    shape = shapes[i];
                    counter = 0;
                    shape.shapeName = string.Empty;
                    aReader.BaseStream.Seek((long)shape.bytesPos, SeekOrigin.Begin);
                    byte[] tmp2 = aReader.ReadBytes((int)shape.defBytes);
                    for (int k = 0; k < shape.defBytes; ++k)
                    {
                        shape.shapeBytes += ((char)tmp2[k]).ToString();
                    }

                    // A name runs up to the first zero byte but no further than HeaderLength
                    // characters.
                    while (shape.shapeBytes[counter] != Convert.ToChar(0) && counter < HeaderLength)
                    {
                        shape.shapeName += Convert.ToChar(shape.shapeBytes[counter]).ToString();
                        ++counter;
                    }

                    shape.shapeName = shape.shapeName.ToUpper();
                    // The bytes are dropped after the name is taken, and AllocShapeFile reads them
                    // again when the shape is parsed.
                    shape.shapeBytes = null;
                }
            }
        }

        private void ReadBig(BinaryReader aReader)
        {
            IsExtended = false;
            int i, counter;

            long positionInFile = 0;
            // Layout: count and range count at a fixed offset, then numberOfBases pairs of low and
            // high lead codes, then index entries of number, length and absolute body offset.
            aReader.BaseStream.Seek(27, SeekOrigin.Begin);
            numShapes = aReader.ReadUInt16();
            numberOfBases = aReader.ReadUInt16();
            for (i = 1; i <= numberOfBases; ++i)
            {
                baseChars[i, 1] = aReader.ReadUInt16();
                baseChars[i, 2] = aReader.ReadUInt16();
            }

            baseChars[0, 2] = 0xFF;
            ushort numShapes0 = 0;
            // Index entries are read until the stream passes the first entry's body offset; the
            // bodies start there, so that offset marks the end of the index.
            while (true)
            {
                ushort number = aReader.ReadUInt16();
                ushort defBytes = aReader.ReadUInt16();
                uint pos = aReader.ReadUInt32();
                if (numShapes0 == 0)
                {
                    positionInFile = pos;
                }
                uint newpos = (uint)aReader.BaseStream.Position;
                if (newpos > positionInFile)
                {
                    break;
                }
                // After the first entry, entries numbered 0 are skipped and no record is created
                // for them.
                if (numShapes0 > 0)
                {
                    if (number == 0)
                    {
                        continue;
                    }
                }

                ShapeRecord shapeParams = new ShapeRecord();
                shapeParams.shapeName = "";
                shapeParams.shapeBytes = null;
                shapeParams.shapePoly = null;
                shapeParams.shapePolyVert = null;
                shapes.Add(shapeParams);
                shapeParams.defBytes = defBytes;
                shapeParams.bytesPos = pos;
                shapeParams.shapeNumber = number;
                // The header shape is read at once by seeking to its body, and the reader then
                // returns to the index at newpos.
                if (number == 0)
                {
                    aReader.BaseStream.Seek((long)pos, SeekOrigin.Begin);
                    byte[] tmp2 = aReader.ReadBytes((int)shapeParams.defBytes);
                    for (int k = 0; k < shapeParams.defBytes; ++k)
                    {
                        shapeParams.shapeBytes += ((char)tmp2[k]).ToString();
                    }

                    counter = 0;
                    shapeParams.shapeName = "";
                    for (; counter < shapeParams.shapeBytes.Length; ++counter)
                    {
                        if (shapeParams.shapeBytes[counter] == 0)
                            break;

                        shapeParams.shapeName += shapeParams.shapeBytes[counter].ToString();
                    }

                    // defBytes - counter - 1 counts the bytes after the name terminator; exactly
                    // five means the extended header with multiplier, aboveBaseLine and divider at
                    // offsets 1, 3 and 4.
                    if (defBytes - counter - 1 == 5)
                    {
                        IsExtended = true;
                        bigScaleMultiplier = (byte)shapeParams.shapeBytes[counter + 1];
                        aboveBaseLine = (byte)shapeParams.shapeBytes[counter + 3];
                        bigScaleDivider = (byte)shapeParams.shapeBytes[counter + 4];
                    }
                    else
                    {
                        modes = (byte)shapeParams.shapeBytes[counter + 1];
                        fontType = (byte)shapeParams.shapeBytes[counter + 2];
                        aboveBaseLine = (byte)shapeParams.shapeBytes[counter + 3];
                    }
                    aReader.BaseStream.Position = newpos;
                }
                ++numShapes0;
            }
            // numShapes becomes the number of records kept, and sorting by number makes them
            // usable for GetShapeIndex's binary search.
            numShapes = numShapes0;
            shapes.Sort(new ShapeNumberComparer());
        }

        private void ReadUnicode(BinaryReader aReader)
        {
            // The count sits at a fixed offset; the header record that follows is read inline,
            // unlike the rest, whose bodies are only located.
            aReader.BaseStream.Seek(25, SeekOrigin.Begin);
            numShapes = aReader.ReadUInt16();
            AllocShapes(shapes, false);

            ShapeRecord shapeParams = shapes[0];
            shapeParams.shapeNumber = aReader.ReadUInt16();
            shapeParams.defBytes = aReader.ReadUInt16();
            int i, counter;

            byte[] b = aReader.ReadBytes((int)shapeParams.defBytes);
            for (i = 0; i < shapeParams.defBytes; ++i)
            {
                shapeParams.shapeBytes += ((char)b[i]).ToString();
            }
            shapeParams.shapeName = "";
            for (counter = 0; counter < shapeParams.shapeBytes.Length; ++counter)
            {
                if (shapeParams.shapeBytes[counter] == 0)
                    break;

                shapeParams.shapeName += shapeParams.shapeBytes[counter].ToString();
            }

            // Unicode headers carry five metric bytes after the name, the last two being ascDscLen
            // and belowBaseLine.
            modes = (byte)shapeParams.shapeBytes[counter + 1];
            fontType = (byte)shapeParams.shapeBytes[counter + 2];
            aboveBaseLine = (byte)shapeParams.shapeBytes[counter + 3];
            ascDscLen = (byte)shapeParams.shapeBytes[counter + 4];
            belowBaseLine = (byte)shapeParams.shapeBytes[counter + 5];

            // Each later record stores its body position and jumps over the body, so only the
            // index is read now and AllocShapeFileUnicode fetches bytes on demand.
            for (i = 1; i < numShapes; ++i)
            {
                shapeParams = shapes[i];
                shapeParams.shapeNumber = aReader.ReadUInt16();
                shapeParams.defBytes = aReader.ReadUInt16();
                shapeParams.bytesPos = (uint)aReader.BaseStream.Position;
                aReader.BaseStream.Position = (long)(shapeParams.bytesPos + shapeParams.defBytes);
            }

            shapes.Sort(new ShapeNumberComparer());
        }

        private void AllocShapes(CADCollection<ShapeRecord> aShapes, bool aAllocValidNumbers)
        {
            ShapeRecord shape;

            // Every table entry starts at 255, which GetShapeIndex reads as absent.
            if (aAllocValidNumbers)
            {
                /* now we need to allocate, 256 byte dictionary, where we place index of shape in shape list.
				 * This saves us from bsearch routine */

                for (int counter = 0; counter < 256; ++counter)
                {
                    validShapeNumbers[counter] = 255; // default is disabled
                }
            }

            // Blank records are appended, numShapes of them, for the caller to fill in file order.
            for (int i = 0; i < numShapes; ++i)
            {
                shape = new ShapeRecord();
                shape.shapeName = "";
                shape.shapeBytes = null;
                shape.shapePoly = null;
                shape.shapePolyVert = null;
                aShapes.Add(shape);
            }
        }

        private void SetbigScaleMultiplier()
        {
            // An extended font takes its cap height from the multiplier byte, others from modes;
            // only a zero result goes on to derive it from a shape.
            maxCapHeight = IsExtended ? bigScaleMultiplier : modes;
            if (maxCapHeight != 0)
            {
                return;
            }

            ushort ShapeIndex = 1;

            AllocShapeFileBig(ShapeIndex);

            ShapeRecord Shape = (ShapeRecord)shapes[ShapeIndex].Clone();

            // Scans the bytes of shape index 1 one by one; the first MultiplyScaleCode operand b
            // that is not preceded by VerticalOnlyCode sets maxCapHeight to b * b / 10 in integer
            // math, so b = 20 gives 40.
            int BytesCounter = Shape.start;
            bool First = true;
            while (BytesCounter < Shape.defBytes)
            {
                byte b = GetPrimType(ref BytesCounter, Shape);
                if (b == MultiplyScaleCode)
                {
                    b = GetPrimType(ref BytesCounter, Shape);
                    if (First)
                    {
                        maxCapHeight = b * b / 10;
                    }
                }
                First = (b != VerticalOnlyCode);
            }

            // Afterwards shapes 1 and 2 are parsed in sequence, and the scaleoff left by shape 1
            // becomes the starting scale for shape 2, which fills their horizontal polygon caches.
            PrepareToParse();
            double aScaleTemp = 1;

            ushort temp = ShapeIndex;
            ShapeIndex = (ushort)(temp + 1);

            EncodeScale(EncodeScale(aScaleTemp, temp), ShapeIndex);
        }

        private void PrepareToParse()
        {
            // Resets the parse state: four empty stack levels, one identity scale, and the current
            // scale at identity.
            stack = new double[4, 3];
            stackPtr = 0;
            scales = new List<DPoint>();
            scales.Add(DPoint.One);
            scale = DPoint.One;
        }

        /// <summary>
        /// Loads the shape's bytes, multiplies its scaleoff by aScale, parses it into a new
        /// horizontal polygon cache, and returns the scaleoff that the scale codes leave behind.
        /// </summary>
        private double EncodeScale(double aScale, ushort aShapeIndex)
        {
            AllocShapeFileBig(aShapeIndex);
            ShapeRecord item = shapes[aShapeIndex];
            item.scaleoff *= aScale;
            item.shapePoly = new CADCollection<SHXVertex>();
            ParseShapeBytes(aShapeIndex, ref item.xoff, ref item.yoff, ref item.scaleoff, false, false, item.shapePoly);
            return item.scaleoff;
        }

        /// <summary>
        /// Convenience overload with a scale of 1, used for glyphs drawn at the font's own size.
        /// </summary>
        private bool ParsePrimShape(ushort anIndex, double startx, double starty, bool isVer, bool backwards, bool underline, bool overline, bool midLine, CADCollection<SHXVertex> points, ref double endx, ref double endy)
        {
            return ParsePrimShape(anIndex, startx, starty, 1, isVer, backwards, underline, overline, midLine, points, ref endx, ref endy);
        }

        /// <summary>
        /// Draws one glyph at (startx, starty) with fresh parse state, then appends the decoration
        /// lines as pairs of a pen-up and a pen-down vertex. Underline y is starty minus 0.2 times
        /// modes, overline y is starty plus 1.2 times modes, and midLine y is starty plus 0.5 times
        /// modes; endx and endy return the pen position after the glyph.
        /// </summary>
        private bool ParsePrimShape(ushort anIndex, double startx, double starty, double sscale, bool isVer, bool backwards, bool underline, bool overline, bool midLine, CADCollection<SHXVertex> points, ref double endx, ref double endy)
        {
            double cscale = 1, xx = startx, yy = starty; // cscale = current scale of shape
            SHXVertex point;
            point = default(SHXVertex);
            PrepareToParse();
            addXoff = 0;
            addYoff = 0;

            bool prim = ParsePrimShape(anIndex, ref xx, ref yy, ref cscale, sscale, isVer, backwards, points, false);
            if (!prim)
            {
                return false;
            }

            endx = xx;
            endy = yy;
            if (underline)
            {
                point.penDown = false;
                point.x = startx - (endx - startx) * MarginFactor;
                point.y = starty - modes * UnderlineFactor;
                point.bulge = 0;
                points.Add(point);

                point.penDown = true;
                point.x = endx - (endx - startx) * MarginFactor;
                point.y = starty - modes * UnderlineFactor;
                point.bulge = 0;
                points.Add(point);
            }

            if (overline)
            {
                point.penDown = false;
                point.x = startx - (endx - startx) * MarginFactor;
                point.y = starty + (modes * (1 + UnderlineFactor));
                point.bulge = 0;
                points.Add(point);

                point.penDown = true;
                point.x = endx - (endx - startx) * MarginFactor;
                point.y = starty + (modes * (1 + UnderlineFactor));
                point.bulge = 0;
                points.Add(point);
            }

            if (midLine)
            {
                point.penDown = false;
                point.x = startx - (endx - startx) * MarginFactor;
                point.y = starty + modes * .5;
                point.bulge = 0;
                points.Add(point);

                point.penDown = true;
                point.x = endx - (endx - startx) * MarginFactor;
                point.y = starty + modes * .5;
                point.bulge = 0;
                points.Add(point);
            }
            return prim;
        }

        /// <summary>
        /// Looks up the shape, reuses or rebuilds its polygon for the requested direction, and
        /// appends it to points translated to (x, y). It then moves x and y to the glyph's end and
        /// compounds scale. A rebuilt polygon is cached on the record together with its ink
        /// metrics.
        /// </summary>
        private bool ParsePrimShape(ushort anIndex, ref double x, ref double y, ref double scale, double space, bool isVer, bool backwards, CADCollection<SHXVertex> points, bool usePrimaryPosition)
        {
            int PointerInFile;
            ShapeRecord shape;
            CADCollection<SHXVertex> shapePoly;
            double oWidth, oHeight;
            bool retVal;
            SHXVertex tempPoint;
            tempPoint = default(SHXVertex);
            SHXVertex temp;
            temp = default(SHXVertex);

            PointerInFile = GetShapeIndex(anIndex, SHXType == SHXKinds.NormSHX);
            retVal = PointerInFile >= 0;
            if (!retVal)
            {
                return retVal;
            }

            // An index past the end returns true without adding any points.
            if (PointerInFile >= shapes.Count)
            {
                return retVal;
            }

            shape = shapes[PointerInFile];
            // From here anIndex is a list index, because the AllocShapeFile* methods and
            // ParseShapeBytes address shapes by position, not by number.
            anIndex = (ushort)PointerInFile;
            if (isVer)
            {
                shapePoly = shape.shapePolyVert;
            }
            else
            {
                shapePoly = shape.shapePoly;
            }

            // A re-parse happens when there is no cache yet or when an extended subshape scale is
            // active, since such scales are part of the baked vertices.
            if (shapePoly == null || scales.Count > 1)
            {
                shapePoly = new CADCollection<SHXVertex>();

                switch (SHXType)
                {
                    case SHXKinds.NormSHX:
                        AllocShapeFile(anIndex);
                        break;

                    case SHXKinds.UnicodeSHX:
                        AllocShapeFileUnicode(anIndex);
                        break;

                    case SHXKinds.BigSHX:
                        AllocShapeFileBig(anIndex);
                        break;
                }
                shape.xoff = 0;
                shape.yoff = 0;

                // Indexed fonts parse with absolute offsets, so the caller's origin and scale are
                // folded in during parsing and removed again afterwards.
                if (IsIndexed)
                {
                    addXoff += x;
                    addYoff += y;
                    shape.scaleoff *= scale;
                }


                retVal = ParseShapeBytes(anIndex, ref shape.xoff, ref shape.yoff, ref shape.scaleoff, isVer, false, shapePoly);

                // Big-font glyphs in horizontal text do not move the baseline, so their vertical
                // advance is dropped.
                if (SHXType == SHXKinds.BigSHX && !isVer) shape.yoff = 0;

                if (IsIndexed)
                {
                    shape.scaleoff /= scale;
                    addXoff -= x;
                    addYoff -= y;
                }

                if (!retVal)
                {
                    Clear(shapePoly);
                }
                else
                {
                    if (isVer)
                        shape.shapePolyVert = shapePoly;
                    else
                        shape.shapePoly = shapePoly;
                }
                if (retVal && shapePoly.Count > 0)
                {
                    oWidth = -100000;
                    oHeight = 100000;
                    double bottom = -100000, top = 100000;
                    temp = shapePoly[0];
                    bool allTrue = true;
                    // Only segments that end with the pen down count, together with their start
                    // vertex; the variables track minimum and maximum x as firstDown and lastDown
                    // and maximum and minimum y as top and bottom.
                    for (PointerInFile = 1; PointerInFile < shapePoly.Count; ++PointerInFile)
                    {
                        tempPoint = shapePoly[PointerInFile];
                        if (tempPoint.penDown)
                        {
                            allTrue = false;
                            bottom = hmax(bottom, temp.x);
                            top = hmin(top, temp.x);
                            oWidth = hmax(oWidth, temp.y);
                            oHeight = hmin(oHeight, temp.y);
                            bottom = hmax(bottom, tempPoint.x);
                            top = hmin(top, tempPoint.x);
                            oWidth = hmax(oWidth, tempPoint.y);
                            oHeight = hmin(oHeight, tempPoint.y);
                        }

                        temp = tempPoint;
                    }
                    // A shape with no pen-down segment, such as a space, gets all four metrics set
                    // to zero.
                    if (allTrue)
                    {
                        shape.firstDown = 0;
                        shape.lastDown = 0;
                        shape.top = 0;
                        shape.bottom = 0;
                    }
                    else
                    {
                        shape.firstDown = top;
                        shape.lastDown = bottom;
                        shape.top = oWidth;
                        shape.bottom = oHeight;
                    }
                }

                // Raw bytes are released after parsing, and the cached polygon now stands for the
                // shape.
                if (!(shape.shapeBytes == null))
                {
                    shape.shapeBytes = null;
                }
            }
            // An empty polygon returns false so that callers draw their fallback; otherwise the
            // vertices are scaled by scale times space, or by 1 in indexed fonts, and offset by
            // the current origin.
            if (shapePoly.Count > 0)
            {
                double multX = 0, multY = 0;

                multX = IsIndexed ? 1 : scale * space;
                multY = IsIndexed ? 1 : scale * space;
                for (PointerInFile = 0; PointerInFile < shapePoly.Count; ++PointerInFile)
                {
                    temp.penDown = shapePoly[PointerInFile].penDown;
                    temp.bulge = shapePoly[PointerInFile].bulge;
                    temp.x = x + shapePoly[PointerInFile].x * multX;
                    temp.y = y + shapePoly[PointerInFile].y * multY;
                    points.Add(temp);
                }
                // A big-font subshape drawn at an explicit origin returns the shape's own end
                // offsets as the new position instead of adding them to the origin.
                if ((SHXType == SHXKinds.BigSHX) && usePrimaryPosition)
                {
                    x = shape.xoff;
                    y = shape.yoff;
                }
                else
                {
                    x = x + shape.xoff * multX;
                    y = y + shape.yoff * multY;
                }

                // Non-indexed fonts carry the shape's final scale into the caller, so scale codes
                // inside a subshape affect what follows.
                if (!IsIndexed)
                {
                    scale = scale * shape.scaleoff;
                }
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Advances the pen by (dx, dy) scaled by the shape scale and the current per-axis scale,
        /// then records the new point; a call with (0, 0) just records the start.
        /// </summary>
        private void AddVector(double dx, double dy, double vectorScale, CADCollection<SHXVertex> points, ref double x, ref double y, bool penDown)
        {
            x = x + dx * vectorScale * scale.X;
            y = y + dy * vectorScale * scale.Y;
            SHXVertex point;
            point = default(SHXVertex);
            point.penDown = penDown;
            point.x = x;
            point.y = y;
            point.bulge = 0;
            points.Add(point);
        }

        /// <summary>
        /// Returns the byte at counter and advances it; shapeBytes holds raw byte values as chars,
        /// one per file byte.
        /// </summary>
        private byte GetPrimType(ref int counter, ShapeRecord shape)
        {
            counter = counter + 1;
            return (byte)shape.shapeBytes[counter - 1];
        }

        /// <summary>
        /// Records a jump to (x, y) that draws nothing, used after a position pop.
        /// </summary>
        private void AddPenUpPoint(CADCollection<SHXVertex> points, double x, double y)
        {
            SHXVertex point;
            point = default(SHXVertex);
            point.penDown = false;
            point.x = x;
            point.y = y;
            point.bulge = 0;
            points.Add(point);
        }

        /// <summary>
        /// Records an arc end point; the bulge describes the arc from the previous vertex to this
        /// one.
        /// </summary>
        private void AddBulgePoint(double x, double y, double bulge, CADCollection<SHXVertex> points, bool penDown)
        {
            SHXVertex point;
            point = default(SHXVertex);
            point.penDown = penDown;
            point.x = x;
            point.y = y;
            point.bulge = bulge;
            points.Add(point);
        }

        /// <summary>
        /// Interprets the shape's byte program from just after its name until EndOfShape, appending
        /// vertices and returning the final pen position in x and y and the final scale in
        /// shapeScale. It works on a clone of the record and resets the original's ink metrics
        /// before ParsePrimShape recomputes them.
        /// </summary>
        private bool ParseShapeBytes(ushort anIndex, ref double x, ref double y, ref double shapeScale, bool isVer, bool backwards, CADCollection<SHXVertex> points)
        {
            double px, py;
            bool penDown = false;
            ShapeRecord shape;
            bool result = false;
            // An index past the end returns false with no vertices.
            if (anIndex > shapes.Count - 1)
            {
                return result;
            }

            ShapeRecord source = shapes[anIndex];
            shape = (ShapeRecord)source.Clone();
            source.top = -100000;
            source.bottom = 100000;
            source.lastDown = 0;
            px = x;
            py = y;
            // The start point is recorded with the pen up, and drawing then defaults to pen down.
            AddVector(0, 0, shapeScale, points, ref px, ref py, penDown);
            bool skip = false;
            bool clockwise;
            int counter = shape.start;
            penDown = true;
            while (counter < shape.defBytes)
            {
                int octants, startOctant, span, endOctant, startOffset, endOffset;
                byte code = GetPrimType(ref counter, shape);
                ushort subShape;
                sbyte dx, dy;
                double radius, centerX, centerY, bulge, oldX, oldY, startAngle, spanAngle, startDelta, endDelta, angle1, angle2, temp;
                // Codes below 16 are commands; a command after code 14 in horizontal text still
                // consumes its operands but has no effect.
                if (code < 16)
                {
                    switch (code)
                    {
                        case EndOfShape:
                            result = true;
                            x = px;
                            y = py;
                            return result;

                        case PenDownCode:
                            if (!skip)
                            {
                                penDown = true;
                            }
                            break;

                        case PenUpCode:
                            if (!skip)
                            {
                                penDown = false;
                            }
                            break;

                        case DivideScaleCode:
                            code = GetPrimType(ref counter, shape);
                            // A divisor of zero is ignored and the scale stays as it is.
                            if (!skip && code != 0)
                            {
                                shapeScale = shapeScale / code;
                            }
                            break;

                        case MultiplyScaleCode:
                            code = GetPrimType(ref counter, shape);
                            if (!skip)
                            {
                                shapeScale = shapeScale * code;
                            }
                            break;

                        case PushPositionCode:
                            if (!skip)
                            {
                                // The pushed position includes addXoff and addYoff, so a pop
                                // inside a nested indexed shape returns to an absolute point; only
                                // four levels exist.
                                stack[stackPtr, 1] = px + addXoff;
                                stack[stackPtr, 2] = py + addYoff;
                                stackPtr++;
                            }
                            break;

                        case PopPositionCode:
                            // A pop with an empty stack is ignored; otherwise a pen-up vertex
                            // marks the restored position.
                            if (!skip && stackPtr > 0)
                            {
                                stackPtr--;
                                px = stack[stackPtr, 1];
                                py = stack[stackPtr, 2];
                                AddPenUpPoint(points, px, py);
                            }
                            break;

                        case SubShapeCode:
                            code = GetPrimType(ref counter, shape);
                            // Unicode fonts use a two-byte subshape number, high byte first: bytes
                            // 0x01 and 0x23 give 0x0123.
                            if (SHXType == SHXKinds.UnicodeSHX)
                            {
                                subShape = (ushort)(256 * code);
                                code = GetPrimType(ref counter, shape);
                                subShape += code;
                            }
                            else
                            {
                                subShape = code;
                            }
                            if (!skip)
                            {
                                // In big fonts the pen is lifted before a subshape is drawn.
                                if (SHXType == SHXKinds.BigSHX)
                                {
                                    penDown = false;
                                }
                                // In extended big fonts, subshape 0 is followed by a 16-bit
                                // number, x and y origin bytes times the current scale, and width
                                // and height bytes divided by bigScaleDivider and
                                // bigScaleMultiplier. A width of 8 over a divider of 16 gives an x
                                // scale of 0.5, which is pushed for the nested parse and popped
                                // after it.
                                if (IsExtended && subShape == 0)
                                {
                                    subShape = (ushort)((GetPrimType(ref counter, shape) << 8) + GetPrimType(ref counter, shape));
                                    double subX = GetPrimType(ref counter, shape) * shapeScale;
                                    double subY = GetPrimType(ref counter, shape) * shapeScale;
                                    scale = new DPoint((double)GetPrimType(ref counter, shape) / bigScaleDivider, (double)GetPrimType(ref counter, shape) / bigScaleMultiplier, 1);
                                    scales.Add(scale);
                                    result = ParsePrimShape(subShape, ref subX, ref subY, ref shapeScale, 1, isVer, backwards, points, true);
                                    scales.RemoveAt(scales.Count - 1);
                                    scale = scales[scales.Count - 1];
                                }
                                else
                                {
                                    // A plain subshape shares px, py and shapeScale by reference,
                                    // so the pen and the scale carry on from where the subshape
                                    // ends.
                                    result = ParsePrimShape(subShape, ref px, ref py, ref shapeScale, 1, isVer, backwards, points, true);
                                }
                                // A subshape that cannot be drawn aborts the whole shape with
                                // false.
                                if (!result)
                                {
                                    return result;
                                }
                            }
                            break;

                        case DisplacementCode:
                            // Operands are signed bytes, so 0xFE means -2.
                            dx = (sbyte)GetPrimType(ref counter, shape);
                            code = GetPrimType(ref counter, shape);
                            dy = (sbyte)code;
                            if (!skip)
                            {
                                AddVector(dx, dy, shapeScale, points, ref px, ref py, penDown);
                            }
                            break;

                        case DisplacementListCode:
                            dx = (sbyte)GetPrimType(ref counter, shape);
                            code = GetPrimType(ref counter, shape);
                            dy = (sbyte)code;
                            // The list ends at a (0, 0) pair; operands are consumed even while
                            // skipping.
                            while (dx != 0 || dy != 0)
                            {
                                if (!skip)
                                {
                                    AddVector(dx, dy, shapeScale, points, ref px, ref py, penDown);
                                }
                                dx = (sbyte)GetPrimType(ref counter, shape);
                                code = GetPrimType(ref counter, shape);
                                dy = (sbyte)code;
                            }
                            break;

                        case OctantArcCode:
                            // Operands: a radius byte, then a byte with bit 7 for clockwise, the
                            // start octant in the high nibble, and the span in octants in the low
                            // nibble.
                            radius = GetPrimType(ref counter, shape) * shapeScale;
                            code = GetPrimType(ref counter, shape);
                            if (!skip)
                            {
                                clockwise = Convert.ToBoolean(code & 128);
                                if (clockwise)
                                {
                                    octants = code - 128;
                                }
                                else
                                {
                                    octants = code;
                                }
                                octants = Math.Abs(octants);
                                startOctant = octants / 16;
                                span = octants % 16;
                                if (clockwise)
                                {
                                    endOctant = startOctant - span;
                                }
                                else
                                {
                                    endOctant = startOctant + span;
                                }
                                // The center lies one radius back from the current point along the
                                // start octant's direction.
                                centerX = px - radius * Math.Cos(startOctant * Math.PI / 4);
                                centerY = py - radius * Math.Sin(startOctant * Math.PI / 4);
                                if (span != 0)
                                {
                                    if (clockwise)
                                    {
                                        // The bulge is the tangent of a quarter of the included
                                        // angle: a counterclockwise span of 2 octants (90°) gives
                                        // tan(π/8) ≈ 0.414.
                                        bulge = -Math.Tan(span * Math.PI / 16);
                                    }
                                    else
                                    {
                                        bulge = Math.Tan(span * Math.PI / 16);
                                    }
                                    px = centerX + radius * Math.Cos(endOctant * Math.PI / 4);
                                    py = centerY + radius * Math.Sin(endOctant * Math.PI / 4);
                                    AddBulgePoint(px, py, bulge, points, penDown);
                                }
                                else
                                {
                                    // A span of 0 is a full circle, drawn as two half-circle
                                    // bulges to the opposite point and back to the start.
                                    if (clockwise)
                                    {
                                        bulge = 1;
                                        endOctant = startOctant - 4;
                                    }
                                    else
                                    {
                                        bulge = -1;
                                        endOctant = startOctant + 4;
                                    }
                                    oldX = px;
                                    oldY = py;
                                    px = centerX + radius * Math.Cos(endOctant * Math.PI / 4);
                                    py = centerY + radius * Math.Sin(endOctant * Math.PI / 4);
                                    AddBulgePoint(px, py, bulge, points, penDown);
                                    px = oldX;
                                    py = oldY;
                                    AddBulgePoint(px, py, bulge, points, penDown);
                                }
                            }
                            break;

                        case FractionalArcCode:
                            // Operands: start offset, end offset, a 16-bit radius read high byte
                            // first, then an octant byte laid out as for code 10.
                            startOffset = GetPrimType(ref counter, shape);
                            endOffset = GetPrimType(ref counter, shape);
                            radius = (GetPrimType(ref counter, shape) * 256 + GetPrimType(ref counter, shape)) * shapeScale;
                            code = GetPrimType(ref counter, shape);
                            if (!skip)
                            {
                                clockwise = Convert.ToBoolean(code & 128);
                                if (clockwise)
                                {
                                    octants = code - 128;
                                }
                                else
                                {
                                    octants = code;
                                }
                                startOctant = octants / 16;
                                span = octants % 16;
                                startAngle = 45 * startOctant;
                                if (span == 0)
                                {
                                    span = 8;
                                }
                                spanAngle = 45d * (span - 1);
                                // Offsets are in 1/256 of an octant and are rounded up to whole
                                // degrees: 128 gives 22.5, which becomes 23; an end offset of 0
                                // means a full 45°.
                                temp = startOffset * 45d / 256d;
                                startDelta = Math.Ceiling(temp);
                                temp = endOffset * 45d / 256d;
                                endDelta = Math.Ceiling(temp);
                                if (endDelta < 0.9)
                                {
                                    endDelta = 45d;
                                }
                                if (clockwise)
                                {
                                    angle1 = startAngle - startDelta;
                                }
                                else
                                {
                                    angle1 = startAngle + startDelta;
                                }
                                angle1 = angle1 * Math.PI / 180d;
                                // The end angle is the start octant plus span - 1 whole octants
                                // plus the end delta; a counterclockwise start octant 0, span 1,
                                // with both offsets 0 runs from 0° to 45°.
                                temp = spanAngle + endDelta;
                                if (clockwise)
                                {
                                    angle2 = startAngle - temp;
                                }
                                else
                                {
                                    angle2 = startAngle + temp;
                                }
                                angle2 = angle2 * Math.PI / 180d;
                                temp = angle2 - angle1;
                                // The pen moves by the chord between the two angles, and the bulge
                                // is the tangent of a quarter of the swept angle, about 0.199 in
                                // the 45° case.
                                px += radius * (Math.Cos(angle2) - Math.Cos(angle1));
                                py += radius * (Math.Sin(angle2) - Math.Sin(angle1));
                                bulge = Math.Tan(0.25 * temp);
                                AddBulgePoint(px, py, bulge, points, penDown);
                            }
                            break;

                        case BulgeArcCode:
                            dx = (sbyte)GetPrimType(ref counter, shape);
                            dy = (sbyte)GetPrimType(ref counter, shape);
                            code = GetPrimType(ref counter, shape);
                            // The bulge byte is signed and divided by 127, so 127 is a half circle
                            // with bulge 1 and -64 is about -0.504.
                            bulge = (sbyte)code / 127d;
                            if (!skip)
                            {
                                px += dx * shapeScale;
                                py += dy * shapeScale;
                                AddBulgePoint(px, py, bulge, points, penDown);
                            }
                            break;

                        case BulgeArcListCode:
                            // The list ends at a (0, 0) pair, and no bulge byte follows that pair.
                            do
                            {
                                dx = (sbyte)GetPrimType(ref counter, shape);
                                code = GetPrimType(ref counter, shape);
                                dy = (sbyte)code;
                                if (dx == 0 && dy == 0)
                                {
                                    break;
                                }
                                code = GetPrimType(ref counter, shape);
                                bulge = (sbyte)code / 127d;
                                // The pen position advances even while skipping; only the vertex
                                // is suppressed.
                                px += dx * shapeScale;
                                py += dy * shapeScale;
                                if (!skip)
                                {
                                    AddBulgePoint(px, py, bulge, points, penDown);
                                }
                            } while (true);
                            break;

                        case VerticalOnlyCode:
                            // Code 14 skips the next command in horizontal text; the reset below
                            // does not apply to it, so the flag survives until that next command.
                            skip = !isVer;
                            break;
                    }
                    if (code != VerticalOnlyCode)
                    {
                        skip = false;
                    }
                }
                else if (skip)
                {
                    // A vector byte right after code 14 in horizontal text is dropped and ends the
                    // skip.
                    skip = false;
                }
                else
                {
                    // The high nibble is the length and the low nibble one of 16 directions
                    // counterclockwise from +x; odd directions take a half step on the minor axis,
                    // so 0x34 moves (0, 3) and 0x21 moves (2, 1).
                    double length = code / 16;
                    double vx = 0, vy = 0;
                    switch (code % 16)
                    {
                        case 0: vx = length; vy = 0; break;
                        case 1: vx = length; vy = length / 2d; break;
                        case 2: vx = length; vy = length; break;
                        case 3: vx = length / 2d; vy = length; break;
                        case 4: vx = 0; vy = length; break;
                        case 5: vx = -length / 2d; vy = length; break;
                        case 6: vx = -length; vy = length; break;
                        case 7: vx = -length; vy = length / 2d; break;
                        case 8: vx = -length; vy = 0; break;
                        case 9: vx = -length; vy = -length / 2d; break;
                        case 10: vx = -length; vy = -length; break;
                        case 11: vx = -length / 2d; vy = -length; break;
                        case 12: vx = 0; vy = -length; break;
                        case 13: vx = length / 2d; vy = -length; break;
                        case 14: vx = length; vy = -length; break;
                        case 15: vx = length; vy = -length / 2d; break;
                    }
                    AddVector(vx, vy, shapeScale, points, ref px, ref py, penDown);
                }
            }
            // Running out of bytes without EndOfShape still counts as success.
            result = true;
            x = px;
            y = py;
            return result;
        }

        internal bool IsCodeInRange(byte code)
        {
            // Ranges are inclusive; with no ranges, as in normal and unicode fonts, every code is
            // out of range.
            for (int i = 1; i <= numberOfBases; ++i)
            {
                if (code >= baseChars[i, 1] && code <= baseChars[i, 2])
                {
                    return true;
                }
            }
            return false;
        }

        internal bool IsHighByteInRange(ushort code)
        {
            // Checks a 16-bit code by its high byte, the lead byte of a two-byte character.
            byte highByte = (byte)(code >> 8);
            return IsCodeInRange(highByte);
        }

        internal bool HasShape(ushort shapeNumber)
        {
            // Uses the same lookup as drawing, so true means ParsePrimShape can find the shape.
            return GetShapeIndex(shapeNumber, SHXType == SHXKinds.NormSHX) >= 0;
        }

        /// <summary>
        /// Draws a glyph at the origin into a scratch list, then scales each vertex by shapeScale
        /// and moves it to (x, y); with a scale of 1.5 and origin (10, 0), vertex (2, 3) becomes
        /// (13, 4.5), and the end point is mapped the same way.
        /// </summary>
        private bool DrawScaledShape(ushort shapeIndex, double x, double y, double shapeScale, bool isVer, bool backwards, bool underline, bool overline, bool midLine, CADCollection<SHXVertex> points, ref double endX, ref double endY)
        {
            CADCollection<SHXVertex> temp = new CADCollection<SHXVertex>();
            try
            {
                SHXVertex Point;
                int i;
                bool returnValue = ParsePrimShape(shapeIndex, 0, 0, isVer, backwards, underline, overline, midLine, temp, ref endX, ref endY);

                if (temp.Count > 0)
                {
                    for (i = 0; i < temp.Count; ++i)
                    {
                        Point = temp[i];
                        Point.x = x + Point.x * shapeScale;
                        Point.y = y + Point.y * shapeScale;
                        points.Add(Point);
                    }

                    endX = x + endX * shapeScale;
                    endY = y + endY * shapeScale;
                }

                return returnValue;
            }
            finally
            {
                // The scratch list is emptied even if parsing throws.
                temp.Clear();
            }
        }

        /// <summary>
        /// Reads the shape's body at bytesPos into shapeBytes and sets start to the byte after the
        /// name's zero terminator; a body "A", 0, ... gives start 2. A missing file or an index
        /// past the end leaves the record unchanged.
        /// </summary>
        private void AllocShapeFile(ushort i)
        {
            if (!System.IO.File.Exists(fontName))
                return;
            if (i > shapes.Count - 1)
                return;

            ShapeRecord shape = shapes[i];
            FileStream fs = File.OpenRead(fontName);
            BinaryReader reader = new BinaryReader(fs);
            reader.BaseStream.Position = (long)shape.bytesPos;

            byte[] b = reader.ReadBytes((int)shape.defBytes);
            for (int k = 0; k < shape.defBytes; ++k)
            {
                shape.shapeBytes += ((char)b[k]).ToString();
            }
            int counter = 0;
            shape.shapeName = "";
            while (counter < shape.shapeBytes.Length)
            {
                if (shape.shapeBytes[counter] == 0)
                    break;

                shape.shapeName += shape.shapeBytes[counter].ToString();
                ++counter;
            }
            shape.start = counter + 1; // skips trailing zero
            reader.Close();
            fs.Close();
        }

        /// <summary>
        /// Same body read as AllocShapeFile, for unicode fonts whose positions were recorded by
        /// ReadUnicode.
        /// </summary>
        private void AllocShapeFileUnicode(ushort i /* index of shape */)
        {
            if (!System.IO.File.Exists(fontName))
                return;
            if (i > shapes.Count - 1)
                return;

            FileStream fs = File.OpenRead(fontName);
            BinaryReader reader = new BinaryReader(fs);
            ShapeRecord shape = shapes[i];
            reader.BaseStream.Position = (long)shape.bytesPos;
            byte[] b = reader.ReadBytes((int)shape.defBytes);
            int counter = 0;
            for (int k = 0; k < shape.defBytes; ++k)
            {
                shape.shapeBytes += ((char)b[k]).ToString();
            }
            counter = 0;
            shape.shapeName = "";
            while (counter < shape.shapeBytes.Length)
            {
                if (shape.shapeBytes[counter] == 0)
                    break;

                shape.shapeName += shape.shapeBytes[counter].ToString();
                ++counter;
            }
            shape.start = counter + 1; // skips trailing zero
            reader.Close();
            fs.Close();
        }

        /// <summary>
        /// Same body read as AllocShapeFile, for big fonts whose body offsets come from the index
        /// entries.
        /// </summary>
        private void AllocShapeFileBig(ushort i)
        {
            if (!System.IO.File.Exists(fontName))
                return;
            if (i > shapes.Count - 1)
                return;

            FileStream fs = File.OpenRead(fontName);
            BinaryReader reader = new BinaryReader(fs);
            ShapeRecord shape = shapes[i];
            fs.Position = (long)shape.bytesPos;
            byte[] b = reader.ReadBytes((int)shape.defBytes);
            for (int k = 0; k < shape.defBytes; ++k)
            {
                shape.shapeBytes += ((char)b[k]).ToString();
            }
            int counter = 0;
            shape.shapeName = "";
            while (counter < shape.shapeBytes.Length)
            {
                if (shape.shapeBytes[counter] == 0)
                    break;

                shape.shapeName += shape.shapeBytes[counter].ToString();
                ++counter;
            }
            shape.start = counter + 1; // skips trailing zero
            reader.Close();
            fs.Close();
        }

        /// <summary>
        /// Empties the list; a null list is ignored.
        /// </summary>
        private static void Clear(CADCollection<SHXVertex> aValue)
        {
            if (aValue == null)
            {
                return;
            }
            aValue.Clear();
            aValue = null;
        }

        /// <summary>
        /// On a tie the second argument is returned.
        /// </summary>
        private static double hmax(double aValue1, double aValue2)
        {
            if (aValue1 > aValue2)
            {
                return aValue1;
            }
            else
            {
                return aValue2;
            }
        }

        private static double hmin(double aValue1, double aValue2)
        {
            if (aValue1 < aValue2)
            {
                return aValue1;
            }
            else
            {
                return aValue2;
            }
        }

        /// <summary>
        /// Normal fonts look up numbers 1 to 255 in the byte table and treat 255 as absent; the
        /// others binary-search the sorted list. Searching 65 in [0, 32, 65, 66] probes index 1,
        /// then 2, and returns 2; -1 means not found.
        /// </summary>
        private int GetShapeIndex(ushort shapeNumber, bool hash)
        {
            int i, j, k, key, returnValue = -1;

            if (hash)
            {
                if ((shapeNumber < 1) || (shapeNumber > 255))
                {
                    return returnValue;
                }
                returnValue = validShapeNumbers[shapeNumber];
                if (returnValue == 255)
                {
                    returnValue = -1;
                }

                return returnValue;
            }

            /* fast search for shape: */
            i = 0;
            j = this.numShapes - 1;
            while (i <= j)
            {
                k = (i + j) / 2;
                key = shapes[k].shapeNumber;
                if (key < shapeNumber)
                {
                    i = k + 1;
                }
                else
                {
                    j = k - 1;
                    if (key == shapeNumber)
                    {
                        returnValue = k;
                        break;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Searches SearchPath for the file-name part of the name, after the last backslash, and
        /// falls back to DefaultFontPath. It always loads a new instance; on success the instance
        /// is appended to Fonts, its index is stored in SearchedFonts under the uppercased name,
        /// and that name is added to FontNames.
        /// </summary>
        internal static SHXFont FindOrLoadFont(SHXFontList AShxStyles, string AFontName)
        {
            string s, findFileName;

            int i;

            s = "";

            for (i = 0; i < AShxStyles.SearchPath.Count; i++)
            {
                findFileName = SHXFontList.FindFile(AShxStyles.SearchPath[i], AFontName.Substring(AFontName.LastIndexOf('\\') + 1));
                if (findFileName != null)
                {
                    s = findFileName;
                    break;
                }
            }
            if (s == "")
            {
                s = AShxStyles.DefaultFontPath;
            }

            SHXFont shapeFile = new SHXFont(s);
            if (!shapeFile.Load())
            {
                shapeFile = null;
            }
            else
            {
                AShxStyles.SearchedFonts[AFontName.ToUpper()] = AShxStyles.Fonts.Add(shapeFile);
                AShxStyles.FontNames.Add(AFontName.ToUpper());
            }
            return shapeFile;
        }

        /// <summary>
        /// Draws text with a named font and big font into points and reports the same box as
        /// MeasureStyledText. The primary font is reused from FontNames or loaded, and its index is
        /// cached in SearchedFonts; a big font is used only when already registered.
        /// </summary>
        internal static void MeasureFontPair(SHXFontList shxList, string styleName, string bigFontName, string primaryText, string secondaryText, bool vertical, bool backwards,
            CADCollection<SHXVertex> points, System.Drawing.FontStyle fontStyle, bool isShape,
            ref double height, ref double descender, ref double xmin, ref double ymin, ref double xmax, ref double ymax,
            int aCodePage, List<SHXSymbolType> PrimaryMapping)
        {
            SHXFont shapeFile = null, bigShapeFile = null;
            double xTemp = 0, yTemp = 0;

            bool unicode = false;

            int dummy = -1;
            FindFont(shxList.FontNames, styleName, out dummy);

            if (dummy < 0)
            {
                shapeFile = FindOrLoadFont(shxList, styleName);
            }
            else
            {
                shapeFile = shxList.Fonts[dummy] as SHXFont;
                shxList.SearchedFonts[styleName.ToUpper()] = dummy;
            }

            if (shapeFile == null)
            {
                return;
            }
            string secondaryString = secondaryText;

            dummy = -1;
            FindFont(shxList.FontNames, bigFontName, out dummy);
            if (dummy >= 0)
            {
                bigShapeFile = shxList.Fonts[dummy] as SHXFont;
                // True when the registered name differs from the font's own path, as with fonts
                // registered by name; SetTextString then treats the text as a text shape.
                bool inSearchStaples = shxList.FontNames[dummy] != bigShapeFile.fontName;
                secondaryString = SetTextString(shapeFile, bigShapeFile, secondaryText, aCodePage, PrimaryMapping, inSearchStaples);
            }

            LayoutText(shapeFile, bigShapeFile, primaryText, secondaryString, vertical,
                backwards,
                fontStyle, isShape, ref xTemp, ref yTemp, points, ref unicode, PrimaryMapping);

            SetMaxCapHeight(shapeFile, bigShapeFile, unicode, ref height, ref descender);

            xmin = 0;
            ymin = -descender;
            ymax = height;
            xmax = xTemp;
        }

        /// <summary>
        /// Searches a font by its file name in the list of font names.
        /// </summary>
        /// <param name="FontNames">
        /// Names of the loaded fonts.
        /// </param>
        /// <param name="AFontName">
        /// Font name to search, with or without the .SHX extension.
        /// </param>
        /// <param name="index">
        /// Index of the found font, or -1.
        /// </param>
        /// <returns>
        /// Returns true if font is found.
        /// </returns>
        private static bool FindFont(CADCollection<string> FontNames, string AFontName, out int index)
        {
            // Compares uppercased file names and lets the query omit the extension, so a query of
            // "txt" matches an entry "TXT.SHX"; the first match wins.
            index = -1;
            bool found = false;
            string FileName = System.IO.Path.GetFileName(AFontName.ToUpper());
            for (int i = 0; i < FontNames.Count; ++i)
            {
                string CurrFileName = System.IO.Path.GetFileName(FontNames[i].ToUpper());
                if (CurrFileName == FileName || CurrFileName == FileName + ".SHX")
                {
                    found = true;
                    index = i;
                    break;
                }


            }
            return found;
        }

        /// <summary>
        /// Matches style names ignoring case, after removing ".SHX" from the stored name; the first
        /// match wins.
        /// </summary>
        private static bool FindStyle(CADCollection<TextStyle> styles, string styleName, out int index)
        {
            bool found = false;
            index = -1;
            for (int i = 0; i < styles.Count; ++i)
            {
                if (styles[i].name.ToUpper().Replace(".SHX", "") == styleName.ToUpper())
                {
                    found = true;
                    index = i;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Emits vertices for text and moves x and y to the end of the line. Primary text with a
        /// big font joins a lead byte and its follower into one 16-bit code; primary text without
        /// one draws each character; secondary text lets PrimaryMapping pick the font per
        /// character. Missing glyphs fall back to shape 63 or a question mark, and unicode reports
        /// whether a big-font glyph was drawn or needed.
        /// </summary>
        internal static void LayoutText(SHXFont shx, SHXFont bigShx, string primaryText, string secondaryText, bool vertical, bool backwards, System.Drawing.FontStyle fontStyle, bool isShape,
            ref double x, ref double y,
            CADCollection<SHXVertex> points,
            ref bool unicode, List<SHXSymbolType> PrimaryMapping)
        {
            bool underline = false;
            bool overline = false;

            if (((int)fontStyle & (int)System.Drawing.FontStyle.Underline) > 0)
            {
                underline = true;
            }

            if (((int)fontStyle & (int)System.Drawing.FontStyle.Strikeout) > 0)
            {
                overline = true;
            }

            x = 0;
            y = 0;

            unicode = false;

            ushort number;
            int count;

            bool useBigFont = false;

            double heightMult = 1;
            double mHeight = 1;
            if (bigShx != null)
            {
                heightMult = GetHeightMult(shx, bigShx);

                useBigFont = ContainsFontCode(shx, bigShx, primaryText, secondaryText, PrimaryMapping);

                unicode = useBigFont;

                // Big-font glyphs are scaled by the larger modes over the big font's cap height;
                // modes 8 and 12 with maxCapHeight 24 give 0.5.
                mHeight = bigShx.maxCapHeight > 0 ? Math.Max(bigShx.modes, shx.modes) / bigShx.maxCapHeight : 1;
            }

            if (primaryText != String.Empty)
            {
                count = primaryText.Length;

                if (bigShx != null)
                {
                    int i = 0;
                    while (i < count)
                    {
                        // A character whose low byte lies in a lead range joins with the next one:
                        // 0x81 then 0x40 make 0x8140; a lead character at the end of the text is
                        // drawn alone.
                        if (bigShx.IsCodeInRange((byte)primaryText[i]) && i + 1 < count)
                        {
                            number = (ushort)(256 * primaryText[i] + primaryText[i + 1]);
                            i += 2;
                            unicode = true;
                            if (!bigShx.ParsePrimShape(number, x, y, mHeight, vertical, backwards, underline, overline, isShape, points, ref x, ref y))
                                shx.DrawScaledShape(63, x, y, heightMult, vertical, backwards, underline, overline, isShape, points, ref x, ref y);
                        }
                        else
                        {
                            // When big-font codes are present, default-font glyphs are drawn
                            // scaled by heightMult, and the first attempt has no decorations.
                            if (useBigFont)
                            {
                                number = primaryText[i];
                                if (!shx.DrawScaledShape(number, x, y, heightMult, vertical, backwards, false, false, false, points, ref x, ref y))
                                    shx.DrawScaledShape(63, x, y, heightMult, vertical, backwards, underline, overline, isShape, points, ref x, ref y);
                            }
                            else
                            {
                                number = primaryText[i];
                                if (!shx.ParsePrimShape(number, x, y, vertical, backwards, underline, overline, isShape, points, ref x, ref y))
                                {
                                    shx.ParsePrimShape(63, x, y, vertical, backwards, underline, overline, isShape, points, ref x, ref y);
                                }
                            }

                            ++i;
                        }
                    }
                    return;
                }

                // Without a big font, the text is converted once; non-indexed fonts get each code
                // from the converted byte at i and the character at i through AscToUni.
                byte[] b = System.Text.Encoding.Convert(
                    System.Text.Encoding.UTF8, CADConst.unicode, System.Text.Encoding.UTF8.GetBytes(primaryText));
                for (int i = 0; i < b.Length; ++i)
                {
                    ushort ch;
                    if (shx.IsIndexed)
                    {
                        ch = primaryText[i];
                    }
                    else
                    {
                        ch = AscToUni((char)b[i], primaryText[i]);
                    }

                    if (!shx.ParsePrimShape(ch, x, y, vertical, backwards, underline, overline, isShape, points, ref x, ref y))
                    {
                        shx.ParsePrimShape(63, x, y, vertical, backwards, underline, overline, isShape, points, ref x, ref y);
                    }
                }
                return;
            }

            count = secondaryText.Length;
            if (bigShx != null)
            {
                int i = 0;
                // Entries not marked Undefined go to the big font with the code SetTextString put
                // there; the loop stops at the shorter of mapping and text.
                while (i < PrimaryMapping.Count && i < count)
                {
                    if (PrimaryMapping[i] != SHXSymbolType.Undefined)
                    {
                        number = secondaryText[i];
                        ++i;
                        unicode = true;
                        if (!bigShx.ParsePrimShape(number, x, y, mHeight, vertical, backwards, underline, overline, isShape, points, ref x, ref y))
                        {
                            shx.DrawScaledShape(63, x, y, heightMult, vertical, backwards, underline, overline, isShape, points, ref x, ref y);
                        }
                    }
                    else
                    {
                        ushort ch = secondaryText[i];
                        if (useBigFont)
                        {
                            if (!shx.DrawScaledShape(ch, x, y, heightMult, vertical, backwards, underline, overline, isShape, points, ref x, ref y))
                            {
                                shx.DrawScaledShape(63, x, y, heightMult, vertical, backwards, underline, overline, isShape, points, ref x, ref y);
                            }
                        }
                        else
                        {
                            if (!shx.ParsePrimShape(ch, x, y, vertical, backwards, false, false, false, points, ref x, ref y))
                            {
                                shx.ParsePrimShape(63, x, y, vertical, backwards, underline, overline, isShape, points, ref x, ref y);
                            }
                        }
                        ++i;
                    }
                }
            }
            else
            {
                // Without a big font, each character's value is its shape number, and a question
                // mark is the fallback.
                for (int i = 0; i < secondaryText.Length; ++i)
                {
                    ushort number2 = Convert.ToUInt16(secondaryText[i]);

                    if (!shx.ParsePrimShape(number2, x, y, vertical, backwards, underline, overline, isShape, points, ref x, ref y))
                    {
                        shx.ParsePrimShape(Convert.ToUInt16('?'), x, y, vertical, backwards, underline, overline, isShape, points, ref x, ref y);
                    }
                }
            }
        }

        /// <summary>
        /// Like MeasureStyledText but looks the style up by name and does no SetTextString remap.
        /// Height and descender come from the big font alone once a big-font glyph was drawn, not
        /// from the larger or smaller of the two.
        /// </summary>
        internal static void MeasureStyleText(SHXFontList shxList, string styleName, string primaryText, string secondaryText,
            CADCollection<SHXVertex> points, System.Drawing.FontStyle fontStyle, bool isShape,
            ref double height, ref double descender, ref double xmin, ref double ymin, ref double xmax, ref double ymax,
            System.Collections.Generic.List<SHXSymbolType> oMapping)
        {
            double xTemp = 0, yTemp = 0;
            bool unicode = false;
            int index = -1;
            if (!FindStyle(shxList.Styles, styleName, out index))
                return;

            TextStyle textStyle = shxList.Styles[index];
            SHXFont shapeFile = shxList.Fonts[textStyle.fontIndex] as SHXFont;
            if (shapeFile == null)
            {
                shapeFile = new SHXFont(textStyle.fontPath);
                shxList.Fonts.Add(shapeFile);

                shxList.FontNames.Add(textStyle.fontPath);

                if (!shapeFile.Load())
                {
                    return;
                }
            }
            else if (!shapeFile.IsLoaded)
            {
                shapeFile.fontName = textStyle.fontPath;
                if (!shapeFile.Load())
                {
                    return;
                }
            }

            SHXFont bigShapeFile;

            if (textStyle.bigFontIndex < 0)
            {
                bigShapeFile = null;
            }
            else
            {
                bigShapeFile = shxList.Fonts[textStyle.bigFontIndex] as SHXFont;
                if (bigShapeFile == null)
                {
                    bigShapeFile = new SHXFont(textStyle.bigFontPath);
                    shxList.Fonts.Add(bigShapeFile);

                    shxList.FontNames.Add(textStyle.bigFontPath);

                    if (!bigShapeFile.Load())
                    {
                        return;
                    }
                }
                else if (!bigShapeFile.Loaded)
                {
                    bigShapeFile.fontName = textStyle.bigFontPath;
                    if (!bigShapeFile.Load())
                    {
                        return;
                    }
                }
            }

            LayoutText(shapeFile, bigShapeFile, primaryText, secondaryText, textStyle.vertical,
                textStyle.backwards || textStyle.upSideDown,
                fontStyle, isShape, ref xTemp, ref yTemp, points, ref unicode, oMapping);

            if (!unicode || bigShapeFile == null)
            {
                height = shapeFile.modes;
                descender = shapeFile.fontType;
            }
            else
            {
                height = bigShapeFile.modes;
                descender = bigShapeFile.fontType;
            }

            xmin = 0;
            ymin = -descender;
            ymax = height;
            xmax = xTemp;
        }

        /// <summary>
        /// Measures without drawing: the primary font is reused from FontNames, or looked up as a
        /// SearchPath prefix joined directly to the uppercased name, or taken from DefaultFontPath,
        /// and is then registered. The big font is used only if already registered, and TextSize
        /// fills all outputs.
        /// </summary>
        internal static void MeasureNamedFont(SHXFontList shxList, string aPrimaryFontName, string aSecondaryFontName, string aPrimaryText, string aSecondaryText,
            bool vertical, System.Drawing.FontStyle fontStyle, bool isShape,
            ref double capHeight, ref double descender, ref double textWidth, ref double textHeight, ref double xmin, ref double ymin, ref double xmax, ref double ymax, ref double advance,
            int aCodePage, List<SHXSymbolType> PrimaryMapping)
        {
            int index = -1;
            int i;
            SHXFont shapeFile;
            SHXFont bigShapeFile = null;
            string path = "";

            FindFont(shxList.FontNames, aPrimaryFontName, out index);
            if (index < 0)
            {
                for (i = 0; i < shxList.SearchPath.Count; i++)
                {
                    if (System.IO.File.Exists(shxList.SearchPath[i] + aPrimaryFontName.ToUpper()))
                    {
                        path = shxList.SearchPath[i] + aPrimaryFontName.ToUpper();
                        break;
                    }
                }
                if (path == "")
                {
                    path = shxList.DefaultFontPath;
                }

                shapeFile = new SHXFont(path);
                if (!shapeFile.Load())
                {
                    return;
                }

                shxList.Fonts.Add(shapeFile);
                shxList.FontNames.Add(aPrimaryFontName.ToUpper());
            }
            else
            {
                shapeFile = shxList.Fonts[index] as SHXFont;
            }

            if (shapeFile == null)
            {
                return;
            }

            string secondaryString = aSecondaryText;
            index = -1;
            FindFont(shxList.FontNames, aSecondaryFontName, out index);
            if (index >= 0)
            {
                bigShapeFile = shxList.Fonts[index] as SHXFont;
                bool inSearchStaples = shxList.FontNames[index] != bigShapeFile.fontName;
                secondaryString = SetTextString(shapeFile, bigShapeFile, aSecondaryText, aCodePage, PrimaryMapping, inSearchStaples);
            }

            TextSize(shapeFile, bigShapeFile, aPrimaryText, secondaryString, vertical, fontStyle, isShape,
                ref capHeight, ref descender, ref textWidth, ref textHeight, ref xmin, ref ymin, ref xmax, ref ymax, ref advance,
                PrimaryMapping);
        }

        /// <summary>
        /// Resolves both fonts of the given style as MeasureStyledText does, remaps the secondary
        /// text, and measures with TextSize; any load failure returns with the outputs unchanged.
        /// </summary>
        internal static void MeasureStyleFromTable(SHXFontList shxList, TextStyle textStyle, string aPrimaryText, string aSecondaryText,
            bool vertical, System.Drawing.FontStyle fontStyle, bool isShape,
            ref double capHeight, ref double descender, ref double textWidth, ref double textHeight, ref double xmin, ref double ymin, ref double xmax, ref double ymax, ref double advance,
            int aCodePage, List<SHXSymbolType> PrimaryMapping)
        {
            SHXFont shapeFile = shxList.Fonts[textStyle.fontIndex] as SHXFont;
            if (shapeFile == null)
            {
                shapeFile = new SHXFont(textStyle.fontPath);
                shxList.Fonts.Add(shapeFile);

                shxList.FontNames.Add(textStyle.fontPath);

                if (!shapeFile.Load())
                {
                    return;
                }
            }
            else if (!shapeFile.Loaded)
            {
                shapeFile.fontName = textStyle.fontPath;
                if (!shapeFile.Load())
                {
                    return;
                }
            }

            SHXFont bigShapeFile;

            if (textStyle.bigFontIndex < 0)
            {
                bigShapeFile = null;
            }
            else
            {
                bigShapeFile = shxList.Fonts[textStyle.bigFontIndex] as SHXFont;
                if (bigShapeFile == null)
                {
                    bigShapeFile = new SHXFont(textStyle.bigFontPath);
                    shxList.Fonts.Add(bigShapeFile);

                    shxList.FontNames.Add(textStyle.bigFontPath);

                    if (!bigShapeFile.Load())
                    {
                        return;
                    }
                }
                else if (!bigShapeFile.Loaded)
                {
                    bigShapeFile.fontName = textStyle.bigFontPath;
                    if (!bigShapeFile.Load())
                    {
                        return;
                    }
                }
            }

            string secondaryString = SetTextString(shapeFile, bigShapeFile, aSecondaryText, aCodePage, PrimaryMapping, false);

            TextSize(shapeFile, bigShapeFile, aPrimaryText, secondaryString, textStyle.vertical, fontStyle, isShape,
                ref capHeight, ref descender, ref textWidth, ref textHeight, ref xmin, ref ymin, ref xmax, ref ymax, ref advance,
                PrimaryMapping);
        }

        /// <summary>
        /// Same as MeasureStyleFromTable, but the style is first found by name, and an unknown name
        /// returns at once.
        /// </summary>
        internal static void MeasureNamedStyle(SHXFontList shxList, string styleName, string aPrimaryText, string aSecondaryText,
            bool vertical, System.Drawing.FontStyle fontStyle, bool isShape,
            ref double capHeight, ref double descender, ref double textWidth, ref double textHeight, ref double xmin, ref double ymin, ref double xmax, ref double ymax, ref double advance,
            int aCodePage, List<SHXSymbolType> PrimaryMapping)
        {
            int i1 = -1;
            SHXFont shapeFile;
            SHXFont bigShapeFile;

            if (!FindStyle(shxList.Styles, styleName, out i1))
                return;

            TextStyle TextStyle = shxList.Styles[i1];
            shapeFile = shxList.Fonts[TextStyle.fontIndex] as SHXFont;

            if (shapeFile == null)
            {
                shapeFile = new SHXFont(TextStyle.fontPath);
                shxList.Fonts.Add(shapeFile);

                shxList.FontNames.Add(TextStyle.fontPath);

                if (!shapeFile.Load())
                {
                    return;
                }
            }
            else if (!shapeFile.IsLoaded)
            {
                shapeFile.fontName = TextStyle.fontPath;
                if (!shapeFile.Load())
                {
                    return;
                }
            }

            if (TextStyle.bigFontIndex < 0)
            {
                bigShapeFile = null;
            }
            else
            {
                bigShapeFile = shxList.Fonts[TextStyle.bigFontIndex] as SHXFont;
                if (bigShapeFile == null)
                {
                    bigShapeFile = new SHXFont(TextStyle.bigFontPath);
                    shxList.Fonts.Add(bigShapeFile);

                    shxList.FontNames.Add(TextStyle.bigFontPath);

                    if (!bigShapeFile.Load())
                    {
                        return;
                    }
                }
                else if (!bigShapeFile.IsLoaded)
                {
                    bigShapeFile.fontName = TextStyle.bigFontPath;
                    if (!bigShapeFile.Load())
                    {
                        return;
                    }
                }
            }


            string secondaryString = SetTextString(shapeFile, bigShapeFile, aSecondaryText, aCodePage, PrimaryMapping, false);

            TextSize(shapeFile, bigShapeFile, aPrimaryText, secondaryString, TextStyle.vertical, fontStyle, isShape,
                ref capHeight, ref descender, ref textWidth, ref textHeight, ref xmin, ref ymin, ref xmax, ref ymax, ref advance,
                PrimaryMapping);
        }

        /// <summary>
        /// Answers from the SearchedFonts cache when possible: a first query stores -1, then tries
        /// FontNames and then FindOrLoadFont, which caches the index itself. A cached -1 or any
        /// exception gives false.
        /// </summary>
        public static bool IsUnicodeSHX(SHXFontList ASHXStyles, string AFontName)
        {
            CADCollection<SHXVertex> points = new CADCollection<SHXVertex>();

            string s = AFontName.ToUpper();
            bool Found = false;
            SHXFont shxFont;
            bool result = false;
            int index = -1;

            try
            {
                if (ASHXStyles.SearchedFonts.ContainsKey(s))
                {
                    index = ASHXStyles.SearchedFonts[s];
                    Found = index > -1;
                }
                else
                {
                    ASHXStyles.SearchedFonts.Add(s, -1);
                    Found = FindFont(ASHXStyles.FontNames, AFontName, out index);
                    if (!Found)
                    {
                        if (FindOrLoadFont(ASHXStyles, AFontName) != null)
                        {
                            Found = FindFont(ASHXStyles.FontNames, AFontName, out index);
                        }
                    }
                    else
                    {
                        ASHXStyles.SearchedFonts[s] = index;
                    }
                }
                if (!Found)
                {
                    return result;
                }
                shxFont = ASHXStyles.Fonts[index] as SHXFont;
                if (shxFont == null)
                {
                    return result;
                }
                result = shxFont.SHXType == SHXKinds.UnicodeSHX;
            }
            catch
            {
                return result;
            }
            finally
            {
                points.Clear();
            }
            return result;
        }

        /// <summary>
        /// Writes two operand bytes and advances ptr by 2; negative values become their two's
        /// complement byte, so -3 is stored as 253 and reads back as -3 through sbyte.
        /// </summary>
        private void MakeRecord(short begin, short end, ref byte[] arr, ref ushort ptr)
        {
            arr[ptr] = (byte)begin;
            ptr = (ushort)(ptr + 1);
            arr[ptr] = (byte)end;
            ptr = (ushort)(ptr + 1);
        }

        private void MakeRecord(short bytes, ref byte[] b, ref ushort i)
        {
            b[i] = (byte)bytes;
            i = (ushort)(i + 1);
        }

        /// <summary>
        /// Encodes a polygon as a shape program and returns its byte count. Scale codes make the
        /// largest coordinate step fit a signed byte; with a largest step of 50 it writes multiply
        /// 39 and divide 100, and a step of 50 becomes 127. Each later vertex emits a pen toggle on
        /// change and then a displacement or a bulge arc.
        /// </summary>
        private ushort GetShapeFile(ref byte[] shapeBuffer, ref System.Collections.ArrayList shapePolygon)
        {
            SHXVertex point = (SHXVertex)shapePolygon[0];
            double x = point.x;
            double y = point.y;
            ushort j = 0;
            double maxDelta = 0;
            for (int i = 1; i < shapePolygon.Count; i++)
            {
                point = (SHXVertex)shapePolygon[i];
                maxDelta = Math.Max(maxDelta, Math.Abs(point.x - x));
                maxDelta = Math.Max(maxDelta, Math.Abs(point.y - y));
                x = point.x;
                y = point.y;
            }
            short multiplier = 0;
            // Steps over 127 first get a multiply by 127; a largest step of 254 gives a unit of 2
            // after the rescale below, so that step is written as 127.
            if (maxDelta > 127)
            {
                multiplier = 127;
                maxDelta = maxDelta / multiplier;
                MakeRecord((short)MultiplyScaleCode, multiplier, ref shapeBuffer, ref j);
            }
            double notAbsDelta = maxDelta / 127;
            short delta = (short)(Math.Round(notAbsDelta * 100));
            short divider = 100;

            if (multiplier > 0)
            {
                notAbsDelta = notAbsDelta * 127;
            }

            MakeRecord((short)MultiplyScaleCode, delta, ref shapeBuffer, ref j);
            MakeRecord((short)DivideScaleCode, divider, ref shapeBuffer, ref j);

            point = (SHXVertex)shapePolygon[0];
            x = point.x;
            y = point.y;
            bool penDown = false;
            // The first vertex is only the reference point and is not encoded; the pen starts up,
            // so the first pen-down vertex emits PenDownCode.
            for (int i = 1; i < shapePolygon.Count; i++)
            {
                point = (SHXVertex)shapePolygon[i];
                if (penDown != point.penDown)
                {
                    penDown = point.penDown;
                    if (penDown)
                    {
                        MakeRecord((short)PenDownCode, ref shapeBuffer, ref j);
                    }
                    else
                    {
                        MakeRecord((short)PenUpCode, ref shapeBuffer, ref j);
                    }
                }
                double dx = point.x - x;
                double dy = point.y - y;
                x = point.x;
                y = point.y;
                short dx1 = (short)(Math.Round(dx / notAbsDelta));
                short dy1 = (short)Math.Round(dy / notAbsDelta);
                // Vertices with a near-zero bulge become straight displacements; others become
                // bulge arcs with the bulge scaled to a signed byte.
                if (Math.Abs(point.bulge) < 1E-6)
                {
                    MakeRecord((short)DisplacementCode, ref shapeBuffer, ref j);
                    MakeRecord(dx1, dy1, ref shapeBuffer, ref j);
                }
                else
                {
                    MakeRecord((short)BulgeArcCode, ref shapeBuffer, ref j);
                    MakeRecord(dx1, dy1, ref shapeBuffer, ref j);
                    MakeRecord((short)Math.Round((point.bulge * 127)), ref shapeBuffer, ref j);// Convert to SHX Octant Arc
                }
            }
            MakeRecord((short)EndOfShape, ref shapeBuffer, ref j);
            return j;
        }

        /// <summary>
        /// Builds a record from a polygon: shapeBytes is the name, a zero byte, then the encoded
        /// program, and defBytes counts all of them. The record is only appended; the lookup table
        /// and sort order used by GetShapeIndex are left as they are.
        /// </summary>
        public void AddNewShape(ushort shapeNumber, string shapeName, System.Collections.ArrayList shapePoly)
        {
            ShapeRecord shapeParams = new ShapeRecord();
            shapeParams.shapeName = shapeName;
            shapeParams.shapeNumber = shapeNumber;
            byte[] b = new byte[2200];
            shapeParams.defBytes = GetShapeFile(ref b, ref shapePoly);
            shapeParams.shapeBytes = shapeParams.shapeName;
            shapeParams.shapeBytes += "\0";
            for (int i = 0; i < shapeParams.defBytes; i++)
            {
                shapeParams.shapeBytes += ((char)b[i]).ToString();
            }
            shapeParams.defBytes += (ushort)(shapeName.Length + 1);
            shapes.Add(shapeParams);
            numShapes++;
        }

        /// <summary>
        /// Builds the flag-and-code string that TextSize walks two characters at a time, with '1'
        /// for a big-font code and '0' for the default font. Primary text joins lead-byte pairs, so
        /// with a range from 0x81 up, "A", 0x81, 0x40 gives "0A" followed by '1' and 0x8140;
        /// secondary text follows PrimaryMapping.
        /// </summary>
        internal static string ResolveTextCodes(SHXFont shapeFile, SHXFont bigShapeFile, string primaryText, string secondaryText, ref bool useBigFont, List<SHXSymbolType> PrimaryMapping)
        {
            useBigFont = false;
            string returnValue = "";
            int i, count;
            bool usePrimary = string.IsNullOrEmpty(primaryText);
            string textToParse = usePrimary ? secondaryText : primaryText;
            count = textToParse.Length;
            if (bigShapeFile != null)
            {
                if (usePrimary)
                {
                    for (i = 0; i < count; ++i)
                    {
                        if (PrimaryMapping[i] != SHXSymbolType.Undefined)
                        {
                            returnValue += "1" + textToParse[i].ToString();
                            useBigFont = true;
                        }
                        else
                        {
                            returnValue += "0" + textToParse[i].ToString();
                        }
                    }
                }
                else
                {
                    i = 0;
                    while (i < count)
                    {
                        if (bigShapeFile.IsCodeInRange((byte)textToParse[i]) && i + 1 < count)
                        {
                            int unicodeChar = (256 * textToParse[i] + textToParse[i + 1]);
                            returnValue += "1" + ((char)unicodeChar).ToString();

                            ++i;
                            useBigFont = true;
                        }
                        else
                        {
                            returnValue += "0" + textToParse[i].ToString();
                        }
                        ++i;
                    }
                }
            }
            else
            {
                for (i = 0; i < count; ++i)
                {
                    returnValue += "0" + textToParse[i].ToString();
                }
            }
            return returnValue;
        }

        /// <summary>
        /// With primary text, true if any character's low byte is a big-font lead code; with
        /// secondary text, true if the mapping holds any Encoded or Normal entry.
        /// </summary>
        internal static bool ContainsFontCode(SHXFont defFont, SHXFont bigFont, string primaryString, string secondaryString, List<SHXSymbolType> dotNumber)
        {
            if (bigFont == null)
            {
                return false;
            }
            bool primary = !string.IsNullOrEmpty(primaryString);
            string textToParse = primary ? primaryString : secondaryString;
            int i, count = textToParse.ToCharArray().Length;
            if (primary)
            {
                for (i = 0; i < count; ++i)
                {
                    if (bigFont.IsCodeInRange((byte)textToParse[i]))
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (dotNumber.Contains(SHXSymbolType.Encoded) || dotNumber.Contains(SHXSymbolType.Normal))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Releases the shape records and lookup tables; the instance cannot draw or measure
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            fontName = null;
            CADConst.DisposeObject(shapes);
            shapes = null;
            baseChars = null;
            validShapeNumbers = null;
        }
        #endregion
    }
}
