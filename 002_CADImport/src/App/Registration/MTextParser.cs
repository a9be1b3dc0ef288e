/*
 * Breaks the formatted string of a CADMText into single-line CADText parts inside a destination
 * entity, then places those parts in rows, paragraphs, stacks and columns. Parse drives the work:
 * it calls ReadParams repeatedly, and each call consumes characters of stringVal from the shared
 * index until one run of text ends, applying backslash, brace, caret and percent codes to the run
 * and to the height, width and colour stacks. Each non-empty run is measured and appended to dest,
 * split into stacked parts by MakeFraction, and wrapped against destWidth by DivisionString. After
 * reading, LevelingString sets baselines row by row through MeasureRow and ArrangeRow, and
 * AlignRows shifts rows and spread words horizontally. DrawDivisionSlashes, CorrectTextByTolerance
 * and ApplyColumns then add slash lines, cell borders and column offsets. Rows are recognised
 * later by an ajw.X of zero, which ApplyLineBreaks, StartNextRow and SplitingText set on texts
 * that begin a new line.
 */
namespace App.Registration
{
    using CADImport;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>
    /// One instance keeps its reading state between calls. Parse resets index, pen, levels and
    /// pending breaks, but pushes a fresh base entry onto the height, width and colour stacks at
    /// each call instead of clearing them.
    /// </summary>
    [Serializable]
    internal class MTextParser
    {
        /// <summary>
        /// Receives the cell border lines built by CorrectTextByTolerance. When it is non-null,
        /// ReadParams also honours %%v cell separators, and PlaceHorizontally indents each row
        /// start by half the source height.
        /// </summary>
        public ArrayList cells;
        /// <summary>
        /// Measures entities through Loads, which fills in Box and BoundsRect, and registers new
        /// ones through OnCreate. Most layout steps reload a text after changing its content or
        /// position, so that later width checks see current bounds.
        /// </summary>
        public CADConverter converter;
        public Color cellColor;
        /// <summary>
        /// Holds the produced parts in reading order. Nearly every method indexes dest.Entities and
        /// casts the entries to CADText.
        /// </summary>
        public CADEntity dest;
        /// <summary>
        /// Width available to a row while wrapping. It is set from GetRectWidth; DivisionString
        /// lowers it temporarily by reduceRect and by leftIndent, and AddLineCarry restores it at
        /// each line break.
        /// </summary>
        public double destWidth;
        /// <summary>
        /// Metrics of a sample text "0" loaded once in Parse. Its below and dy values supply the
        /// gaps between lines in ApplyLineBreaks and the row step in ArrangeRow.
        /// </summary>
        public FontParams fontParams;
        /// <summary>
        /// Set when a %%v separator opens a run in cell mode. Parse moves it onto the next emitted
        /// text's Metrics.hasLine and then clears it.
        /// </summary>
        public bool hasLine;
        /// <summary>
        /// Read position in stringVal, shared by ReadParams and every Read helper. Most helpers
        /// leave it on the last character they consumed, so that the loop's own increment moves
        /// past it.
        /// </summary>
        public int index;
        /// <summary>
        /// Width already used on the current row while wrapping, measured from each text's ajw.X to
        /// its right bound.
        /// </summary>
        public double lenByRow;
        public int length;
        /// <summary>
        /// Stack of dest indices where a formatting level began. ReadOnlyFormat and ApplyLevelFont
        /// copy font settings from the text at the top index, and a closing brace pops one entry.
        /// </summary>
        public ArrayList levels;
        /// <summary>
        /// Copies of the run text at each pending line break. ApplyLineBreaks turns them into
        /// vertical offset on the next non-empty run, then clears the list.
        /// </summary>
        public ArrayList listCarry;
        /// <summary>
        /// Pen position. X is the right edge of the last emitted part while reading; Y is the
        /// current baseline while LevelingString runs.
        /// </summary>
        public CAD2DPoint pos;
        public CADMText source;
        public string stringVal;
        /// <summary>
        /// Metrics template that CreateDefaultText clones into each new run, so paragraph settings
        /// read in one run carry into the next. ArrangeRow later points it at the metrics of the
        /// row leader.
        /// </summary>
        public FontMetricsHolder textParse;
        private bool tabPending;
        /// <summary>
        /// False while inside braces and true after a closing brace. DivisionString applies the
        /// left indent on overflow only while it is true.
        /// </summary>
        private bool outsideGroup;
        /// <summary>
        /// Last left indent read from a paragraph code; DivisionString subtracts it from the row
        /// width.
        /// </summary>
        private double leftIndent;
        /// <summary>
        /// Element 0 of each of these three stacks is the value in force for the current brace
        /// group. '{' pushes a copy of it, and '}' pops it but leaves the base entry pushed by
        /// Parse.
        /// </summary>
        private List<double> heightStack;
        private List<float> widthStack;
        private List<Color> colorStack;
        /// <summary>
        /// Formatting toggles copied into each new run; a closing brace switches all five off.
        /// </summary>
        private bool underlineOn;
        private bool strikeoutOn;
        private bool fitWidthOn;
        private bool alignByWidth;
        private bool italicOn;
        private bool boldOn;
        /// <summary>
        /// Counts paragraph breaks from \P, \N and ^J. CreateDefaultText stores it in
        /// SecondaryIndex, which ArrangeRow compares to decide when to add paragraph spacing.
        /// </summary>
        private int paragraphCounter;
        /// <summary>
        /// Value given to PrimaryIndex when a run ends at a brace or at a %%v separator.
        /// </summary>
        internal int baseParagraphLevel;
        /// <summary>
        /// Dest indices where a \N break starts a new column when the source's UseRecords is set;
        /// ApplyColumns shifts each such span.
        /// </summary>
        private List<int> columnStarts;
        /// <summary>
        /// Becomes true at the first \px paragraph code and stays true. From then on, ReadParagraph
        /// multiplies its numbers by the source height.
        /// </summary>
        private bool scaledParagraph;
        /// <summary>
        /// Justification from the last \pq code; CreateDefaultText gives it to every following run.
        /// </summary>
        private JustificationType justification;

        /// <summary>
        /// The three stacks start empty. Parse must push the source's height, width and colour
        /// before CreateDefaultText reads element 0 of each.
        /// </summary>
        public MTextParser(CADConverter conv)
        {
            this.listCarry = new ArrayList();
            this.levels = new ArrayList();
            this.heightStack = new List<double>(1);
            this.widthStack = new List<float>(1);
            this.colorStack = new List<Color>(1);
            this.columnStarts = new List<int>();
            this.underlineOn = false;
            this.strikeoutOn = false;
            this.fitWidthOn = false;
            this.italicOn = false;
            this.boldOn = false;
            this.paragraphCounter = 0;
            this.baseParagraphLevel = 0;
            this.converter = conv;
        }

        /// <summary>
        /// Horizontal extent of the text's bounds, used as its width while wrapping.
        /// </summary>
        public double GetBoxWidth(CADText text)
        {
            return (text.BoundsRect.right - text.BoundsRect.left);
        }

        /// <summary>
        /// Returns the wider of destWidth and the span from the leftmost to the rightmost bound of
        /// all parts, so AlignRows aligns against the real width when a part overflows. For
        /// example, parts spanning 2 to 14 with a destWidth of 10 give 12. Every entry is cast to
        /// CADText, so this must run before DrawDivisionSlashes appends line entities.
        /// </summary>
        public double GetDestWidth()
        {
            CADText text;
            double x = DRect.BadRect.left;
            double num2 = DRect.BadRect.right;
            // Starts from BadRect's sides and tests both edges of every bound against both
            // extremes, so a bound whose right is less than its left still counts.
            for (int i = this.dest.Count - 1; i >= 0; i--)
            {
                text = (CADText) this.dest.Entities[i];
                if (x > text.BoundsRect.left)
                {
                    x = text.BoundsRect.left;
                }
                if (x > text.BoundsRect.right)
                {
                    x = text.BoundsRect.right;
                }
                if (num2 < text.BoundsRect.left)
                {
                    num2 = text.BoundsRect.left;
                }
                if (num2 < text.BoundsRect.right)
                {
                    num2 = text.BoundsRect.right;
                }
            }
            num2 -= x;
            if (num2 <= this.destWidth)
            {
                return this.destWidth;
            }
            return num2;
        }

        /// <summary>
        /// Row width for wrapping: the double stored in source.ahr under code 0x2c when that list
        /// exists and bpj finds an entry, otherwise the source's RectWidth.
        /// </summary>
        private double GetRectWidth(CADText text)
        {
            object obj2 = (this.source.ahr == null) ? null : this.source.ahr.bpj(new IntPredicate(this.IsWidthKey));
            if (obj2 != null)
            {
                return (double) obj2;
            }
            return this.source.RectWidth;
        }

        /// <summary>
        /// Gap between columns, used by ApplyColumns: the double stored under code 0x2d, or the
        /// negated RectWidth when no entry is found.
        /// </summary>
        private double GetColumnGap()
        {
            object obj2 = (this.source.ahr == null) ? null : this.source.ahr.bpj(new IntPredicate(this.IsGapKey));
            if (obj2 != null)
            {
                return (double) obj2;
            }
            return -this.source.RectWidth;
        }

        /// <summary>
        /// Predicate handed to bpj by GetRectWidth to select code 0x2c.
        /// </summary>
        private bool IsWidthKey(int code)
        {
            return (code == 0x2c);
        }

        /// <summary>
        /// Predicate handed to bpj by GetColumnGap to select code 0x2d.
        /// </summary>
        private bool IsGapKey(int code)
        {
            return (code == 0x2d);
        }

        /// <summary>
        /// Full line height of a part: the ascent above the baseline plus the descent below it.
        /// </summary>
        public double GetTextHeight(CADText text)
        {
            return (text.Metrics.fontParams.above + text.Metrics.fontParams.below);
        }

        /// <summary>
        /// Maps a tab index to an X position. When the paragraph has an indent, index 0 stands for
        /// the indent itself and index k for stop k-1; otherwise index k is stop k. found turns
        /// false past the last stop. For example, with an indent of 2 and stops [6, 9], index 0
        /// gives 2 and index 2 gives the offset for the stop at 9.
        /// </summary>
        private double GetTabPosition(int tabIndex, ref bool found, CADText text, bool hasIndent, double indent, double defaultTab)
        {
            double num2 = 0.0;
            found = true;
            // Convert.ToInt32 of the flag shifts the index by one only when an indent occupies
            // slot 0.
            int num3 = tabIndex - Convert.ToInt32(hasIndent);
            if (num3 < 0)
            {
                return indent;
            }
            if (num3 >= text.Metrics.paragraphParams.tabsCount)
            {
                found = false;
                num2 = 0.0;
            }
            else if (!this.TryGetTabOffset(text, num3, ref num2))
            {
                num2 = defaultTab * Convert.ToInt32(tabIndex == 0);
                found = num2 == 0.0;
            }
            return num2;
        }

        /// <summary>
        /// Computes the X at which a text must start to line up with stop tabIndex, and returns
        /// whether that stop exists. With the bkl symbol, the text's right end lands on the stop.
        /// With another symbol, the width from that character to the end is added back, so the
        /// character begins at the stop. If destWidth is positive, the result is clamped to at
        /// least 0 and pulled left until the text fits: destWidth 10, offset 8 and width 4 give 10
        /// - 8 - 4 = -2, so the offset becomes 6.
        /// </summary>
        private bool TryGetTabOffset(CADText text, int tabIndex, ref double offset)
        {
            bool flag = text.Metrics.paragraphParams.tabsCount > tabIndex;
            if (flag)
            {
                if (text.Metrics.paragraphParams.symb == CADConst.bkl)
                {
                    offset = text.Metrics.paragraphParams.tabs[tabIndex] - text.Box.Width;
                }
                else
                {
                    CADText part = text;
                    // When the symbol is absent, the last character is measured instead; a match
                    // at index 0 measures the whole text.
                    int symbolIndex = text.Text.IndexOf(text.Metrics.paragraphParams.symb);
                    if (symbolIndex == -1)
                    {
                        symbolIndex = part.Text.Length - 1;
                    }
                    if (symbolIndex > 0)
                    {
                        // A temporary copy is loaded only to measure the tail from the symbol to
                        // the end; it is never added to dest.
                        part = new CADText();
                        part.AssignEntity(text);
                        part.Text = text.Text.Substring(symbolIndex, text.Text.Length - symbolIndex);
                        part.UnicodeContent = part.Text;
                        this.converter.Loads(part);
                    }
                    offset = (text.Metrics.paragraphParams.tabs[tabIndex] - text.Box.Width) + part.Box.Width;
                }
            }
            if (this.destWidth > 0.0)
            {
                if (offset < 0.0)
                {
                    offset = 0.0;
                }
                double num = (this.destWidth - offset) - text.BoundsRect.Width;
                if (num < 0.0)
                {
                    offset += num;
                }
            }
            return flag;
        }

        /// <summary>
        /// Returns the X at which a text with t pending tab marks should start, or its
        /// Metrics.offset.X when it has none. The default stop spacing is four source heights. It
        /// first walks the stops, with the indent as an extra first stop, to the first stop at or
        /// right of the text's insertion X, then moves t-1 stops further. Targets past the explicit
        /// stops continue on the default grid.
        /// </summary>
        public double GetTextTab(CADText text)
        {
            double destPos = text.Metrics.offset.X;
            int tabIndex;
            int tabsCount;
            bool hasIndent;
            bool found = false;
            if (text.Metrics.paragraphParams.t > 0)
            {
                double tabPos;
                double lastTab;
                double defaultTab = 4.0 * this.source.Height;
                double indent;
                // A negative first-line indent is used as the hanging stop; otherwise the left
                // indent is used.
                if (text.Metrics.paragraphParams.i < 0.0)
                {
                    indent = Math.Abs(text.Metrics.paragraphParams.i);
                }
                else
                {
                    indent = Math.Abs(text.Metrics.paragraphParams.l);
                }
                hasIndent = indent > 0.0;
                // Stops at the first stop at or right of InsertionPoint.X. found stays true only
                // when the loop breaks on such a stop.
                for (tabIndex = 0; tabIndex < (text.Metrics.paragraphParams.tabsCount + Convert.ToInt32(hasIndent)); tabIndex++)
                {
                    tabPos = this.GetTabPosition(tabIndex, ref found, text, hasIndent, indent, defaultTab);
                    if (!found || !(tabPos < text.InsertionPoint.X))
                    {
                        break;
                    }
                    found = false;
                }
                if (found)
                {
                    destPos = this.GetTabPosition((tabIndex + text.Metrics.paragraphParams.t) - 1, ref found, text, hasIndent, indent, defaultTab);
                }
                // Fallback when the target lies beyond the explicit stops. Example with height 2.5
                // (grid 10), stops [12], t 3 and no indent: lastTab = 10 * round(1.2) = 10, rest =
                // 3 - 1 - 0 = 2, result = 2 * 10 + 10 = 30. A rest of 0 still advances one grid
                // step.
                if (!found)
                {
                    if ((text.Metrics.paragraphParams.tabsCount > 0) && (text.Metrics.paragraphParams.tabs[text.Metrics.paragraphParams.tabsCount - 1] > text.InsertionPoint.X))
                    {
                        tabsCount = text.Metrics.paragraphParams.tabsCount;
                        lastTab = defaultTab * Math.Round(text.Metrics.paragraphParams.tabs[tabsCount - 1] / defaultTab);
                        int rest = (text.Metrics.paragraphParams.t - tabsCount) - Convert.ToInt32(hasIndent);
                        destPos = ((rest + Convert.ToInt32(rest == 0)) * defaultTab) + lastTab;
                    }
                    else if (text.Metrics.paragraphParams.isFirstLine || !text.Metrics.paragraphParams.isFirstText)
                    {
                        tabsCount = ((int) Math.Floor(text.InsertionPoint.X / defaultTab)) + text.Metrics.paragraphParams.t;
                        destPos = tabsCount * defaultTab;
                    }
                }
            }
            return destPos;
        }

