/*
 * Parses a DWG file held in memory into the converter. ReadStream picks a path by the version
 * string. R12 and older go to DwgFileReader. R13-R2000 find their sections from the file header.
 * R2004 onward first rebuild named sections from pages, which are decrypted, de-interleaved or
 * decompressed. The R13 and later paths then read header variables, classes, the handle map and
 * the objects, in that order, moving the shared bit cursor pointer through the bit-level readers,
 * which the object readers also call. Objects are kept in mapObjects by handle so that references
 * can be resolved once all of them exist.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using App.Registration;
using CADImport;
using CADImport.DWG;

namespace DwgObjects
{
    /// <summary>
    /// Чтение DWG: битовые примитивы, которые вызывают читатели объектов, и разбор файла
    /// (R12 и старше - DwgFileReader; R13-R2000 - локаторы секций; R2004+ - карты страниц; R2007 - Рида-Соломона)
    /// </summary>
    internal class DwgReader : IDisposable
    {
        internal CADConverter dse;
        /// <summary>
        /// Bytes of the file or of the section being read. GetBuffer is used on it directly, so it
        /// must be created with a publicly visible buffer, as ReadStream and the section readers
        /// do.
        /// </summary>
        internal MemoryStream fStream;
        /// <summary>Текущая позиция в битах в fStream</summary>
        internal long pointer;
        /// <summary>
        /// Every object created by ReadObject, keyed by handle; a later object with the same handle
        /// replaces the earlier one.
        /// </summary>
        internal Dictionary<ulong, DwgObject> mapObjects = new Dictionary<ulong, DwgObject>();
        internal ulong next;
        internal CADCollection<ulong> viewportHandles;
        /// <summary>
        /// Line type handles in index order, looked up by LTypeByIndex.
        /// </summary>
        internal CADCollection<ulong> LTypes = new CADCollection<ulong>();
        /// <summary>Номер кодовой страницы DWG ($DWGCODEPAGE) - кодовая страница Windows</summary>
        internal int[] CodePages = { 1252, 20127, 28591, 28592, 28593, 28594, 28595, 28596, 28597, 28598, 28599, 437, 850, 852,
            855, 857, 860, 861, 863, 864, 865, 869, 932, 10000, 950, 949, 1361, 866, 1250, 1251, 1252, 936, 1253, 1254, 1255,
            1256, 1257, 874, 932, 936, 949, 950, 1361, 1200, 1258 };
        private readonly List<DwgClass> classes = new List<DwgClass>();
        private readonly List<CADEntity> warnings = new List<CADEntity>();
        private readonly CADTable dbColors = new CADTable();
        /// <summary>
        /// Decodes strings before R2007; it stays 1252 until SetCodePage reads the file's code
        /// page.
        /// </summary>
        private Encoding encoding = Encoding.GetEncoding(1252);
        /// <summary>
        /// Byte 11 of the file header; SkipSizeHi tests it for R2010 and R2013.
        /// </summary>
        private int maintenance;

        public DwgReader(CADConverter conv)
        {
            dse = conv;
        }

        public CADConverter Converter
        {
            get { return dse; }
        }

        public DWGVersion Version { get; set; }

        /// <summary>Книжные цвета (DBCOLOR)</summary>
        public CADEntity DbColors
        {
            get { return dbColors; }
        }

        public void Dispose()
        {
            mapObjects.Clear();
            fStream = null;
        }

        #region bit-level reads
        internal byte ReadBit(ref long p)
        {
            // Bits are taken most significant first: bit p is bit 7 - p % 8 of byte p / 8, so p =
            // 10 reads bit 5 of byte 1.
            byte b = (byte)((fStream.GetBuffer()[p >> 3] >> (7 - (int)(p & 7))) & 1);
            p++;
            return b;
        }

        internal byte ReadBB(ref long p)
        {
            // C# evaluates operands left to right, so the first bit read becomes the high bit;
            // ReadRS, ReadRL and the point readers rely on the same order.
            return (byte)((ReadBit(ref p) << 1) | ReadBit(ref p));
        }

        internal byte ReadRC(ref long p)
        {
            byte[] buf = fStream.GetBuffer();
            int i = (int)(p >> 3), s = (int)(p & 7);
            p += 8;
            // Off a byte boundary the byte is put together from two: with s = 3, the low 5 bits of
            // buf[i] become the high bits and the top 3 bits of buf[i + 1] the low bits.
            return s == 0 ? buf[i] : (byte)((buf[i] << s) | (buf[i + 1] >> (8 - s)));
        }

        internal byte[] ReadBytes(ref long p, int n)
        {
            byte[] res = new byte[n];
            for (int i = 0; i < n; i++)
                res[i] = ReadRC(ref p);
            return res;
        }

        internal short ReadRS(ref long p)
        {
            // Little-endian: the first byte is the low one.
            return (short)(ReadRC(ref p) | (ReadRC(ref p) << 8));
        }

        internal int ReadRL(ref long p)
        {
            // The low half is cast to ushort so its sign does not spread into the high half.
            return (ushort)ReadRS(ref p) | (ReadRS(ref p) << 16);
        }

        internal double ReadRD(ref long p)
        {
            // Eight raw bytes interpreted by BitConverter in the host's byte order.
            return BitConverter.ToDouble(ReadBytes(ref p, 8), 0);
        }

        internal short ReadBS(ref long p)
        {
            // Two-bit code: 0 a full 16-bit value, 1 an unsigned byte, 2 the value 0 and 3 the
            // value 256, with nothing following for 2 and 3.
            switch (ReadBB(ref p))
            {
                case 0: return ReadRS(ref p);
                case 1: return ReadRC(ref p);
                case 2: return 0;
                default: return 256;
            }
        }

        internal int ReadBL(ref long p)
        {
            // Code 0 reads 32 bits and 1 a single byte; 2 and 3 both give 0 with nothing
            // following.
            switch (ReadBB(ref p))
            {
                case 0: return ReadRL(ref p);
                case 1: return ReadRC(ref p);
                default: return 0;
            }
        }

        internal double ReadBD(ref long p)
        {
            // Code 1 stands for 1.0 and codes 2 and 3 for 0.0, with no bits following.
            switch (ReadBB(ref p))
            {
                case 0: return ReadRD(ref p);
                case 1: return 1.0;
                default: return 0.0;
            }
        }

        /// <summary>BLL: 3 бита - число байтов, затем байты (младший первый)</summary>
        internal ulong ReadUint64(ref long p)
        {
            // A count of 0-7 from one bit plus two: a count of 2 with bytes 0x34 and 0x12 gives
            // 0x1234.
            int n = (ReadBit(ref p) << 2) | ReadBB(ref p);
            ulong v = 0;
            for (int i = 0; i < n; i++)
                v |= (ulong)ReadRC(ref p) << (8 * i);
            return v;
        }

        /// <summary>DD: двойное число с умолчанием def (заменяются 4 или 6 байтов значения def)</summary>
        internal double ReadDD(ref long p, double def)
        {
            // Code 0 keeps def and 3 reads a full double. Code 1 replaces bytes 0-3 of def; code 2
            // replaces bytes 4-5 first and then 0-3. The remaining bytes of def are kept.
            byte code = ReadBB(ref p);
            if (code == 0)
                return def;
            if (code == 3)
                return ReadRD(ref p);
            byte[] d = BitConverter.GetBytes(def);
            if (code == 2)
            {
                d[4] = ReadRC(ref p);
                d[5] = ReadRC(ref p);
            }
            for (int i = 0; i < 4; i++)
                d[i] = ReadRC(ref p);
            return BitConverter.ToDouble(d, 0);
        }

        internal DPoint Read2D(ref long p)
        {
            return new DPoint(ReadBD(ref p), ReadBD(ref p), 0.0);
        }

        internal DPoint Read3D(ref long p)
        {
            return new DPoint(ReadBD(ref p), ReadBD(ref p), ReadBD(ref p));
        }

        internal DPoint Read2RD(ref long p)
        {
            return new DPoint(ReadRD(ref p), ReadRD(ref p), 0.0);
        }

        internal DPoint Read3RD(ref long p)
        {
            return new DPoint(ReadRD(ref p), ReadRD(ref p), ReadRD(ref p));
        }

        internal DPoint Read2RDElevation(ref long p, double z)
        {
            return new DPoint(ReadRD(ref p), ReadRD(ref p), z);
        }

        /// <summary>BE: выдавливание; с R2000 бит 1 - (0,0,1)</summary>
        internal DPoint ReadBE(ref long p, DWGVersion v)
        {
            // From R2000 one flag bit comes first; 1 means (0, 0, 1) with no coordinates
            // following.
            if (v >= DWGVersion.R2000 && ReadBit(ref p) == 1)
                return new DPoint(0.0, 0.0, 1.0);
            return Read3D(ref p);
        }

        /// <summary>BT: толщина; с R2000 бит 1 - 0.0</summary>
        internal double ReadBT(ref long p, DWGVersion v)
        {
            if (v >= DWGVersion.R2000 && ReadBit(ref p) == 1)
                return 0.0;
            return ReadBD(ref p);
        }

        /// <summary>MC: байты по 7 бит, бит 7 - продолжение; в последнем байте бит 6 - знак (если signed)</summary>
        internal long ReadMC(ref long p, bool signed)
        {
            long v = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = ReadRC(ref p);
                // A byte with bit 7 clear ends the number: 0x81 0x01 gives 1 + (1 << 7) = 129. If
                // signed, bit 6 of that byte is the sign and only bits 0-5 count, so a lone 0x41
                // gives -1.
                if ((b & 0x80) == 0)
                    return signed && (b & 0x40) != 0 ? -(v | ((long)(b & 0x3F) << shift)) : v | ((long)b << shift);
                v |= (long)(b & 0x7F) << shift;
            }
        }

        /// <summary>MS: слова по 15 бит, бит 15 - продолжение</summary>
        internal long ReadMS(ref long p)
        {
            long v = 0;
            for (int shift = 0; ; shift += 15)
            {
                int w = (ushort)ReadRS(ref p);
                // Words 0x8001 then 0x0002 give 1 + (2 << 15) = 65537.
                v |= (long)(w & 0x7FFF) << shift;
                if ((w & 0x8000) == 0)
                    return v;
            }
        }

        /// <summary>OT (R2010+): тип объекта</summary>
        private int ReadOT(ref long p)
        {
            // Code 1 adds 0x1F0 to the byte, so 0x10 gives 0x200 (512); codes 2 and 3 read a
            // 16-bit value.
            switch (ReadBB(ref p))
            {
                case 0: return ReadRC(ref p);
                case 1: return ReadRC(ref p) + 0x1F0;
                default: return (ushort)ReadRS(ref p);
            }
        }

        /// <summary>
        /// H: код и длина в одном байте, затем байты значения (старший первый); коды 6, 8, 0xA, 0xC - относительно baseHandle.
        /// С R2007 ссылки объекта obj читаются из его потока дескрипторов (limitMinY)
        /// </summary>
        internal ulong ReadHandle(ref long p, ref byte code, ulong baseHandle, DwgObject obj)
        {
            // From R2007, when obj is given, handles come from the object's handle stream at
            // obj.limitMinY, and that position advances while p stays put; with obj null they come
            // from p.
            bool own = obj != null && Version >= DWGVersion.R2007;
            long q = own ? obj.limitMinY : p;
            byte b = ReadRC(ref q);
            ulong v = 0;
            // The low nibble of the first byte is the number of value bytes and the high nibble is
            // the code: 0x21 0x05 is code 2, value 5.
            for (int i = b & 15; i > 0; i--)
                v = (v << 8) | ReadRC(ref q);
            if (own)
                obj.limitMinY = q;
            else
                p = q;
            code = (byte)(b >> 4);
            // Codes 6 and 8 give baseHandle plus or minus one whatever the value. 0xA and 0xC add
            // or subtract the value. Any other code returns the value as an absolute handle: code
            // 0xA, value 3 and base 0x100 give 0x103.
            switch (code)
            {
                case 6: return baseHandle + 1;
                case 8: return baseHandle - 1;
                case 0xA: return baseHandle + v;
                case 0xC: return baseHandle - v;
                default: return v;
            }
        }

        /// <summary>
        /// TV (до R2007: длина BS и байты в кодовой странице чертежа) или TU (R2007+: длина BS и UTF-16 из потока строк объекта).
        /// convert - перевести \U+XXXX в символы (имена)
        /// </summary>
        internal string ReadText(DwgObject obj, ref long p, bool convert = true)
        {
            string s;
            if (Version >= DWGVersion.R2007)
            {
                // From R2007 strings live in the object's string stream from obj.limitMinX; once
                // that reaches limitMaxX, reads give an empty string and consume nothing.
                long q = obj != null ? obj.limitMinX : p;
                if (obj != null && q >= obj.limitMaxX)
                    return string.Empty;
                // The length counts 16-bit characters, each read little-endian.
                char[] c = new char[(ushort)ReadBS(ref q)];
                for (int i = 0; i < c.Length; i++)
                    c[i] = (char)ReadRS(ref q);
                s = new string(c);
                if (obj != null)
                    obj.limitMinX = q;
                else
                    p = q;
            }
            else
            {
                // Before R2007 the length counts bytes, which go through the code page taken from
                // the file header.
                int n = (ushort)ReadBS(ref p);
                s = encoding.GetString(ReadBytes(ref p, n));
            }
            // Anything from the first NUL on is dropped.
            int zero = s.IndexOf('\0');
            if (zero >= 0)
                s = s.Substring(0, zero);
            return convert ? DecodeUnicode(s) : s;
        }

        private static string DecodeUnicode(string s)
        {
            int i = s.IndexOf("\\U+", StringComparison.OrdinalIgnoreCase);
            // "A\U+0042C" becomes "ABC". A sequence whose four characters are not hex stays as it
            // is, and the search resumes one character further on; the match ignores case.
            while (i >= 0 && i + 7 <= s.Length)
            {
                int code;
                if (int.TryParse(s.Substring(i + 3, 4), System.Globalization.NumberStyles.HexNumber, null, out code))
                    s = s.Substring(0, i) + (char)code + s.Substring(i + 7);
                i = s.IndexOf("\\U+", i + 1, StringComparison.OrdinalIgnoreCase);
            }
            return s;
        }

        /// <summary>Общая часть записи таблицы: заголовок объекта, имя, флаг 64, до R2007 номер внешней ссылки BS, флаг 16 (зависит от внешней ссылки)</summary>
        internal string ReadObjectName(DwgObject obj, ref int flags, DWGVersion v)
        {
            // Fields are read in stream order, and the flag bits found are ORed into flags without
            // clearing any already set.
            obj.ReadObjHeader(this);
            string name = ReadText(obj, ref pointer);
            if (ReadBit(ref pointer) != 0)
                flags |= 64;
            if (v < DWGVersion.R2007)
                ReadBS(ref pointer);
            if (ReadBit(ref pointer) != 0)
                flags |= 16;
            return name;
        }

        /// <summary>CMC: индекс цвета; с R2004 также RGB и имена цвета</summary>
        internal Color ReadCMC(DwgObject obj, ref long p)
        {
            return ReadCADColor(obj, ref p).ToArgb();
        }

        internal CADColor ReadCADColor(DwgObject obj, ref long p)
        {
            short index = ReadBS(ref p);
            // Before R2004 a colour is only the BS index.
            if (Version < DWGVersion.R2004)
                return IndexColor(index);
            int rgb = ReadBL(ref p);
            // Name flags 1 and 2 each mean one string follows; the strings are read only to move
            // past them.
            byte names = ReadRC(ref p);
            if ((names & 1) != 0)
                ReadText(obj, ref p);
            if ((names & 2) != 0)
                ReadText(obj, ref p);
            return RgbColor(index, rgb);
        }

        /// <summary>ENC (цвет объекта R2004+): флаги в старших битах colorIndex (0x8000 - RGB, 0x2000 - прозрачность)</summary>
        internal CADColor ReadENCSection(short colorIndex, ref long p)
        {
            if (Version < DWGVersion.R2004)
                return IndexColor(colorIndex);
            // Only the low nine bits are the index: 0x8005 is index 5 with an RGB value following.
            // 0x2000 means a transparency value follows, which is read and dropped.
            CADColor res = IndexColor(colorIndex & 0x1FF);
            if ((colorIndex & 0x8000) != 0)
                res = RgbColor(colorIndex & 0x1FF, ReadBL(ref p));
            if ((colorIndex & 0x2000) != 0)
                ReadBL(ref p);
            return res;
        }

        internal Color ReadRGB(DwgObject obj)
        {
            // The BS and the trailing RC are read to keep the cursor in step; only the low 24 bits
            // of the BL make the colour, fully opaque.
            ReadBS(ref pointer);
            int rgb = ReadBL(ref pointer);
            ReadRC(ref pointer);
            return Color.FromArgb(255, (rgb >> 16) & 255, (rgb >> 8) & 255, rgb & 255);
        }

        private static CADColor IndexColor(int index)
        {
            // 0 means ByBlock and 256 ByLayer; other values are index colours.
            if (index == 0)
                return new CADColor(CADActiveColor.acByBlock, 0);
            if (index == 256)
                return CADColor.ByLayer();
            return new CADColor(CADActiveColor.acIndexColor, index);
        }

        private static CADColor RgbColor(int index, int rgb)
        {
            // The top byte of rgb selects the kind. 0xC0 is ByLayer, 0xC1 ByBlock, 0xC2 a true
            // colour from the low 24 bits passed through SwapRgb, and 0xC3 an index from the low
            // byte. Anything else falls back to the BS index.
            switch ((rgb >> 24) & 255)
            {
                case 0xC0:
                    return CADColor.ByLayer();
                case 0xC1:
                    return IndexColor(0);
                case 0xC2:
                    CADColor c = new CADColor(CADActiveColor.acRGBColor, rgb & 0xFFFFFF);
                    c.SwapRgb();
                    return c;
                case 0xC3:
                    return IndexColor(rgb & 255);
                default:
                    return IndexColor(index);
            }
        }

        /// <summary>
        /// Ссылки на подчиненные объекты (вершины, атрибуты, объекты блока): до R2004 первый и последний, с R2004 SubEnts штук;
        /// затем SEQEND/ENDBLK
        /// </summary>
        internal void ReadLimits(long p, DwgObject obj)
        {
            byte code = 0;
            CADBlock block = obj.Entity as CADBlock;
            if (Version < DWGVersion.R2004)
            {
                // Before R2004 the first and last child handles are read unless the block has flag
                // 4 or 8 set.
                if (block == null || (block.Flags & 12) == 0)
                {
                    obj.SrcStart = ReadHandle(ref pointer, ref code, obj.Handle, obj);
                    obj.SrcEnd = ReadHandle(ref pointer, ref code, obj.Handle, obj);
                }
            }
            else
            {
                // From R2004 there is one handle per child, SubEnts of them, replacing any earlier
                // list.
                obj.children = new CADCollection<ulong>();
                for (int i = 0; i < obj.SubEnts; i++)
                    obj.children.Add(ReadHandle(ref pointer, ref code, obj.Handle, obj));
            }
            // The closing handle is read only to move past it.
            ReadHandle(ref pointer, ref code, obj.Handle, obj);
        }
        #endregion

        #region references
        internal T ObjByHandle<T>(ulong h) where T : class
        {
            DwgObject obj;
            // Handle 0, an unknown handle, an object with no entity, or an entity of another type
            // all give null.
            return h != 0 && mapObjects.TryGetValue(h, out obj) && obj.Entity != null ? obj.Entity as T : null;
        }

        internal CADLineType LTypeByIndex(int i)
        {
            // An index outside LTypes gives null.
            return i >= 0 && i < LTypes.Count ? ObjByHandle<CADLineType>(LTypes[i]) : null;
        }

        /// <summary>Индекс класса прокси-объекта (номер класса 500+)</summary>
        internal int GetProxyClassIndex(int classNumber)
        {
            // -1 when no class has that number.
            return classes.FindIndex(c => c.ClassNumber == classNumber);
        }

        /// <summary>Номера видовых экранов листа по порядку его списка (1 - сам лист)</summary>
        internal void InitViewports()
        {
            // Numbers follow list positions from 1; a handle that does not resolve to a viewport
            // leaves its number unused.
            for (int i = 0; i < viewportHandles.Count; i++)
            {
                CADViewPort vp = ObjByHandle<CADViewPort>(viewportHandles[i]);
                if (vp != null)
                    vp.awh = i + 1;
            }
        }

        internal void WarningAdd(CADEntity e)
        {
            warnings.Add(e);
        }

        internal int ReadStreamRL(MemoryStream ms)
        {
            // Little-endian 32-bit value from four ReadByte calls.
            return ms.ReadByte() | (ms.ReadByte() << 8) | (ms.ReadByte() << 16) | (ms.ReadByte() << 24);
        }

        /// <summary>Прервать чтение? (чтение не прерывается)</summary>
        internal bool dtr()
        {
            return false;
        }
        #endregion

        #region file level
        /// <summary>Читает чертеж DWG из потока в конвертер</summary>
        public void ReadStream(Stream s)
        {
            // The whole input is copied into memory, so any readable stream will do. The copy is
            // wrapped read-only but with a visible buffer for the bit readers.
            MemoryStream copy = new MemoryStream();
            s.CopyTo(copy);
            byte[] b = copy.ToArray();
            fStream = new MemoryStream(b, 0, b.Length, false, true);
            // Files of 0x80 bytes or less, and files not starting with AC, get version 255 and
            // fail the check against R2018.
            string ver = fStream.Length > 0x80 ? Encoding.ASCII.GetString(b, 0, 6) : string.Empty;
            byte v = ver.StartsWith("AC") ? Converter.GetDWGVersion(ver) : (byte)255;
            if (v > (byte)DWGVersion.R2018)
                throw new InvalidDataException("Not a DWG file or unsupported DWG version: " + ver);
            Converter.headerVars.Version = v;
            Version = (DWGVersion)v;
            // For R12 and older, only R10 and later have their fixed-offset header read here, and
            // the rest goes to DwgFileReader.
            if (Version <= DWGVersion.R12)
            {
                if (Version >= DWGVersion.R10)
                    ReadHeader12(b);
                new DwgFileReader(Converter, fStream, Version);
                return;
            }
            // Byte 11 and the 16-bit value at 0x13 come from the file header of R13 and later.
            maintenance = b[11];
            SetCodePage(BitConverter.ToUInt16(b, 0x13));
            if (Version <= DWGVersion.R2000)
            {
                DwgFileHeader header = new DwgFileHeader();
                header.FillValues(b);
                // Sections are found through the header's locators. 16 bytes are skipped before
                // the header and class data, as in the R2004+ sections below, while the object map
                // is read from its locator as is.
                ReadHeaderVariables(16L + header.SectionLocators[0].Seeker);
                ReadClasses(16L + header.SectionLocators[1].Seeker);
                ReadObjects(ReadObjectMap(header.SectionLocators[2].Seeker));
                return;
            }
            // A section missing from the dictionary throws KeyNotFoundException at its lookup.
            Dictionary<string, MemoryStream> sections = Version == DWGVersion.R2007 ? ReadSections2007(b) : ReadSections2004(b);
            // fStream is switched to each section in turn. Classes must come before objects,
            // because ReadObject looks up class numbers, and the map is read while fStream is
            // still the handles section.
            fStream = sections["AcDb:Header"];
            ReadHeaderVariables(16);
            fStream = sections["AcDb:Classes"];
            ReadClasses(16);
            fStream = sections["AcDb:Handles"];
            List<KeyValuePair<ulong, long>> map = ReadObjectMap(0);
            fStream = sections["AcDb:AcDbObjects"];
            ReadObjects(map);
        }

        /// <summary>
        /// Переменные заголовка R10-R12 по постоянным смещениям: LTSCALE, TEXTSIZE и размерные (DIMGAP - с R11);
        /// размерные переменные становятся стилем STANDARD, по которому строятся размеры
        /// </summary>
        private void ReadHeader12(byte[] b)
        {
            HeadVarStruct hv = Converter.headerVars;
            // Fixed positions in the R10-R12 header, each holding a double read with BitConverter.
            hv.LScale = BitConverter.ToDouble(b, 0x132);
            hv.TextSize = BitConverter.ToDouble(b, 0x13A);
            hv.DimStyleStruct.Scale = BitConverter.ToDouble(b, 0x1A3);
            hv.DimStyleStruct.Asz = BitConverter.ToDouble(b, 0x1AB);
            hv.DimStyleStruct.Exo = BitConverter.ToDouble(b, 0x1B3);
            hv.DimStyleStruct.Exe = BitConverter.ToDouble(b, 0x1C3);
            hv.DimStyleStruct.Txt = BitConverter.ToDouble(b, 0x1DB);
            hv.DimStyleStruct.Cen = BitConverter.ToDouble(b, 0x1E3);
            hv.DimStyleStruct.Tih = b[0x1F5] != 0;
            hv.DimStyleStruct.Toh = b[0x1F6] != 0;
            hv.DimStyleStruct.Tad = b[0x1F9];
            // Only R12 reads DIMGAP.
            if (Version == DWGVersion.R12)
                hv.DimStyleStruct.Gap = BitConverter.ToDouble(b, 0x6AB);
            // The STANDARD dimension style takes the values just read, so dimensions are built
            // with them.
            Converter.DimensionStyleByName(CADConst.StrStandart).InitDimProperties(hv);
        }

        private void SetCodePage(int dwgCodePage)
        {
            // A number past the end of the table uses its first entry.
            int cp = dwgCodePage < CodePages.Length ? CodePages[dwgCodePage] : CodePages[0];
            Converter.headerVars.CodePage = cp;
            // CADConst.CodePage is static, so this also sets the code page for other readers that
            // use CADConst.
            CADConst.CodePage = (ushort)cp;
            try
            {
                // If the platform cannot supply the code page, 1252 is used instead.
                encoding = Encoding.GetEncoding(cp);
            }
            catch (Exception)
            {
                encoding = Encoding.GetEncoding(1252);
            }
        }

        /// <summary>Старшая часть размера секции (R2010/R2013 с версией обслуживания больше 3 и R2018)</summary>
        private void SkipSizeHi()
        {
            // One RL is skipped where the size has a high part.
            if (Version >= DWGVersion.R2018 || (Version >= DWGVersion.R2010 && maintenance > 3))
                ReadRL(ref pointer);
        }

        /// <summary>Переменные заголовка (AcDb:Header): кодовая страница задана заголовком файла; здесь TILEMODE, LTSCALE, HANDSEED, INSUNITS и др.</summary>
        private void ReadHeaderVariables(long start)
        {
            HeadVarStruct hv = Converter.headerVars;
            DwgObject obj = new DwgObject();
            obj.Version = Version;
            byte code = 0;
            DWGVersion v = Version;
            // Byte offset to bit offset.
            pointer = start * 8;
            // Section size, not needed since fields are read in order.
            ReadRL(ref pointer);
            SkipSizeHi();
            if (v >= DWGVersion.R2007)
                ReadRL(ref pointer);
            if (v >= DWGVersion.R2013)
                ReadUint64(ref pointer);
            // Each Skip string must list every field in file order for the version at hand; one
            // wrong letter shifts every later read.
            Skip("DDDD");
            for (int i = 0; i < 4; i++)
                ReadText(obj, ref pointer);
            Skip("LL" + (v <= DWGVersion.R14 ? "S" : "") + (v < DWGVersion.R2004 ? "H" : "") + "BB" + (v <= DWGVersion.R14 ? "B" : "") + "BBBBB");
            hv.PSLTScale = ReadBit(ref pointer);
            Skip("B" + (v <= DWGVersion.R14 ? "B" : "") + (v >= DWGVersion.R2004 ? "B" : "") + "BBBB" + (v <= DWGVersion.R14 ? "BB" : "") + "BB" + (v <= DWGVersion.R14 ? "B" : ""));
            hv.TileMode = ReadBit(ref pointer);
            // TILEMODE 1 gives layout 0 and 0 gives layout 1.
            Converter.DefaultLayoutIndex = hv.TileMode ^ 1;
            Skip("BB" + (v <= DWGVersion.R14 ? "B" : "") + "BBS" + (v <= DWGVersion.R14 ? "S" : "") + "SS");
            hv.LUPrec = ReadBS(ref pointer);
            Skip("SS" + (v <= DWGVersion.R14 ? "S" : ""));
            hv.AttributeMode = (HeadVarStruct.sgAttributeMode)ReadBS(ref pointer);
            Skip(v <= DWGVersion.R14 ? "S" : "");
            hv.PointDisplayMode = ReadBS(ref pointer);
            Skip((v <= DWGVersion.R14 ? "S" : "") + (v >= DWGVersion.R2004 ? "LLL" : "") + "SSSSSSSSSSSSSSSSSSS");
            hv.LScale = ReadBD(ref pointer);
            hv.TextSize = ReadBD(ref pointer);
            Skip("DD");
            hv.FilledRadius = ReadBD(ref pointer);
            Skip("DD");
            hv.PointDisplaySize = ReadBD(ref pointer);
            Skip("DDDDDDDDDDDD");
            hv.ELTScale = ReadBD(ref pointer);
            if (v <= DWGVersion.R2004)
                ReadText(obj, ref pointer);
            Skip("LLLL" + (v >= DWGVersion.R2004 ? "LLL" : "") + "LLLL");
            // Read with obj, so any colour name strings go through ReadText with that object.
            hv.color = ReadCMC(obj, ref pointer);
            // HANDSEED is read with base 0 and no object, so it comes from the main stream and
            // relative codes count from 0.
            Converter.MaxHandle = ReadHandle(ref pointer, ref code, 0, null);
            Skip("HHH" + (v >= DWGVersion.R2007 ? "H" : "") + "HH" + (v >= DWGVersion.R2000 ? "D" : "") + "333RRD333H"
                + (v >= DWGVersion.R2000 ? "HSH333333" : "") + "333RRD");
            hv.UCSORG = Read3D(ref pointer);
            hv.UCSXDir = Read3D(ref pointer);
            hv.UCSYDir = Read3D(ref pointer);
            Skip("H" + (v >= DWGVersion.R2000 ? "HSH333333TT" : ""));
            DimStyleStruct dim = hv.DimStyleStruct;
            // Up to R14 the flag bits and DIMTAD come before DIMSCALE; from R2000 they come after
            // the extension and dimension-line values.
            if (v <= DWGVersion.R14)
            {
                Skip("BB");
                dim.Tih = ReadBit(ref pointer) != 0;
                dim.Toh = ReadBit(ref pointer) != 0;
                dim.SE1 = ReadBit(ref pointer) != 0;
                dim.SE2 = ReadBit(ref pointer) != 0;
                dim.Alt = ReadBit(ref pointer) != 0;
                Skip("BB");
                dim.Tix = ReadBit(ref pointer);
                Skip("BCCBBCCCBCCC");
                // Up to R14 DIMTAD is a raw byte; from R2000 it is a BS.
                dim.Tad = ReadRC(ref pointer);
                Skip("SS");
                dim.Dec = ReadBS(ref pointer);
                Skip("SSSH");
            }
            dim.Scale = ReadBD(ref pointer);
            dim.Asz = ReadBD(ref pointer);
            dim.Exo = ReadBD(ref pointer);
            Skip("D");
            dim.Exe = ReadBD(ref pointer);
            Skip("DDDD" + (v >= DWGVersion.R2007 ? "DDS" : ""));
            if (v >= DWGVersion.R2007)
                ReadCMC(obj, ref pointer);
            if (v >= DWGVersion.R2000)
            {
                Skip("BB");
                dim.Tih = ReadBit(ref pointer) != 0;
                dim.Toh = ReadBit(ref pointer) != 0;
                dim.SE1 = ReadBit(ref pointer) != 0;
                dim.SE2 = ReadBit(ref pointer) != 0;
                dim.Tad = ReadBS(ref pointer);
                Skip("SS" + (v >= DWGVersion.R2007 ? "S" : ""));
            }
            dim.Txt = ReadBD(ref pointer);
            dim.Cen = ReadBD(ref pointer);
            Skip("D");
            dim.AltF = ReadBD(ref pointer);
            dim.LFac = ReadBD(ref pointer);
            Skip("DD");
            dim.Gap = ReadBD(ref pointer);
            // Up to R14 DIMPOST and DIMAPOST are read as text; from R2000 the alternate-units flag
            // and DIMTIX are read here instead.
            if (v <= DWGVersion.R14)
            {
                dim.Post = ReadText(obj, ref pointer);
                dim.APost = ReadText(obj, ref pointer);
                Skip("TTT");
            }
            else
            {
                Skip("D");
                dim.Alt = ReadBit(ref pointer) != 0;
                Skip("SBB");
                dim.Tix = ReadBit(ref pointer);
                Skip("B");
            }
            dim.ClrD = ReadCMC(obj, ref pointer);
            dim.ClrE = ReadCMC(obj, ref pointer);
            dim.ClrT = ReadCMC(obj, ref pointer);
            // dim is stored before versions below R2000 return; DIMDEC for R2000+ is then set on
            // hv.DimStyleStruct directly.
            hv.DimStyleStruct = dim;
            if (v < DWGVersion.R2000)
                return;
            Skip("S");
            hv.DimStyleStruct.Dec = ReadBS(ref pointer);
            Skip("SSSSSSSSSBBSSSSBS" + (v >= DWGVersion.R2007 ? "B" : "") + (v >= DWGVersion.R2010 ? "BDTDT" : "") + "HHHHH"
                + (v >= DWGVersion.R2007 ? "HHH" : "") + "SSHHHHHHHHH" + (v <= DWGVersion.R2000 ? "H" : "") + "HHHSSTTHHH"
                + (v >= DWGVersion.R2004 ? "HH" : "") + (v >= DWGVersion.R2007 ? "H" : "") + (v >= DWGVersion.R2013 ? "H" : "") + "L");
            short units = ReadBS(ref pointer);
            // Only values from 0 to Parsecs are taken; others leave InsUnits unchanged.
            if (units >= 0 && units <= (short)InsUnitsStruct.Parsecs)
                hv.InsUnits = (InsUnitsStruct)units;
        }

        /// <summary>
        /// Пропуск полей заголовка по буквам: B, S (BS), L (BL), D (BD), R (2RD), 3 (3BD), C (RC), T (TV; с R2007 в потоке строк), H (с R2007 в потоке ссылок)
        /// </summary>
        private void Skip(string fields)
        {
            byte code = 0;
            // Letters not listed are ignored.
            foreach (char f in fields)
                switch (f)
                {
                    case 'B': ReadBit(ref pointer); break;
                    case 'S': ReadBS(ref pointer); break;
                    case 'L': ReadBL(ref pointer); break;
                    case 'D': ReadBD(ref pointer); break;
                    case 'R': Read2RD(ref pointer); break;
                    case '3': Read3D(ref pointer); break;
                    case 'C': ReadRC(ref pointer); break;
                    // From R2007 strings and handles are in separate streams, so T and H consume
                    // nothing from pointer.
                    case 'T': if (Version < DWGVersion.R2007) ReadText(null, ref pointer); break;
                    case 'H': if (Version < DWGVersion.R2007) ReadHandle(ref pointer, ref code, 0, null); break;
                }
        }

        /// <summary>Классы (AcDb:Classes): номера 500+ и их DXF-имена</summary>
        private void ReadClasses(long start)
        {
            classes.Clear();
            pointer = start * 8;
            // pointer is read before ReadRL moves it, so end is the start plus 32 bits plus the
            // size in bytes: start byte 16 and size 100 give 128 + 32 + 800 = 960.
            long end = pointer + 32 + 8L * ReadRL(ref pointer);
            DwgObject obj = new DwgObject();
            if (Version >= DWGVersion.R2004)
            {
                SkipSizeHi();
                if (Version >= DWGVersion.R2007)
                {
                    // From R2007 the RL bit size marks where the data ends, with the strings just
                    // before it; end becomes limitMinX + 8 so that the class loop stops where the
                    // strings begin.
                    SetStringStream(obj, pointer + (uint)ReadRL(ref pointer));
                    end = obj.limitMinX + 8;
                }
                // A BS, two raw bytes and a bit are skipped.
                ReadBS(ref pointer);
                Skip("CCB");
            }
            // Classes are read while pointer is more than 8 bits before end.
            while (pointer < end - 8)
            {
                DwgClass c = new DwgClass();
                c.ClassNumber = ReadBS(ref pointer);
                c.proxyFlags = ReadBS(ref pointer);
                c.AppName = ReadText(obj, ref pointer);
                c.CppName = ReadText(obj, ref pointer);
                c.DXFName = ReadText(obj, ref pointer);
                c.Zombie = ReadBit(ref pointer);
                c.ItemClassID = ReadBS(ref pointer);
                // From R2004 each class has five BL more, skipped.
                if (Version >= DWGVersion.R2004)
                    Skip("LLLLL");
                classes.Add(c);
            }
        }

        /// <summary>Поток строк R2007+: перед битом конца данных end-1 (флаг наличия строк) записан размер потока</summary>
        private void SetStringStream(DwgObject obj, long end)
        {
            // The last bit before end says whether strings exist; without them both limits are 0,
            // and every string read for the object returns empty.
            long q = end - 1;
            obj.limitMinX = obj.limitMaxX = 0;
            if (ReadBit(ref q) == 0)
                return;
            // The 16-bit size sits just before the flag bit. If its top bit is set, a second
            // 16-bit value in front holds the high part: size = low 15 bits | hi << 15. A size of
            // 64 without the top bit puts the strings in [end - 81, end - 17).
            q = end - 17;
            long size = (ushort)ReadRS(ref q);
            q -= 16;
            if ((size & 0x8000) != 0)
            {
                q -= 16;
                long hi = (ushort)ReadRS(ref q);
                q -= 16;
                size = (size & 0x7FFF) | (hi << 15);
            }
            obj.limitMaxX = q;
            obj.limitMinX = q - size;
        }

        /// <summary>Карта объектов (AcDb:Handles): блоки до 2032 байтов (RS старшим вперед), пары MC приращений дескриптора и смещения</summary>
        private List<KeyValuePair<ulong, long>> ReadObjectMap(long start)
        {
            List<KeyValuePair<ulong, long>> map = new List<KeyValuePair<ulong, long>>();
            long p = start * 8;
            while (true)
            {
                // Each section starts with its size in bytes, high byte first, counting the two
                // size bytes; a size of 2 or less ends the map.
                int size = (ReadRC(ref p) << 8) | ReadRC(ref p);
                if (size <= 2)
                    return map;
                long end = p + (size - 2) * 8L;
                // Handles and offsets restart from 0 in each section and add up deltas: pairs (5,
                // 100) and (2, -20) give handle 5 at offset 100 and handle 7 at offset 80.
                ulong handle = 0;
                long offset = 0;
                while (p < end)
                {
                    handle += (ulong)ReadMC(ref p, false);
                    offset += ReadMC(ref p, true);
                    map.Add(new KeyValuePair<ulong, long>(handle, offset));
                }
                // The two bytes after each section's data are skipped.
                p += 16;
            }
        }

        /// <summary>Читает объекты по карте, затем присоединяет их к владельцам, разрешает ссылки и вычисляет геометрию</summary>
        private void ReadObjects(List<KeyValuePair<ulong, long>> map)
        {
            List<DwgObject> objs = new List<DwgObject>();
            foreach (KeyValuePair<ulong, long> item in map)
            {
                DwgObject obj = null;
                // An object that fails to read is left out, and reading goes on with the next.
                try
                {
                    obj = ReadObject(item.Value);
                }
                catch (Exception)
                {
                    obj = null;
                }
                if (obj != null)
                    objs.Add(obj);
            }
            foreach (DwgObject obj in objs)
            {
                // The block named StrSPACE goes to layout 0 and StrPSPACE to layout 1, before any
                // owner is created.
                CADBlock block = obj.Entity as CADBlock;
                if (block != null && obj is BlockObject)
                {
                    string name = block.Name.ToUpper();
                    if (name == CADConst.StrSPACE || name == CADConst.StrPSPACE)
                        Converter.Layouts[name == CADConst.StrSPACE ? 0 : 1].PaperSpaceBlock = block;
                }
            }
            foreach (DwgObject obj in objs)
            {
                // An entity whose owner is a block is added here only if it is a plot entity.
                CADEntity owner = obj.CreateEntity(this);
                if (owner != null && obj.Entity != null && (obj.Entity is CADPlotEntity || !(owner is CADBlock)))
                    owner.AddEntity(obj.Entity);
                HandledObject handled = obj.Entity as HandledObject;
                if (handled != null)
                    Converter.entityByHandle[obj.Handle] = handled;
                if (obj.Entity is CADSortEntsTable)
                    (Converter.sortTables ?? (Converter.sortTables = new CADCollection<CADSortEntsTable>())).Add((CADSortEntsTable)obj.Entity);
            }
            // References are resolved only after every object has its entity and owner, so handles
            // that point forward can be found.
            foreach (DwgObject obj in objs)
                obj.ResolveReferences(this);
            // Geometry of everything but blocks and layouts comes first; blocks come last, through
            // LoadBlock.
            foreach (DwgObject obj in objs)
                if (obj.Entity != null && !(obj.Entity is CADBlock) && !(obj.Entity is CADLayout))
                    Converter.Loads(obj.Entity);
            HashSet<CADBlock> done = new HashSet<CADBlock>();
            foreach (DwgObject obj in objs)
                if (obj.Entity is CADBlock)
                    LoadBlock((CADBlock)obj.Entity, done);
        }

        /// <summary>Геометрия блока после геометрии вложенных блоков его вставок</summary>
        private void LoadBlock(CADBlock block, HashSet<CADBlock> done)
        {
            // done stops repeated work and endless recursion through blocks that insert each
            // other.
            if (!done.Add(block))
                return;
            foreach (CADEntity e in block.Entities)
            {
                CADInsert insert = e as CADInsert;
                if (insert != null && insert.Block != null)
                {
                    // For block A inserting B: B is loaded, then the insert, then A.
                    LoadBlock(insert.Block, done);
                    Converter.Loads(insert);
                }
            }
            Converter.Loads(block);
        }

        /// <summary>
        /// Объект по смещению: MS размер, [R2010+ MC размер потока ссылок], тип, [R2000-R2007 RL размер данных в битах], H дескриптор,
        /// расширенные данные, затем данные читателя типа
        /// </summary>
        private DwgObject ReadObject(long offset)
        {
            byte code = 0;
            pointer = offset * 8;
            // The size in bytes, read with pointer at the object's offset times 8.
            long size = ReadMS(ref pointer);
            // From R2010 the handle stream's size in bits follows; begin marks where the object
            // data starts, after these size fields.
            long handleBits = Version >= DWGVersion.R2010 ? ReadMC(ref pointer, false) : 0;
            long begin = pointer;
            int type = Version >= DWGVersion.R2010 ? ReadOT(ref pointer) : ReadBS(ref pointer);
            // Data size in bits: from R2010 the size minus the handle bits, for R2000-R2007 an
            // explicit RL, and 0 before R2000.
            long bits = Version >= DWGVersion.R2010 ? size * 8 - handleBits : Version >= DWGVersion.R2000 ? (uint)ReadRL(ref pointer) : 0;
            ulong handle = ReadHandle(ref pointer, ref code, 0, null);
            int index = type;
            // Types 500 and up are classes, and the class's code picks the reader, 0 for an
            // unknown class; type 498 uses index 83.
            if (type >= 500)
            {
                DwgClass c = classes.Find(x => x.ClassNumber == type);
                index = c == null ? 0 : c.GetCode();
            }
            else if (type == 498)
                index = 83;
            // A type with no reader gives null, and the object is left out.
            if (index <= 0 || index >= ProxyEntityReader.objects.Length || ProxyEntityReader.objects[index] == null)
                return null;
            DwgObject obj = (DwgObject)Activator.CreateInstance(ProxyEntityReader.objects[index]);
            obj.Entity = (CADEntity)Activator.CreateInstance(ProxyEntityReader.entities[index]);
            obj.Version = Version;
            obj.Handle = handle;
            obj.ObjectBeginning = begin;
            obj.BitSize = bits;
            if (Version >= DWGVersion.R2007)
            {
                // From R2007 the strings end at begin + bits, and the handles run from there to
                // the end of the object.
                SetStringStream(obj, begin + bits);
                obj.limitMinY = begin + bits;
                obj.limitMaxY = begin + size * 8;
            }
            obj.Entity.Handle = handle;
            Converter.OnCreate(obj.Entity);
            // Registered before its data is read, so an object that then fails to read is still in
            // mapObjects.
            mapObjects[handle] = obj;
            // Extended data blocks follow: a BS size in bytes, the application handle and the
            // data, until a size of 0. pointer is set to each block's end whether or not ReadXData
            // used all of it.
            for (int n = ReadBS(ref pointer); n != 0; n = ReadBS(ref pointer))
            {
                ulong app = ReadHandle(ref pointer, ref code, 0, null);
                long end = pointer + 8L * (ushort)n;
                if (obj.CanApplyED(this, app))
                    obj.ReadXData(this, end);
                pointer = end;
            }
            obj.ReadData(this);
            return obj;
        }

        /// <summary>Сдвиг расшифровки заголовка R2004+ (линейный конгруэнтный генератор, начало 1)</summary>
        private static byte[] Decrypt(byte[] b, int start, int length)
        {
            byte[] res = new byte[length];
            uint seed = 1;
            for (int i = 0; i < length; i++)
            {
                // The seed is advanced before each byte, so even the first byte uses the updated
                // value; the cast keeps only bits 16-23.
                seed = seed * 0x343FD + 0x269EC3;
                res[i] = (byte)(b[start + i] ^ (seed >> 16));
            }
            return res;
        }

        /// <summary>Системная страница R2004+: 20 байтов заголовка (тип, размер, сжатый размер, вид сжатия, сумма), затем данные</summary>
        private byte[] ReadSystemPage2004(byte[] b, long offset, uint type)
        {
            // A page whose first four bytes are not the expected type ends reading with an
            // exception.
            if (BitConverter.ToUInt32(b, (int)offset) != type)
                throw new InvalidDataException("DWG: bad system page at " + offset);
            uint size = BitConverter.ToUInt32(b, (int)offset + 4), compressed = BitConverter.ToUInt32(b, (int)offset + 8);
            byte[] src = new byte[compressed];
            // The compressed data follows the 20-byte header.
            Buffer.BlockCopy(b, (int)offset + 20, src, 0, (int)compressed);
            byte[] res = new byte[size];
            new Dwg2010Decompressor().Decompress(src, compressed, res, size, 0);
            return res;
        }

        /// <summary>Секции R2004/R2010+: расшифрованный заголовок, карта страниц, карта секций и страницы данных секций</summary>
        private Dictionary<string, MemoryStream> ReadSections2004(byte[] b)
        {
            byte[] hb = Decrypt(b, 0x80, 0x6C);
            // The first 11 decrypted bytes must match the signature, or the file is rejected.
            if (Encoding.ASCII.GetString(hb, 0, 11) != "AcFssFcAJMB")
                throw new InvalidDataException("DWG: bad file header");
            DWG2010FileHeader header = new DWG2010FileHeader();
            header.Parse(hb, new MemoryStream(hb) { Position = 0x18 });
            header.PagesMapId = BitConverter.ToUInt32(hb, 0x50);
            header.PagesMapOffset = BitConverter.ToUInt64(hb, 0x54);
            header.SectionsMapId = BitConverter.ToUInt32(hb, 0x5C);
            // Page addresses count from 0x100, so the map's offset is moved by it.
            byte[] pageMap = ReadSystemPage2004(b, (long)header.PagesMapOffset + 0x100, 0x41630E3B);
            Dictionary<long, PageRecord> pages = new Dictionary<long, PageRecord>();
            long address = 0x100;
            // Records hold an id and a size, and addresses add up from 0x100: sizes 0x7400 and
            // 0x100 put the first two pages at 0x100 and 0x7500. A record with a negative id has
            // 16 more bytes, skipped.
            for (int i = 0; i + 8 <= pageMap.Length; i += 8)
            {
                int id = BitConverter.ToInt32(pageMap, i), size = BitConverter.ToInt32(pageMap, i + 4);
                pages[id] = new PageRecord(id, size, address);
                address += size;
                if (id < 0)
                    i += 16;
            }
            byte[] sectionMap = ReadSystemPage2004(b, pages[header.SectionsMapId].Offset, 0x4163003B);
            Dictionary<string, MemoryStream> res = new Dictionary<string, MemoryStream>();
            int count = BitConverter.ToInt32(sectionMap, 0);
            // The section count is at offset 0 and the descriptors start at byte 20; each
            // descriptor is followed by a 64-byte name and 16 bytes per page.
            for (int pos = 20, n = 0; n < count; n++)
            {
                SectionDescriptor sd = new SectionDescriptor();
                pos += sd.Parse(sectionMap, pos);
                sd.name = Encoding.ASCII.GetString(sectionMap, pos, 64).Split('\0')[0];
                pos += 64;
                // The buffer is as large as the larger of fileOffset and the page count times
                // sectionCount.
                byte[] data = new byte[Math.Max((long)sd.fileOffset, (long)sd.pageNumber * sd.sectionCount)];
                for (int k = 0; k < sd.pageNumber; k++, pos += 16)
                {
                    DWG2010StreamPage page = new DWG2010StreamPage(sectionMap, pos);
                    // Pages of unnamed, duplicate or unneeded sections are skipped, while pos
                    // still moves past them.
                    if (sd.name.Length == 0 || res.ContainsKey(sd.name) || !IsNeeded(sd.name))
                        continue;
                    long at = pages[page.PageId].Offset;
                    DWG2010PageHeader ph = new DWG2010PageHeader();
                    byte[] phb = new byte[32];
                    // Each 32-byte page header is XORed with a mask built from the page's file
                    // offset, byte j using byte j mod 4 of the mask.
                    uint mask = 0x4164536B ^ (uint)at;
                    for (int j = 0; j < 32; j++)
                        phb[j] = (byte)(b[at + j] ^ (mask >> (8 * (j & 3))));
                    ph.Parse(phb);
                    byte[] src = new byte[ph.DataSize];
                    Buffer.BlockCopy(b, (int)at + 32, src, 0, (int)ph.DataSize);
                    // Flag 2 means compressed: the page is expanded into data at its StartOffset;
                    // otherwise it is copied there.
                    if (sd.flags == 2)
                        new Dwg2010Decompressor().Decompress(src, ph.DataSize, data, (uint)(ph.StartOffset + sd.sectionCount), (int)ph.StartOffset);
                    else
                        Buffer.BlockCopy(src, 0, data, (int)ph.StartOffset, src.Length);
                }
                if (IsNeeded(sd.name) && !res.ContainsKey(sd.name))
                    res[sd.name] = new MemoryStream(data, 0, (int)sd.fileOffset, true, true);
            }
            return res;
        }

        private static bool IsNeeded(string name)
        {
            return name == "AcDb:Header" || name == "AcDb:Classes" || name == "AcDb:Handles" || name == "AcDb:AcDbObjects";
        }

        /// <summary>Снятие чередования Рида-Соломона: блоки по 255 байтов, blocks штук, данных dataSize в каждом</summary>
        private static byte[] Deinterleave(byte[] b, long start, long blocks, int dataSize)
        {
            // Byte j of block i lies at start + j × blocks + i. With 3 blocks, output bytes 0 and
            // 1 are input bytes 0 and 3, and block 1 starts at input byte 1. Only dataSize bytes
            // of each 255-byte block are gathered.
            byte[] res = new byte[blocks * dataSize];
            for (long i = 0; i < blocks; i++)
                for (long j = 0; j < dataSize; j++)
                    res[i * dataSize + j] = b[start + j * blocks + i];
            return res;
        }

        private static byte[] Decompress2007(byte[] src, long srcOffset, long compressed, long size)
        {
            byte[] res = new byte[size];
            byte[] data = new byte[compressed];
            Array.Copy(src, srcOffset, data, 0, compressed);
            // Data not smaller than size is stored raw.
            if (compressed < size)
                new Lz77Decompressor().Decompress(data, (uint)compressed, res, (uint)size);
            else
                Array.Copy(data, res, size);
            return res;
        }

        /// <summary>Системная страница R2007: (255,239) с повтором factor, затем сжатие LZ77</summary>
        private static byte[] ReadSystemPage2007(byte[] b, long offset, long compressed, long size, long factor)
        {
            // The compressed size is rounded up to 8, multiplied by factor and split into 239-byte
            // blocks, rounding up: 100 bytes with factor 3 give 104 × 3 = 312, so 2 blocks.
            long blocks = ((((compressed + 7) & ~7L) * factor) + 238) / 239;
            return Decompress2007(Deinterleave(b, 0x480 + offset, blocks, 239), 0, compressed, size);
        }

        /// <summary>Секции R2007: заголовок (255,239) x3, карта страниц, карта секций (имена UTF-16), страницы данных (255,251)</summary>
        private Dictionary<string, MemoryStream> ReadSections2007(byte[] b)
        {
            // Three 255-byte blocks at 0x80 hold the file header.
            byte[] rs = Deinterleave(b, 0x80, 3, 239);
            int compressed = BitConverter.ToInt32(rs, 24);
            FileHeader header = new FileHeader();
            // A negative size means raw data of that length; otherwise the header expands to 0x110
            // bytes.
            header.FillValues(compressed < 0 ? Decompress2007(rs, 32, -compressed, -compressed) : Decompress2007(rs, 32, compressed, 0x110));
            byte[] pageMap = ReadSystemPage2007(b, header.PagesMapOffset, header.PagesMapSizeCompr, header.PagesMapSizeSrc, header.PagesMapFactor);
            Dictionary<long, PageRecord> pages = new Dictionary<long, PageRecord>();
            long address = 0;
            for (int i = 0; i + 16 <= pageMap.Length; i += 16)
            {
                // Records of 16 bytes hold a size and an id. Pages are keyed by the absolute id,
                // and their addresses add up from 0, with 0x480 added when a page is read.
                long size = BitConverter.ToInt64(pageMap, i), id = BitConverter.ToInt64(pageMap, i + 8);
                pages[Math.Abs(id)] = new PageRecord(id, size, address);
                address += size;
            }
            byte[] sectionMap = ReadSystemPage2007(b, pages[header.SectionsMapId].Offset, header.SectionsMapSizeCompr, header.SectionsMapSizeSrc, header.SectionsMapFactor);
            Dictionary<string, MemoryStream> res = new Dictionary<string, MemoryStream>();
            byte[] values = new byte[64];
            for (int pos = 0; pos + 64 <= sectionMap.Length; )
            {
                SectionInfo2 si = new SectionInfo2();
                Buffer.BlockCopy(sectionMap, pos, values, 0, 64);
                si.FillValues(values);
                pos += 64;
                // The name is UTF-16 of Value5 bytes, with trailing NULs removed.
                si.Label = Encoding.Unicode.GetString(sectionMap, pos, (int)si.Value5).TrimEnd('\0');
                pos += (int)si.Value5;
                byte[] data = new byte[si.Value1];
                for (long k = 0; k < si.Value8; k++, pos += SectionPage.Size)
                {
                    SectionPage sp = new SectionPage();
                    Buffer.BlockCopy(sectionMap, pos, values, 0, SectionPage.Size);
                    sp.FillValues(values);
                    si.Objects.Add(sp);
                    // Page entries of every section are collected, but data is read only for
                    // needed sections.
                    if (!IsNeeded(si.Label))
                        continue;
                    long at = 0x480 + pages[sp.Value3].Offset;
                    // Value7 of 4 means interleaved pages with 251 data bytes per block; otherwise
                    // the page is read straight from the file at at.
                    byte[] page = si.Value7 == 4 ? Deinterleave(b, at, (((sp.Value5 + 7) & ~7L) + 250) / 251, 251) : b;
                    byte[] part = Decompress2007(page, si.Value7 == 4 ? 0 : at, sp.Value5, sp.Value4);
                    // The copy is clipped to the section's buffer.
                    Array.Copy(part, 0, data, sp.Value1, Math.Min(part.Length, data.Length - sp.Value1));
                }
                if (IsNeeded(si.Label))
                    res[si.Label] = new MemoryStream(data, 0, data.Length, true, true);
            }
            return res;
        }
        #endregion
    }
}
