/*
 * Converts Gerber text read from a StreamReader into CAD entities that are added to the GBRImage's
 * converter. ReadGBRData resets the graphics state, splits each line on '*' and sends each piece
 * to one of two places: '%'-wrapped pieces go to ReadParameter, and the rest go to ReadDataBlock.
 * Parameter blocks set the number format, units, polarity, layer, step-repeat and aperture table.
 * Data blocks update the G and D codes and the coordinates, then AddNewCommandObject emits lines,
 * arcs, flashes or region outlines on the current layer. Every small Read* helper shares the
 * `position` cursor and the `blockLength` limit, so each must be called with the cursor on the
 * letter it consumes. Entities created after an SR parameter are later moved into a block and
 * replaced by one multiple insert.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using CADImport.GBR;
using CADImport;

namespace Gerber
{
    /// <summary>
    /// Holds both the parse cursor and the modal Gerber state (position, codes, aperture, layer,
    /// polarity). Entities are written straight into image.Converter as blocks are read.
    /// </summary>
    internal class GerberReader
    {
        /// <summary>
        /// Source of the lines; ReadGBRData reads it until ReadLine returns null.
        /// </summary>
        private StreamReader reader;
        private GBRImage image;
        /// <summary>
        /// Cursor into the current parameter data or data block. Every Read* helper advances it
        /// past what it consumed, and ReadDataBlock relies on that to move on.
        /// </summary>
        private int position;
        /// <summary>
        /// Digit counts for the N, G, D or M field of an FS parameter; only the one field that
        /// directly follows the two format letters is read.
        /// </summary>
        private byte sequenceDigits;
        private byte gCodeDigits;
        private byte dCodeDigits;
        private byte mCodeDigits;
        /// <summary>
        /// Integer and decimal digit counts for X and Y taken from the FS parameter, one character
        /// each; ConvertToRealValue uses them to place the implied decimal point.
        /// </summary>
        private byte xIntegerDigits;
        private byte yIntegerDigits;
        private byte xDecimalDigits;
        private byte yDecimalDigits;
        /// <summary>
        /// Upper bound for the Read* helpers. ReadParameter sets it to the parameter data length,
        /// and ReadDataBlock sets it to the block length, '*' included.
        /// </summary>
        private int blockLength;
        /// <summary>
        /// Set by G75 and cleared by G74; when false, AddArc and AddArcAperture correct the sign of
        /// the I/J offsets and swap the angles.
        /// </summary>
        private bool multiQuadrant = false;
        /// <summary>
        /// True between G36 and G37; meanwhile lines and arcs are appended to regionBoundary
        /// instead of becoming separate entities.
        /// </summary>
        private bool regionMode = false;
        private CAD2DBoundaryList regionBoundary;
        private bool stopReading;
        /// <summary>
        /// Digit count, without sign, of the last value read by ReadRealValue; it is needed for the
        /// trailing-zero branch of ConvertToRealValue.
        /// </summary>
        private int digits;
        /// <summary>
        /// Index in Converter.Entities where the active step-repeat began; every entity at or after
        /// it belongs to the repeated block.
        /// </summary>
        private int stepStart;
        /// <summary>
        /// Previous* is the start of the next segment and Current* its end, both already converted
        /// to millimetres when inchesMode is set.
        /// </summary>
        internal double PreviousX = 0;
        internal double PreviousY = 0;
        internal double CurrentX = 0;
        internal double CurrentY = 0;
        /// <summary>
        /// Arc centre offsets from the last I/J words; they are reset to zero after each arc so the
        /// next arc does not reuse them.
        /// </summary>
        internal double ArcOffsetI = 0;
        internal double ArcOffsetJ = 0;
        internal DCommand CurrentDCode;
        internal Aperture CurrentAperture;
        internal GCommand CurrentGCode;
        internal bool MirrorY;
        internal bool MirrorX;
        /// <summary>
        /// Scale factors from the SF parameter.
        /// </summary>
        internal float ScaleX;
        internal float ScaleY;
        internal bool ImagePositive;
        internal bool DarkPolarity;
        internal CADLayer CurrentLayer;
        /// <summary>
        /// Step-repeat grid read from SR: counts per axis and spacing, with the spacing converted
        /// like aperture values.
        /// </summary>
        internal bool StepRepeatActive = false;
        internal int RepeatCountX;
        internal int RepeatCountY;
        internal double RepeatDeltaX = 0;
        internal double RepeatDeltaY = 0;
        /// <summary>
        /// Integer angle read from an RO or IR parameter.
        /// </summary>
        internal int Rotation = 0;

        /// <summary>
        /// Only stores the reader and the target image; nothing is parsed until ReadGBRData is
        /// called.
        /// </summary>
        public GerberReader(StreamReader reader, GBRImage imgGBR)
        {
            if (this.reader != null)
            {
                try
                {
                    this.reader.Close();
                }
                catch (Exception)
                {
                }
                finally
                {
                    this.reader = null;
                }
            }
            this.reader = reader;
            this.image = imgGBR;
        }

        /// <summary>
        /// Main entry: parses the whole stream into the image. Because the modal state is reset at
        /// the start, the same reader object can be run again on a new image's data.
        /// </summary>
        public void ReadGBRData()
        {
            // With no image there is nowhere to put apertures or entities, so nothing is read.
            if (this.image == null)
            {
                return;
            }
            this.image.programStatus = GBRDrawStatus.RunProgram;
            this.stopReading = false;
            // A fresh aperture table per read, so D-codes defined in an earlier run cannot be
            // selected here.
            this.image.apertureTable = new SortedList();
            this.CurrentAperture = null;
            // Until a D or G word arrives, coordinates only move the pen (D02) and any D01 draws
            // straight lines (G01).
            this.CurrentDCode = DCommand.D02;
            this.CurrentGCode = GCommand.G01;
            this.CurrentX = 0;
            this.CurrentY = 0;
            this.PreviousX = 0;
            this.PreviousY = 0;
            this.multiQuadrant = false;
            this.regionMode = false;
            // Starts on the dark-polarity layer, as if an LPD parameter had been read.
            this.ReadLayerPolarity("D");
            string line = this.reader.ReadLine();
            while (line != null)
            {
                if (line != string.Empty)
                {
                    if (this.stopReading)
                    {
                        break;
                    }
                    if (line[0] == '%')
                    {
                        // For example "%FSLAX24Y24*MOIN*%" trims to "FSLAX24Y24*MOIN*" and splits
                        // into "FSLAX24Y24" and "MOIN". Each piece is rewrapped as "%FSLAX24Y24*%"
                        // so that ReadParameter can cut off its fixed prefix and suffix.
                        string[] parameters = line.Trim('%').Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < parameters.Length; i++)
                        {
                            this.ReadParameter("%" + parameters[i] + "*%");
                        }
                    }
                    else
                    {
                        string[] values = line.Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < values.Length; i++)
                        {
                            values[i] = values[i] + "*";
                            this.ReadDataBlock(values[i]);
                        }
                    }
                }
                line = this.reader.ReadLine();
            }
            // Closes a step-repeat still open at the end of the stream, so its entities are still
            // moved into a block.
            this.ApplyStepRepeat();
        }

        /// <summary>
        /// Takes a single rewrapped parameter such as "%MOIN*%" (length 7): code is "MO" and data
        /// is Substring(3, 7 - 5) = "IN", which drops the leading "%MO" and the trailing "*%".
        /// </summary>
        private void ReadParameter(string line)
        {
            // Too short to hold the '%' and a two-letter code.
            if (line.Length < 3)
            {
                return;
            }
            string code = line.Substring(1, 2);
            string data = line.Substring(3, line.Length - 5);
            // Lets the helpers stop at the end of the data. Codes with no case below, such as
            // aperture macros, are ignored.
            this.blockLength = data.Length;
            switch (code)
            {
                case "FS":
                    this.ReadFormat(data);
                    break;
                case "MI":
                    this.ReadMirror(data);
                    break;
                case "MO":
                    this.ReadUnits(data);
                    break;
                case "SF":
                    this.ReadScaleFactor(data);
                    break;
                case "IP":
                    this.ReadImagePolarity(data);
                    break;
                case "LP":
                    this.ReadLayerPolarity(data);
                    break;
                case "LN":
                    this.ReadLayerName(data);
                    break;
                case "SR":
                    this.ReadStepRepeat(data);
                    break;
                case "RO":
                case "IR":
                    this.ReadRotation(data);
                    break;
                case "AD":
                    this.ReadApertureDefinition(data);
                    break;
            }
        }

        /// <summary>
        /// Data such as "D10C,0.05": the name becomes "D10", the type Circle, and the values
        /// [0.05].
        /// </summary>
        private void ReadApertureDefinition(string data)
        {
            if (data[0] != 'D')
            {
                return;
            }
            // ReadApertureName steps forward from here, skipping the 'D' and reading the digits.
            this.position = 0;
            string name = this.ReadApertureName(data);
            Aperture aperture = this.ParseAperture(data);
            if (aperture != null)
            {
                aperture.name = name;
                // SortedList.Add throws on a key that already exists, so each D-code may be
                // defined only once per read.
                this.image.apertureTable.Add(name, aperture);
            }
        }

        /// <summary>
        /// Expects position on the type letter. The letters C, O, R and P choose the type; the
        /// following numbers, separated by 'X', become values in order (so "R,0.06X0.03" gives
        /// [0.06, 0.03]).
        /// </summary>
        private Aperture ParseAperture(string data)
        {
            Aperture aperture = new Aperture();
            aperture.values = new ArrayList();
            switch (data[this.position])
            {
                case 'C':
                    aperture.type = ApertureType.Circle;
                    break;
                case 'O':
                    aperture.type = ApertureType.Obround;
                    break;
                case 'R':
                    aperture.type = ApertureType.Rectangle;
                    break;
                case 'P':
                    aperture.type = ApertureType.RegularPolygon;
                    break;
            }
            // Skips the type letter and the comma after it.
            this.position += 2;
            string value = string.Empty;
            char c = data[this.position];
            // Parameters that do not start with a digit or '.' (a named macro, say) give null, so
            // the definition is not stored.
            if (!char.IsNumber(c) && c != '.')
            {
                aperture.type = ApertureType.FromFile;
                return null;
            }
            // Collects characters up to each 'X', converting each finished number; the last number
            // is added after the loop ends.
            while (this.position < this.blockLength)
            {
                c = data[this.position];
                if (c == '%')
                {
                    break;
                }
                if (c == 'X')
                {
                    aperture.values.Add(this.ParseApertureValue(value));
                    value = string.Empty;
                }
                else
                {
                    value += c.ToString();
                }
                this.position++;
            }
            aperture.values.Add(this.ParseApertureValue(value));
            return aperture;
        }

        /// <summary>
        /// Turns one aperture or distance number into millimetres. ".5" becomes "5" with divisor
        /// 10, giving 0.5; other text is parsed directly. In inches mode 0.05 becomes 1.27. Since
        /// the conversion depends on inchesMode at the time of the call, MO must come before AD or
        /// SR for the values to be converted.
        /// </summary>
        private double ParseApertureValue(string value)
        {
            double result = 0;
            double divisor = (double)1;
            if (value[0] == '.')
            {
                value = value.Remove(0, 1);
                int length = value.Length;
                divisor = Math.Pow(10, (double)length);
                result = (double)((float)Convert.ToSingle(value, CADConst.bno) / divisor);
            }
            else
            {
                result = (double)Convert.ToSingle(value, CADConst.bno);
            }
            if (this.image.inchesMode)
            {
                result *= 25.4;
            }
            return result;
        }

        private void ReadRotation(string data)
        {
            this.Rotation = Convert.ToInt32(data);
        }

        /// <summary>
        /// Parses SR data such as "X3Y2I5.0J4.0" into 3 columns, 2 rows and spacings 5.0 and 4.0.
        /// The fields are checked once each, in the order X, Y, I, J.
        /// </summary>
        private void ReadStepRepeat(string data)
        {
            // Moves any earlier step-repeat into its own block first, so two SR parameters never
            // share one block.
            this.ApplyStepRepeat();
            this.RepeatCountX = 1;
            this.RepeatCountY = 1;
            this.RepeatDeltaX = 0;
            this.RepeatDeltaY = 0;
            this.StepRepeatActive = false;
            this.position = 0;
            // Each check also tests the bound, so empty data (a bare "%SR*%") leaves the 1×1
            // defaults.
            if (this.position < this.blockLength && data[this.position] == 'X')
            {
                this.RepeatCountX = this.ReadInt(data);
            }
            if (this.position < this.blockLength && data[this.position] == 'Y')
            {
                this.RepeatCountY = this.ReadInt(data);
            }
            if (this.position < this.blockLength && data[this.position] == 'I')
            {
                this.RepeatDeltaX = this.ReadDistance(data);
            }
            if (this.position < this.blockLength && data[this.position] == 'J')
            {
                this.RepeatDeltaY = this.ReadDistance(data);
            }
            // A 1×1 grid stays inactive, so an SR like that only closes the previous repeat.
            if (this.RepeatCountX != 1 || this.RepeatCountY != 1)
            {
                this.StepRepeatActive = true;
                // Remembers the current entity count so that only entities created after this
                // point are moved into the block.
                this.stepStart = this.image.Converter.Entities.Count;
            }
        }

        /// <summary>
        /// Skips the letter, then takes digits, '.' and '-' and converts them with
        /// ParseApertureValue; in inches mode "I0.5" gives 12.7.
        /// </summary>
        private double ReadDistance(string data)
        {
            int start = ++this.position;
            while (this.position < this.blockLength && (char.IsDigit(data[this.position]) || data[this.position] == '.' || data[this.position] == '-'))
            {
                this.position++;
            }
            return this.ParseApertureValue(data.Substring(start, this.position - start));
        }

        /// <summary>
        /// Objects drawn since %SR% become a block repeated by a multiple insert
        /// </summary>
        private void ApplyStepRepeat()
        {
            // Nothing to do unless an SR with more than one copy was read.
            if (!this.StepRepeatActive)
            {
                return;
            }
            // Cleared first, so a later call with no new SR does nothing.
            this.StepRepeatActive = false;
            CADEntityCollection entities = this.image.Converter.Entities;
            CADBlock block = new CADBlock();
            // The name includes the current block count, for example "StepRepeat0" when no blocks
            // exist yet.
            block.Name = "StepRepeat" + this.image.Converter.Blocks.Count;
            // The entities from stepStart to the end are copied into the block and then removed
            // from the top-level list, so they appear only through the insert.
            for (int i = this.stepStart; i < entities.Count; i++)
            {
                block.AddEntity(entities[i]);
            }
            entities.RemoveRange(this.stepStart, entities.Count - this.stepStart);
            this.image.Converter.GetSection(CADImport.FaceModule.ConvSection.Blocks).AddEntity(block);
            this.image.Converter.Loads(block);
            CADMInsert insert = new CADMInsert();
            insert.Block = block;
            // The counts are cast to ushort; with X3Y2I5J4 the insert places 3 columns and 2 rows,
            // six copies in all, spaced 5 and 4 apart.
            insert.NumCols = (ushort)this.RepeatCountX;
            insert.NumRows = (ushort)this.RepeatCountY;
            insert.ColSpacing = this.RepeatDeltaX;
            insert.RowSpacing = this.RepeatDeltaY;
            insert.Color = CADConst.clByLayer;
            insert.Layer = this.CurrentLayer;
            this.image.Converter.Loads(insert);
            entities.Add(insert);
            this.image.Converter.OnCreate(insert);
        }

        /// <summary>
        /// Makes the named layer current with colour clNone; used for LN parameters.
        /// </summary>
        private void SetLayer(string name)
        {
            CADLayer layer = this.image.Converter.LayerByName(name);
            layer.Name = name;
            layer.Color = CADConst.clNone;
            this.CurrentLayer = layer;
        }

        /// <summary>
        /// The LN name stays current only until the next LP parameter, which moves to a polarity
        /// layer again.
        /// </summary>
        private void ReadLayerName(string data)
        {
            this.SetLayer(data);
        }

        /// <summary>
        /// Only the exact text "POS" counts as positive; any other IP value sets a negative image.
        /// </summary>
        private void ReadImagePolarity(string data)
        {
            if (data == "POS")
            {
                this.ImagePositive = true;
                return;
            }
            this.ImagePositive = false;
        }

        /// <summary>
        /// Chooses one of two fixed layers by the first character: 'D' selects "DarkPolarLayer" and
        /// any other letter selects "ClearPolarLayer". Each is coloured from the image's polarity
        /// colours and replaces the current layer, an LN layer included.
        /// </summary>
        private void ReadLayerPolarity(string data)
        {
            CADLayer layer;
            if (data[0] == 'D')
            {
                this.DarkPolarity = true;
                layer = this.image.Converter.LayerByName("DarkPolarLayer");
                layer.Color = this.image.darkPolarityColor;
                this.CurrentLayer = layer;
                return;
            }
            this.DarkPolarity = false;
            layer = this.image.Converter.LayerByName("ClearPolarLayer");
            layer.Color = this.image.clearPolarityColor;
            this.CurrentLayer = layer;
        }

        /// <summary>
        /// Data such as "A1.0B1.0": ScaleX is the text between 'A' and 'B' ("1.0"), and ScaleY is
        /// the text after 'B' up to blockLength.
        /// </summary>
        private void ReadScaleFactor(string data)
        {
            int index = data.IndexOf('B');
            this.ScaleX = Convert.ToSingle(data.Substring(1, index - 1), CADConst.bno);
            this.ScaleY = Convert.ToSingle(data.Substring(index + 1, this.blockLength - (index + 1)), CADConst.bno);
        }

        /// <summary>
        /// Any value other than "IN" selects millimetres. The mode affects only values converted
        /// after it is read.
        /// </summary>
        private void ReadUnits(string data)
        {
            if (data == "IN")
            {
                this.image.inchesMode = true;
                return;
            }
            this.image.inchesMode = false;
        }

        /// <summary>
        /// Reads fixed positions, so "A1B0" sets MirrorX (data[1] is '1') and clears MirrorY
        /// (data[3] is '0').
        /// </summary>
        private void ReadMirror(string data)
        {
            if (data[1] == '1')
            {
                this.MirrorX = true;
            }
            else
            {
                this.MirrorX = false;
            }
            if (data[3] == '1')
            {
                this.MirrorY = true;
                return;
            }
            this.MirrorY = false;
        }

        /// <summary>
        /// Traced for "LAX24Y24": data[0] is not 'T', so leadingZeroes is true; data[1] is 'A', so
        /// coordinates are absolute; nothing matches at data[2]; X sets 2 integer and 4 decimal
        /// digits and moves the cursor to 5; Y then reads 2 and 4. Each digit count is a single
        /// character.
        /// </summary>
        private void ReadFormat(string data)
        {
            if (data[0] == 'T')
            {
                this.image.leadingZeroes = false;
            }
            else
            {
                this.image.leadingZeroes = true;
            }
            if (data[1] == 'I')
            {
                this.image.incrementalCoordinate = true;
            }
            else
            {
                this.image.incrementalCoordinate = false;
            }
            this.position = 2;
            char c = data[2];
            // At most one N, G, D or M field is read, and only when it comes directly after the
            // two format letters.
            switch (c)
            {
                case 'N':
                    this.sequenceDigits = this.ReadByte(data);
                    break;
                case 'G':
                    this.gCodeDigits = this.ReadByte(data);
                    break;
                case 'D':
                    this.dCodeDigits = this.ReadByte(data);
                    break;
                case 'M':
                    this.mCodeDigits = this.ReadByte(data);
                    break;
            }
            if (data[this.position] == 'X')
            {
                c = data[this.position + 1];
                this.xIntegerDigits = Convert.ToByte(c.ToString());
                c = data[this.position + 2];
                this.xDecimalDigits = Convert.ToByte(c.ToString());
                this.position += 3;
            }
            if (data[this.position] == 'Y')
            {
                c = data[this.position + 1];
                this.yIntegerDigits = Convert.ToByte(c.ToString());
                c = data[this.position + 2];
                this.yDecimalDigits = Convert.ToByte(c.ToString());
                this.position += 3;
            }
        }

        /// <summary>
        /// Skips the letter under the cursor and reads the digits after it: on "G01*" it returns 1
        /// and leaves the cursor on '*'. An empty digit run or a value over 255 makes
        /// Convert.ToByte throw.
        /// </summary>
        private byte ReadByte(string data)
        {
            this.position++;
            int start = this.position;
            while (this.position < this.blockLength)
            {
                if (!char.IsDigit(data[this.position]))
                {
                    break;
                }
                this.position++;
            }
            return Convert.ToByte(data.Substring(start, this.position - start));
        }

        /// <summary>
        /// Like ReadByte, but it also accepts '-' and '+' and returns an int, so "X-1500Y0*" yields
        /// -1500 with the cursor left on 'Y'.
        /// </summary>
        private int ReadInt(string data)
        {
            this.position++;
            int start = this.position;
            while (this.position < this.blockLength)
            {
                char c = data[this.position];
                if (!char.IsNumber(c) && c != '-' && c != '+')
                {
                    break;
                }
                this.position++;
            }
            return Convert.ToInt32(data.Substring(start, this.position - start));
        }

        /// <summary>
        /// For "D10C,0.05" the cursor ends on 'C' at index 3, and Substring(0, 3) returns "D10",
        /// keeping the 'D'.
        /// </summary>
        private string ReadApertureName(string data)
        {
            this.position++;
            int start = this.position;
            while (this.position < this.blockLength)
            {
                char c = data[this.position];
                if (!char.IsNumber(c) && c != '-')
                {
                    break;
                }
                this.position++;
            }
            return data.Substring(start - 1, this.position);
        }

        /// <summary>
        /// Handles one '*'-terminated block. Each case reads its word and moves the cursor on. 'G'
        /// jumps straight to the next character, and the flag marks whether a D, X or Y word was
        /// seen. For "X100Y200D01*" all three are read, '*' ends the loop and AddNewCommandObject
        /// draws the segment.
        /// </summary>
        private void ReadDataBlock(string block)
        {
            this.position = 0;
            this.blockLength = block.Length;
            bool endOfBlock = false;
            bool operation = false;
            while (this.position < this.blockLength)
            {
                char c = block[this.position];
                switch (c)
                {
                    case 'G':
                        this.ReadGCommand(block);
                        // A G word only changes the mode, so a block like "G01*" draws nothing.
                        continue;
                    case 'D':
                        this.ReadDCommand(block);
                        operation = true;
                        break;
                    case 'X':
                        this.ReadXValue(block);
                        operation = true;
                        break;
                    case 'Y':
                        this.ReadYValue(block);
                        operation = true;
                        break;
                    case 'I':
                        this.ReadIValue(block);
                        break;
                    case 'J':
                        this.ReadJValue(block);
                        break;
                    case 'M':
                        this.ReadMCommand(block);
                        // Returning right after the M code means nothing is drawn from this block,
                        // even if coordinates came before it.
                        return;
                    case '*':
                        endOfBlock = true;
                        break;
                    default:
                        // A space ends the block with nothing drawn. Other characters, such as N
                        // sequence numbers, are skipped one at a time.
                        if (c == ' ')
                        {
                            return;
                        }
                        this.position++;
                        break;
                }
                if (endOfBlock)
                {
                    break;
                }
            }
            if (operation)
                this.AddNewCommandObject();
        }

        /// <summary>
        /// M00, M01 and M02 map to stop statuses and every other code to RunProgram; the image is
        /// told the resulting status either way.
        /// </summary>
        private void ReadMCommand(string block)
        {
            switch (this.ReadByte(block))
            {
                case 0:
                    this.image.programStatus = GBRDrawStatus.ProgramStop;
                    break;
                case 1:
                    this.image.programStatus = GBRDrawStatus.OptionalStop;
                    break;
                case 2:
                    this.image.programStatus = GBRDrawStatus.EndProgram;
                    break;
                default:
                    this.image.programStatus = GBRDrawStatus.RunProgram;
                    break;
            }
            this.image.OnEndGBRProgram(this.image.programStatus);
        }

        /// <summary>
        /// Codes 1–3 set the operation. Any other code selects an aperture, so "D10" looks up the
        /// key "D10". An unknown code clears CurrentAperture, and later drawing falls back to thin
        /// lines, arcs and points.
        /// </summary>
        public void ReadDCommand(string val)
        {
            int code = this.ReadInt(val);
            switch (code)
            {
                case 1:
                    this.CurrentDCode = DCommand.D01;
                    return;
                case 2:
                    this.CurrentDCode = DCommand.D02;
                    return;
                case 3:
                    this.CurrentDCode = DCommand.D03;
                    return;
                default:
                    {
                        // SelectByAd has no case in AddNewCommandObject, so a block that only
                        // selects an aperture draws nothing.
                        this.CurrentDCode = DCommand.SelectByAd;
                        string key = string.Format("D{0}", code);
                        if (this.image.apertureTable.ContainsKey(key))
                        {
                            this.CurrentAperture = (Aperture)this.image.apertureTable[key];
                            return;
                        }
                        this.CurrentAperture = null;
                        return;
                    }
            }
        }

        /// <summary>
        /// Codes 1–3 and 10–12 set the interpolation kept in CurrentGCode. Codes 36, 37, 74 and 75
        /// take effect at once through ApplyMode and leave CurrentGCode as it was. Codes 4 and 54
        /// change nothing, and any other code resets to G01.
        /// </summary>
        public void ReadGCommand(string val)
        {
            int code = this.ReadByte(val);
            switch (code)
            {
                case 1:
                    this.CurrentGCode = GCommand.G01;
                    break;
                case 2:
                    this.CurrentGCode = GCommand.G02;
                    break;
                case 3:
                    this.CurrentGCode = GCommand.G03;
                    break;
                default:
                    switch (code)
                    {
                        case 10:
                            this.CurrentGCode = GCommand.G10;
                            break;
                        case 11:
                            this.CurrentGCode = GCommand.G11;
                            break;
                        case 12:
                            this.CurrentGCode = GCommand.G12;
                            break;
                        default:
                            switch (code)
                            {
                                case 36:
                                    this.ApplyMode(GCommand.G36);
                                    break;
                                case 37:
                                    this.ApplyMode(GCommand.G37);
                                    break;
                                default:
                                    switch (code)
                                    {
                                        case 74:
                                            this.ApplyMode(GCommand.G74);
                                            break;
                                        case 75:
                                            this.ApplyMode(GCommand.G75);
                                            break;
                                        default:
                                            if (code != 4 && code != 54)
                                            {
                                                this.CurrentGCode = GCommand.G01;
                                            }
                                            break;
                                    }
                                    break;
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Before the update, the old X is copied to PreviousX so the segment starts there; in
        /// incremental mode the value is added to it.
        /// </summary>
        public void ReadXValue(string val)
        {
            this.PreviousX = this.CurrentX;
            double value = this.ReadRealValue(val, this.xDecimalDigits, this.xIntegerDigits);
            if (this.image.incrementalCoordinate)
            {
                this.CurrentX = this.PreviousX + value;
                return;
            }
            this.CurrentX = value;
        }

        public void ReadYValue(string val)
        {
            this.PreviousY = this.CurrentY;
            double value = this.ReadRealValue(val, this.yDecimalDigits, this.yIntegerDigits);
            if (this.image.incrementalCoordinate)
            {
                this.CurrentY = this.PreviousY + value;
                return;
            }
            this.CurrentY = value;
        }

        public void ReadIValue(string val)
        {
            double value = this.ReadRealValue(val, this.xDecimalDigits, this.xIntegerDigits);
            this.ArcOffsetI = value;
        }

        public void ReadJValue(string val)
        {
            double value = this.ReadRealValue(val, this.yDecimalDigits, this.yIntegerDigits);
            this.ArcOffsetJ = value;
        }

        /// <summary>
        /// Counts the digits read, not counting a sign, for the trailing-zero rule. On "X-1500*",
        /// start is 1 and ReadInt stops at 6, so digits = 6 − 1 − 1 = 4.
        /// </summary>
        public double ReadRealValue(string val, byte dec, byte num)
        {
            int start = this.position + 1;
            int value = this.ReadInt(val);
            this.digits = this.position - start - (start < val.Length && (val[start] == '-' || val[start] == '+') ? 1 : 0);
            return this.ConvertToRealValue(value, dec, num);
        }

        /// <summary>
        /// When leadingZeroes is true, the last dec digits are decimals: -1500 with dec 4 gives
        /// -0.15. Otherwise the value is padded out to num integer digits: "1" with num 2 gives 1 ×
        /// 10^(2−1) = 10. Inches are then converted, so 0.15 in becomes 3.81 mm.
        /// </summary>
        public double ConvertToRealValue(int val, byte dec, byte num)
        {
            double result = (double)val;
            if (this.image.leadingZeroes)
            {
                result /= Math.Pow(10, (double)dec);
            }
            else
            {
                result *= Math.Pow(10, (double)(num - this.digits));
            }
            if (this.image.inchesMode)
            {
                result *= 25.4;
            }
            return result;
        }

        /// <summary>
        /// G10, G11 and G12 multiply both endpoints by 10, 0.1 and 0.01, so the scaling is about
        /// the origin. G02 draws clockwise and G03 counter-clockwise. Other codes draw nothing.
        /// </summary>
        private void Interpolate(GCommand command)
        {
            switch (command)
            {
                case GCommand.G01:
                    this.AddLineAperture(1f);
                    return;
                case GCommand.G10:
                    this.AddLineAperture(10f);
                    return;
                case GCommand.G11:
                    this.AddLineAperture(0.1f);
                    return;
                case GCommand.G12:
                    this.AddLineAperture(0.01f);
                    return;
                case GCommand.G02:
                    this.AddArcAperture(true);
                    return;
                case GCommand.G03:
                    this.AddArcAperture(false);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// G36 starts a new empty region boundary. G37 turns the collected boundary into a filled
        /// polygon and then drops it, so segments after G37 are again separate entities.
        /// </summary>
        private void ApplyMode(GCommand command)
        {
            switch (command)
            {
                case GCommand.G36:
                    this.regionMode = true;
                    this.regionBoundary = new CAD2DBoundaryList();
                    return;
                case GCommand.G37:
                    this.regionMode = false;
                    this.AddPolygonAreaFill();
                    if (this.regionBoundary != null)
                    {
                        this.regionBoundary = null;
                        return;
                    }
                    break;
                case GCommand.G54:
                    break;
                case GCommand.G74:
                    this.multiQuadrant = false;
                    break;
                case GCommand.G75:
                    this.multiQuadrant = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// D01 draws from Previous to Current with the current interpolation, D02 only moves, and
        /// D03 flashes at the current point. StorePosition then makes the current point the start
        /// of the next segment, even for a move.
        /// </summary>
        public void AddNewCommandObject()
        {
            switch (this.CurrentDCode)
            {
                case DCommand.D01:
                    this.Interpolate(this.CurrentGCode);
                    this.StorePosition();
                    break;
                case DCommand.D02:
                    this.StorePosition();
                    break;
                case DCommand.D03:
                    this.Flash(this.CurrentX, this.CurrentY);
                    this.StorePosition();
                    break;
            }
            this.ApplyMode(this.CurrentGCode);
        }

        private void StorePosition()
        {
            this.PreviousX = this.CurrentX;
            this.PreviousY = this.CurrentY;
        }

        /// <summary>
        /// Falls back to a thin line when there is no aperture, inside a region, or when
        /// apertureAsHatch is off. Otherwise it builds a filled strip as wide as the aperture's
        /// first value, then also adds the centre line.
        /// </summary>
        public void AddLineAperture(float scale)
        {
            if (this.CurrentAperture == null || this.regionMode || !this.image.apertureAsHatch)
            {
                this.AddLine(scale);
                return;
            }
            CAD2DPoint end = new CAD2DPoint(this.CurrentX * (double)scale, this.CurrentY * (double)scale);
            CAD2DPoint start = new CAD2DPoint(this.PreviousX * (double)scale, this.PreviousY * (double)scale);
            double halfWidth;
            // A rectangle has no round caps, so the endpoints are shifted along the segment by
            // half its width and height; GetAngle's degrees are converted to radians by π/180.
            if (this.CurrentAperture.type == ApertureType.Rectangle)
            {
                halfWidth = (double)this.CurrentAperture.values[0] / 2.0;
                double halfHeight = (double)this.CurrentAperture.values[1] / 2.0;
                double angle = CAD2DPoint.GetAngle(end, start) * 0.017453292519943295;
                double sin = Math.Sin(angle);
                double cos = Math.Cos(angle);
                double offsetX = halfWidth * cos;
                double offsetY = halfHeight * sin;
                start.Y += offsetY;
                end.Y -= offsetY;
                start.X += offsetX;
                end.X -= offsetX;
            }
            else
            {
                halfWidth = (double)this.CurrentAperture.values[0] / 2.0;
                // Other apertures get their shape flashed at both ends, so a circle aperture gives
                // round caps.
                this.FlashEnds(end, start);
            }
            // Offset points half the aperture width to each side of the segment, joined into one
            // closed polyline boundary.
            CAD2DPoint[] parallelPoint = GerberHelpers.GetParallelPoint(halfWidth, start, end);
            CADCurvePolygon polygon = new CADCurvePolygon();
            CAD2DBoundaryList boundary = new CAD2DBoundaryList();
            polygon.BoundaryData.Add(boundary);
            boundary.BoundaryType = 7;
            boundary.Add(GerberHelpers.CreatePolyline(parallelPoint, true));
            polygon.Color = CADConst.clByLayer;
            this.image.Converter.Loads(polygon);
            polygon.Handle = (ulong)((long)polygon.GetHashCode());
            polygon.Layer = this.CurrentLayer;
            this.image.Converter.Entities.Add(polygon);
            this.image.Converter.OnCreate(polygon);
            // The thin centre line is added as well, so each hatched segment produces both a
            // filled strip and a line entity.
            this.AddLine(scale);
        }

        /// <summary>
        /// Takes explicit coordinates so FlashEnds can flash at segment ends instead of the current
        /// point. It falls back to a point at the current position under the same three conditions
        /// as AddLineAperture.
        /// </summary>
        private void Flash(double x, double y)
        {
            if (this.CurrentAperture == null || this.regionMode || !this.image.apertureAsHatch)
            {
                this.AddPoint();
                return;
            }
            switch (this.CurrentAperture.type)
            {
                case ApertureType.Circle:
                    this.FlashCircle(this.CurrentAperture.values, x, y);
                    return;
                case ApertureType.Obround:
                    this.FlashObround(this.CurrentAperture.values, x, y);
                    return;
                case ApertureType.Rectangle:
                    this.FlashRectangle(this.CurrentAperture.values, x, y);
                    return;
                case ApertureType.RegularPolygon:
                    this.FlashPolygon(this.CurrentAperture.values, x, y);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// values[0] is the diameter, so "C,0.8" gives radius 0.4. A second value adds an inner
        /// circle of that diameter to the same boundary as a hole. Three values instead add a
        /// centred values[1] × values[2] rectangle, and the boundary type switches to the polyline
        /// value used in FlashRectangle.
        /// </summary>
        private void FlashCircle(ArrayList values, double x, double y)
        {
            CADCurvePolygon polygon = new CADCurvePolygon();
            CAD2DBoundaryList boundary = new CAD2DBoundaryList();
            polygon.BoundaryData.Add(boundary);
            boundary.BoundaryType = 1;
            CAD2DArc arc = new CAD2DArc();
            arc.CenterPoint = new CAD2DPoint(x, y);
            arc.Radius = (double)values[0] / 2.0;
            arc.StartParam = 0.0;
            arc.EndParam = 360.0;
            arc.CounterClockWise = true;
            boundary.Add(arc);
            int count = values.Count;
            if (values.Count > 1)
            {
                if (count == 2)
                {
                    arc = new CAD2DArc();
                    arc.CenterPoint = new CAD2DPoint(x, y);
                    arc.Radius = (double)values[1] / 2.0;
                    arc.StartParam = 0.0;
                    arc.EndParam = 360.0;
                    arc.CounterClockWise = true;
                    boundary.Add(arc);
                }
                if (count == 3)
                {
                    CAD2DPolyline polyline = new CAD2DPolyline();
                    boundary.BoundaryType = 7;
                    polyline.Bulges = new CADCollection<float>();
                    double halfWidth = (double)values[1] / 2.0;
                    double halfHeight = (double)values[2] / 2.0;
                    CAD2DPoint vertex = new CAD2DPoint
                    {
                        X = x - halfWidth,
                        Y = y - halfHeight
                    };
                    polyline.AddVertex(vertex);
                    vertex = new CAD2DPoint
                    {
                        X = x + halfWidth,
                        Y = y - halfHeight
                    };
                    polyline.AddVertex(vertex);
                    vertex = new CAD2DPoint
                    {
                        X = x + halfWidth,
                        Y = y + halfHeight
                    };
                    polyline.AddVertex(vertex);
                    vertex = new CAD2DPoint
                    {
                        X = x - halfWidth,
                        Y = y + halfHeight
                    };
                    polyline.AddVertex(vertex);
                    polyline.Closed = true;
                    boundary.Add(polyline);
                }
            }
            polygon.Color = CADConst.clByLayer;
            this.image.Converter.Loads(polygon);
            polygon.Handle = (ulong)((long)polygon.GetHashCode());
            polygon.Layer = this.CurrentLayer;
            polygon.Visible = true;
            this.image.Converter.Entities.Add(polygon);
            this.image.Converter.OnCreate(polygon);
        }

        private void FlashObround(ArrayList values, double x, double y)
        {
        }

        /// <summary>
        /// values[0] and values[1] are the full width and height: 2 × 1 at (0,0) gives corners
        /// (−1,−0.5), (1,−0.5), (1,0.5) and (−1,0.5), joined in that order and closed.
        /// </summary>
        private void FlashRectangle(ArrayList values, double x, double y)
        {
            CADCurvePolygon polygon = new CADCurvePolygon();
            CAD2DBoundaryList boundary = new CAD2DBoundaryList();
            polygon.BoundaryData.Add(boundary);
            CAD2DPolyline polyline = new CAD2DPolyline();
            boundary.BoundaryType = 7;
            polyline.Bulges = new CADCollection<float>();
            double halfWidth = (double)values[0] / 2.0;
            double halfHeight = (double)values[1] / 2.0;
            CAD2DPoint vertex = new CAD2DPoint
            {
                X = x - halfWidth,
                Y = y - halfHeight
            };
            polyline.AddVertex(vertex);
            vertex = new CAD2DPoint
            {
                X = x + halfWidth,
                Y = y - halfHeight
            };
            polyline.AddVertex(vertex);
            vertex = new CAD2DPoint
            {
                X = x + halfWidth,
                Y = y + halfHeight
            };
            polyline.AddVertex(vertex);
            vertex = new CAD2DPoint
            {
                X = x - halfWidth,
                Y = y + halfHeight
            };
            polyline.AddVertex(vertex);
            polyline.Closed = true;
            boundary.Add(polyline);
            polygon.Color = CADConst.clByLayer;
            this.image.Converter.Loads(polygon);
            polygon.Handle = (ulong)((long)polygon.GetHashCode());
            polygon.Layer = this.CurrentLayer;
            polygon.Visible = true;
            this.image.Converter.Entities.Add(polygon);
            this.image.Converter.OnCreate(polygon);
        }

        private void FlashPolygon(ArrayList values, double x, double y)
        {
        }

        /// <summary>
        /// Marks a flash or a D03 with no drawable aperture, always at the current position. The
        /// aperture name, if any, is stored on the point.
        /// </summary>
        public void AddPoint()
        {
            PointEntity point = new PointEntity();
            point.Color = CADConst.clByLayer;
            point.Point = new DPoint(this.CurrentX, this.CurrentY, 0.0);
            point.LineWeight = 0.1;
            this.image.Converter.Loads(point);
            point.Handle = (ulong)((long)point.GetHashCode());
            point.Layer = this.CurrentLayer;
            if (this.CurrentAperture != null)
            {
                point.nameAperture = this.CurrentAperture.name;
            }
            this.image.Converter.Entities.Add(point);
            this.image.Converter.OnCreate(point);
        }

        /// <summary>
        /// Inside a region the segment becomes part of the region boundary; otherwise it becomes a
        /// line entity with weight 0.1 on the current layer.
        /// </summary>
        public void AddLine(float scale)
        {
            if (this.regionMode)
            {
                CAD2DPoint start = new CAD2DPoint(this.PreviousX * (double)scale, this.PreviousY * (double)scale);
                CAD2DPoint end = new CAD2DPoint(this.CurrentX * (double)scale, this.CurrentY * (double)scale);
                this.regionBoundary.Add(GerberHelpers.CreateLine(start, end));
                return;
            }
            LineEntity line = new LineEntity();
            line.Color = CADConst.clByLayer;
            line.Point = new DPoint(this.PreviousX * (double)scale, this.PreviousY * (double)scale, 0.0);
            line.Point1 = new DPoint(this.CurrentX * (double)scale, this.CurrentY * (double)scale, 0.0);
            line.LineWeight = 0.1;
            this.image.Converter.Loads(line);
            line.Handle = (ulong)((long)line.GetHashCode());
            line.Layer = this.CurrentLayer;
            if (this.CurrentAperture != null)
            {
                line.nameAperture = this.CurrentAperture.name;
            }
            this.image.Converter.Entities.Add(line);
            this.image.Converter.OnCreate(line);
        }

        /// <summary>
        /// The centre is the start point plus (I, J). In single-quadrant mode one offset is flipped
        /// according to the direction of travel. From (1,0) to (0,1) with I=1, J=0, the first case
        /// applies and gives a centre of (2−2, 0) = (0,0). When Y falls and X does not decrease, no
        /// correction is made.
        /// </summary>
        public void AddArc(bool clockwise)
        {
            DPoint center = new DPoint(this.PreviousX + this.ArcOffsetI, this.PreviousY + this.ArcOffsetJ, 0.0);
            if (!this.multiQuadrant)
            {
                if (this.PreviousY <= this.CurrentY && this.PreviousX > this.CurrentX)
                {
                    center.X -= 2.0 * this.ArcOffsetI;
                }
                else if (this.PreviousY >= this.CurrentY && this.PreviousX > this.CurrentX)
                {
                    center.Y -= 2.0 * this.ArcOffsetJ;
                }
                else if (this.PreviousY < this.CurrentY && this.PreviousX <= this.CurrentX)
                {
                    center.X -= 2.0 * this.ArcOffsetI;
                }
            }
            DPoint start = new DPoint(this.PreviousX, this.PreviousY, 0.0);
            DPoint end = new DPoint(this.CurrentX, this.CurrentY, 0.0);
            double startAngle = DPoint.GetAngle(center, start);
            double endAngle = DPoint.GetAngle(center, end);
            // In single-quadrant mode the two angles are swapped before they are used.
            if (!this.multiQuadrant)
            {
                double swap = startAngle;
                startAngle = endAngle;
                endAngle = swap;
            }
            // The radius comes from the offsets, not from the endpoints: I=3, J=4 gives 5.
            double radius = Math.Sqrt(CADMath.Sqr(this.ArcOffsetI) + CADMath.Sqr(this.ArcOffsetJ));
            // Inside a region the arc joins the boundary, and the offsets are still reset before
            // returning.
            if (this.regionMode)
            {
                CAD2DPoint centerPoint = new CAD2DPoint(center.X, center.Y);
                this.regionBoundary.Add(GerberHelpers.CreateArc(radius, centerPoint, startAngle, endAngle));
                this.ArcOffsetI = 0.0;
                this.ArcOffsetJ = 0.0;
                return;
            }
            ArcEntity arc = new ArcEntity();
            arc.Radius = radius;
            arc.Point = center;
            if (!this.multiQuadrant)
            {
                if (clockwise)
                {
                    arc.StartParam = endAngle;
                    arc.EndParam = startAngle;
                }
                else
                {
                    arc.StartParam = startAngle;
                    arc.EndParam = endAngle;
                }
            }
            else if (clockwise)
            {
                arc.StartParam = endAngle;
                arc.EndParam = startAngle;
            }
            else
            {
                arc.StartParam = startAngle;
                arc.EndParam = endAngle;
            }
            arc.Color = CADConst.clByLayer;
            this.image.Converter.Loads(arc);
            arc.Handle = (ulong)((long)arc.GetHashCode());
            arc.Layer = this.CurrentLayer;
            if (this.CurrentAperture != null)
            {
                arc.nameAperture = this.CurrentAperture.name;
            }
            this.image.Converter.Entities.Add(arc);
            this.image.Converter.OnCreate(arc);
            this.ArcOffsetI = 0.0;
            this.ArcOffsetJ = 0.0;
        }

        /// <summary>
        /// Builds a filled band for a stroked arc: arcs of radius ∓ half the aperture width (radius
        /// 5 with aperture 0.4 gives 4.8 and 5.2) joined by two radial lines at their ends. It then
        /// flashes the aperture at both endpoints and adds the centre arc.
        /// </summary>
        public void AddArcAperture(bool clockwise)
        {
            if (this.CurrentAperture == null || this.regionMode || !this.image.apertureAsHatch)
            {
                this.AddArc(clockwise);
                return;
            }
            CADCurvePolygon polygon = new CADCurvePolygon();
            CAD2DBoundaryList boundary = new CAD2DBoundaryList();
            polygon.BoundaryData.Add(boundary);
            boundary.BoundaryType = 1;
            CAD2DPoint center = new CAD2DPoint(this.PreviousX + this.ArcOffsetI, this.PreviousY + this.ArcOffsetJ);
            // Same single-quadrant centre correction as in AddArc.
            if (!this.multiQuadrant)
            {
                if (this.PreviousY <= this.CurrentY && this.PreviousX > this.CurrentX)
                {
                    center.X -= 2.0 * this.ArcOffsetI;
                }
                else if (this.PreviousY >= this.CurrentY && this.PreviousX > this.CurrentX)
                {
                    center.Y -= 2.0 * this.ArcOffsetJ;
                }
                else if (this.PreviousY < this.CurrentY && this.PreviousX <= this.CurrentX)
                {
                    center.X -= 2.0 * this.ArcOffsetI;
                }
            }
            double halfWidth = (double)this.CurrentAperture.values[0] / 2.0;
            CAD2DPoint start = new CAD2DPoint(this.PreviousX, this.PreviousY);
            CAD2DPoint end = new CAD2DPoint(this.CurrentX, this.CurrentY);
            double startAngle = CAD2DPoint.GetAngle(center, start);
            double endAngle = CAD2DPoint.GetAngle(center, end);
            double radius = Math.Sqrt(CADMath.Sqr(this.ArcOffsetI) + CADMath.Sqr(this.ArcOffsetJ));
            if (!this.multiQuadrant)
            {
                double swap = startAngle;
                startAngle = endAngle;
                endAngle = swap;
            }
            CAD2DArc arc = GerberHelpers.CreateArc(radius - halfWidth, center, startAngle, endAngle);
            boundary.Add(arc);
            CAD2DPoint innerStart = arc.StartPoint;
            CAD2DPoint innerEnd = arc.EndPoint;
            arc = GerberHelpers.CreateArc(radius + halfWidth, center, startAngle, endAngle);
            boundary.Add(arc);
            CAD2DPoint outerStart = arc.StartPoint;
            CAD2DPoint outerEnd = arc.EndPoint;
            // These two lines close the band, each joining the inner and outer arcs at the same
            // angle.
            boundary.Add(GerberHelpers.CreateLine(innerStart, outerStart));
            boundary.Add(GerberHelpers.CreateLine(innerEnd, outerEnd));
            polygon.Color = CADConst.clByLayer;
            this.image.Converter.Loads(polygon);
            polygon.Handle = (ulong)((long)polygon.GetHashCode());
            polygon.Layer = this.CurrentLayer;
            this.image.Converter.Entities.Add(polygon);
            this.image.Converter.OnCreate(polygon);
            this.FlashEnds(start, end);
            this.AddCenterArc(radius, center, startAngle, endAngle);
            this.ArcOffsetI = 0.0;
            this.ArcOffsetJ = 0.0;
        }

        /// <summary>
        /// Flashes the current aperture at two given points; used for the end caps of hatched lines
        /// and arcs.
        /// </summary>
        private void FlashEnds(CAD2DPoint first, CAD2DPoint second)
        {
            this.Flash(first.X, first.Y);
            this.Flash(second.X, second.Y);
        }

        /// <summary>
        /// Thin centre-line arc drawn alongside the hatched arc band; it carries no aperture name.
        /// </summary>
        private void AddCenterArc(double radius, CAD2DPoint center, double startAngle, double endAngle)
        {
            CADArc arc = new CADArc();
            arc.Radius = radius;
            arc.Point = new DPoint(center.X, center.Y, 0.0);
            arc.StartParam = startAngle;
            arc.EndParam = endAngle;
            arc.Color = CADConst.clByLayer;
            this.image.Converter.Loads(arc);
            arc.Handle = (ulong)((long)arc.GetHashCode());
            arc.Layer = this.CurrentLayer;
            this.image.Converter.Entities.Add(arc);
            this.image.Converter.OnCreate(arc);
        }

        /// <summary>
        /// Puts every line and arc collected since G36 into one boundary of a single curve polygon
        /// on the current layer.
        /// </summary>
        public void AddPolygonAreaFill()
        {
            CADCurvePolygon polygon = new CADCurvePolygon();
            polygon.BoundaryData.Add(this.regionBoundary);
            polygon.Color = CADConst.clByLayer;
            this.image.Converter.Loads(polygon);
            polygon.Handle = (ulong)((long)polygon.GetHashCode());
            polygon.Layer = this.CurrentLayer;
            this.image.Converter.Entities.Add(polygon);
            this.image.Converter.OnCreate(polygon);
        }
    }
}