        /// <summary>
        /// Lays out a tolerance entity as rows of boxed cells. Each row holds the texts from one
        /// text flagged isFirstText up to the next one. Row k spans Y from -2kH to -2(k+1)H, where
        /// H is the source height, and its texts sit on a baseline H/2 below the row top; for H =
        /// 1, row 1 runs from -2 to -4 with its baseline at -2.5. The borders are lines added to
        /// cells, not to dest.
        /// </summary>
        public void CorrectTextByTolerance()
        {
            int num;
            int num2;
            int num3;
            int num4;
            int num5;
            bool flag;
            CADText text;
            CADText text2;
            CADLine line;
            double num6 = this.source.Height * 2.0;
            num2 = 0;
            num5 = 0;
            num3 = this.dest.Count;
            while (num2 < num3)
            {
                // flag flips at each isFirstText text. The first one clears it and the next one
                // sets it again and ends the group, so num2 stops on the next row's first text.
                flag = true;
                num = num2;
                while (num2 < num3)
                {
                    if (((CADText) this.dest.Entities[num2]).Metrics.paragraphParams.isFirstText)
                    {
                        flag = !flag;
                    }
                    if (flag)
                    {
                        break;
                    }
                    num2++;
                }
                num4 = num;
                double num10;
                double num7 = -num6 * num5;
                double num8 = num7 - num6;
                double num9 = num7 - (this.source.Height * 0.5);
                // Left border of the row, at X 0.
                line = new CADLine();
                this.converter.OnCreate(line);
                this.cells.Add(line);
                line.Color = this.cellColor;
                line.Point = new DPoint(0.0, num7, 0.0);
                line.Point1 = new DPoint(0.0, num8, 0.0);
                this.converter.Loads(line);
                while (num4 < num2)
                {
                    text = (CADText) this.dest.Entities[num4];
                    // A text that carries a %%v separator gets a vertical line halfway between its
                    // left bound and the previous text's right bound.
                    if (text.Metrics.hasLine && (num4 > num))
                    {
                        text2 = (CADText) this.dest.Entities[num4 - 1];
                        line = new CADLine();
                        this.converter.OnCreate(line);
                        this.cells.Add(line);
                        line.Color = this.cellColor;
                        line.Point = new DPoint((text2.BoundsRect.right + text.BoundsRect.left) * 0.5, num7, 0.0);
                        line.Point1 = new DPoint(line.avg.X, num8, 0.0);
                        this.converter.Loads(line);
                    }
                    num4++;
                    // The row baseline is set before the reload, so each text is measured at its
                    // row position.
                    text.InsertionPoint.Y = num9;
                    this.converter.Loads(text);
                }
                // The right border sits half a height beyond the right bound of the row's last
                // text.
                num10 = ((CADText) this.dest.Entities[num2 - 1]).BoundsRect.right + (this.source.Height * 0.5);
                line = new CADLine();
                this.converter.OnCreate(line);
                this.cells.Add(line);
                line.Color = this.cellColor;
                line.Point = new DPoint(num10, num7, 0.0);
                line.Point1 = new DPoint(num10, num8, 0.0);
                this.converter.Loads(line);
                // Top edge of the cell row, followed by the bottom edge.
                line = new CADLine();
                this.converter.OnCreate(line);
                this.cells.Add(line);
                line.Color = this.cellColor;
                line.Point = new DPoint(0.0, num7, 0.0);
                line.Point1 = new DPoint(num10, num7, 0.0);
                this.converter.Loads(line);
                line = new CADLine();
                this.converter.OnCreate(line);
                this.cells.Add(line);
                line.Color = this.cellColor;
                line.Point = new DPoint(0.0, num8, 0.0);
                line.Point1 = new DPoint(num10, num8, 0.0);
                this.converter.Loads(line);
                num5++;
            }
        }

        /// <summary>
        /// Returns the right bound of the last text in the paragraph run starting at start. The run
        /// ends before the next text flagged isFirstText, or at the end of dest.
        /// </summary>
        private double GetParagraphRight(int start)
        {
            int last = start;
            while ((last < (this.dest.Count - 1)) && !((CADText) this.dest.Entities[last + 1]).Metrics.paragraphParams.isFirstText)
            {
                last++;
            }
            double right = 0.0;
            if (last < this.dest.Count)
            {
                right = ((CADText) this.dest.Entities[last]).BoundsRect.right;
            }
            else
            {
                right = ((CADText) this.dest.Entities[start]).BoundsRect.right;
            }
            return right;
        }

        /// <summary>
        /// Moves the texts from start up to end right by the amount that aligns the paragraph
        /// beginning at start. The shift is destWidth minus the paragraph's right edge, halved for
        /// Align 2, 5 or 8, and zero for Align 1, 4 or 7. For example, destWidth 20 and a right
        /// edge of 14 with Align 2 give a shift of 3. A negative shift is returned without moving
        /// anything.
        /// </summary>
        private float ShiftParagraph(int start, int end, float shift, ref CADText text, double right)
        {
            if ((this.source.Align != 1) && (this.source.Align != 4) && (this.source.Align != 7))
            {
                if (((CADText) this.dest.Entities[start]).Metrics.paragraphParams.isFirstText)
                {
                    right = this.GetParagraphRight(start);
                    shift = (float) (this.destWidth - right);
                    if ((this.source.Align == 2) || (this.source.Align == 5) || (this.source.Align == 8))
                    {
                        shift /= 2f;
                    }
                }
            }
            else
            {
                shift = 0f;
            }
            if (shift < 0f)
            {
                return shift;
            }
            if (start < 0)
            {
                start = 0;
            }
            for (int i = start; i < end; i++)
            {
                text = (CADText) this.dest.Entities[i];
                // The insertion point is left as it is. The alignment offset, the cached bounds
                // and, for SHX glyphs, the X translation entry of the glyph matrix are all moved
                // by the same amount.
                text.AlignOffset.X += shift;
                text.BoundsRect.Offset(shift, 0.0, 0.0);
                if (text.IsSHXFont)
                {
                    text.GlyphTransform[3, 0] += shift;
                }
            }
            return shift;
        }

        /// <summary>
        /// Shifts each row horizontally inside width. A row is the run of texts whose
        /// SecondaryIndex is not greater than that of its first text; after AssignParagraphIndices,
        /// that is one visual line. Within a row, trailing gaps of earlier texts accumulate into
        /// offset and stacked parts are realigned. The row is then moved by (width - rowRight) *
        /// factor for left, centre or right justification, or its texts are spread apart for
        /// distributed and justified modes. A row whose first text has no justification keeps the
        /// mode of the previous row.
        /// </summary>
        private void AlignRows(double width)
        {
            double factor;
            double baseFactor = 0.0;
            double shift;
            double maxOverflow = 0.0;
            JustificationType justify = JustificationType.None;
            // Fallback factor from the source attachment: 0.5 for Align 2, 5 or 8, 1.0 for 3, 6 or
            // 9, and 0 otherwise. It is used for texts without explicit justification and for the
            // final overflow shift.
            switch (this.source.Align)
            {
                case 2:
                case 5:
                case 8:
                    baseFactor = 0.5;
                    break;

                case 3:
                case 6:
                case 9:
                    baseFactor = 1.0;
                    break;
            }
            for (int i = 0; i < this.dest.Count; i++)
            {
                int count = 0;
                int gapFlag = 0;
                double offset = 0.0;
                double gap = 0.0;
                CADText text = (CADText) this.dest.Entities[i];
                // The reduced-width margin counts as width already used on the row.
                double rowRight = text.Metrics.paragraphParams.reduceRect;
                justify = (text.JustificationMode == JustificationType.None) ? justify : text.JustificationMode;
                switch (justify)
                {
                    case JustificationType.Left:
                    case JustificationType.Distributed:
                    case JustificationType.Justified:
                        factor = 0.0;
                        break;

                    case JustificationType.Center:
                        factor = 0.5;
                        break;

                    case JustificationType.Right:
                        factor = 1.0;
                        break;

                    default:
                        factor = baseFactor;
                        break;
                }
                int paragraph = text.SecondaryIndex;
                do
                {
                    // The gap from the previous text is added only for texts without tab marks;
                    // tabbed texts keep their tab position.
                    if (text.Metrics.paragraphParams.t <= 0)
                    {
                        offset += gap;
                    }
                    if (text.Metrics.textPos == CADTextPos.None)
                    {
                        if (text.Metrics.paragraphParams.t <= 0)
                        {
                            text.InsertionPoint.X += offset;
                        }
                    }
                    else
                    {
                        bool isFraction = text.Metrics.textPos == CADTextPos.Fraction;
                        int first = count;
                        while (text.Metrics.textPos != CADTextPos.None)
                        {
                            text.InsertionPoint.X += offset - text.LeadingOffset;
                            if ((i + (++count)) == this.dest.Count)
                            {
                                break;
                            }
                            text = (CADText) this.dest.Entities[i + count];
                        }
                        // count is stepped back onto the group's last part, so the shared ++count
                        // below lands on the text after the group.
                        count--;
                        text = (CADText) this.dest.Entities[i + count];
                        offset -= text.LeadingOffset;
                        // Fraction parts are centred on the widest part of the group: with widths
                        // 4 and 2, the narrower part moves right by 1.
                        if (isFraction)
                        {
                            CADText part;
                            double maxWidth = 0.0;
                            double delta;
                            for (int j = first; j <= count; j++)
                            {
                                part = this.dest.Entities[i + j] as CADText;
                                maxWidth = Math.Max(maxWidth, part.Box.Width);
                            }
                            for (int j = first; j <= count; j++)
                            {
                                part = this.dest.Entities[i + j] as CADText;
                                delta = (maxWidth - part.Box.Width) / 2.0;
                                part.InsertionPoint.X += delta;
                            }
                        }
                    }
                    if ((i + (++count)) == this.dest.Count)
                    {
                        break;
                    }
                    // A text whose PrimaryIndex is 1 adds no trailing gap before the next one; a
                    // PrimaryIndex of 0 adds its full TrailingGap.
                    gapFlag = 1 - text.PrimaryIndex;
                    gap = text.TrailingGap * gapFlag;
                    text = (CADText) this.dest.Entities[i + count];
                }
                while (text.SecondaryIndex <= paragraph);
                // rowRight ends as reduceRect plus the last text's right edge plus the accumulated
                // offset.
                rowRight += this.dest.Entities[(i + count) - 1].Box.right + offset;
                // Rows wider than width record their offset, so the whole block can be shifted
                // afterwards by maxOverflow * baseFactor.
                if ((rowRight + offset) > width)
                {
                    maxOverflow = Math.Max(maxOverflow, offset);
                }
                // Example: width 20 and rowRight 14 give a shift of 3 for centre justification and
                // 6 for right justification.
                shift = (width - rowRight) * factor;
                factor = 0.0;
                // For distributed and justified rows, factor is reused as the step between texts.
                // Width 20, rowRight 14 and 4 texts give a step of 2, so the texts move by 0, 2, 4
                // and 6.
                if ((justify == JustificationType.Distributed) || (justify == JustificationType.Justified))
                {
                    if (count > 1)
                    {
                        factor = (width - rowRight) / (count - 1);
                    }
                }
                // Justified rows are spread only when more texts follow and the row's last text is
                // not a first line, so the final row keeps its natural spacing.
                if (justify == JustificationType.Justified)
                {
                    factor *= Convert.ToInt32(((i + count) < this.dest.Count) && !text.Metrics.paragraphParams.isFirstLine);
                }
                for (int j = 0; j < count; j++)
                {
                    text = (CADText) this.dest.Entities[i + j];
                    // Row shifts take effect only when wrapping to a width is active.
                    if (this.alignByWidth)
                    {
                        text.InsertionPoint.X += shift + (factor * j);
                    }
                }
                // Skips the rest of the row; the for loop's increment then moves to the next row's
                // first text.
                i += count - 1;
            }
            // A final pass moves every text by the overflow share and reloads it with the source's
            // converter.
            shift = maxOverflow * baseFactor;
            foreach (CADText text3 in this.dest.Entities)
            {
                if (this.alignByWidth)
                {
                    text3.InsertionPoint.X += shift;
                }
                text3.Loaded(this.source.Converter);
            }
        }

        /// <summary>
        /// Creates a blank run carrying the state in force at the read position. It takes the
        /// source's style and layer, the tops of the height, width and colour stacks, the pen X, a
        /// clone of textParse with offset and stack position cleared, and the current toggles,
        /// paragraph number and justification. Parse and ReadParams start every run from it.
        /// </summary>
        public CADText CreateDefaultText()
        {
            CADText text = new CADText { isMTextPart = true, Style = this.source.Style, Converter = this.source.Converter };
            text.ChangeByStyle(this.source.Style);
            text.WidthScale = this.widthStack[0];
            text.Layer = this.source.Layer;
            text.FontOverride = string.Empty;
            text.BaseHeight = this.heightStack[0];
            text.VAlignCode = 3;
            text.HAlign = 0;
            text.ajw = new DPoint(this.pos.X, 0.0, 0.0);
            text.InsertionPoint = text.ajw;
            text.Color = this.colorStack[0];
            text.Text = string.Empty;
            // Cloned so that later edits to this run's metrics don't alter the template shared by
            // the following runs.
            text.Metrics = (FontMetricsHolder) this.textParse.Clone();
            text.Metrics.offset = CAD2DPoint.Empty;
            text.Metrics.textPos = CADTextPos.None;
            text.lineWeightValue = this.source.aqr;
            text.SecondaryIndex = this.paragraphCounter;
            text.IsUnderline = this.underlineOn;
            text.IsStrikeout = this.strikeoutOn;
            text.IsFitToWidth = this.fitWidthOn;
            text.IsFractionStack = this.source.LineSpacingStyle == 2;
            text.JustificationMode = this.justification;
            return text;
        }

        /// <summary>
        /// Marks the run as a first line when it is the very first run or when breaks are pending.
        /// If breaks are pending and the run has content, it converts them into Metrics.offset.Y
        /// and starts the run at X 0; each carried copy is loaded with the text "@" to get a
        /// height. The first break counts height + below + dy only when nothing has been emitted
        /// yet, otherwise just dy, and each further break adds height + below + dy. Example: dest
        /// not empty, two breaks, dy 0.5, height 2 and below 0.4 give 0.5 + 2.9 = 3.4.
        /// </summary>
        private void ApplyLineBreaks(CADText text)
        {
            text.Metrics.paragraphParams.isFirstLine = ((this.listCarry.Count == 0) && (this.dest.Count == 0)) || (this.listCarry.Count > 0);
            if (this.listCarry.Count > 0)
            {
                // Empty runs leave the breaks pending, so they apply to the next run that has
                // text.
                if ((text.Text.Length > 0) || (text.UnicodeText.Length > 0))
                {
                    text.ajw.X = 0.0;
                    text.InsertionPoint.X = 0.0;
                    CADText carry = (CADText) this.listCarry[0];
                    carry.Text = "@";
                    this.converter.Loads(carry);
                    if (this.dest.Count == 0)
                    {
                        text.Metrics.offset.Y = this.GetTextHeight(carry) + this.fontParams.below + this.fontParams.dy;
                    }
                    else
                    {
                        text.Metrics.offset.Y = this.fontParams.dy;
                    }
                    for (int i = 1; i < this.listCarry.Count; i++)
                    {
                        carry = (CADText) this.listCarry[i];
                        carry.Text = "@";
                        this.converter.Loads(carry);
                        text.Metrics.offset.Y = text.Metrics.offset.Y + this.GetTextHeight(carry) + this.fontParams.below + this.fontParams.dy;
                    }
                    this.listCarry.Clear();
                }
            }
        }

        /// <summary>
        /// Copies the formatting of textBase onto a new part created when a run is split; the
        /// caller then replaces the text. Metrics are cloned so the two parts can be positioned
        /// separately, with offset, stack position and the first-line flag cleared.
        /// </summary>
        public void CopyTextOptions(CADText textBase, CADText text)
        {
            text.Style = textBase.Style;
            text.Converter = textBase.Converter;
            text.ChangeByStyle(textBase.Style);
            text.WidthScale = textBase.WidthScale;
            text.Layer = textBase.Layer;
            text.BaseHeight = textBase.BaseHeight;
            text.VAlignCode = textBase.VAlignCode;
            text.HAlign = textBase.HAlign;
            text.UsesWinFont = textBase.UsesWinFont;
            text.Color = textBase.Color;
            text.FontNameRaw = textBase.FontNameRaw;
            text.FontOverride = textBase.FontOverride;
            text.UsesShxFont = textBase.UsesShxFont;
            text.Text = textBase.Text;
            text.isMTextPart = true;
            text.Metrics = (FontMetricsHolder) textBase.Metrics.Clone();
            text.Metrics.offset = CAD2DPoint.Empty;
            text.Metrics.textPos = CADTextPos.None;
            text.Metrics.paragraphParams.isFirstLine = false;
            text.lineWeightValue = textBase.lineWeightValue;
            text.SkewAngle = textBase.SkewAngle;
            text.IsUnderline = textBase.IsUnderline;
            text.JustificationMode = textBase.JustificationMode;
            text.IsFractionStack = this.source.LineSpacingStyle == 2;
            // Italic in a non-Windows font is drawn as a 15-degree skew, as Parse does for
            // ordinary runs.
            if (!text.UsesWinFont && text.IsItalic)
            {
                text.SkewAngle = 15f;
            }
        }

