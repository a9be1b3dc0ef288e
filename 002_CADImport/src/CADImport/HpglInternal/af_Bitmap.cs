/*
 * Decodes raster image commands into bitmaps and hands them to the owning HpglReader. Process,
 * Font and Ampersand each read one selector character, and parse_params then feeds every
 * letter-terminated numeric parameter to a handler. The handlers update shared state: pen
 * position, raster operation, encoding settings in mBitParams, palette and requested size. Row
 * data is decoded by parse_until according to the current compression mode and appended to the
 * decoder itself, an ArrayList whose elements are byte arrays with a 4-byte length header, or null
 * for a blank row. RenderBitmap turns the buffered rows into a Bitmap, passes it to AddImage and
 * clears them; HpglBlock adds nothing to CADBlock.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using CADImport;
using CADImport.HPGL2;

namespace CADImport.HpglInternal
{
    internal class HpglBlock : CADBlock
    {
        public HpglBlock()
        {

        }   
    }
    
    /// <summary>
    /// Inheriting ArrayList makes Count and the indexer the row buffer itself, so Add, Clear and
    /// RemoveRange below operate directly on rows.
    /// </summary>
    internal class HpglImageDecoder : ArrayList, IDisposable
    {
        /// <summary>
        /// Starts at 252 from the constructor, is set by the O parameter in two handlers, and is
        /// compared with 0xEE when a 1-bit image is rendered.
        /// </summary>
        public byte rop;

        /// <summary>
        /// Растровая операция наложения (MC, ESC*l#O)
        /// </summary>
        public byte RasterOperation
        {
            get { return rop; }
            set { rop = value; }
        }
        
        private HpglReader hpgl2;
        /// <summary>
        /// Moved absolutely or relatively by op_PDPa, and moved down after each rendered image.
        /// </summary>
        private DPoint m_PenPos;
        public DPoint PenPos
        {
            get { return m_PenPos; }
            set { m_PenPos = value; }
        }        
        /// <summary>
        /// Requested image width and height from the S and T parameters; zero means RenderBitmap
        /// derives them from the buffered rows.
        /// </summary>
        private int xpos;
        private int ypos;
        /// <summary>
        /// Widest row seen so far, in bytes, used to derive the image width.
        /// </summary>
        private int maxwidth;
        /// <summary>
        /// Current compression mode chosen by the M parameter; parse_until dispatches on it and
        /// temporarily overwrites it while unpacking modes 4 and 5.
        /// </summary>
        private int line_count;
        internal int imageMode;
        /// <summary>
        /// Encoding and bits-per-index settings; Encode bit 0 and BitsNdx decide the row layout and
        /// the output pixel format.
        /// </summary>
        private HpBmpData mBitParams;
        private Palette pal;
        /// <summary>
        /// Top of a linked stack of saved parameter and palette states, pushed by push_tact and
        /// popped by pop_tact.
        /// </summary>
        PaletteNode pushpop_list;

        /// <summary>
        /// Colour assembled from the A, B and C parameters and stored into the palette by I.
        /// </summary>
        Color GraphicPen;
        /// <summary>
        /// Set from the H and V parameters routed through op_TBPf.
        /// </summary>
        internal int hatchX, hatchY;
        internal bool hasPending;

        #region Bitmap Section

        /// <summary>
        /// The defaults describe a 1-bit image (Encode 1, BitsNdx 1) with palette entry 0 white, so
        /// a 1-bit raster can render before any header has been read.
        /// </summary>
        public HpglImageDecoder(HpglReader aOwner)
        {
            hpgl2 = aOwner;
            rop = 252;
            mBitParams.Encode = 0x01;
            mBitParams.BitsNdx = 0x01;
            pal = new Palette();
            pal.PalVersion = 0x0300;
            pal.palEntry[0x00] = Color.FromArgb(0xFF, 0xFF, 0xFF);
        }

        /// <summary>
        /// Drops all buffered rows together with the width they contributed; called after every
        /// render and whenever a new image mode starts.
        /// </summary>
        private void ClearTempList()
        {
            Clear();
            maxwidth = 0;
        }

        /// <summary>
        /// Reads characters up to an ASCII letter and treats everything before the letter as the
        /// value text. It then calls infunc with the letter upper-cased, a flag saying whether the
        /// text starts with + or -, and the parsed integer, which is 0 if the text cannot be
        /// parsed. For example, the text 12x gives the call ('X', false, 12). Looping stops once
        /// the letter passes IsAsciiLetter with the true flag.
        /// </summary>
        private void parse_params(CommandHandler infunc)
        {
            string x;
            char opcode;

            do
            {                
                x = string.Empty;
                opcode = '\0';
                for (;;)
                {
                    opcode = hpgl2.GetChar();
                    // The end check comes after the read, so a character obtained at the very end
                    // is dropped without any call.
                    if (hpgl2.Position >= hpgl2.Length)
                        return;                    
                    if (CadConstants.IsAsciiLetter(opcode, false))
                        break;
                    x += opcode.ToString();
                }
                infunc(char.ToUpper(opcode), (x != string.Empty) && ((x[0] == '+') || (x[0] == '-')), parse_value(x, 0));
            }
            while (!CadConstants.IsAsciiLetter(opcode, true));
        }

        /// <summary>
        /// Returns def when CADConst.IsInt32 rejects the text or Convert.ToInt32 throws, so
        /// conversion errors never reach the caller.
        /// </summary>
        private int parse_value(string aParam, int def)
        {
            try
            {
                if (!CADConst.IsInt32(aParam))
                    return def;
                return Convert.ToInt32(aParam, 10);
            }
            catch (Exception) {}
            return def;
        }

        private void op_PPRm(char aOp, int aVal)
        {
            if (aOp == 'O') rop = (byte)aVal;
        }

        /// <summary>
        /// aOp carries the sign flag here: an unsigned value sets the coordinate absolutely and a
        /// signed one moves it relatively. With scale 2 and a current value of 100, aVal 5 gives
        /// 110 when signed and 10 when not.
        /// </summary>
        private void parse_coord(ref double aPoint, double aScale, ref bool aOp, ref int aVal)
        {
            if (!aOp) aPoint = 0;
            aPoint += aVal * aScale;
        }

        private void op_PDPa(char aOp, bool aSign, int aVal)
        {
            double ys = hpgl2.Scale.Y;
            // When isPclMode is set the Y scale is negated, so the same value moves the pen in the
            // opposite Y direction.
            if (hpgl2.isPclMode)
                ys = -ys;
            
            switch (aOp)
            {
                case 'X':
                    parse_coord(ref m_PenPos.X, hpgl2.Scale.X, ref aSign, ref aVal);
                    break;
                case 'Y':
                    parse_coord(ref m_PenPos.Y, ys, ref aSign, ref aVal);
                    break;
                // P with value 0 saves the current parameters and palette; any other value
                // restores the most recently saved state.
                case 'P':
                    if (aVal == 0)
                        push_tact();
                    else pop_tact();
                    break;
            }
        }

        /// <summary>
        /// Snapshots mBitParams and a separate copy of the palette entries, so palette changes made
        /// after the push do not alter the saved state.
        /// </summary>
        private void push_tact()
        {
            PaletteNode p = new PaletteNode();
            p.previous = pushpop_list;
            p.Data = mBitParams;
            Palette copy = new Palette();
            copy.PalVersion = pal.PalVersion;
            Array.Copy(pal.palEntry, copy.palEntry, pal.palEntry.Length);
            p.Pal = copy;
            pushpop_list = p;
        }
        /// <summary>
        /// Restores the most recent snapshot and removes it from the stack; with nothing saved it
        /// does nothing.
        /// </summary>
        private void pop_tact()
        {
            PaletteNode t = pushpop_list;
            if (t == null) return;
            pushpop_list = t.previous;
            mBitParams = t.Data;
            pal = t.Pal;
            t = null;
        }

        /// <summary>
        /// Merges each group of BitsNdx consecutive rows, treated as bit planes, into one row
        /// holding one byte per pixel. Planes go to write_raster from the last in the group to the
        /// first, so the first plane ends up in bit 0: three planes whose bits are 1, 0 and 1 give
        /// the pixel value 5. Null rows are skipped.
        /// </summary>
        private void write_data_buffer()
        {
            int y = 0;
            int x = 0;
            ArrayList buffer;
            while (x < Count)
            {
                buffer = new ArrayList();
                for (int i = x + mBitParams.BitsNdx - 1; i >= x; i--)
                {
                    if (i < Count)
                    {
                        if (this[i] != null)
                            write_raster(buffer, (byte[])this[i]);
                    }
                }
                // Writing group y into slot y never overwrites an unread row, because y never
                // exceeds x, the first row of the group just read.
                this[y] = (byte[])buffer.ToArray(typeof(byte));
                y++;
                x += mBitParams.BitsNdx;
                if (buffer.Count > maxwidth) maxwidth = buffer.Count;
            }
            // Drops the unused tail. For 7 rows and BitsNdx 3 the groups are 0–2, 3–5 and 6, which
            // leaves 3 rows.
            RemoveRange(y, Count - y);
        }

        /// <summary>
        /// Shifts each output byte left by one and adds the next bit of the column, most
        /// significant bit first, starting after the 4-byte header in both arrays. The target grows
        /// with zero bytes as needed, so its header bytes stay zero.
        /// </summary>
        private void write_raster(ArrayList target, byte[] column)
        {
            int cur_pos = 4;
            int src = 4;
            int pos = column.Length - 4;
            int cur_col = 0;
            for (; pos > 0; pos--)
            {
                cur_col = column[src];
                for (int y = 0; y < 8; y++)
                {
                    cur_col = cur_col << 1;
                    write_byte_array(target, cur_pos);
                    byte a = (byte)target[cur_pos];
                    target[cur_pos] = (byte)(a + a + Convert.ToByte(cur_col > 255));
                    cur_pos++;
                    cur_col = cur_col & 255;
                }
                src++;
            }
        }
                
        //Parameters for StandBlockTransFer commands
        private void op_TBPa(char aOp, bool aSign, int aVal)
        {
            // M selects the compression mode and Y appends that many blank rows. V reads a block
            // of aVal bytes directly, while W reads it after the plane padding done by for_value.
            switch (aOp)
            {
                case 'M':
                    line_count = aVal;
                    break;
                case 'Y':
                    for (; aVal > 0; aVal--)
                        Add(null);
                    break;
                case 'V':
                    parse_until(aVal);
                    break;
                case 'W':
                    for_value(aVal);
                    break;
            }
        }

        /// <summary>
        /// Decoder that changes nothing, so get_next_data returns the seeded copy of the previous
        /// row as it is.
        /// </summary>
        private void parse_data(byte[] Data, ArrayList target)
        {
        }
        
        //for SBTM
        private void parse_until(int lv)
        {
            // lv is the block length in bytes, and the mode held in line_count decides how the
            // block becomes rows.
            byte[] raster_data = null;
            int len;
            // Mode 4: a 4-byte big-endian pixel count gives the row length in bytes, rounded up;
            // 100 pixels gives (100 + 7) >> 3 = 13. The rest of the block is cut into rows of that
            // size, each read uncompressed with the mode set to 0. A zero length, or one larger
            // than what is left, takes the whole remainder.
            if (line_count == 4)
            {
                len = 0;
                for (int i = 0; i < 4; i++)
                    len = (len << 8) + hpgl2.GetByte();
                lv -= 4;
                len = (len + 7) >> 3;
                line_count = 0;
                while (lv > 0)
                {
                    if (len > lv || len <= 0) len = lv;
                    for_value(len);
                    lv -= len;
                }
                line_count = 4;
                return;
            }

            // Mode 5: the block is a sequence of 3-byte headers, each a mode byte followed by a
            // 16-bit big-endian count. Modes 0 to 3 read one row of count bytes in that mode, 4
            // appends count blank rows and 5 appends count copies of the previous row. Any other
            // mode ends the sequence at the next loop check.
            if (line_count == 5)
            {
                bool err = false;
                while(lv >= 3)
                {
                    if (err)
                        break;
                    
                    line_count = hpgl2.GetByte();
                    len = hpgl2.GetByte();
                    len = (len << 8) + hpgl2.GetByte();
                    lv -= 3;

                    switch (line_count)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                            for_value(len);
                            lv -= len;
                            break;
                        case 4:
                            for (int i = 0; i < len; i++) Add(null);
                            break;
                        case 5:
                            for (int i = 0; i < len; i++)
                                Add(get_next_data(true, null, parse_data));
                            break;
                        default:
                            err= true;
                            break;
                    }
                }
                
                // Skips whatever is left of the block, so stopping on an unknown mode or on a tail
                // shorter than a header leaves no bytes of it in the stream; the mode is then set
                // back to 5.
                hpgl2.Position += lv;
                line_count = 5;
                return;
            }

            // For the other modes the block is copied after a 4-byte header holding its length,
            // then decoded from that copy.
            raster_data = new byte[lv + 4];
            moveto_var_for6(lv, raster_data, 0);

            int pos = 4;
            for (; lv > 0; lv--)
            {
                raster_data[pos] = hpgl2.GetByte();
                pos++;
            }

            // Modes 1 and 2 decode into a zeroed buffer, while 3 and 10 decode into a copy of the
            // previous row because they encode only changes. Modes 0 and 9 keep the bytes as read,
            // and any other mode drops the block, which has already been consumed.
            switch (line_count)
            {
                case 1:
                    raster_data = get_next_data(false, raster_data, from_source_data);
                    break;
                case 2:
                    raster_data = get_next_data(false, raster_data, from_source_data2);
                    break;
                case 3:
                    raster_data = get_next_data(true, raster_data, from_source_data3);
                    break;
                case 10:
                    raster_data = get_next_data(true, raster_data, from_source_data4);
                    break;
                case 0:
                case 9:
                    break;
                default:
                    return;
            }

            if (raster_data != null)
            {
                // The header now holds the decoded data length, which can also widen maxwidth.
                len = BitConverter.ToInt32(raster_data, 0);
                if (maxwidth < len) maxwidth = len;
                Add(raster_data);
            }
        }

        /// <summary>
        /// Stores len as the 4-byte row header at offset l, byte b0 first.
        /// </summary>
        private void moveto_var_for6(int len, byte[] target, int l)
        {
            Int32Bytes Temp = new Int32Bytes(len);
            target[l] = Temp.b0;
            target[l + 1] = Temp.b1;
            target[l + 2] = Temp.b2;
            target[l + 3] = Temp.b3;
        }

        /// <summary>
        /// Same as the byte array overload, but for a row still being built; positions l to l + 3
        /// must already exist.
        /// </summary>
        private void moveto_var_for6(int len, ArrayList target, int l)
        {
            Int32Bytes Temp = new Int32Bytes(len);
            target[l] = Temp.b0;
            target[l + 1] = Temp.b1;
            target[l + 2] = Temp.b2;
            target[l + 3] = Temp.b3;
        }
        

        /// <summary>
        /// Prepares the buffer that a decoder writes into, then returns it as a byte array. With
        /// isa3 set and rows present, the buffer is the previous row cut to its header length plus
        /// 4, or four zero bytes if that row is null. Otherwise it is a zeroed array as long as
        /// data; when data is null there is no buffer and null is returned.
        /// </summary>
        private byte[] get_next_data(bool isa3, byte[] data, RowDecoder mtf)
        {
            ArrayList temp = null;
            if ((isa3) && (Count > 0))
            {
                Int32Bytes prv_last;
                int idx = Count - 1;
                byte[] last = (byte[])this[idx];
                if (last != null) prv_last = new Int32Bytes(last);
                else prv_last = new Int32Bytes((Int32)(0));

                int len = prv_last.i32 + 4;
                if (last != null)
                    if (len > last.Length) len = last.Length;

                byte[] t2l = new byte[len];
                if (last != null)
                    Array.Copy(last, 0, t2l, 0, len);
                temp = new ArrayList(t2l);
            }
            else
            {
                if (data != null)
                    temp = new ArrayList(new byte[data.Length]);
            }

            mtf(data, temp);

            if (temp != null)
            {
                return (byte[])temp.ToArray(typeof(byte));
            }
            return null;
        }
        

        /// <summary>
        /// Run-length decoding: each pair of count and value bytes writes the value count + 1
        /// times. Starting len at the data length minus one means a trailing odd byte is ignored.
        /// For the data 2, AA, 0, 55 the output is AA AA AA 55, and the header becomes 4.
        /// </summary>
        private void from_source_data(byte[] source, ArrayList target)
        {
            int curpos = 4;
            int i = 4;
            int l;

            for (int len = source.Length - 5; len > 0; len -= 2)
            {
                l = source[i] + 1;
                i++;
                byte a = source[i];
                i++;
                while (l > 0)
                {
                    write_byte_array(target, curpos);
                    target[curpos] = a;
                    curpos++;
                    l--;
                }
            }
            moveto_var_for6(curpos - 4, target, 0);
        }

        /// <summary>
        /// A control byte below 0x80 copies the next control + 1 bytes literally, and 0x80 is
        /// skipped. Any higher control repeats the next byte 0x101 - control times, so 0xFE gives 3
        /// copies. Decoding stops when a run would reach past the data, and the header receives the
        /// output length.
        /// </summary>
        private void from_source_data2(byte[] source, ArrayList target)
        {
            int curpos = 4;
            int pos = 4;
            int ln = 0;
            byte cur;
            int len = source.Length - 4;
            while (len > 0)
            {
                ln = source[pos];
                pos++;
                if ((ln & 0x80) == 0)
                {
                    ln++;
                    len = len - ln;
                    if (len <= 0)
                        break;
                    while (ln > 0)
                    {
                        write_byte_array(target, curpos);
                        target[curpos] = source[pos];
                        pos++;
                        curpos++;
                        ln--;
                    }
                }
                else
                {
                    len--;
                    if (len <= 0)
                        break;
                    if (ln == 0x80) continue;
                    ln = 0x101 - ln;
                    cur = source[pos];
                    pos++;
                    for (; ln > 0; ln--)
                    {
                        write_byte_array(target, curpos);
                        target[curpos] = cur;
                        curpos++;
                    }
                }
                len--;
            }
            byte[] cc = BitConverter.GetBytes(curpos - 4);
            for (int a = 0; a < cc.Length; a++)
                target[a] = cc[a];
        }

        /// <summary>
        /// Pads the list with zero bytes until index pos exists, and does nothing if it already
        /// does.
        /// </summary>
        private void write_byte_array(ArrayList target, int pos)
        {
            for (int i = target.Count; i <= pos; i++)
                target.Add((byte)0);
        }

        /// <summary>
        /// Delta decoding over a copy of the previous row. In each command byte, the top three bits
        /// hold the number of bytes to replace minus one and the low five bits say how far to move
        /// forward first. A low value of 31 is extended by the following bytes, summed for as long
        /// as each is 255. Command 0x45 moves 5 bytes on and replaces the next 3. Decoding stops
        /// when the replacement bytes would run past the data.
        /// </summary>
        private void from_source_data3(byte[] source, ArrayList target)
        {
            int curpos = 4;
            int pos = 4;
            int val = 0;
            int val1 = 0;
            int val3 = 0;
            int len = source.Length - 4;
            for(;len > 0;len--)
            {
                val = source[pos];
                pos++;
                val1 = (val >> 5) + 1;
                len = len - val1;
                if (len <= 0)
                    break;
                val = val & 31;
                val3 = val;
                if (val == 31)
                {
                    do
                    {
                        val = source[pos];
                        pos++;
                        len--;
                        val3 += val;
                    } while (val == 255);
                }
                if (len <= 0)
                    break;          
                curpos = curpos + val3;
                while (val1 > 0)
                {
                    write_byte_array(target, curpos);
                    target[curpos] = source[pos];
                    pos++;
                    curpos++;
                    val1--;
                }
            }
            // The header only ever grows: it is raised when the decoded end passes the previous
            // row's length, and otherwise kept.
            Int32Bytes cc = new Int32Bytes(target);
            val = curpos - 4;
            if (cc.i32 < val)
                moveto_var_for6(val, target, 0);
        }

        private void op_TBPi(byte[] source, ref byte[] target)
        {
        }

        /// <summary>
        /// Past the end it returns 0 without advancing, which also ends any extension loop in
        /// get_extra_byte.
        /// </summary>
        private byte get_source_byte(byte[] source, ref int position)
        {
            if (source.Length <= position) 
                return 0;
            byte result = source[position];
            position = position + 1;
            return result;
        }

        /// <summary>
        /// Sums bytes until one is below 255; the bytes 255, 255 and 4 give 514.
        /// </summary>
        private int get_extra_byte(byte[] source, ref int position)
        {
            byte subByte;
            int extra = 0;
            do
            {
                subByte = get_source_byte(source, ref position);
                extra = extra + subByte;
            } while (subByte == 255);
            return extra;
        }

        /// <summary>
        /// True when writing limit more 3-byte pixels from position len would reach 0x8000. With
        /// len 32000 and limit 300 the end would be 32900, so decoding stops.
        /// </summary>
        private bool is_end_src(int limit, int len)
        {
            return len + limit * 3 >= 0x8000;
        }

        /// <summary>
        /// Decodes 3-byte pixels over a copy of the previous row. In each command byte, bits 3–4
        /// give the number of pixels kept from the previous row, with 3 extended by extra bytes,
        /// and bits 5–6 choose where the first new pixel comes from. Bit 7 set makes the following
        /// count a repeat of that pixel; clear makes it a run of pixels each read from the stream.
        /// Bits 0–2 give that count.
        /// </summary>
        private void from_source_data4(byte[] source, ArrayList target)
        {
            int d4 = 0;
            int curpos = 4;
            int limit = 0;
            // Last pixel read from the stream, reused by the 0x60 choice; it starts as 0xFFFFFF.
            int d6 = 0xFFFFFF;
            int u_int_to_bytes = 0;
            int temp = 0;
            
            Int32Bytes last = new Int32Bytes(source);
            // With the header written by parse_until, this end equals the array length, so b is
            // the data length.
            int endsrc = last.i32 + 4;
            int b;
            
            if (endsrc >= source.Length)
                b = source.Length;
            else b = source[endsrc];

            d4 = d4 + 4;            
            while (d4 < b)
            {
                byte t1 = get_source_byte(source, ref d4);
                limit = (t1 & 0x18) >> 3;
                if (limit == 3)
                    limit = get_extra_byte(source, ref d4) + 3;

                // Stops when the skip would pass the 0x8000 limit or when the extension bytes ran
                // past the end.
                if (is_end_src(limit, curpos) || (d4 > b))
                    break;

                curpos = curpos + limit * 3;
                byte method = (byte)(t1 & 0x60);
                switch (method)
                {
                    case 0: //get_uint_from_source:
                        from_source_data4_2(ref u_int_to_bytes, source, target, ref d4, ref curpos);
                        break;
                    case 0x20: //copy_prevline
                        buffer_from_prvline(target, curpos - 3, ref u_int_to_bytes);
                        break;
                    case 0x40: //copy_next_line
                        buffer_from_prvline(target, curpos + 3, ref u_int_to_bytes);
                        break;
                    case 0x60: //copy_prevcol
                        u_int_to_bytes = d6;
                        break;
                    default: break;
                }
                // Only newly read pixels update the value that the 0x60 choice reuses.
                if (method == 0) d6 = u_int_to_bytes;

                moveto_var_for6(u_int_to_bytes, target, ref curpos);
                
                // The count of further pixels is bits 0–2, extended past 7 only when bit 7 is set,
                // plus one for a repeat.
                temp = t1 & 7;
                if ((t1 & 0x87) == (7 + 128))
                    temp = get_extra_byte(source, ref d4) + 7;
                if (t1 >= 128)
                    temp++;

                next_from_source(ref temp, target, ref curpos, ref u_int_to_bytes, source, ref d4, t1);

                // A literal run whose count is 7 continues with count bytes, each followed by that
                // many read pixels, until a count below 255 appears.
                if ((t1 & 0x87) == 7)
                {
                    do 
                    {
                        temp = get_source_byte(source, ref d4);
                        limit = temp;
                        next_from_source(ref temp, target, ref curpos, ref u_int_to_bytes, source, ref d4, t1);
                    }
                    while (limit >= 255);
                }
                if (d4 >= b) 
                    break;
            }
            // As in mode 3, the header is raised only if the output grew.
            temp = curpos - 4;
            last = new Int32Bytes(target);
            if (last.i32 < temp)
            {
                moveto_var_for6(temp, target, 0);
            }
        }
        
        /// <summary>
        /// Writes count pixels at stream_pos, reading a fresh pixel for each one when bit 7 of t1
        /// is clear and repeating currval otherwise. Nothing is written when the run would pass
        /// 0x8000.
        /// </summary>
        private void next_from_source(ref int count, ArrayList target, ref int stream_pos, ref int currval, byte[] source, ref int a8, byte t1)
        {
            if (is_end_src(count, stream_pos))
                return;
            while (count > 0)
            {
                if ((t1 & 0x80) == 0)
                {
                    from_source_data4_2(ref currval, source, target, ref a8, ref stream_pos);
                }
                moveto_var_for6(currval, target, ref stream_pos);

                count--;
            }
        }

        /// <summary>
        /// Writes only the low three bytes of len, as one pixel, and advances pos by 3, padding the
        /// list first.
        /// </summary>
        private void moveto_var_for6(int len, ArrayList target, ref int pos)
        {
            Int32Bytes x = new Int32Bytes(len);
            write_byte_array(target, pos + 2);
            target[pos] = x.b0;
            pos = pos + 1;
            target[pos] = x.b1;
            pos = pos + 1;
            target[pos] = x.b2;
            pos = pos + 1;
        }

        /// <summary>
        /// Assembles a 24-bit value from the two bytes at pos and the byte after them; when pos is
        /// past Count - 2, value is left unchanged.
        /// </summary>
        private void buffer_from_prvline(ArrayList target, int pos, ref int value)
        {
            if (pos > target.Count - 2)
                return;
            UShortBytes t1 = new UShortBytes(target, pos);
            pos = pos + 2;
            value = t1.uInt16;
            value = (int)(value + (((byte)(target[pos])) << 16));
        }

        /// <summary>
        /// Reads one pixel. If the top bit of the first byte is clear, three bytes form the low
        /// bytes of a4, which is then doubled. Otherwise two bytes form a 16-bit word that
        /// writeEach splits into three 5-bit signed deltas, added to the seeded bytes at a10 + 2,
        /// a10 + 1 and a10. a10 is raised by 3 here and lowered back by the three calls, so its net
        /// change is zero.
        /// </summary>
        private void from_source_data4_2(ref int a4, byte[] source, ArrayList target, ref int a8, ref int a10)
        {
            Int32Bytes func = new Int32Bytes(a4);
            if ((byte)(source[a8] & 0x80) == 0)
            {
                func.b0 = source[a8];
                a8 = a8 + 1;

                func.b1 = source[a8];
                a8 = a8 + 1;

                func.b2 = source[a8];
                a8 = a8 + 1;

                a4 = func.i32;
                a4 = a4 + a4;
                return;
            }
            UInt32 t1 = (uint)source[a8] << 8;
            a8 = a8 + 1;
            t1 = t1 + source[a8];
            a8 = a8 + 1;
            a10 = a10 + 3;
            int count = 2;
            writeEach(true, ref t1, target, ref a10, ref func, ref count);
            writeEach(false, ref t1, target, ref a10, ref func, ref count);
            writeEach(false, ref t1, target, ref a10, ref func, ref count);
            a4 = func.i32;
        }

        /// <summary>
        /// Takes the low 5 bits of cur and shifts them out; if bit 4 is set the value is
        /// sign-extended, so 0x1F becomes 0xFF, that is -1. The first delta is doubled. The byte
        /// already at stream_pos - 1, if present, is added with wrap modulo 256, and the sum fills
        /// byte last of lpStart before last moves down.
        /// </summary>
        private void writeEach(bool isFirst, ref UInt32 cur, ArrayList target, ref int stream_pos, ref Int32Bytes lpStart, ref int last)
        {
            byte value = (byte)(cur & 31);
            cur = cur >> 5;
            if ((value & 16) != 0) value = (byte)(value | 224);
            if (isFirst) value = (byte)(value + value);
            stream_pos = stream_pos - 1;
            if (target.Count > stream_pos)
            {
                value = (byte)(value + (byte)target[stream_pos]);
            }
            lpStart[last] = value;
            last = last - 1;
        }

        /// <summary>
        /// When Encode bit 0 is clear, blank rows may be added first, derived from Count and
        /// BitsNdx. For Count 1 and BitsNdx 3, (1 + 1) ^ 3 = 1, so two null rows are added. With
        /// bit 0 set, or when the result is 0, nothing is added. The row itself is then read by
        /// parse_until.
        /// </summary>
        private void for_value(int len)
        {
            int cols;
            if ((mBitParams.Encode & 1) != 0) 
                cols = 0;
            else 
                cols = Count + 1 ^ mBitParams.BitsNdx;
            if (cols == 0)
                cols = mBitParams.BitsNdx;
            while (cols < mBitParams.BitsNdx)
            {
                Add(null);
                cols++;
            }
            parse_until(len);
        }

        /// <summary>
        /// Maps the internal format to a GDI+ pixel format: Device maps to 24-bit RGB, and Custom
        /// or any other value to Canonical.
        /// </summary>
        private PixelFormat get_pixelFormat(HpglImagePixelFormat format)
        {
            switch (format)
            {
                case HpglImagePixelFormat.Format1bit:
                    return PixelFormat.Format1bppIndexed;
                case HpglImagePixelFormat.Format4bit:
                    return PixelFormat.Format4bppIndexed;
                case HpglImagePixelFormat.Format8bit:
                    return PixelFormat.Format8bppIndexed;
                case HpglImagePixelFormat.Format15bit:
                    return PixelFormat.Format16bppRgb555;
                case HpglImagePixelFormat.Format16bit:
                    return PixelFormat.Format16bppArgb1555;
                case HpglImagePixelFormat.Format24bit:
                    return PixelFormat.Format24bppRgb;
                case HpglImagePixelFormat.Format32bit:
                    return PixelFormat.Format32bppArgb;
                case HpglImagePixelFormat.Device:
                    return PixelFormat.Format24bppRgb;
                case HpglImagePixelFormat.Custom:
                    return PixelFormat.Canonical;
                default:
                    return PixelFormat.Canonical;
            }
        }

        /// <summary>
        /// Sets one row pixel by pixel. 24-bit reads three bytes per pixel from offset 4 and leaves
        /// Color.Empty once the row runs out, 1-bit uses LoadGrayPixel, and the other formats treat
        /// one byte per pixel as a palette index through GetPixel.
        /// </summary>
        private void LoadImage(Bitmap img, int y, Color[] img_pal, byte[] align, HpglImagePixelFormat pf, int width)
        {
            Color col = Color.Empty;
            int offset = 0x04;
            int len = align.Length;
                        
            for (int x = 0; x < width; x++)
            {
                if (pf == HpglImagePixelFormat.Format24bit)
                {
                    if ((offset + 0x02) >= len)
                        img.SetPixel(x, y, Color.Empty);
                    else
                    {
                        col = Color.FromArgb(align[offset + 0], align[offset + 1], align[offset + 2]);
                        img.SetPixel(x, y, col);
                        offset += 0x03;
                    }
                }
                else
                    if (pf == HpglImagePixelFormat.Format1bit)
                    {    
                        img.SetPixel(x, y, LoadGrayPixel(x, y, align));
                    }
                    else
                        img.SetPixel(x, y, GetPixel(x, img_pal, align, pf));
            }
        }

        /// <summary>
        /// A set bit maps to black; a clear or missing bit maps to white.
        /// </summary>
        private Color GetGrayPixel(int x, BitArray line)
        {
            if (line.Count > x)
            {
                return (line[x])?Color.Black:Color.White;
            }
            return Color.White;
        }

        /// <summary>
        /// Reads bit x of the row, most significant bit first: x = 10 is mask 0x20 of byte 4 + 1 =
        /// 5. A set bit gives black; a clear bit, or a position past the row, gives white.
        /// </summary>
        private Color LoadGrayPixel(int x, int y, byte[] align)
        {
            Color res = Color.White;
            int offset = (x >> 3) + 4;
            if (offset >= align.Length)
                return res;
            byte value = align[offset];
            switch ((byte)(x % 8))
            {
                case 0:
                    if ((value & 0x80) > 0) return Color.Black;
                    break;
                case 1:
                    if ((value & 0x40) > 0) return Color.Black;
                    break;
                case 2:
                    if ((value & 0x20) > 0) return Color.Black;
                    break;
                case 3:
                    if ((value & 0x10) > 0) return Color.Black;
                    break;
                case 4:
                    if ((value & 0x08) > 0) return Color.Black;
                    break;
                case 5:
                    if ((value & 0x04) > 0) return Color.Black;
                    break;
                case 6:
                    if ((value & 0x02) > 0) return Color.Black;
                    break;
                case 7:
                    if ((value & 0x01) > 0) return Color.Black;
                    break;
            }
            return res;
        }

        /// <summary>
        /// Uses byte x after the header as the index; returns white past the row and Color.Empty
        /// when the index is beyond the palette.
        /// </summary>
        private Color GetPixel(int x, Color[] img_pal, byte[] align, HpglImagePixelFormat pixelFormat)
        {
            if (align.Length <= (x + 0x04))
                return Color.White;
            int len = img_pal.Length;
            byte n = align[x + 4];
            return (len <= n) ? Color.Empty : img_pal[n];
        }

        private void FromImage(Bitmap x, int y, int width)
        {
        }

        /// <summary>
        /// Encode 0, 1 and 4 choose by bits per index: up to 1 gives one bit, 2–4 four bits, 5–8
        /// eight bits and anything larger one bit. Encode 2 gives 16-bit and every other value
        /// 24-bit.
        /// </summary>
        private HpglImagePixelFormat get_data_format()
        {
            switch (mBitParams.Encode)
            {
                case 0:
                case 1:
                case 4:
                    switch (mBitParams.BitsNdx)//Could be 0 too
                    {
                        case 0:
                        case 1:
                            return HpglImagePixelFormat.Format1bit;
                        case 2:
                        case 3:
                        case 4:
                            return HpglImagePixelFormat.Format4bit;
                        case 5:
                        case 6:
                        case 7:
                        case 8:
                            return HpglImagePixelFormat.Format8bit;
                        default:
                            return HpglImagePixelFormat.Format1bit;
                    }
                case 2:
                    return HpglImagePixelFormat.Format16bit;
                default:
                    return HpglImagePixelFormat.Format24bit;
            }
        }

        internal void RenderBitmap()
        {
            bool force1bit = true;
            int x = 0;
            HpglImagePixelFormat curformat = get_data_format();
            Color[] img_pal;
            // Encode 2 draws from the fixed standard palette; every other encoding uses the
            // palette built from the parameters.
            if (mBitParams.Encode == 2)
                img_pal = CadConstants.StandardPalette;
            else
                img_pal = pal.palEntry;

            // Planar data with several bits per index is first merged into one byte per pixel,
            // then rendered as 8-bit through the per-pixel path.
            if ((mBitParams.Encode & 0x1) == 0 && (mBitParams.BitsNdx > 1))
            {
                write_data_buffer();

                force1bit = false;
                curformat = HpglImagePixelFormat.Format8bit;
            }

            // S and T values win when set. Otherwise the width is eight pixels per byte of the
            // widest row and the height is the row count.
            int tempwidth = xpos;
            int tempheight = ypos;

            if (tempwidth == 0)
                tempwidth = maxwidth << 3;
            //Assure image width
            if (tempheight == 0)
                tempheight = Count;
            //Assure image height
            Bitmap raster = null;
            try
            {
                // The width is also capped by the data: maxwidth bytes times 8 divided by the
                // table's bits per pixel, so 60 bytes with an entry of 24 gives 20 pixels.
                int w = MinInt(tempwidth, ((maxwidth << 3) / CadConstants.BitsPerPixel[(int)curformat]));
                int h = MinInt(tempheight, Count);
                // This return still runs the finally block, so the buffered rows are discarded
                // even when no image is made.
                if (w <= 0 || h <= 0)
                {                    
                    return;
                }

                byte[] align = null;
                // 24-bit, 1-bit and unmerged 8-bit rows are copied in bulk through LockBits; the
                // other formats are set pixel by pixel.
                if (curformat == HpglImagePixelFormat.Format24bit ||
                    (curformat == HpglImagePixelFormat.Format8bit && force1bit) ||
                    (curformat == HpglImagePixelFormat.Format1bit))
                {
                    PixelFormat pfmt = get_pixelFormat(curformat);
                    raster = new Bitmap(w, h, pfmt);
                    Rectangle bnd = new Rectangle(0, 0, raster.Width, raster.Height);
                    BitmapData rd = raster.LockBits(bnd, ImageLockMode.WriteOnly, pfmt);
                    IntPtr pBuffer = rd.Scan0;
                    // Rows are gathered in a managed buffer of Height times the absolute stride,
                    // then copied in a single Marshal.Copy.
                    int bufSize = raster.Height * Math.Abs(rd.Stride);
                    byte[] t1 = new byte[bufSize];
                    x = 0;
                    for (; x < raster.Height; x++)
                    {
                        align = (byte[])this[x];
                        if (align != null)
                        {
                            if (align.Length != 0)
                            {
                                if (curformat == HpglImagePixelFormat.Format24bit)
                                {
                                    // GDI+ stores 24-bit pixels blue first, so the first and third
                                    // byte of each pixel are swapped; this changes the buffered
                                    // row in place.
                                    byte t = 0;
                                    for (int i = 4; i < align.Length - 2; i += 3)
                                    {
                                        t = align[i];
                                        align[i] = align[i + 2];
                                        align[i + 2] = t;
                                    }
                                }
                                // Each row loses its 4-byte header and is cut to the stride; a
                                // shorter row leaves the rest of its line zero.
                                if ((align.Length - 4) < Math.Abs(rd.Stride))
                                {
                                    Buffer.BlockCopy(align, 4, t1, x * Math.Abs(rd.Stride), align.Length - 4);
                                }
                                else
                                {
                                    Buffer.BlockCopy(align, 4, t1, x * Math.Abs(rd.Stride), Math.Abs(rd.Stride));
                                }
                            }
                        }
                    }
                    Marshal.Copy(t1, 0, pBuffer, bufSize);
                    raster.UnlockBits(rd);
                    // Indexed 8-bit images take their colours from img_pal, for every palette
                    // entry except the last.
                    if (curformat == HpglImagePixelFormat.Format8bit)
                    {
                        ColorPalette p = raster.Palette;
                        for (x = 0; x < (p.Entries.Length - 1); x++)
                            p.Entries[x] = img_pal[x];
                        raster.Palette = p;
                    }
                    else
                        if (rop != 0xEE && curformat == HpglImagePixelFormat.Format1bit)
                        {
                            ColorPalette p = raster.Palette;
                            if (p.Entries.Length > 1)
                            {
                                p.Entries[0] = Color.White;
                                p.Entries[1] = Color.Black;
                                raster.Palette = p;
                            }
                        }
                }
                else
                {
                    // Uses the default Bitmap format, and every pixel is set through LoadImage.
                    raster = new Bitmap(w, h);
                    for (x = 0; x < raster.Height; x++)
                    {
                        align = (byte[])this[x];
                        if (align != null)
                        {
                            if (align.Length != 0)
                            {
                                LoadImage(raster, x, img_pal, align, curformat, w);
                                if (curformat == HpglImagePixelFormat.Format24bit)
                                    FromImage(raster, w, x);
                            }
                        }
                    }
                }

                // After the loops x equals the image height, so the pen moves down by the height
                // times the Y scale times the factor AddImage returns.
                m_PenPos.Y = m_PenPos.Y + x * hpgl2.Scale.Y * hpgl2.AddImage(raster, rop);
            }
            finally
            {
                // The bitmap is disposed as soon as AddImage returns, and the rows are cleared
                // whether rendering succeeds or throws.
                if (raster != null)
                {
                    raster.Dispose();
                }
                ClearTempList();
            }

        }

        /// <summary>
        /// Splits width by height into tiles of at most 3000 pixels, with any remainder adding a
        /// final smaller tile. Width 7000 gives three columns, the last 1000 wide; 6000 gives two
        /// full columns; 2000 gives one tile 2000 wide. row receives the tile count along the width
        /// and col the count along the height.
        /// </summary>
        public Bitmap[,] CreateBitmaps(int width, int height, ref int row, ref int col)
        {
            int x = 1;
            int y = 1;
            if (width > 3000)
                x = width/3000;
            if (height > 3000)
                y = height/3000;

            int wx = width - x*3000;
            if (wx > 0)
            {    
                x++;
            }
            else
                wx += 3000;
            int wy = height - y*3000;
            if (wy > 0)
            {
                y++;
            }
            else
                wy += 3000;
            int w, h;
            Bitmap[,] rtn = new Bitmap[x, y];
            for (int i = 0; i < x; i++)
            {
                for (int j = 0; j < y; j++)
                {
                    if (i == x - 1)
                        w = wx;
                    else
                        w = 3000;
                    if (j == y - 1)
                        h = wy;
                    else
                        h = 3000;
                    rtn[i, j] = new Bitmap(w, h);
                }
            }
            row = x;
            col = y;
            return rtn;
        }

        /// <summary>
        /// Returns the tile that contains pixel (width, height); for example (6500, 100) selects
        /// tile [2, 0].
        /// </summary>
        private Bitmap SetArrays(int width, int height, Bitmap[,] ar)
        {
            int x = width/3000;
            int y = height/3000;
            return ar[x, y];
        }

        private int MinInt(int left, int right)
        {
            if (left <= right) return left;
            return right;
        }

        #endregion

        #region HPGL Specific Commands

        /// <summary>
        /// Starting a new image mode discards any rows left over from before.
        /// </summary>
        private void set_image_mode(int value)
        {
            ClearTempList();
            imageMode = value;
        }
        
        /// <summary>
        /// A sets the image mode, B and C render the buffered rows, S and T set the requested width
        /// and height, and U applies a colour scheme on the owner.
        /// </summary>
        private void om_TBPm(char aOp, bool aSign, int aVal)
        {
            switch (aOp)
            {
                case 'A':
                    set_image_mode(aVal);
                    break;
                case 'B':
                case 'C':
                    RenderBitmap();
                    break;
                case 'S':
                    xpos = aVal;
                    break;
                case 'T':
                    ypos = aVal;
                    break;
                case 'U':
                    hpgl2.ApplyColorScheme(aVal);
                    break;
            }
        }

        /// <summary>
        /// Reads one selector character and routes the parameters that follow to the matching
        /// handler; an unknown selector returns false after the character has been consumed. The
        /// owner passed in replaces the stored one.
        /// </summary>
        public bool Process(HpglReader aOwner)
        {
            bool result = true;
            hpgl2 = aOwner;
            switch (hpgl2.GetChar())
            {
                case 'p':
                    parse_params(op_PDPa);
                    break;
                case 'r':
                    parse_params(om_TBPm);
                    break;
                case 'b':
                    parse_params(op_TBPa);
                    break;
                case 'v':
                    parse_params(op_TBPg);
                    break;
                case 't':
                    parse_params(op_TBPf);
                    break;
                case 'l':
                    parse_params(op_TBPe);
                    break;
                case 'g':
                    parse_params(op_TBPd);
                    break;
                case 'c':
                    parse_params(op_TBPc);
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Accepts only s, whose W parameter skips that many bytes.
        /// </summary>
        public bool Font()
        {
            bool result = true;
            if (hpgl2.GetChar() == 's')
            {
                parse_params(op_TBPc);
            }
            else
                result = false;
            return result;
        }

        /// <summary>
        /// Returns false when no owner has been set yet, because it reads from the stored one. l
        /// with H starts a page, and u with D sets units per inch.
        /// </summary>
        public bool Ampersand()
        {
            bool result = true;
            if (hpgl2 == null) return false;
            char c = hpgl2.GetChar();
            switch (c)
            {
                case 'l':
                    parse_params(om_TBPk);
                    break;
                case 'u':
                    parse_params(op_TBPb);
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }

        private void om_TBPk(char aOp, bool aSign, int aVal)
        {
            if (aOp == 'H')
                hpgl2.StartPage();
        }

        private void op_TBPb(char aOp, bool aSign, int aVal)
        {
            if (aOp == 'D')
                hpgl2.unitsPerInch = aVal;
        }

        /// <summary>
        /// W skips aVal bytes and then reads one more. If that byte is 0x1B, the escape character,
        /// the position steps back so the next command starts there; otherwise the byte stays
        /// consumed.
        /// </summary>
        private void op_TBPc(char aOp, bool aSign, int aVal)
        {
            if (aOp == 'W')
            {
                hpgl2.Position = hpgl2.Position + aVal;
                if (hpgl2.GetByte() == 0x1B)
                    hpgl2.Position--;
            }
        }
        /// <summary>
        /// Every parameter letter, whatever its value, sets 8 bits per index with encoding 0.
        /// </summary>
        private void op_TBPd(char aOp, bool aSign, int aVal)
        {
            mBitParams.Encode = 0;
            mBitParams.BitsNdx = 8;
        }

        /// <summary>
        /// BitsNdx takes the absolute value of v, cut to a byte. After ApplyColorScheme, the first
        /// 16 palette entries are copied from the owner's pens, which must hold at least 16.
        /// </summary>
        private void set_penCount(int v)
        {
            mBitParams.Encode = 0;
            mBitParams.BitsNdx = (byte)Math.Abs(v);
            hpgl2.ApplyColorScheme(v);
            for (int i = 0; i < 16; i++)
                pal.palEntry[i] = hpgl2.pens[i].Color;
        }

        /// <summary>
        /// H and V store hatch sizes; R sets dots per inch but ignores 0.
        /// </summary>
        private void op_TBPf(char opcode, bool aSign, int aVal)
        {
            switch (opcode)
            {
                case 'H':
                    hatchX = aVal;
                    break;
                case 'V':
                    hatchY = aVal;
                    break;
                case 'R':
                    if (aVal != 0)
                        hpgl2.dotsPerInch = aVal;
                    break;
            }
        }

        /// <summary>
        /// O sets the raster operation used by RenderBitmap.
        /// </summary>
        private void op_TBPe(char opcode, bool aSign, int aVal)
        {
            if (opcode == 'O')
                rop = (byte)aVal;
        }
                
        /// <summary>
        /// Reads at most 18 bytes of image header into mBitParams and skips the rest of a longer
        /// block. maxTarget budgets one unit per field, so a 6-byte header fills the six byte
        /// fields and leaves the six ushort fields 0, while an 18-byte header fills all twelve.
        /// </summary>
        private void parse_header(int len)
        {
            int maxTarget = len;
            if (maxTarget > 18)
                maxTarget = 18;
            len -= maxTarget;
            mBitParams.ClrSpace = GetGraphicsByte(ref maxTarget);
            mBitParams.Encode = GetGraphicsByte(ref maxTarget);
            mBitParams.BitsNdx = GetGraphicsByte(ref maxTarget);
            mBitParams.BitsRed = GetGraphicsByte(ref maxTarget);
            mBitParams.BitsGrn = GetGraphicsByte(ref maxTarget);
            mBitParams.BitsBlue = GetGraphicsByte(ref maxTarget);
            mBitParams.WRed = GetG(ref maxTarget);
            mBitParams.WGrn = GetG(ref maxTarget);
            mBitParams.WBlu = GetG(ref maxTarget);
            mBitParams.BRed = GetG(ref maxTarget);
            mBitParams.BGrn = GetG(ref maxTarget);
            mBitParams.BBlu = GetG(ref maxTarget);

            for (; len > 0; len--)
                hpgl2.GetChar();
        }

        /// <summary>
        /// Returns 0 without reading once the budget is spent.
        /// </summary>
        private byte GetGraphicsByte(ref int count)
        {
            byte val = 0;
            if (count > 0)
            {
                val = hpgl2.GetByte();
                count = count - 1;
            }
            return val;
        }

        /// <summary>
        /// Reads a 16-bit value and spends one unit of the budget; returns 0 once the budget is
        /// spent.
        /// </summary>
        private ushort GetG(ref int count)
        {
            ushort val = 0;
            if (count > 0)
            {
                val = hpgl2.GetUShort();
                count = count - 1;
            }
            return val;
        }

        private void op_TBPg(char opcode, bool aSign, int aVal)
        {
            int r = 0;
            int g = 0;
            int b = 0;
            if (GraphicPen != Color.Empty)
            {
                r = GraphicPen.R;
                g = GraphicPen.G;
                b = GraphicPen.B;
            }
            switch (opcode)
            {
                case 'A':
                    r = (byte)aVal;
                    break;
                case 'B':
                    g = (byte)aVal;
                    break;
                case 'C':
                    b = (byte)aVal;
                    break;
                case 'W':
                    parse_header(aVal);
                    break;
                case 'I':
                    if ((aVal & -256) == 0)
                        pal.palEntry[aVal] = GraphicPen;
                    break;
            }
            GraphicPen = Color.FromArgb(r, g, b);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the palette and the saved-state stack through CADConst.DisposeObject, then
        /// empties the rows. pal is null afterwards, so any later call that touches the palette
        /// throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            CADConst.DisposeObject(pal);
            CADConst.DisposeObject(pushpop_list);            
            pal = null;
            pushpop_list = null;
            Clear();            
        }
        #endregion
    }
}