        /// <summary>
        /// Moves textIndex to the next text and makes it the first text of a new row at X 0, with
        /// lenByRow set to its box width measured from Point.X. Past the end of dest, lenByRow
        /// takes the last text's right edge instead.
        /// </summary>
        private void StartNextRow(ref int textIndex)
        {
            textIndex++;
            CADText text;
            if (textIndex < this.dest.Count)
            {
                text = (CADText) this.dest.Entities[textIndex];
                text.InsertionPoint.X = 0.0;
                text.ajw.X = 0.0;
                this.converter.Loads(text);
                this.lenByRow = text.Box.right - text.Point.X;
                return;
            }
            text = (CADText) this.dest.Entities[this.dest.Count - 1];
            this.lenByRow = text.Box.right;
        }

        /// <summary>
        /// Saves the previous res2 into res1, then extends res2 with the next word of mTextString
        /// starting at i, including the space or CJK character that ends it. Returns false when
        /// nothing was left to add. Example: "ab cd ef" with i 3 and res2 "ab " gives res1 "ab ",
        /// res2 "ab cd " and i 6. SplitingText passes the two strings swapped, so there res1 grows
        /// and res2 keeps the last prefix.
        /// </summary>
        private bool AppendNextWord(ref string res1, ref string res2, string mTextString, ref int i)
        {
            int num2;
            bool flag = false;
            res1 = res2;
            num2 = mTextString.Length;
            while ((i < num2) && ((mTextString[i] != ' ') && !this.IsCjkChar(mTextString[i])))
            {
                flag = true;
                res2 = res2 + mTextString[i];
                i++;
            }
            if (i < num2)
            {
                flag = true;
                res2 = res2 + mTextString[i];
            }
            i++;
            return flag;
        }

        /// <summary>
        /// Sets res1 to mTextString cut after its first word, and i to the cut position. Leading
        /// spaces stay in the prefix, and the word ends at the next space or at a CJK character
        /// that follows other text. Example: "  ab cd" gives "  ab" with i 4.
        /// </summary>
        private void TakeFirstWord(ref string res1, string mTextString, ref int i)
        {
            res1 = mTextString;
            i = 0;
            bool flag = false;
            while (i < res1.Length)
            {
                if (res1[i] != ' ')
                {
                    if (flag && this.IsCjkChar(res1[i]))
                    {
                        break;
                    }
                    flag = true;
                }
                else if (flag)
                {
                    break;
                }
                i++;
            }
            res1 = res1.Remove(i, res1.Length - i);
        }

        /// <summary>
        /// Wraps the text at indexSplit so the current row stays within the available width. It
        /// grows a prefix word by word while it fits, trims it, and inserts the rest right after it
        /// as a new text that starts a row. Returns true when a remainder was inserted, and false
        /// when the text was empty or fit completely.
        /// </summary>
        public bool SplitingText(ref int ind, int indexSplit)
        {
            CADText text;
            CADText text2;
            int vIndex = 0;
            string res1 = string.Empty;
            string res2 = string.Empty;
            string mTextString;
            bool flag = false;
            text2 = (CADText) this.dest.Entities[indexSplit];
            if (text2.Text.Length <= 0)
            {
                return flag;
            }
            mTextString = text2.Text;
            this.TakeFirstWord(ref res1, mTextString, ref vIndex);
            text2.Text = res1;
            if (text2.UnicodeContent != string.Empty)
            {
                text2.UnicodeContent = res1;
            }
            this.converter.Loads(text2);
            // Available width is destWidth plus, for Windows fonts only, 0.107 of the base height
            // times AppliedStyle.art; Convert.ToInt32 zeroes this allowance for other fonts.
            double num = this.destWidth + ((Convert.ToInt32(text2.UsesWinFont) * text2.BaseHeight * 0.107) * text2.AppliedStyle.art);
            // If even the first word doesn't fit in the rest of the row, the text moves to a new
            // row of its own. Its leading spaces are dropped, and vIndex moves back by the number
            // of spaces removed.
            if (num < (Math.Abs(this.lenByRow) + this.GetBoxWidth(text2)))
            {
                text2.ajw.X = 0.0;
                text2.InsertionPoint.X = 0.0;
                text2.InsertionPoint.Y = 0.0;
                text2.Metrics.paragraphParams.isFirstLine = true;
                this.converter.Loads(text2);
                this.lenByRow = 0.0;
                res1 = res1.TrimStart(new char[0]);
                vIndex -= mTextString.Length - mTextString.TrimStart(new char[0]).Length;
                mTextString = mTextString.TrimStart(new char[0]);
            }
            // Grows the prefix one word at a time while the row still has room, and returns false
            // as soon as the whole text fits, leaving it unsplit.
            while (num > (this.lenByRow + this.GetBoxWidth(text2)))
            {
                if (res1 == mTextString)
                {
                    return false;
                }
                if (!this.AppendNextWord(ref res2, ref res1, mTextString, ref vIndex))
                {
                    break;
                }
                text2.Text = res1;
                if (text2.UnicodeContent != string.Empty)
                {
                    text2.UnicodeContent = res1;
                }
                this.converter.Loads(text2);
            }
            // A prefix ending in a space or a CJK break character is measured without that
            // character, and kept in the shorter form if it fits.
            if (res1.Length > 1)
            {
                if ((res1[res1.Length - 1] == ' ') || this.IsCjkChar(res1[res1.Length - 1]))
                {
                    res1 = res1.Remove(res1.Length - 1, 1);
                    text2.Text = res1;
                    if (text2.UnicodeContent != string.Empty)
                    {
                        text2.UnicodeContent = res1;
                    }
                    this.converter.Loads(text2);
                    if (num > (this.lenByRow + this.GetBoxWidth(text2)))
                    {
                        res2 = res1;
                    }
                }
            }
            // When the loop added no word, the first word is kept anyway.
            if (res2.Length == 0)
            {
                res2 = res1;
            }
            res2 = res2.TrimEnd(new char[0]);
            text2.Text = res2;
            if (text2.UnicodeContent != string.Empty)
            {
                text2.UnicodeContent = res2;
            }
            this.converter.Loads(text2);
            // vIndex moves past spaces after the cut. For "ab cd" with prefix "ab" it stays at 2,
            // so the remainder is " cd", which is trimmed to "cd" below.
            vIndex = res2.Length;
            res1 = mTextString;
            int length = res1.Length;
            while (true)
            {
                if ((vIndex + 1) >= length)
                {
                    vIndex = length;
                    break;
                }
                if (res1[vIndex + 1] != ' ')
                {
                    break;
                }
                vIndex++;
            }
            res1 = res1.Remove(0, vIndex);
            flag = res1.Length > 0;
            // Distrib first splits a justified or distributed last entry. The remainder is then
            // placed as a new row start at X 0 and Y 0, with no tab marks.
            if (flag)
            {
                this.Distrib(ref ind, ref indexSplit);
                text = new CADText();
                text.Metrics = new FontMetricsHolder();
                this.CopyTextOptions(text2, text);
                text.Metrics.paragraphParams.isFirstText = true;
                text.Metrics.paragraphParams.t = 0;
                res1 = res1.TrimStart(new char[0]);
                text.Text = res1;
                if (text.UnicodeContent != string.Empty)
                {
                    text.UnicodeContent = res1;
                }
                text.ajw.X = 0.0;
                text.InsertionPoint.X = 0.0;
                text.InsertionPoint.Y = 0.0;
                this.converter.OnCreate(text);
                this.dest.Entities.Insert(indexSplit + 1, text);
                this.converter.Loads(text);
            }
            return flag;
        }

        /// <summary>
        /// Cuts a last entry in justified or distributed mode into separate entities that AlignRows
        /// can spread. Justified mode splits after each space; distributed mode splits after every
        /// character, because IndexOf of an empty string returns 0. Each piece after the first is
        /// appended to dest with the previous piece's options and with indents and tabs cleared,
        /// and both caller indices advance by one per piece. Example: justified "a b c" becomes "a
        /// ", "b " and "c".
        /// </summary>
        private void Distrib(ref int i, ref int j)
        {
            CADText aText = this.dest.Entities[this.dest.Count - 1] as CADText;
            if ((aText.JustificationMode == JustificationType.Justified) || (aText.JustificationMode == JustificationType.Distributed))
            {
                string str = (aText.JustificationMode == JustificationType.Justified) ? " " : string.Empty;
                string text = aText.Text;
                int num = text.IndexOf(str) + 1;
                while (num > 0)
                {
                    aText.Text = text.Substring(0, num);
                    aText.UnicodeContent = aText.Text;
                    this.converter.Loads(aText);
                    text = text.Substring(num, text.Length - num);
                    if (text.Length == 0)
                    {
                        return;
                    }
                    i++;
                    j++;
                    aText = new CADText();
                    aText.Metrics = new FontMetricsHolder();
                    this.CopyTextOptions(this.dest.Entities[this.dest.Count - 1] as CADText, aText);
                    aText.Metrics.paragraphParams.isFirstText = false;
                    aText.Metrics.paragraphParams.isFirstLine = false;
                    aText.Metrics.paragraphParams.i = 0.0;
                    aText.Metrics.paragraphParams.l = 0.0;
                    aText.Metrics.paragraphParams.t = 0;
                    aText.Text = text;
                    aText.UnicodeContent = text;
                    // A non-zero ajw.X keeps MeasureRow from treating the piece as a row start, so
                    // all the pieces stay on one row.
                    aText.ajw.X = aText.BaseHeight;
                    aText.InsertionPoint.X = 0.0;
                    aText.InsertionPoint.Y = 0.0;
                    this.dest.Entities.Add(aText);
                    num = text.IndexOf(str) + 1;
                }
                this.converter.Loads(aText);
            }
        }

        /// <summary>
        /// Wraps the most recently appended run, plus any text inserted after it, to destWidth.
        /// lenByRow collects the width of each text. When it passes the width plus the trailing
        /// gap, the row is broken at a space or CJK character in this text or the previous one,
        /// either moving a whole text to the next row or splitting it with SplitingText. A pending
        /// tab first positions the run, and reduceRect narrows the width for the loop only.
        /// </summary>
        public void DivisionString()
        {
            int index = this.dest.Count - 1;
            int num4;
            int indexSplit;
            int num6;
            CADText aText = (CADText) this.dest.Entities[index];
            // A run that already starts a new row resets the used width.
            if (aText.ajw.X == 0.0)
            {
                this.lenByRow = 0.0;
            }
            CADText text3;
            // With a pending tab and a left indent, the row is narrowed. Without an indent, the
            // first word is measured at the tab position, and lenByRow starts there if the word
            // fits.
            if (this.tabPending)
            {
                this.tabPending = false;
                if (this.leftIndent != 0.0)
                {
                    this.destWidth -= this.leftIndent;
                    this.lenByRow = 0.0;
                }
                else
                {
                    double textTab = this.GetTextTab(aText);
                    indexSplit = this.FindBreakIndex(aText.Text);
                    if (indexSplit != -1)
                    {
                        aText = new CADText();
                        aText.AssignEntity(this.dest.Entities[index]);
                        aText.Text = aText.Text.Substring(0, indexSplit);
                        aText.UnicodeContent = aText.Text;
                        this.converter.Loads(aText);
                    }
                    if ((textTab + aText.BoundsRect.Width) <= this.destWidth)
                    {
                        this.lenByRow = textTab;
                    }
                }
            }
            this.destWidth -= aText.Metrics.paragraphParams.reduceRect;
            while (index < this.dest.Count)
            {
                aText = (CADText) this.dest.Entities[index];
                this.lenByRow += aText.BoundsRect.right - aText.ajw.X;
                // Void texts never trigger a break.
                if ((this.lenByRow > (this.destWidth + aText.TrailingGap)) && !aText.IsVoid)
                {
                    // After a group has ended, at full row width the left indent narrows the row
                    // and the first-line indent counts toward the used width.
                    if (this.outsideGroup && (this.destWidth == this.GetRectWidth(aText)))
                    {
                        this.destWidth -= this.leftIndent;
                        this.lenByRow += aText.Metrics.paragraphParams.i * Convert.ToInt32(aText.Metrics.paragraphParams.isFirstLine);
                    }
                    num4 = index;
                    // Removes this text's own width again, because the row is remeasured after the
                    // break.
                    this.lenByRow -= aText.BoundsRect.right - aText.ajw.X;
                    indexSplit = this.FindBreakIndex(aText.Text);
                    // With no break character in this text, it falls back to the previous text,
                    // breaking at that text's first space, or after its last character when it
                    // ends with a space, and removes that text's width as well.
                    if ((indexSplit == -1) && (index > 0))
                    {
                        num4 = index - 1;
                        text3 = (CADText) this.dest.Entities[num4];
                        indexSplit = text3.Text.IndexOf(" ");
                        num6 = text3.Text.Length - 1;
                        if ((num6 > -1) && (text3.Text[num6] == ' '))
                        {
                            indexSplit = text3.Text.Length;
                        }
                        this.lenByRow -= text3.BoundsRect.right - text3.ajw.X;
                    }
                    if (indexSplit > -1)
                    {
                        // A break at the very end of a text moves the next text to a new row
                        // without splitting anything.
                        if (indexSplit == ((CADText) this.dest.Entities[num4]).Text.Length)
                        {
                            this.StartNextRow(ref num4);
                        }
                        else if (this.SplitingText(ref index, num4))
                        {
                            this.lenByRow = 0.0;
                            this.pos.X = 0.0;
                        }
                        else
                        {
                            // The text fit completely even though the row overflowed, so it goes
                            // to a new row with its leading spaces removed.
                            aText.Text = aText.Text.TrimStart(new char[0]);
                            aText.UnicodeContent = aText.UnicodeContent.TrimStart(new char[0]);
                            this.StartNextRow(ref num4);
                        }
                    }
                }
                else if (aText.JustificationMode == JustificationType.Distributed)
                {
                    num4 = index;
                    this.Distrib(ref index, ref num4);
                }
                index++;
            }
            // Adds back the reduceRect of the last text examined.
            this.destWidth += aText.Metrics.paragraphParams.reduceRect;
        }

        /// <summary>
        /// Returns the index where a text may be broken: its first space, else its first CJK
        /// character, else -1.
        /// </summary>
        private int FindBreakIndex(string text)
        {
            int num = text.IndexOf(" ");
            if (num >= 0)
            {
                return num;
            }
            for (int i = 0; i < text.Length; i++)
            {
                if (this.IsCjkChar(text[i]))
                {
                    return i;
                }
            }
            return num;
        }

        /// <summary>
        /// Height of a two-level stack: the baseline-box heights of upper and lower, plus the
        /// descent of upper as the gap between them. Passing the same text twice gives twice that
        /// text's baseline height plus its descent.
        /// </summary>
        private double GetStackHeight(CADText upper, CADText lower)
        {
            return ((((upper.BaselineRect.top - upper.BaselineRect.bottom) + lower.BaselineRect.top) - lower.BaselineRect.bottom) + upper.Metrics.fontParams.below);
        }

        /// <summary>
        /// Scans from position over one row and reports its measures through the ref parameters. A
        /// row starts at a text whose ajw.X is 0, unless that text is a denominator, and ends just
        /// before the next such text, where position is left. kind records the most complex stack
        /// in the row: 0 plain, 2 upper index, 3 lower part or denominator, 4 fraction or indexes,
        /// 5 '#' stacks with two parts, 6 '#' stacks with one part. maxHeight and tallest track the
        /// tallest plain text, and maxSubHeight the tallest stack.
        /// </summary>
        private void MeasureRow(ref CADText text, ref byte valign, ref bool rowEnd, ref int rowStart, ref int position, ref double maxSubHeight, ref double maxHeight, ref CADText tallest, ref int kind, ref double maxDy, int count)
        {
            double height;
            double subHeight = 0.0;
            valign = 0;
            rowEnd = true;
            rowStart = position;
            maxHeight = -1.0;
            maxSubHeight = -1.0;
            tallest = null;
            kind = 0;
            maxDy = 0.0;
            while (position < count)
            {
                text = (CADText) this.dest.Entities[position];
                // isFirstText is recomputed for every text here: it is cleared while scanning,
                // then set again only on the row's first text when that text has no tab marks.
                text.Metrics.paragraphParams.isFirstText = false;
                if ((text.ajw.X == 0.0) && (text.Metrics.textPos != CADTextPos.Denominator))
                {
                    // rowEnd starts true, so the row's own first text flips it to false, and the
                    // next row start flips it back and stops the scan.
                    rowEnd = !rowEnd;
                }
                if (rowEnd)
                {
                    break;
                }
                if (text.Metrics.fontParams.dy > maxDy)
                {
                    maxDy = text.Metrics.fontParams.dy;
                }
                if (valign < text.VAlignCode)
                {
                    valign = text.VAlignCode;
                }
                height = this.GetTextHeight(text);
                switch (text.Metrics.textPos)
                {
                    case CADTextPos.None:
                        if (maxHeight < height)
                        {
                            maxHeight = height;
                            tallest = text;
                        }
                        break;

                    case CADTextPos.HiWord:
                        if (kind < 2)
                        {
                            kind = 2;
                        }
                        subHeight = this.GetStackHeight(text, text);
                        if (maxSubHeight < subHeight)
                        {
                            maxSubHeight = subHeight;
                        }
                        break;

                    case CADTextPos.Denominator:
                    case CADTextPos.LowWord:
                        if (kind < 3)
                        {
                            kind = 3;
                        }
                        // A lower part adds its box height to an accumulated upper part, and also
                        // does so when its VAlign is below 4; otherwise its own stack height is
                        // used. The accumulator is reset whenever a new maximum is taken.
                        if ((subHeight > 0.0) || (text.VAlign < 4))
                        {
                            subHeight += text.Box.Height;
                        }
                        else
                        {
                            subHeight = this.GetStackHeight(text, text);
                        }
                        if (maxSubHeight < subHeight)
                        {
                            maxSubHeight = subHeight;
                            subHeight = 0.0;
                        }
                        break;

                    case CADTextPos.Fraction:
                    case CADTextPos.Indexes:
                        if (kind < 4)
                        {
                            kind = 4;
                        }
                        // Fraction numerators are underlined, and their height plus descent starts
                        // the stack height for the denominator that follows.
                        if (text.Metrics.textPos == CADTextPos.Fraction)
                        {
                            text.IsUnderline = true;
                            subHeight += text.Box.Height + text.Metrics.fontParams.below;
                        }
                        else
                        {
                            // For indexes, position is advanced an extra time, so the scan skips
                            // the next entry.
                            subHeight = this.GetStackHeight(text, (CADText) this.dest.Entities[position]);
                            position++;
                        }
                        if (maxSubHeight < subHeight)
                        {
                            maxSubHeight = subHeight;
                        }
                        break;

                    case CADTextPos.DivisionHi:
                    case CADTextPos.DivisionLow:
                        if (kind < 5)
                        {
                            kind = 5;
                        }
                        subHeight = this.GetDivisionHeight(text);
                        if (maxSubHeight < subHeight)
                        {
                            maxSubHeight = subHeight;
                        }
                        break;

                    case CADTextPos.Division:
                    case CADTextPos.DivisionD:
                        if (kind < 6)
                        {
                            kind = 6;
                        }
                        subHeight = text.Metrics.fontParams.above;
                        if (maxSubHeight < subHeight)
                        {
                            maxSubHeight = subHeight;
                        }
                        break;
                }
                position++;
            }
            if ((rowStart > -1) && (rowStart < count))
            {
                text = (CADText) this.dest.Entities[rowStart];
                text.Metrics.paragraphParams.isFirstText = text.Metrics.paragraphParams.t == 0;
            }
        }

        /// <summary>
        /// Twice the bounds height of a text, used as the height of a '#' stack part.
        /// </summary>
        private double GetDivisionHeight(CADText text)
        {
            return ((text.BoundsRect.top - text.BoundsRect.bottom) * 2.0);
        }

        /// <summary>
        /// Removes leading whitespace from a paragraph's first text once that text has been wrapped
        /// off the first line. Texts that are void, or marked dirty by a paragraph break, keep
        /// their leading whitespace.
        /// </summary>
        private void TrimParagraphStart(CADText aText)
        {
            if ((!aText.IsVoid && !aText.IsDirty) && (aText.Metrics.paragraphParams.isFirstText && !aText.Metrics.paragraphParams.isFirstLine))
            {
                aText.Text = aText.Text.TrimStart(new char[0]);
                aText.UnicodeContent = aText.Text;
            }
        }

        /// <summary>
        /// Sets the insertion X of the text at position within the row that starts at rowStart. A
        /// following text starts at the previous right bound plus that text's trailing gap scaled
        /// by its PrimaryIndex, or one source height past it when a %%v cell separator comes before
        /// this text. Denominators are placed under their numerator. Outside cell mode, the first
        /// texts of left-attached paragraphs get their indents, and tabbed texts get their tab X.
        /// </summary>
        private void PlaceHorizontally(int position, CADText text, int rowStart)
        {
            CADText prev;
            CADText prev2;
            CADTextPos prevPos;
            if (position > rowStart)
            {
                prev = (CADText) this.dest.Entities[position - 1];
                // After a fraction or index stack, the wider of numerator and denominator decides
                // where the next text begins.
                if ((prev.Metrics.textPos == CADTextPos.Denominator) && ((position - 1) > rowStart))
                {
                    prev2 = (CADText) this.dest.Entities[position - 2];
                    prevPos = prev2.Metrics.textPos;
                    if ((prevPos == CADTextPos.Fraction) || (prevPos == CADTextPos.Indexes))
                    {
                        if (prev2.BoundsRect.right > prev.BoundsRect.right)
                        {
                            prev = prev2;
                        }
                    }
                }
                if (text.Metrics.hasLine)
                {
                    text.InsertionPoint.X = (prev.BoundsRect.right + this.source.Height) - text.Metrics.fontParams.left;
                }
                else
                {
                    text.InsertionPoint.X = prev.BoundsRect.right + (prev.TrailingGap * prev.PrimaryIndex);
                }
            }
            else
            {
                prev = null;
                // In cell mode the first text of a row is indented by half a source height.
                if (this.cells != null)
                {
                    text.InsertionPoint.X += this.source.Height * 0.5;
                }
            }
            if (prev != null)
            {
                prevPos = prev.Metrics.textPos;
            }
            else
            {
                prevPos = CADTextPos.None;
            }
            if (text.Metrics.textPos == CADTextPos.DivisionD)
            {
                text.InsertionPoint.X += text.Metrics.fontParams.dx;
            }
            if ((prev != null) && (prev.Metrics.textPos == CADTextPos.Division))
            {
                text.InsertionPoint.X += prev.Metrics.fontParams.dx;
            }
            bool stacked = (prev != null) && (text.Metrics.textPos == CADTextPos.Denominator) && ((prevPos == CADTextPos.Fraction) || (prevPos == CADTextPos.Indexes));
            if (stacked)
            {
                text.InsertionPoint.X = prev.InsertionPoint.X;
            }
            else if (this.cells == null)
            {
                bool leftAligned = (this.source.Align == 1) || (this.source.Align == 4) || (this.source.Align == 7);
                // Example: a first-line indent of -1 and a left indent of 0.5 on a first line give
                // -0.5, which is clamped to 0; on later lines the text starts at 0.5.
                if (text.Metrics.paragraphParams.isFirstText & leftAligned)
                {
                    text.InsertionPoint.X = (text.Metrics.paragraphParams.i * Convert.ToInt32(text.Metrics.paragraphParams.isFirstLine)) + text.Metrics.paragraphParams.l;
                    if (text.Metrics.paragraphParams.isFirstLine && (text.Metrics.paragraphParams.i < 0.0) && (text.InsertionPoint.X < 0.0))
                    {
                        text.InsertionPoint.X = 0.0;
                    }
                }
                if (text.Metrics.paragraphParams.t > 0)
                {
                    text.InsertionPoint.X = this.GetTextTab(text);
                }
            }
            if ((position == rowStart) || (text.Metrics.paragraphParams.t > 0))
            {
                text.InsertionPoint.X -= text.LeadingOffset;
            }
            // A row start pushed beyond destWidth goes back to X 0, provided a third of its base
            // height is less than destWidth.
            if ((position == rowStart) && ((text.BaseHeight / 3.0) < this.destWidth) && (text.InsertionPoint.X > this.destWidth))
            {
                text.InsertionPoint.X = 0.0;
            }
        }

        /// <summary>
        /// Sets the baseline of a stacked part from pos.Y. When the stack fits (centered), the part
        /// is centred in rowHeight: a row height of 4 and a stack height of 3 put it 0.5 below
        /// pos.Y. Otherwise valign 3 moves it by the difference between the row text's base height
        /// and rowHeight, valign 4 moves it by half of that, and any other value leaves it at
        /// pos.Y.
        /// </summary>
        private void PlaceVertically(CADText text, CADText measured, CADText rowText, bool centered, double rowHeight, byte valign)
        {
            text.VAlignCode = 3;
            if (centered)
            {
                text.InsertionPoint.Y = this.pos.Y - ((rowHeight - this.GetStackHeight(measured, measured)) * 0.5);
                return;
            }
            text.InsertionPoint.Y = this.pos.Y;
            switch (valign)
            {
                case 3:
                    text.InsertionPoint.Y -= rowText.BaseHeight - rowHeight;
                    return;

                case 4:
                    text.InsertionPoint.Y -= (rowText.BaseHeight - rowHeight) * 0.5;
                    return;
            }
        }

        /// <summary>
        /// Same rule for '#' stacks, measured with GetDivisionHeight and the row text's Height. In
        /// the non-centred case the offset is applied to measured, which the callers pass as the
        /// same text.
        /// </summary>
        private void PlaceDivisionVertically(CADText text, CADText measured, CADText rowText, bool centered, double rowHeight, byte valign)
        {
            text.VAlignCode = 3;
            if (centered)
            {
                text.InsertionPoint.Y = this.pos.Y - ((rowHeight - this.GetDivisionHeight(measured)) * 0.5);
                return;
            }
            text.InsertionPoint.Y = this.pos.Y;
            switch (valign)
            {
                case 3:
                    measured.InsertionPoint.Y -= rowText.Height - rowHeight;
                    return;

                case 4:
                    measured.InsertionPoint.Y -= (rowText.Height - rowHeight) * 0.5;
                    return;
            }
        }

        /// <summary>
        /// Places one row measured by MeasureRow, then moves pos.Y to the next baseline. pos.Y
        /// first drops by the row's break offset from ApplyLineBreaks, by a small extra amount for
        /// strikeout text, and by the paragraph step when a new paragraph begins. Plain rows align
        /// every baseline to the tallest text. Stacked rows place each part by its stack position
        /// and choose as leader the part that reaches furthest from pos.Y. direction is +1 or -1
        /// and flips every vertical step.
        /// </summary>
        private void ArrangeRow(ref CADText text, int rowStart, int direction, CADText tallest, double maxHeight, int kind, ref double maxDy, bool exactSpacing, int rowEnd, double spacingFactor, double subHeight, CADText referenceText, byte valign, ref int lastParagraph)
        {
            int current;
            bool fits;
            double rowHeight;
            double lineHeight = 0.0;
            CADText upper;
            CADText leader = (CADText) this.dest.Entities[rowStart];
            this.textParse = leader.Metrics;
            // Extra drop for strikeout: the magnitude of fontParams.bottom, or two thirds of the
            // descent when bottom is zero (a descent of 0.6 gives 0.4).
            rowHeight = (Math.Abs(this.textParse.fontParams.bottom) < 1E-09) ? ((this.textParse.fontParams.below * 2.0) / 3.0) : -this.textParse.fontParams.bottom;
            this.pos.Y -= direction * (this.textParse.offset.Y + (Convert.ToInt32(leader.IsStrikeout && (this.source.linkedText == null)) * rowHeight));
            // SecondaryIndex increases at each paragraph break, so the paragraph step is added
            // once per paragraph.
            if (leader.SecondaryIndex > lastParagraph)
            {
                this.pos.Y -= direction * this.textParse.paragraphParams.paragraphStepY;
                lastParagraph = leader.SecondaryIndex;
            }
            if ((this.dest.Count == 1) && (this.source.linkedText == null))
            {
                this.pos.Y -= text.VerticalGap;
            }
            leader = tallest;
            rowHeight = maxHeight;
            double step;
            if (kind == 0)
            {
                // Exact spacing ignores the per-text dy.
                if (exactSpacing)
                {
                    maxDy = 0.0;
                }
                // An empty row returns without advancing pos.Y.
                if (tallest.IsEmpty || text.IsEmpty)
                {
                    return;
                }
                for (current = rowStart; current < rowEnd; current++)
                {
                    text = (CADText) this.dest.Entities[current];
                    this.TrimParagraphStart(text);
                    this.textParse = text.Metrics;
                    text.ajw = DPoint.Empty;
                    this.PlaceHorizontally(current, text, rowStart);
                    // Example: tallest base height 5, this text 2.5, maxDy 0, factor 1 and
                    // direction 1 give Y = pos.Y - 2.5.
                    text.InsertionPoint.Y = this.pos.Y - ((direction * spacingFactor) * ((tallest.BaseHeight - text.BaseHeight) + maxDy));
                    this.converter.Loads(text);
                }
            }
            else
            {
                // A missing stack height falls back to the tallest text's base height, or to the
                // source height when the row has no plain text.
                if (subHeight < CADMath.accuracy)
                {
                    if (tallest == null)
                    {
                        subHeight = this.source.Height;
                    }
                    else
                    {
                        subHeight = tallest.BaseHeight;
                    }
                }
                // fits is true when the stack is at least as tall as the tallest plain text's
                // ascent. Stacks are then centred, and plain text is shifted according to valign
                // instead.
                fits = (tallest == null) || (subHeight >= tallest.Metrics.fontParams.above);
                for (current = rowStart; current < rowEnd; current++)
                {
                    text = (CADText) this.dest.Entities[current];
                    this.TrimParagraphStart(text);
                    text.ajw = DPoint.Empty;
                    this.PlaceHorizontally(current, text, rowStart);
                    switch (text.Metrics.textPos)
                    {
                        case CADTextPos.HiWord:
                            this.PlaceVertically(text, text, referenceText, fits, subHeight, valign);
                            lineHeight = text.BaselineRect.top - text.BaselineRect.bottom;
                            break;

                        case CADTextPos.Denominator:
                        case CADTextPos.LowWord:
                        {
                            int vAlign = text.VAlign;
                            this.PlaceVertically(text, text, referenceText, fits, subHeight, valign);
                            CADText above = text;
                            if (current > 0)
                            {
                                above = this.dest.Entities[current - 1] as CADText;
                            }
                            // A lower part that is not under an upper part stays where
                            // PlaceVertically put it when its VAlign is below 4; otherwise it is
                            // dropped by its own baseline height plus descent.
                            if ((above.Metrics.textPos != CADTextPos.Fraction) && (above.Metrics.textPos != CADTextPos.HiWord))
                            {
                                if (vAlign < 4)
                                {
                                    break;
                                }
                                above = text;
                            }
                            text.InsertionPoint.Y = ((text.InsertionPoint.Y - above.BaselineRect.top) + above.BaselineRect.bottom) - above.Metrics.fontParams.below;
                            lineHeight = text.BaselineRect.top - text.BaselineRect.bottom;
                            break;
                        }
                        // Consumes two entries. The numerator is placed by the stack rule, and the
                        // denominator goes right under it, one numerator baseline height plus
                        // descent lower; both are then reloaded.
                        case CADTextPos.Fraction:
                        case CADTextPos.Indexes:
                            upper = text;
                            current++;
                            text = (CADText) this.dest.Entities[current];
                            text.VAlignCode = 3;
                            this.PlaceVertically(upper, text, referenceText, fits, subHeight, valign);
                            text.ajw = DPoint.Empty;
                            this.PlaceHorizontally(current, text, rowStart);
                            text.InsertionPoint.Y = ((upper.InsertionPoint.Y - upper.BaselineRect.top) + upper.BaselineRect.bottom) - upper.Metrics.fontParams.below;
                            this.converter.Loads(upper);
                            lineHeight = text.BaselineRect.top - text.BaselineRect.bottom;
                            break;

                        case CADTextPos.Division:
                        case CADTextPos.DivisionHi:
                            this.PlaceDivisionVertically(text, text, referenceText, fits, subHeight, valign);
                            lineHeight = text.BoundsRect.top - text.BoundsRect.bottom;
                            break;

                        case CADTextPos.DivisionLow:
                        case CADTextPos.DivisionD:
                            this.PlaceDivisionVertically(text, text, referenceText, fits, subHeight, valign);
                            lineHeight = text.BoundsRect.top - text.BoundsRect.bottom;
                            // Lower '#' parts are dropped one bounds height below where
                            // PlaceDivisionVertically put them.
                            text.InsertionPoint.Y -= text.BoundsRect.top - text.BoundsRect.bottom;
                            break;

                        default:
                            // Plain text in a stacked row shares the tallest text's top line, less
                            // its own dy. When the stack fits, valign 3, 4 and 5 add 1, 0.5 and
                            // 1.6 times the difference between the tallest text's base height and
                            // the stack height.
                            text.InsertionPoint.Y = this.pos.Y - ((tallest.Metrics.fontParams.above - text.Metrics.fontParams.above) + text.Metrics.fontParams.dy);
                            if (fits)
                            {
                                switch (valign)
                                {
                                    case 3:
                                        text.InsertionPoint.Y += tallest.BaseHeight - subHeight;
                                        break;

                                    case 4:
                                        text.InsertionPoint.Y += (tallest.BaseHeight - subHeight) * 0.5;
                                        break;

                                    case 5:
                                        text.InsertionPoint.Y += (tallest.BaseHeight - subHeight) * 1.6;
                                        break;
                                }
                            }
                            text.VAlignCode = 3;
                            lineHeight = this.GetTextHeight(text);
                            break;
                    }
                    this.converter.Loads(text);
                    // Keeps as leader the text whose Y lies furthest from its line height; the
                    // leader's Point1 sets the next baseline.
                    if ((leader == null) || (Math.Abs(leader.InsertionPoint.Y - rowHeight) < Math.Abs(text.InsertionPoint.Y - lineHeight)))
                    {
                        leader = text;
                        rowHeight = lineHeight;
                    }
                }
            }
            this.textParse = leader.Metrics;
            // Row step: rowHeight plus the sample descent, or forcedStepY times (rowHeight plus
            // the leader's descent) when forcedStepY is a number. Example: rowHeight 2.5, descent
            // 0.5, factor 1, direction 1 and leader Point1.Y -2.5 give a next pos.Y of -5.5.
            step = double.IsNaN(this.textParse.paragraphParams.forcedStepY) ? (rowHeight + this.fontParams.below) : (this.textParse.paragraphParams.forcedStepY * (rowHeight + this.textParse.fontParams.below));
            this.pos.Y = leader.Point1.Y - ((spacingFactor * direction) * step);
        }

        /// <summary>
        /// Vertical layout pass. Starting at pos.Y 0, it alternates MeasureRow, which advances
        /// position to the next row start, with ArrangeRow, which places the measured row. Stacked
        /// rows use the tallest text as the reference for valign offsets.
        /// </summary>
        public void LevelingString()
        {
            int rowStart;
            int position;
            int kind = 0;
            int count;
            int lastParagraph = -1;
            double maxHeight = 0.0;
            double subHeight = 0.0;
            double maxDy = 0.0;
            double spacingFactor;
            CADText text = null;
            CADText tallest = null;
            bool rowEnd = false;
            bool exactSpacing;
            byte valign = 0;
            // direction is +1 when the converter's IsCrossoverMatrix is true, and 1 - (1 << 1) =
            // -1 otherwise.
            int direction = 1 - (Convert.ToInt32(!this.converter.IsCrossoverMatrix) << 1);
            rowStart = 0;
            position = 0;
            count = this.dest.Count;
            this.pos.Y = 0.0;
            // LineSpacingStyle 2 sets exactSpacing, which drops dy from plain-row baselines.
            exactSpacing = this.source.LineSpacingStyle == 2;
            spacingFactor = this.source.LineSpacingFactor;
            while ((position < count) && (position != -1))
            {
                this.MeasureRow(ref text, ref valign, ref rowEnd, ref rowStart, ref position, ref subHeight, ref maxHeight, ref tallest, ref kind, ref maxDy, count);
                this.ArrangeRow(ref text, rowStart, direction, tallest, maxHeight, kind, ref maxDy, exactSpacing, position, spacingFactor, subHeight, tallest, valign, ref lastParagraph);
            }
        }

        /// <summary>
        /// Pads the numerator with spaces on both sides so it centres over a longer denominator.
        /// padding = round((denominator length - numerator length) / 2 - 0.5), using Math.Round's
        /// default rounding to even. "1" over "12345" gives round(1.5) = 2, so the numerator
        /// becomes "  1  "; "1" over "100" gives round(0.5) = 0 and no padding.
        /// </summary>
        private void CenterFraction(ref int padding, CADText text, CADText pairText)
        {
            padding = (int) Math.Round((double) (((pairText.Text.Length - text.Text.Length) / 2.0) - 0.5));
            string str = string.Empty;
            for (int i = 0; i < padding; i++)
            {
                str = str + " ";
            }
            if (padding < 0)
            {
                pairText.Text = pairText.Text + str;
            }
            else if (padding > 0)
            {
                text.Text = str + text.Text + str;
            }
            if (text.UnicodeContent != string.Empty)
            {
                text.UnicodeContent = text.Text;
            }
        }

        /// <summary>
        /// Splits a stack run into its parts and returns the kind found: '/' gives Fraction, else
        /// '^' gives Indexes, else '#' gives Denominator, else None. The text before the separator
        /// stays in this entity, and the rest after any spaces goes into a new pair entity appended
        /// to dest. When the upper part is blank, this entity itself becomes the lower part
        /// instead. Finally pos.X moves past the wider part, so the next run starts after the
        /// stack.
        /// </summary>
        public CADTextPos MakeFraction(CADText text)
        {
            int i;
            int splitIndex;
            int padding = 0;
            CADText pair = null;
            splitIndex = text.Text.IndexOf("/");
            string rest;
            string tail;
            CADTextPos kind;
            if (splitIndex == -1)
            {
                splitIndex = text.Text.IndexOf("^");
                if (splitIndex > -1)
                {
                    kind = CADTextPos.Indexes;
                }
                else if ((splitIndex = text.Text.IndexOf("#")) > -1)
                {
                    kind = CADTextPos.Denominator;
                }
                else
                {
                    kind = CADTextPos.None;
                }
            }
            else
            {
                kind = CADTextPos.Fraction;
            }
            if (kind != CADTextPos.None)
            {
                rest = text.Text;
                // For a non-leading '/' and the other separators, the upper text is cut at the
                // separator. It is marked Division for '#' and HiWord otherwise until its pair is
                // known.
                if (((kind == CADTextPos.Fraction) && (splitIndex > 0)) || ((int) kind > 1))
                {
                    text.Text = rest.Substring(0, splitIndex);
                    if (text.UnicodeContent != string.Empty)
                    {
                        text.UnicodeContent = text.Text;
                    }
                    if (kind == CADTextPos.Denominator)
                    {
                        text.Metrics.textPos = CADTextPos.Division;
                    }
                    else
                    {
                        text.Metrics.textPos = CADTextPos.HiWord;
                    }
                    this.converter.Loads(text);
                    rest = rest.Remove(0, splitIndex + 1);
                    splitIndex = -1;
                    // splitIndex becomes the first non-space character of the remainder, or -1
                    // when nothing but spaces follows.
                    for (i = 0; i < rest.Length; i++)
                    {
                        if (rest[i] != ' ')
                        {
                            splitIndex = i;
                            break;
                        }
                    }
                }
                else
                {
                    // Otherwise the whole run becomes a lower part with no pair. When it has more
                    // than two characters, its first character is removed along with any
                    // separators or spaces after it: "/ 3" becomes "3".
                    splitIndex = -1;
                    text.Metrics.textPos = CADTextPos.LowWord;
                    i = 1;
                    if (i < (text.Text.Length - 1))
                    {
                        text.UnicodeContent = string.Empty;
                        while (text.Text.Length > 0)
                        {
                            if ((i < text.Text.Length) && ((text.Text[i] == '/') || (text.Text[i] == ' ') || (text.Text[i] == '^') || (text.Text[i] == '#')))
                            {
                                text.Text = text.Text.Remove(0, 1);
                                if (i > 0)
                                {
                                    i--;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
                if (splitIndex > -1)
                {
                    tail = rest.Substring(splitIndex, rest.Length - splitIndex);
                    // A non-blank upper part gets a pair entity for the lower text. The kinds then
                    // become DivisionHi/DivisionLow for '#', Indexes/Denominator for '^', and
                    // Fraction/Denominator for '/'.
                    if (text.Text.Trim().Length > 0)
                    {
                        text.Metrics.textPos = kind;
                        pair = new CADText();
                        pair.Metrics = new FontMetricsHolder();
                        this.CopyTextOptions(text, pair);
                        pair.Point = text.Point;
                        pair.Point1 = text.Point1;
                        pair.Text = tail;
                        if (pair.UnicodeContent != string.Empty)
                        {
                            pair.UnicodeContent = tail;
                        }
                        this.converter.OnCreate(pair);
                        this.dest.AddEntity(pair);
                        switch (kind)
                        {
                            case CADTextPos.Denominator:
                                text.Metrics.textPos = CADTextPos.DivisionHi;
                                pair.Metrics.textPos = CADTextPos.DivisionLow;
                                // A '#' lower part is set beside the upper part, starting at its
                                // right edge, rather than under it.
                                pair.Point = new DPoint(text.Box.right, pair.Point.Y, pair.Point.Z);
                                pair.Loaded(this.converter);
                                break;

                            case CADTextPos.Indexes:
                                text.Metrics.textPos = kind;
                                pair.Metrics.textPos = CADTextPos.Denominator;
                                break;

                            default:
                                text.Metrics.textPos = CADTextPos.Fraction;
                                pair.Metrics.textPos = CADTextPos.Denominator;
                                break;
                        }
                    }
                    else
                    {
                        // With a blank upper part, this entity itself takes the lower text, as
                        // DivisionD or Denominator.
                        if (kind == CADTextPos.Denominator)
                        {
                            text.Metrics.textPos = CADTextPos.DivisionD;
                        }
                        else
                        {
                            text.Metrics.textPos = CADTextPos.Denominator;
                        }
                        text.Text = tail;
                        text.UnicodeContent = tail;
                        text.Loaded(this.converter);
                        this.pos.X = text.BoundsRect.right;
                    }
                }
                // Moves the pen past the stack. For fractions and indexes, after centring, it goes
                // to the wider right edge, and the numerator width is added to lenByRow. For '#'
                // stacks it goes to the wider edge, or one dx beyond the text when there is no
                // pair.
                switch (text.Metrics.textPos)
                {
                    case CADTextPos.Fraction:
                    case CADTextPos.Indexes:
                        this.CenterFraction(ref padding, text, pair);
                        pair.Loaded(this.converter);
                        text.Loaded(this.converter);
                        if (text.BoundsRect.right > pair.BoundsRect.right)
                        {
                            this.pos.X = text.BoundsRect.right;
                        }
                        else
                        {
                            this.pos.X = pair.BoundsRect.right;
                        }
                        this.lenByRow += text.BoundsRect.right - text.ajw.X;
                        break;

                    case CADTextPos.Division:
                    case CADTextPos.DivisionHi:
                    case CADTextPos.DivisionLow:
                    case CADTextPos.DivisionD:
                        if (pair == null)
                        {
                            this.pos.X = text.Box.right + text.Metrics.fontParams.dx;
                        }
                        else if (text.BoundsRect.right > pair.BoundsRect.right)
                        {
                            this.pos.X = text.BoundsRect.right;
                        }
                        else
                        {
                            this.pos.X = pair.BoundsRect.right;
                        }
                        break;
                }
                return kind;
            }
            text.Metrics.textPos = CADTextPos.None;
            this.pos.X = text.BoundsRect.right;
            return kind;
        }

        /// <summary>
        /// Reads the digit after an A code: '1' gives VAlignCode 4, '2' gives 5, and anything else
        /// gives 3. position is left on the digit.
        /// </summary>
        private void ReadVerticalAlign(ref int position, CADText text)
        {
            position++;
            switch (this.stringVal[position])
            {
                case '1':
                    text.VAlignCode = 4;
                    return;

                case '2':
                    text.VAlignCode = 5;
                    return;

                default:
                    text.VAlignCode = 3;
                    return;
            }
        }

        /// <summary>
        /// Records a line break. It resets destWidth to the full row width, undoing indent
        /// reductions, and, unless the code was introduced by '|', keeps a copy of the current run
        /// for ApplyLineBreaks to measure.
        /// </summary>
        private void AddLineCarry(CADText text)
        {
            this.destWidth = this.GetRectWidth(text);
            if (this.stringVal[this.index - 1] != '|')
            {
                CADText item = new CADText();
                item.AssignEntity(text);
                item.isMTextPart = true;
                item.IsFractionStack = this.source.LineSpacingStyle == 2;
                this.listCarry.Add(item);
            }
        }

        /// <summary>
        /// Tells ReadFont where a font name ends: at ';', '{', '|' or '}', or at a backslash with
        /// at least two characters after it. A backslash followed by M or U and then '+' does not
        /// end the name, so an embedded \U+ or \M+ sequence stays in it. A backslash among the last
        /// two characters is taken as part of the name.
        /// </summary>
        private bool IsFontNameEnd(int position)
        {
            char ch = this.stringVal[position];
            switch (ch)
            {
                case ';':
                case '{':
                case '|':
                case '}':
                    return true;

                case '\\':
                    if ((position + 2) < this.stringVal.Length)
                    {
                        if (this.stringVal[position + 2] == '+')
                        {
                            switch (this.stringVal[position + 1])
                            {
                                case 'M':
                                case 'U':
                                case 'm':
                                case 'u':
                                    return false;

                                default:
                                    return true;
                            }
                        }
                        return true;
                    }
                    break;

                default:
                    return false;
            }
            return false;
        }

        private void ReadFont(ref int i, CADText aText, bool vIsSHX)
        {
            string str = string.Empty;
            i++;
            while ((i < this.length) && !this.IsFontNameEnd(i))
            {
                str = str + this.stringVal[i];
                i++;
            }
            i--;
            // An empty name leaves the font unchanged and moves i to the terminating ';'.
            if (str == string.Empty)
            {
                str = aText.AppliedStyle.arp;
                while ((i < this.stringVal.Length) && (this.stringVal[i] != ';'))
                {
                    i++;
                }
                return;
            }
            string text1 = str.ToUpper();
            if (text1.IndexOf(@"\U+") > -1)
            {
                if (vIsSHX)
                {
                    aText.FontOverride = FontsParameters.sDefaultSHXFont;
                    str = str.Substring(0, aText.FontOverride.IndexOf(".shx") - 1);
                }
                else
                {
                    str = FontsParameters.extendedTTFFont;
                }
            }
            if (text1 == "GDT")
            {
                str = "gdt.shx";
                text1 = str.ToUpper();
            }
            int index = text1.IndexOf(".SHX");
            if (index == -1)
            {
                index = text1.IndexOf(".TTF");
                if ((index == -1) & vIsSHX)
                {
                    aText.FontOverride = str + ".shx";
                    aText.UsesWinFont = false;
                }
                else
                {
                    aText.FontOverride = "";
                    aText.IsBold = this.ExtractStyleSuffix(ref str, "BD");
                    aText.IsItalic = this.ExtractStyleSuffix(ref str, "I");
                    aText.FontNameRaw = str;
                    aText.UsesWinFont = true;
                    return;
                }
            }
            else
            {
                // "name.shx,big.shx" sets the override to the first file, FontNameRaw to the part
                // before its extension, and the big font to the second file, falling back to the
                // style's arj.
                string[] strArray = str.Split(new char[] { ',' });
                aText.FontOverride = strArray[0].Trim();
                aText.FontNameRaw = strArray[0].Substring(0, index);
                if (strArray.Length == 2)
                {
                    aText.BigFontName = strArray[1].Trim();
                }
                else if (aText.AppliedStyle.arj != string.Empty)
                {
                    aText.BigFontName = aText.AppliedStyle.arj;
                }
                aText.UsesWinFont = false;
            }
            // Both SHX paths end here with the bold and italic flags cleared.
            aText.IsBold = false;
            aText.IsItalic = false;
        }

        /// <summary>
        /// Removes suffix from just before a case-sensitive ".TTF" and reports whether it was found
        /// there: "ARIALBD.TTF" with "BD" becomes "ARIAL.TTF" and returns true.
        /// </summary>
        private bool ExtractStyleSuffix(ref string fontName, string suffix)
        {
            bool flag = false;
            int index = fontName.IndexOf(".TTF");
            if (index != -1)
            {
                int startIndex = index - suffix.Length;
                if (fontName.Substring(startIndex, suffix.Length) == suffix)
                {
                    flag = true;
                    fontName = fontName.Remove(startIndex, suffix.Length);
                }
            }
            return flag;
        }

        /// <summary>
        /// '1' after the B code turns bold on; any other character turns it off.
        /// </summary>
        private void ReadBold(CADText text)
        {
            this.index++;
            if (this.stringVal[this.index] == '1')
            {
                this.boldOn = true;
            }
            else
            {
                this.boldOn = false;
            }
            text.IsBold = this.boldOn;
        }

        /// <summary>
        /// Reads a colour value up to ';' and applies it. An uppercase C value is a colour index
        /// converted by IntToColor; a lowercase c value is a Win32 RGB value converted by
        /// ColorTranslator.FromWin32. The new colour also replaces the top of colorStack, so later
        /// runs in the group inherit it. A '|' ends the value early, with index stepped back onto
        /// it. When the code itself was introduced by '|', the value is instead parsed with a
        /// default of 1 into SpareCount.
        /// </summary>
        private void ReadColor(CADText text)
        {
            string value = string.Empty;
            bool isIndex = this.stringVal[this.index] == 'C';
            bool notAfterBar = this.stringVal[this.index - 1] != '|';
            this.index++;
            while ((this.index < this.length) && (this.stringVal[this.index] != ';'))
            {
                if (this.stringVal[this.index] == '|')
                {
                    this.index--;
                    break;
                }
                value = value + this.stringVal[this.index];
                this.index++;
            }
            if (notAfterBar)
            {
                if (isIndex)
                {
                    text.Color = CADConverter.IntToColor(CADConst.bnx(value, 0));
                }
                else
                {
                    text.Color = ColorTranslator.FromWin32(CADConst.bnx(value, 0));
                }
                this.colorStack[0] = text.Color;
                return;
            }
            text.SpareCount = CADConst.bnx(value, 1);
        }

        private void ReadItalic(CADText text)
        {
            this.index++;
            if (this.stringVal[this.index] == '1')
            {
                this.italicOn = true;
            }
            else
            {
                this.italicOn = false;
            }
            text.IsItalic = this.italicOn;
        }

        /// <summary>
        /// Reads a stack code. The characters up to ';' become the run's text and textPos is set to
        /// Fraction, which ends the ReadParams loop and makes Parse call MakeFraction. Without a
        /// ';', the characters are kept as literal text prefixed with \S. A formatting level is
        /// opened at the current dest count when levelCreated is false.
        /// </summary>
        private bool ReadStack(CADText text, bool levelCreated)
        {
            bool flag;
            bool flag2 = levelCreated;
            this.index++;
            text.Text = string.Empty;
            flag = (this.index < this.length) && (this.stringVal[this.index] == ';');
            while ((this.index < this.length) && !flag)
            {
                text.Text = text.Text + this.stringVal[this.index];
                this.index++;
                flag = (this.index < this.length) && (this.stringVal[this.index] == ';');
            }
            if (flag)
            {
                text.Metrics.textPos = CADTextPos.Fraction;
            }
            else
            {
                text.Text = @"\S" + text.Text;
            }
            if (!flag2)
            {
                flag2 = true;
                this.levels.Add(this.dest.Count);
            }
            return flag2;
        }

        /// <summary>
        /// Reads a height code: digits, '.' and ',' up to ';' or any other character. A trailing x
        /// or X makes the value relative to the current height: \H2x; with a height of 2.5 gives 5.
        /// The new height goes on top of heightStack, and the run's ajw.Y moves by the change (in
        /// full for VAlignCode 3, by half for 4) before BaseHeight is updated. An empty number
        /// leaves everything unchanged, and an unparsable one leaves the height as it is.
        /// </summary>
        private void ReadHeight(CADText text)
        {
            string value;
            int num = 0;
            double dValue = 0.0;
            bool flag = false;
            this.index++;
            while (this.index < this.length)
            {
                flag = flag || (this.stringVal[this.index] == 'x') || (this.stringVal[this.index] == 'X');
                if (this.stringVal[this.index] == ';')
                {
                    break;
                }
                char ch = this.stringVal[this.index];
                if (((ch < '0') || (ch > '9')) && ((ch != '.') && (ch != ',')))
                {
                    break;
                }
                num++;
                this.index++;
            }
            try
            {
                value = this.stringVal.Substring(this.index - num, num);
                if (value == string.Empty)
                {
                    return;
                }
                dValue = Convert.ToDouble(value, CADConst.bno);
                if (flag)
                {
                    dValue *= this.heightStack[0];
                }
                this.heightStack[0] = dValue;
            }
            catch
            {
                dValue = text.BaseHeight;
            }
            dValue -= text.BaseHeight;
            switch (text.VAlignCode)
            {
                case 3:
                    text.ajw.Y += dValue;
                    break;

                case 4:
                    text.ajw.Y += dValue / 2.0;
                    break;
            }
            text.BaseHeight += dValue;
            // Stepping back before ';' lets ReadParams' increment land on the ';' while flag4 is
            // false, so the terminator is swallowed instead of being added as text.
            if ((this.index < this.length) && (this.stringVal[this.index] == ';'))
            {
                this.index--;
            }
        }

        /// <summary>
        /// Handles a $ code: copies base height, font name and ajw.X from the text at the top of
        /// levels, then moves ajw.Y down by the new height. Nothing changes when no level is open.
        /// </summary>
        private void ApplyLevelFont(CADText text, int level)
        {
            if (this.levels.Count > 0)
            {
                level = (int) this.levels[this.levels.Count - 1];
            }
            CADText levelText = ((level > -1) && (level < this.dest.Count)) ? (CADText) this.dest.Entities[level] : null;
            if ((this.levels.Count > 0) && (levelText != null))
            {
                text.BaseHeight = levelText.BaseHeight;
                text.FontNameRaw = levelText.FontNameRaw;
                text.ajw.X = levelText.ajw.X;
                text.ajw.Y -= text.BaseHeight;
            }
        }

        /// <summary>
        /// Reads an \M+ sequence. The character after '+' is read as a number by bnx, and the next
        /// two two-character groups as bytes by gbe; entityHolder.age turns them into one character
        /// appended to UnicodeContent. SymbolMap is first filled with Undefined for the existing
        /// characters so its entries stay aligned with the text, and the new character is marked
        /// Encoded. The run ends there and opens a level, with index left on the sequence's last
        /// character. Without '+', the code's two characters are kept as literal text.
        /// </summary>
        private void ReadMultibyte(CADText text, ref bool stop, ref bool levelCreated)
        {
            if ((this.index + 1) < this.stringVal.Length)
            {
                if (this.stringVal[this.index + 1] == '+')
                {
                    this.index += 3;
                    char ch = this.converter.entityHolder.age((byte) CADConst.gbe(this.stringVal.Substring(this.index, 2)), (byte) CADConst.gbe(this.stringVal.Substring(this.index + 2, 2)), CADConst.bnx(this.stringVal.Substring(this.index - 1, 1), 0), false, text.UsesWinFont, this.converter.SHXSettings.UseSHXFonts);
                    if (text.SymbolMap.Count == 0)
                    {
                        for (int i = 0; i < text.UnicodeContent.Length; i++)
                        {
                            text.SymbolMap.Add(SHXSymbolType.Undefined);
                        }
                    }
                    text.UnicodeContent = text.UnicodeContent + ch;
                    text.SymbolMap.Add(SHXSymbolType.Encoded);
                    text.Text = text.UnicodeContent;
                    stop = true;
                    levelCreated = true;
                    this.levels.Add(this.dest.Count);
                    this.index += 3;
                    return;
                }
                text.Text = this.stringVal.Substring(this.index - 1, 2);
            }
        }

        /// <summary>
        /// Skips the value of a T code, leaving index on the next '\' or ';'.
        /// </summary>
        private void SkipTabValue()
        {
            int end = this.index + 1;
            while (end < this.length)
            {
                if ((this.stringVal[end] == '\\') || (this.stringVal[end] == ';'))
                {
                    break;
                }
                end++;
            }
            string value = this.stringVal.Substring(this.index + 1, end - this.index - 1);
            if (value.Length > 0)
            {
                Convert.ToSingle(value, CADConst.bno);
            }
            this.index = end;
        }

        /// <summary>
        /// Parses a paragraph code: comma-separated items, each a letter and a number, ended by
        /// ';'. i sets the first-line indent, l the left indent (also stored in leftIndent), t adds
        /// tab stops, q sets justification, b the paragraph step and sm the forced row step; s*
        /// clears the forced step, r sets the reduced width (rounded up), and z resets all
        /// paragraph settings. Lengths are multiplied by the source height once any \px code has
        /// been seen: \pxi-1,l2,t4; with height 2.5 gives i -2.5, l 5 and a stop at 10.
        /// </summary>
        private void ReadParagraph(CADText aText, bool vIsMText)
        {
            int indexSplit = -1;
            int num2 = 0;
            float maxTabs;
            string vPValue;
            string symbol = string.Empty;
            bool tabsReset = false;
            this.scaledParagraph |= vIsMText;
            double num3 = this.scaledParagraph ? this.source.Height : 1.0;
            // One pass of the outer loop handles one item. num2 becomes 1 at ';', which ends the
            // code with index on the ';'.
            while ((num2 == 0) && (this.index < this.length))
            {
                // A tab item stays current across commas, so t1,2,3 adds three stops.
                indexSplit = (indexSplit == 3) ? indexSplit : -1;
                vPValue = string.Empty;
                char vC;
                bool flag = false;
                while (this.index < this.length)
                {
                    vC = this.stringVal[this.index];
                    switch (vC)
                    {
                        // Stepping past the comma here makes the next item start on its letter.
                        case ',':
                            this.index++;
                            flag = true;
                            break;

                        case ';':
                            num2 = 1;
                            flag = true;
                            break;

                        case 'I':
                        case 'i':
                            indexSplit = 1;
                            break;

                        case 'L':
                        case 'l':
                            indexSplit = 2;
                            break;

                        case 'T':
                        case 't':
                            indexSplit = 3;
                            symbol = this.ReadTabSymbol();
                            break;

                        case 'q':
                            indexSplit = 4;
                            flag = true;
                            break;

                        case 'b':
                            indexSplit = 5;
                            break;

                        case 's':
                            if (this.stringVal[this.index + 1] == 'm')
                            {
                                indexSplit = 6;
                                this.index++;
                            }
                            else if (this.stringVal[this.index + 1] == '*')
                            {
                                aText.Metrics.paragraphParams.forcedStepY = double.NaN;
                            }
                            break;

                        case 'r':
                            indexSplit = 7;
                            break;

                        case '-':
                        case '.':
                        case '0':
                        case '1':
                        case '2':
                        case '3':
                        case '4':
                        case '5':
                        case '6':
                        case '7':
                        case '8':
                        case '9':
                            vPValue = vPValue + this.stringVal[this.index];
                            break;

                        case 'z':
                            indexSplit = 8;
                            if (this.stringVal[this.index + 1] == ';')
                            {
                                this.index++;
                            }
                            flag = true;
                            break;
                    }
                    if (flag)
                    {
                        break;
                    }
                    this.index++;
                }
                switch (indexSplit)
                {
                    case 1:
                        aText.Metrics.paragraphParams.i = Convert.ToSingle(vPValue, CADConst.bno) * num3;
                        break;

                    case 2:
                        try
                        {
                            aText.Metrics.paragraphParams.l = Convert.ToSingle(vPValue, CADConst.bno) * num3;
                        }
                        catch (Exception)
                        {
                            aText.Metrics.paragraphParams.l = 0.0;
                        }
                        this.leftIndent = aText.Metrics.paragraphParams.l;
                        break;

                    case 3:
                        // The first t item in a code calls Initial and empties the stop list,
                        // replacing stops inherited from earlier runs.
                        if ((aText.Metrics.paragraphParams.tabsCount > 0) && !tabsReset)
                        {
                            aText.Metrics.paragraphParams.Initial();
                            aText.Metrics.paragraphParams.tabsCount = 0;
                        }
                        tabsReset = true;
                        if (aText.Metrics.paragraphParams.tabs == null)
                        {
                            aText.Metrics.paragraphParams.tabs = new float[0x10];
                            aText.Metrics.paragraphParams.tabsCount = 0;
                        }
                        // Upper bound minus lower bound of the 16-element array is 15, so at most
                        // 15 stops are stored and extra stops are ignored.
                        maxTabs = aText.Metrics.paragraphParams.tabs.GetUpperBound(0) - aText.Metrics.paragraphParams.tabs.GetLowerBound(0);
                        if (aText.Metrics.paragraphParams.tabsCount < maxTabs)
                        {
                            try
                            {
                                aText.Metrics.paragraphParams.tabs[aText.Metrics.paragraphParams.tabsCount] = Convert.ToSingle(vPValue, CADConst.bno) * ((float) num3);
                                aText.Metrics.paragraphParams.symb = symbol;
                            }
                            catch (Exception)
                            {
                                aText.Metrics.paragraphParams.tabs[aText.Metrics.paragraphParams.tabsCount] = 0f;
                            }
                            aText.Metrics.paragraphParams.tabsCount++;
                        }
                        break;

                    case 4:
                        // Letter after q: d distributed, j justified, l left, c centre, r right, *
                        // forced none; other letters keep the previous mode. The mode also becomes
                        // the default for later runs.
                        switch (this.stringVal[++this.index])
                        {
                            case 'd':
                                aText.JustificationMode = JustificationType.Distributed;
                                break;

                            case 'j':
                                aText.JustificationMode = JustificationType.Justified;
                                break;

                            case 'l':
                                aText.JustificationMode = JustificationType.Left;
                                break;

                            case 'c':
                                aText.JustificationMode = JustificationType.Center;
                                break;

                            case 'r':
                                aText.JustificationMode = JustificationType.Right;
                                break;

                            case '*':
                                aText.JustificationMode = JustificationType.ForcedNone;
                                break;
                        }
                        this.justification = aText.JustificationMode;
                        this.index++;
                        break;

                    case 5:
                        try
                        {
                            aText.Metrics.paragraphParams.paragraphStepY = Convert.ToSingle(vPValue, CADConst.bno) * num3;
                        }
                        catch
                        {
                        }
                        break;

                    case 6:
                        try
                        {
                            aText.Metrics.paragraphParams.forcedStepY = Convert.ToSingle(vPValue, CADConst.bno);
                        }
                        catch
                        {
                        }
                        break;

                    case 7:
                        try
                        {
                            // Math.Ceiling rounds the reduced width up: 2.3 becomes 3.
                            aText.Metrics.paragraphParams.reduceRect = Math.Ceiling(Convert.ToSingle(vPValue, CADConst.bno) * num3);
                        }
                        catch
                        {
                        }
                        break;

                    case 8:
                        aText.Metrics.paragraphParams.Initial();
                        aText.Metrics.paragraphParams.tabsCount = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the alignment symbol after a t item: D followed by a character uses that
        /// character, d uses CADConst.bkl, and anything else gives no symbol. TryGetTabOffset
        /// aligns tabbed text on this symbol.
        /// </summary>
        private string ReadTabSymbol()
        {
            char ch = this.stringVal[this.index + 1];
            switch (ch)
            {
                case 'D':
                    this.index += 2;
                    return this.stringVal[this.index].ToString();

                case 'd':
                    this.index++;
                    return CADConst.bkl;

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Builds one UTF-16 character from a five-character code of the form "+XXXX". The pair at
        /// positions 1-2 becomes the high byte and the pair at 3-4 the low byte, each converted by
        /// gbe; the character is appended to UnicodeContent, which then replaces Text.
        /// </summary>
        private void AppendUnicodeChar(string code, CADText text)
        {
            char ch = Convert.ToChar((CADConst.gbe(code.Substring(1, 2)) << 8) | CADConst.gbe(code.Substring(3, 2)));
            text.UnicodeContent = text.UnicodeContent + ch;
            text.Text = text.UnicodeContent;
        }

        /// <summary>
        /// Returns the "+xxxx" part when the seven characters after position form another \U+
        /// sequence, with U in either case. It returns empty otherwise, near the end of the string,
        /// or for the excluded code +2205, so that PUnicode stops collecting.
        /// </summary>
        private string ReadNextUnicode(int position)
        {
            string code = string.Empty;
            if ((position + 7) < this.stringVal.Length)
            {
                code = this.stringVal.Substring(position + 1, 7);
                if ((code.Length > 0) && (code[0] == '\\') && (code[1].ToString().ToUpper() == "U"))
                {
                    code = code.Remove(0, 2);
                    if (code == "+2205")
                    {
                        code = string.Empty;
                    }
                }
                else
                {
                    code = string.Empty;
                }
            }
            return code;
        }

        /// <summary>
        /// Handles a \U+ code. It appends the character and sets PrimaryIndex to 1 for codes that
        /// IsSpacingUnicode accepts. For other codes, when the style's arq.bxq is set, the run
        /// switches to the default SHX font and ends at once. Otherwise it keeps absorbing directly
        /// following \U+ sequences, with at most one space between them, into the same run, then
        /// opens a formatting level and returns true so the run ends after them.
        /// </summary>
        public bool PUnicode(CADText aText, ref bool vIsChangeLevel, ref int vLengthS)
        {
            this.index++;
            string str = this.stringVal.Substring(this.index, 5);
            bool flag = this.IsSpacingUnicode(this.index);
            aText.PrimaryIndex = Convert.ToInt32(flag);
            // index moves onto the code's last digit.
            this.index += 4;
            this.AppendUnicodeChar(str, aText);
            if (!flag && aText.AppliedStyle.arq.bxq)
            {
                aText.FontOverride = FontsParameters.sDefaultSHXFont;
                return true;
            }
            while (this.index < this.stringVal.Length)
            {
                int num = this.index + 1;
                if ((num < this.stringVal.Length) && (this.stringVal[num] == ' '))
                {
                    aText.UnicodeContent = aText.UnicodeContent + " ";
                    this.index++;
                }
                str = this.ReadNextUnicode(this.index);
                if (str.Length > 0)
                {
                    this.index += 7;
                    this.AppendUnicodeChar(str, aText);
                }
                else
                {
                    // With no further code, trailing whitespace is trimmed. If a space was
                    // consumed while looking ahead, index steps back so that space is read again
                    // as normal text.
                    aText.UnicodeContent = aText.UnicodeContent.TrimEnd(new char[0]);
                    this.index -= Convert.ToInt32(num == this.index);
                    break;
                }
            }
            vIsChangeLevel = true;
            this.levels.Add(this.dest.Count);
            return true;
        }

        /// <summary>
        /// Reads a width factor up to the next '\' or ';', dropping one trailing non-digit such as
        /// x: \W0.8x; gives 0.8. The value goes to the run and to the top of widthStack. index ends
        /// one before the terminator, so ReadParams' increment lands on it.
        /// </summary>
        private void ReadWidthFactor(CADText text)
        {
            int end = this.index + 1;
            while (end < this.length)
            {
                if ((this.stringVal[end] == '\\') || (this.stringVal[end] == ';'))
                {
                    break;
                }
                end++;
            }
            string s = this.stringVal.Substring(this.index + 1, end - this.index - 1);
            int last = s.Length - 1;
            if ((last >= 0) && !char.IsDigit(s[last]))
            {
                s = s.Remove(last, 1);
            }
            if (s.Length > 0)
            {
                text.WidthScale = Convert.ToSingle(s, CADConst.bno);
                this.widthStack[0] = text.WidthScale;
            }
            this.index = end - 1;
        }

        /// <summary>
        /// Moves position to the next ';' or '\', skipping the value of a Q code.
        /// </summary>
        private void SkipToTerminator(ref int position)
        {
            while ((position < this.length) && ((this.stringVal[position] != ';') && (this.stringVal[position] != '\\')))
            {
                position++;
            }
        }

        /// <summary>
        /// Applies the format code whose letter follows position, leaving position on the last
        /// character the code used. The toggle codes L, O and K (uppercase on, lowercase off) also
        /// update the parser's flags, so later runs in the group inherit them. An unknown letter
        /// after a backslash becomes a literal backslash, and position steps back so the letter is
        /// read again as text.
        /// </summary>
        private void ReadPostFormat(CADText text, ref int position, ref bool levelCreated, int level, ref bool stop, ref int stackLength)
        {
            position++;
            char ch = this.stringVal[position];
            switch (ch)
            {
                case 'A':
                case 'a':
                    this.ReadVerticalAlign(ref position, text);
                    return;

                case 'B':
                case 'b':
                    this.ReadBold(text);
                    return;

                case 'C':
                case 'c':
                    this.ReadColor(text);
                    return;

                case 'F':
                case 'f':
                    this.ReadFont(ref position, text, this.stringVal[position] == 'F');
                    return;

                case 'H':
                case 'h':
                    this.ReadHeight(text);
                    return;

                case 'I':
                case 'i':
                    this.ReadItalic(text);
                    return;

                case 'L':
                    text.IsUnderline = true;
                    this.underlineOn = true;
                    return;

                case 'l':
                    text.IsUnderline = false;
                    this.underlineOn = false;
                    return;

                case 'M':
                case 'm':
                    this.ReadMultibyte(text, ref stop, ref levelCreated);
                    return;

                case 'O':
                    text.IsStrikeout = true;
                    this.strikeoutOn = true;
                    return;

                case 'o':
                    text.IsStrikeout = false;
                    this.strikeoutOn = false;
                    return;

                case 'K':
                    text.IsFitToWidth = true;
                    this.fitWidthOn = true;
                    return;

                case 'k':
                    text.IsFitToWidth = false;
                    this.fitWidthOn = false;
                    return;

                // A newline or ^ after the escape character is a line break.
                case '\n':
                case '^':
                    this.AddLineCarry(text);
                    return;

                // N and P end a paragraph. Trailing blank parts are dropped, the paragraph number
                // advances, and the run is marked dirty so its leading spaces and its entity are
                // kept. An N break also starts a new column when UseRecords is set.
                case 'N':
                case 'P':
                    this.TrimTrailingVoids();
                    this.paragraphCounter++;
                    text.SecondaryIndex = this.paragraphCounter;
                    text.IsDirty = true;
                    if ((this.stringVal[position] == 'N') && this.source.UseRecords)
                    {
                        this.columnStarts.Add(this.dest.Count);
                    }
                    this.AddLineCarry(text);
                    return;

                // The character after p decides whether lengths in the code are scaled by the
                // source height.
                case 'p':
                    position++;
                    if (position < this.length)
                    {
                        this.ReadParagraph(text, this.stringVal[position] == 'x');
                    }
                    return;

                case 'S':
                case 's':
                    this.ReadStack(text, levelCreated);
                    return;

                case 'T':
                case 't':
                    this.SkipTabValue();
                    return;

                // A \U+ run keeps PrimaryIndex 1 only when the character after the sequence is not
                // a space.
                case 'U':
                case 'u':
                    stop = this.PUnicode(text, ref levelCreated, ref stackLength);
                    if (((position + 1) < this.length) && (text.PrimaryIndex == 1))
                    {
                        text.PrimaryIndex = Convert.ToInt16(this.stringVal[position + 1] != ' ');
                    }
                    return;

                case 'W':
                case 'w':
                    this.ReadWidthFactor(text);
                    return;

                case '$':
                    this.ApplyLevelFont(text, level);
                    return;

                case 'Q':
                    this.SkipToTerminator(ref position);
                    return;

                // After a '\', a second backslash is consumed as an escaped backslash. After a
                // '|', a following '|' is stepped back onto, so it is read again.
                default:
                    if (position > 1)
                    {
                        switch (this.stringVal[position - 1])
                        {
                            case '\\':
                                text.Text = text.Text + @"\";
                                position -= Convert.ToInt32(this.stringVal[position] != '\\');
                                return;

                            case '|':
                                position -= Convert.ToInt32(this.stringVal[position] == '|');
                                return;
                        }
                    }
                    return;
            }
        }

        /// <summary>
        /// Applies the formatting of the innermost open level to a run, once per run:
        /// vLevelIsCreate is set so later calls do nothing. Layer, font, alignment, skew, italic
        /// and bold come from the text at the level's start; height, width and colour come from the
        /// stack tops; underline, strikeout and fit come from the parser flags. vLevel returns the
        /// level's dest index, or -1 when no level is open.
        /// </summary>
        private void ReadOnlyFormat(CADText aText, ref int vLevel, ref bool vLevelIsCreate)
        {
            vLevel = -1;
            if (this.levels.Count > 0)
            {
                vLevel = Convert.ToInt32(this.levels[this.levels.Count - 1]);
            }
            if (((vLevel > -1) && !vLevelIsCreate) && (vLevel < this.dest.Count))
            {
                CADText text = (CADText) this.dest.Entities[vLevel];
                aText.BaseHeight = this.heightStack[0];
                aText.WidthScale = this.widthStack[0];
                aText.Layer = text.Layer;
                aText.UsesWinFont = text.UsesWinFont;
                aText.FontOverride = text.FontOverride;
                aText.VAlignCode = text.VAlignCode;
                aText.SkewAngle = text.SkewAngle;
                aText.HAlign = text.HAlign;
                aText.Color = this.colorStack[0];
                aText.FontNameRaw = text.FontName;
                vLevelIsCreate = true;
                aText.IsUnderline = this.underlineOn;
                aText.IsFitToWidth = this.fitWidthOn;
                aText.IsStrikeout = this.strikeoutOn;
                aText.IsItalic = text.IsItalic;
                aText.IsBold = text.IsBold;
            }
        }

        /// <summary>
        /// True for characters from U+4E00 through U+9FFF. The wrapping code treats these
        /// characters as break points, like spaces.
        /// </summary>
        private bool IsCjkChar(char c)
        {
            return ((c > '\x4dff') && (c < '\xa000'));
        }

        /// <summary>
        /// True when a level is open and the text at its start is missing or holds only spaces.
        /// ReadParams then reuses that level slot instead of pushing a new one.
        /// </summary>
        private bool IsLevelBlank()
        {
            int index = 0;
            string text = string.Empty;
            bool flag = false;
            if (this.levels.Count > 0)
            {
                flag = true;
                index = Convert.ToInt32(this.levels[this.levels.Count - 1]);
                if (this.dest.Count < index)
                {
                    index = this.dest.Count;
                }
                if (index < this.dest.Count)
                {
                    text = ((CADText) this.dest.Entities[index]).Text;
                }
                for (int i = 0; i < text.Length; i++)
                {
                    if (text[i] != ' ')
                    {
                        flag = false;
                        break;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Runs before a paragraph break. It removes void parts from the end of dest and trims
        /// trailing whitespace from the last non-void part. A void part that is dirty, or that is
        /// the first entity, is hidden and kept instead of being removed.
        /// </summary>
        private void TrimTrailingVoids()
        {
            int count = this.dest.Count - 1;
            while (count >= 0)
            {
                CADText text = this.dest.Entities[count] as CADText;
                if (text.IsVoid)
                {
                    if (text.IsDirty || (count == 0))
                    {
                        text.Visible = false;
                        return;
                    }
                    this.dest.Entities.RemoveAt(count--);
                }
                else
                {
                    text.Text = text.Text.TrimEnd(new char[0]);
                    text.UnicodeContent = text.UnicodeText.TrimEnd(new char[0]);
                    return;
                }
            }
        }

        /// <summary>
        /// Reads one run of text into a new aText, starting at index. It stops when textPos becomes
        /// non-None, when a code ends the run, or when a format code or group boundary meets text
        /// already collected; in that last case index is left on that code, so the next run begins
        /// with it. flag marks that the level format has been applied, flag2 that this run opened a
        /// level, flag4 that a following ';' is literal text, and flag5 that the run ends here.
        /// </summary>
        public void ReadParams(ref CADText aText)
        {
            bool flag = false;
            bool flag2 = false;
            bool flag3;
            int level = 0;
            int num2 = 0;
            aText = this.CreateDefaultText();
            bool stop = false;
            // A run inside an open level whose start text has Unicode content copies that level's
            // format right away.
            if (this.levels.Count > 0)
            {
                int num3 = Convert.ToInt32(this.levels[this.levels.Count - 1]);
                if ((num3 < this.dest.Count) && (((CADText) this.dest.Entities[num3]).UnicodeContent.Length > 0))
                {
                    this.ReadOnlyFormat(aText, ref level, ref flag);
                }
            }
            bool flag4 = true;
            bool flag5 = false;
            while ((this.index < this.length) && ((aText.Metrics.textPos == CADTextPos.None) && !stop))
            {
                char ch = this.stringVal[this.index];
                switch (ch)
                {
                    case '\n':
                    case '\\':
                    case '|':
                    {
                        int num4 = this.index + 1;
                        bool flag6 = num4 < this.stringVal.Length;
                        // A '|' is literal unless it is followed by B, I, C, P or ';', in either
                        // case.
                        if ((this.stringVal[this.index] == '|') && flag6)
                        {
                            char ch2 = this.stringVal.ToUpper()[num4];
                            if ((ch2 != 'B') && (ch2 != 'I') && (ch2 != 'C') && (ch2 != 'P') && (ch2 != ';'))
                            {
                                aText.Text = aText.Text + this.stringVal[this.index];
                                flag4 = true;
                                break;
                            }
                        }
                        // Codes are applied only at the start of a run, or when followed by '~'
                        // after a non-space; otherwise the run ends before the code.
                        if ((aText.Text.Length == 0) || (flag6 && (this.stringVal[this.index + 1] == '~') && (this.stringVal[this.index - 1] != ' ')))
                        {
                            // Stepping back before a newline lets ReadPostFormat's own increment
                            // land on the newline and treat it as a line break.
                            if (this.stringVal[this.index] == '\n')
                            {
                                this.index--;
                            }
                            this.ReadOnlyFormat(aText, ref level, ref flag);
                            this.ReadPostFormat(aText, ref this.index, ref flag2, level, ref stop, ref num2);
                            flag4 = false;
                        }
                        else
                        {
                            flag3 = (this.index + 1) < this.length;
                            if (flag3)
                            {
                                flag3 = this.stringVal[this.index + 1] != '\\';
                            }
                            if (flag3)
                            {
                                switch (this.stringVal[this.index + 1])
                                {
                                    // This run's PrimaryIndex records how the code joins the next
                                    // text: for \U, whether IsSpacingUnicode accepts the code; for
                                    // L or O, whether the backslash follows a non-space; for l or
                                    // o, whether a non-space follows the code letter.
                                    case 'U':
                                    case 'u':
                                        aText.PrimaryIndex = Convert.ToInt32(this.IsSpacingUnicode(this.index + 2));
                                        break;

                                    case 'L':
                                    case 'O':
                                        aText.PrimaryIndex = Convert.ToInt16(this.stringVal[this.index - 1] != ' ');
                                        break;

                                    case 'l':
                                    case 'o':
                                        if ((this.index + 2) < this.length)
                                        {
                                            aText.PrimaryIndex = Convert.ToInt16(this.stringVal[this.index + 2] != ' ');
                                        }
                                        break;
                                }
                                // A run ending at a code opens a formatting level at the next dest
                                // index, or moves the top level there when the current level's
                                // text is blank.
                                if (!flag2)
                                {
                                    flag2 = true;
                                    if (!this.IsLevelBlank())
                                    {
                                        this.levels.Add(this.dest.Count);
                                    }
                                    else
                                    {
                                        this.levels[this.levels.Count - 1] = this.dest.Count;
                                    }
                                }
                                flag5 = true;
                            }
                            else
                            {
                                // A doubled backslash, or '|' followed by a backslash, adds a
                                // single literal character and skips the second one.
                                aText.Text = aText.Text + ((this.stringVal[this.index] == '|') ? '|' : '\\');
                                this.index++;
                            }
                        }
                        break;
                    }
                    case ';':
                        // A ';' right after a format code is its terminator and is dropped;
                        // anywhere else it is text.
                        if (flag4)
                        {
                            aText.Text = aText.Text + this.stringVal[this.index];
                        }
                        flag4 = true;
                        break;

                    // An opening brace pushes copies of the current height, width and colour, so
                    // changes made inside the group can be undone at '}'.
                    case '{':
                        this.outsideGroup = false;
                        this.heightStack.Insert(0, 1.0);
                        this.heightStack[0] = this.heightStack[1];
                        this.widthStack.Insert(0, 1f);
                        this.widthStack[0] = this.widthStack[1];
                        this.colorStack.Insert(0, CADConst.clNone);
                        this.colorStack[0] = this.colorStack[1];
                        // A brace after collected text ends the run, leaving index on the brace
                        // for the next run.
                        if (aText.Text.Length > 0)
                        {
                            aText.PrimaryIndex = this.baseParagraphLevel;
                            flag5 = true;
                        }
                        else if (this.index > 1)
                        {
                            this.ReadOnlyFormat(aText, ref level, ref flag);
                            if (!flag2)
                            {
                                flag2 = true;
                                this.levels.Add(this.dest.Count);
                            }
                        }
                        break;

                    // A closing brace pops the group's values (never the base entry), clears the
                    // toggles and closes the innermost level.
                    case '}':
                        this.outsideGroup = true;
                        if (this.heightStack.Count > 1)
                        {
                            this.heightStack.RemoveAt(0);
                        }
                        if (this.widthStack.Count > 1)
                        {
                            this.widthStack.RemoveAt(0);
                        }
                        if (this.colorStack.Count > 1)
                        {
                            this.colorStack.RemoveAt(0);
                        }
                        this.underlineOn = false;
                        this.strikeoutOn = false;
                        this.fitWidthOn = false;
                        this.italicOn = false;
                        this.boldOn = false;
                        if (this.levels.Count > 0)
                        {
                            this.levels.RemoveAt(this.levels.Count - 1);
                        }
                        // With text collected, the run ends and index steps past the brace,
                        // because the group's state has already been popped.
                        if (aText.Text.Length > 0)
                        {
                            this.index++;
                            aText.PrimaryIndex = this.baseParagraphLevel;
                            flag5 = true;
                        }
                        else
                        {
                            // An empty run is recreated from the restored state, keeping its
                            // paragraph settings and dirty flag, and the last emitted part gets
                            // PrimaryIndex 0.
                            bool isDirty = aText.IsDirty;
                            ParagraphParams paragraphParams = aText.Metrics.paragraphParams;
                            this.SetPrimaryIndex(1, 0);
                            aText = this.CreateDefaultText();
                            aText.Metrics.paragraphParams = paragraphParams;
                            aText.IsDirty = isDirty;
                        }
                        break;

                    case '^':
                    {
                        char next = ((this.index + 1) < this.length) ? this.stringVal[this.index + 1] : '\0';
                        switch (next)
                        {
                            case 'I':
                            case 'J':
                            case 'i':
                            case 'j':
                                if (aText.Text.Length == 0)
                                {
                                    this.destWidth = this.GetRectWidth(aText);
                                    this.tabPending = true;
                                    this.index++;
                                    if ((this.stringVal[this.index] == 'j') || (this.stringVal[this.index] == 'J'))
                                    {
                                        aText.ajw.X = 0.0;
                                        aText.InsertionPoint.X = 0.0;
                                        this.paragraphCounter++;
                                        aText.SecondaryIndex = this.paragraphCounter;
                                    }
                                    else
                                    {
                                        aText.Metrics.paragraphParams.t++;
                                        aText.Metrics.paragraphParams.isFirstText = false;
                                    }
                                }
                                else
                                {
                                    aText.PrimaryIndex = 1;
                                    flag5 = true;
                                }
                                break;

                            default:
                                aText.Text = aText.Text + this.stringVal[this.index];
                                break;
                        }
                        break;
                    }
                    // %%v or %%V in cell mode marks a cell separator at the start of a run, or
                    // ends a run that already has text; elsewhere '%' is text.
                    case '%':
                        if ((this.cells != null) && ((this.index + 2) < this.length) && (this.stringVal[this.index + 1] == '%') && ((this.stringVal[this.index + 2] == 'v') || (this.stringVal[this.index + 2] == 'V')))
                        {
                            if (aText.Text.Length == 0)
                            {
                                this.hasLine = true;
                                this.index += 2;
                            }
                            else
                            {
                                aText.PrimaryIndex = this.baseParagraphLevel;
                                flag5 = true;
                            }
                            break;
                        }
                        aText.Text = aText.Text + this.stringVal[this.index];
                        break;

                    default:
                        aText.Text = aText.Text + this.stringVal[this.index];
                        flag4 = true;
                        break;
                }
                if (flag5)
                {
                    break;
                }
                this.index++;
            }
            // A run that has not yet received its level's format gets it now.
            if (!flag)
            {
                this.ReadOnlyFormat(aText, ref level, ref flag);
            }
        }

        /// <summary>
        /// Returns false for three listed codes and true for all others, comparing the five
        /// characters at position in upper case. The result feeds PrimaryIndex, which
        /// PlaceHorizontally and AlignRows use to decide trailing gaps.
        /// </summary>
        private bool IsSpacingUnicode(int position)
        {
            string code = this.stringVal.Substring(position, 5).ToUpper();
            return (code != "+2205") && (code != "+00B0") && (code != "+00B1");
        }

        /// <summary>
        /// Entry point: parses aSource's string into text parts in aDest and lays them out. Returns
        /// false when the string is blank or yields no entities; otherwise returns true when at
        /// least one part is not void. It also raises the source's storedWidth to at least its
        /// height and the largest AscentOffset, and disposes each part's metrics once layout is
        /// done.
        /// </summary>
        public bool Parse(CADEntity aSource, CADEntity aDest)
        {
            CADText text;
            bool flag = false;
            bool flag2 = false;
            this.hasLine = false;
            this.dest = aDest;
            this.source = (CADMText) aSource;
            this.colorStack.Insert(0, this.source.Color);
            // Linked text starts at width factor 1 instead of the style's width factor.
            this.widthStack.Insert(0, (this.source.linkedText == null) ? this.source.Style.WidthFactor : 1f);
            this.heightStack.Insert(0, this.source.Height);
            if (this.source.linkedText == null)
            {
                this.source.Text = this.source.Text.TrimEnd(new char[0]);
            }
            if (aDest is CADBlock)
            {
                ((CADBlock) this.dest).aik.Clear();
                ((CADBlock) this.dest).m_fDone = false;
            }
            // The source text passes through boa and loses every bkq sequence before reading
            // starts.
            this.stringVal = CADConst.boa(this.source.Text, false);
            this.stringVal = this.stringVal.Replace(CADConst.bkq, string.Empty);
            if (this.stringVal.Trim().Length == 0)
            {
                return flag;
            }
            this.levels.Clear();
            this.listCarry.Clear();
            this.index = 0;
            this.lenByRow = 0.0;
            this.pos.X = 0.0;
            this.textParse = new FontMetricsHolder();
            text = this.CreateDefaultText();
            this.length = this.stringVal.Length;
            // A sample "0" is measured once to obtain fontParams for the line gaps.
            text.Text = "0";
            this.converter.Loads(text);
            this.fontParams = text.Metrics.fontParams;
            // Wrapping is on only for a positive RectWidth that is more than a tenth of the
            // height. For example, height 2.5 with RectWidth 0.2 gives a ratio of 12.5, so there
            // is no wrapping.
            this.alignByWidth = (this.source.RectWidth > 0f) && ((this.source.Height / this.source.RectWidth) < 10.0);
            this.destWidth = this.GetRectWidth(text);
            this.outsideGroup = true;
            this.leftIndent = 0.0;
            while (this.index < this.length)
            {
                // tabPending is set inside ReadParams and consumed by DivisionString within the
                // same pass.
                this.tabPending = false;
                this.ReadParams(ref text);
                if (!text.UsesWinFont && text.IsItalic)
                {
                    text.SkewAngle = 15f;
                }
                this.ApplyLineBreaks(text);
                // The next run inherits this run's paragraph settings; for non-empty runs the tab
                // marks are cleared from the template.
                this.textParse = (FontMetricsHolder) text.Metrics.Clone();
                if (!text.IsEmpty)
                {
                    this.textParse.paragraphParams.t = 0;
                    text.Metrics.hasLine = this.hasLine && (this.cells != null);
                    this.hasLine = false;
                    this.converter.OnCreate(text);
                    this.converter.Loads(text);
                    this.dest.AddEntity(text);
                    // With a big font, the descent is raised to at least BaseHeight times the SHX
                    // font ratio.
                    if ((text.BigFontName != string.Empty) || (text.AppliedStyle.arj != string.Empty))
                    {
                        text.Metrics.fontParams.below = Math.Max(text.Metrics.fontParams.below, text.BaseHeight * SHXFont.GetFontRatio(this.converter.SHXFonts, text.FontNameRaw));
                    }
                    if (text.Metrics.textPos != CADTextPos.None)
                    {
                        // The entity before this stack run gets PrimaryIndex 0 before MakeFraction
                        // splits the run.
                        this.SetPrimaryIndex(2, 0);
                        // Only '#' stacks need slash lines, which are drawn after alignment.
                        if (this.MakeFraction(text) == CADTextPos.Denominator)
                        {
                            flag2 = true;
                        }
                    }
                    if (this.alignByWidth)
                    {
                        this.DivisionString();
                    }
                    // The pen moves past the last part, which may be a piece added by wrapping or
                    // splitting.
                    this.pos.X = ((CADText) this.dest.Entities[this.dest.Count - 1]).BoundsRect.right;
                }
            }
            if (this.dest.Entities.Count == 0)
            {
                return false;
            }
            // The width is reset to the full row width, undoing indent reductions, before
            // alignment.
            this.destWidth = this.GetRectWidth(text);
            this.LevelingString();
            // Any paragraph break also enables row alignment.
            this.alignByWidth |= this.paragraphCounter > 0;
            if (this.alignByWidth)
            {
                this.AssignParagraphIndices();
            }
            if (this.dest.Count > 0)
            {
                // GetDestWidth and AlignRows cast every entry to CADText, so they run before
                // DrawDivisionSlashes adds lines.
                this.AlignRows(this.GetDestWidth());
            }
            if (flag2)
            {
                this.DrawDivisionSlashes();
            }
            if (aSource.GetType() == typeof(CADTolerance))
            {
                this.CorrectTextByTolerance();
            }
            // Columns are shifted last, so they move rows that are already aligned.
            this.ApplyColumns();
            for (int num = this.dest.Count - 1; num >= 0; num--)
            {
                text = this.dest.Entities[num] as CADText;
                if ((text != null) && (text.Metrics != null))
                {
                    this.source.storedWidth = Math.Max(this.source.storedWidth, text.AscentOffset);
                    flag |= !text.IsVoid;
                    text.Metrics.Dispose();
                }
            }
            this.source.storedWidth = Math.Max(this.source.storedWidth, this.source.Height);
            return flag;
        }

        /// <summary>
        /// Moves each column started by a \N break. Its texts, up to the next recorded start, shift
        /// right by k times the row width plus the column gap, where k counts columns from 1, and
        /// shift vertically so the column's first text shares the baseline of the first entity.
        /// With width 10 and gap 2, the first recorded column moves 12 and the second moves 24. A
        /// start beyond the entity count ends the loop.
        /// </summary>
        private void ApplyColumns()
        {
            int index = 0;
            while (index < this.columnStarts.Count)
            {
                int start = this.columnStarts[index++];
                if (start >= this.dest.Count)
                {
                    return;
                }
                int end = (index < this.columnStarts.Count) ? this.columnStarts[index] : this.dest.Count;
                DPoint point = new DPoint(index * (this.GetRectWidth(this.dest.Entities[0] as CADText) + this.GetColumnGap()), (this.dest.Entities[0] as CADText).InsertionPoint.Y - (this.dest.Entities[start] as CADText).InsertionPoint.Y, 0.0);
                for (int i = start; i < end; i++)
                {
                    (this.dest.Entities[i] as CADText).InsertionPoint += point;
                    // Each moved text is reloaded so its bounds follow the new insertion point.
                    this.converter.Loads(this.dest.Entities[i]);
                }
            }
        }

        /// <summary>
        /// Sets PrimaryIndex on the entity fromEnd places from the end (1 is the last one), when
        /// dest holds that many.
        /// </summary>
        private void SetPrimaryIndex(int fromEnd, int value)
        {
            if (this.dest.Count >= fromEnd)
            {
                (this.dest.Entities[this.dest.Count - fromEnd] as CADText).PrimaryIndex = value;
            }
        }

        /// <summary>
        /// Adds a slash line for each '#' stack: at the lower right of a lone upper part, at the
        /// midpoint between an upper and a lower part (skipping the lower part), and at the upper
        /// left of a lone lower part, offset by half the dx gap. The count is taken before the
        /// loop, so the new lines appended to dest are not visited.
        /// </summary>
        private void DrawDivisionSlashes()
        {
            DPoint point = DPoint.Empty;
            int count = this.dest.Count;
            for (int i = 0; i < count; i++)
            {
                CADText aText = this.dest.Entities[i] as CADText;
                switch (aText.Metrics.textPos)
                {
                    case CADTextPos.Division:
                        point.X = aText.Box.right + (aText.Metrics.fontParams.dx * 0.5);
                        point.Y = aText.Box.bottom;
                        this.AddSlashLine(aText, point);
                        break;

                    case CADTextPos.DivisionHi:
                        i++;
                        if (i < count)
                        {
                            CADText aText2 = this.dest.Entities[i] as CADText;
                            point.X = (aText.Box.right + aText2.Box.left) * 0.5;
                            point.Y = (aText.Box.bottom + aText2.Box.top) * 0.5;
                        }
                        else
                        {
                            point.X = aText.Box.right + (aText.Metrics.fontParams.dx * 0.5);
                            point.Y = aText.Box.bottom;
                        }
                        this.AddSlashLine(aText, point);
                        break;

                    case CADTextPos.DivisionD:
                        point.X = aText.Box.left - (aText.Metrics.fontParams.dx * 0.5);
                        point.Y = aText.Box.top;
                        this.AddSlashLine(aText, point);
                        break;
                }
            }
        }

        /// <summary>
        /// Gives each text, as its SecondaryIndex, the dest index of the latest text flagged as
        /// first line or first text, so AlignRows groups texts by visual line. alignByWidth ends
        /// true only if some text carries such a flag.
        /// </summary>
        private void AssignParagraphIndices()
        {
            int paragraphStart = 0;
            bool flag = false;
            for (int i = 0; i < this.dest.Entities.Count; i++)
            {
                CADText text = this.dest.Entities[i] as CADText;
                if (text.Metrics.paragraphParams.isFirstLine || text.Metrics.paragraphParams.isFirstText)
                {
                    paragraphStart = i;
                    flag = true;
                }
                text.SecondaryIndex = paragraphStart;
            }
            this.alignByWidth = flag;
        }

        /// <summary>
        /// Adds a line through center with end points at distance text.Height from it, at angles 55
        /// and 235, taking the text's entity settings and colour.
        /// </summary>
        private void AddSlashLine(CADText text, DPoint center)
        {
            CADLine entity = new CADLine();
            this.dest.AddEntity(entity);
            entity.AssignEntity(text);
            entity.Color = text.Color;
            entity.Point = CADMath.GetPointOnCircle(center, text.Height, 55.0);
            entity.Point1 = CADMath.GetPointOnCircle(center, text.Height, 235.0);
            this.converter.Loads(entity);
        }
    }
}
