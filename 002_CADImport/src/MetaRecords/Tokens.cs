/*
 * Parses single WMF, EMF and EMF+ record payloads from raw byte arrays and turns shapes and text
 * into DXF entities through a MetaForm. RecordReader supplies little-endian readers that return 0,
 * a zeroed array or null instead of throwing when the requested bytes run past the end of the
 * buffer, and it also holds the shared stock pen, brush and font objects. RecordParser.ReadRecord
 * sends a record to its WMF, EMF or EMF+ reader. The point and polygon parsers fill coordinate
 * arrays, and every AddToDXF method reads the record first, then resets the shared mf.dxfData,
 * fills it and passes it to mf.dxfExport. RecordUtils decodes state records: the header, window
 * origin, colours, and object selection and deletion against mf.objectTable.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using SimpleCADtoDXF = CADImport.Export.SimpleCADtoDXF;

namespace MetaRecords
{
	/// <summary>
	/// Holder for a path: its record type, an untyped point list, a compobj index that starts at
	/// -1, and one path-type byte per point.
	/// </summary>
	class PathObject
	{
		public CADImport.Export.MetaExport.ObjTypeRecord type;
		public ArrayList points = new ArrayList();
		public int compobj=-1;
		public byte[] pathTypes;
	}

	/// <summary>
	/// Static helpers for reading little-endian values from a record buffer. The bounded readers
	/// check the range first and return 0, a zeroed array or null when the bytes run past the end,
	/// so a short record gives default values instead of an exception.
	/// </summary>
	abstract class RecordReader
	{
		internal const byte NullValue = 0x00;

		internal const byte Offset16 = 0x10;
		internal const byte Offset32 = 0x20;
		internal const byte Offset44 = 0x2C;
		internal const byte Offset64 = 0x40;
		internal const byte Offset72 = 0x48;
		/// <summary>
		/// GetHeader compares this with the first four bytes of a WMF buffer. ReadInt64 returns
		/// those bytes as a non-negative long, and the uint constant widens to the same long, so
		/// plain equality works.
		/// </summary>
		internal const uint PlaceableKey = 0x9AC6CDD7;
		internal const byte Offset22 = 0x16;

		internal const byte ZeroIndex = 0x00;
		internal const byte Offset6 = 0x06;
		internal const byte Offset8 = 0x08;
		internal const byte Offset10 = 0x0A;
		internal const byte Offset12Upper = 0x0C;
		internal const byte Offset14 = 0x0E;
		internal const byte ZeroUpper = 0x00;
		internal const byte Offset2 = 0x02; //2
		internal const byte ZeroUpperAlt = 0x00;
		internal const byte Offset4 = 0x04;
		internal const byte Offset2Upper = 0x02;
		internal const byte ZeroLower = 0x00;
		/// <summary>
		/// Typed as long so that index &amp; ~HighBitFlag in GetSelectObject clears only bit 31 of
		/// a non-negative long index, e.g. 0x8000000C becomes 12.
		/// </summary>
		internal const long HighBitFlag = 0x80000000;
		internal const byte ZeroEnum = 0x00;
		internal const byte StyleSolid = 0x01;
		internal const byte StyleDash = 0x02;
		internal const byte StyleDot = 0x03;
		internal const byte StyleDashDot = 0x04;
		internal const byte StyleDashDotDot = 0x05;
		internal const byte StyleNull = 0x06; //6
		internal const byte StyleInsideFrame = 0x07;
		internal const byte StyleUserDash = 0x08;

		internal const byte Offset10Alt = 0x0A;
		internal const byte Offset11 = 0x0B;
		internal const byte Offset12Alt = 0x0C;
		internal const byte Offset13 = 0x0D;
		internal const byte Offset14Alt = 0x0E;
		internal const byte Offset15 = 0x0F;
		internal const byte Offset16Alt = 0x10;
		internal const byte ZeroAlt = 0x00;
		internal const byte Offset4Alt = 0x04;
		internal const byte Offset8Upper = 0x08;
		internal const byte Offset16Plain = 0x10;
		internal const byte ZeroPlain = 0x00;
		internal const byte Offset2Plain = 0x02;
		internal const byte Offset6Upper = 0x06;
		internal const byte Offset16Third = 0x10;
		internal const byte Offset20Upper = 0x14;
		internal const byte ZeroTertiary = 0x00;
		internal const byte Offset2Tertiary = 0x02;
		internal const byte Offset28 = 0x1C;
		internal const byte Offset36 = 0x24;
		internal const byte Offset40 = 0x28;
		internal const byte Offset44Upper = 0x2C;
		internal const byte Offset48 = 0x30;
		internal const byte Offset4Upper = 0x04;
		internal const byte Offset6Plain = 0x06;
		internal const byte Offset8Third = 0x08;
		internal const byte Offset2Fourth = 0x02;
		internal const byte Offset4Third = 0x04;
		internal const byte Offset4Fourth = 0x04;
		internal const byte Offset12Upper2 = 0x0C;
		internal const byte Offset20Plain = 0x14; //20
		internal const byte Offset24 = 0x18;
		internal const byte Offset25 = 0x19; //25
		internal const byte Offset26 = 0x1A; //26
		internal const byte Offset32Alt = 0x20;
		internal const byte Offset32Beta = 0x20;
		internal const byte ZeroBeta = 0x00;
		internal const byte Offset8Beta = 0x08;
		internal const byte Offset10Beta = 0x0A;
		internal const byte Offset11Beta = 0x0B;
		internal const byte Offset12Beta = 0x0C;
		internal const byte Offset18 = 0x12;
		internal const byte Offset32Gamma = 0x20;
		internal const byte ZeroGamma = 0x00;
		internal const byte Offset24Beta = 0x18;
		internal const float DegreesToRadians = 0.0174532925f;
		internal const byte Offset16Beta = 0x10;
		internal const byte Offset20Beta = 0x14;
		internal const byte OneA = 0x01;
		internal const byte TwoA = 0x02;
		internal const byte FourA = 0x04;
		internal const byte SixA = 0x06;
		internal const byte OneB = 0x01;
		internal const byte TwoB = 0x02;
		internal const byte ThreeB = 0x03;
		internal const byte FourB = 0x04;
		internal const byte FiveB = 0x05;
		internal const byte SixB = 0x06;
		internal const byte SevenB = 0x07;
		internal const byte EightB = 0x08;
		internal const byte OneC = 0x01;
		internal const byte TwoC = 0x02;
		internal const byte ThreeC = 0x03;
		internal const byte DefaultGridSize = 0x48;
		internal const int MaxPaperWidth = 2540;
		internal const byte MaxColorIndex = 0xfe;
		internal const int MaxPaperHeight = 1000;
		internal const byte DefaultPercent = 0x64;
		internal const int MaxLogicalTwips = 1440;
		internal const byte SixC = 0x06;
		internal const byte TwelveC = 0x0c;
		internal const byte ZeroD = 0x00;
		internal const byte OneD = 0x01;
		internal const byte OneE = 1;
		internal const byte TwoE = 2;
		internal const byte ThreeE = 3;
		internal const byte FourE = 4;
		internal const byte FiveE = 5;
		internal const byte SixE = 6;
		internal const byte SevenE = 7;
		internal const byte EightE = 8;
		internal const byte NineE = 9;
		internal const byte ZeroF = 0;
		internal const byte OneF = 1;
		internal const byte TwoF = 2;
		internal const byte ThreeF = 3;
		internal const byte FourF = 4;
		internal const byte FiveF = 5;
		internal const byte SixF = 6;
		internal const byte SevenF = 7;
		internal const byte EightF = 8;
		internal const byte FifteenG = 15;
		internal const byte ZeroG = 0x00;

		internal const int Flag256 = 0x100;
		internal const int Flag512 = 0x200;
		internal const int Mask3840 = 0xf00;
		internal const int ZeroH = 0x0000;
		internal const int Flag4096 = 0x1000;
		internal const int Flag8192 = 0x2000;
		internal const int Mask61440 = 0xF000;

		internal const byte ZeroI = 0x00;
		internal const byte TwoI = 0x02;
		internal const byte FourI = 0x04;
		internal const byte SixI = 0x06;

		/// <summary>
		/// The types cross the names: the *Brush fields hold PenInfo objects and the *Pen fields
		/// hold BrushInfo objects. GetSelectObject and DeleteObject pass the first group to
		/// SetPenRecord and the second to SetBrushRecord, following the types.
		/// </summary>
		internal static readonly PenInfo BlackBrush;
		internal static readonly PenInfo WhiteBrush;
		internal static readonly PenInfo LightGrayBrush;
		internal static readonly PenInfo DarkGrayBrush;
		internal static readonly PenInfo GrayBrush;
		internal static readonly PenInfo NullBrush;
		internal static readonly BrushInfo BlackPen;
		internal static readonly BrushInfo WhitePen;
		internal static readonly BrushInfo NullPen;
		internal static readonly FontInfo MonospaceFont;
		internal static readonly FontInfo SansSerifFont;
		internal static readonly FontInfo SystemFont;
		internal static readonly FontInfo DialogFont;
		internal static readonly string EmptyString;

		/// <summary>
		/// Runs once before RecordReader is first used, so every stock selection hands out the same
		/// shared instance; changing a field on one through mf changes it for all later selections
		/// of that stock object.
		/// </summary>
		static RecordReader()
		{
			// Produces a one-character string holding the NUL character, not a zero-length string.
			EmptyString = string.Format("{0}", '\0');
			BlackBrush = new PenInfo();
			BlackBrush.fik = 0xFF;
			BlackBrush.fii = 0x00;
			WhiteBrush = new PenInfo();
			WhiteBrush.fik = 0xFE;
			WhiteBrush.fii = 0x00;
			LightGrayBrush = new PenInfo();
			LightGrayBrush.fik = 0x08;
			LightGrayBrush.fii = 0x00;
			DarkGrayBrush = new PenInfo();
			DarkGrayBrush.fik = 0xFB;
			DarkGrayBrush.fii = 0x00;
			GrayBrush = new PenInfo();
			GrayBrush.fik = 0x07;
			GrayBrush.fii = 0x00;
			// NullBrush and NullPen are left null, and GetSelectObject passes them as they are to
			// SetPenRecord and SetBrushRecord.
			NullBrush = null;

			BlackPen = new BrushInfo();
			BlackPen.fin = 0xFF;
			BlackPen.fim = 1;
			BlackPen.fil = 0x00;

			WhitePen = new BrushInfo();
			WhitePen.fin = 0x07;
			WhitePen.fim = 1;
			WhitePen.fil = 0x00;

			NullPen = null;

			MonospaceFont = new FontInfo();
			MonospaceFont.text_size = 10;
			MonospaceFont.fontName = "Monospaced";
			SansSerifFont = new FontInfo();
			SansSerifFont.text_size = 10;
			SansSerifFont.fontName = "SanSerif";
			SystemFont = new FontInfo();
			SystemFont.text_size = 12;
			SystemFont.fontName = "System";
			DialogFont = new FontInfo();
			DialogFont.text_size = 10;
			DialogFont.fontName = "Dialog";
		}

		/// <summary>
		/// Reads only four bytes, little-endian, and masks the sum with 0xffffffff, which widens it
		/// to long, so the result always lies in 0..4294967295. For example, bytes FF FF FF FF sum
		/// to -1 as an int and come back as 4294967295. It returns 0 when fewer than four bytes
		/// remain.
		/// </summary>
		internal static long ReadInt64(byte[] data, int offset)
		{
			long result = 0;
			if (offset <= data.Length - 4)
			{
				int b0 = (data[offset]) & 255;
				int b1 = ((data[offset + 1]) & 255) << 8;
				int b2 = ((data[offset + 2]) & 255) << 16;
				int b3 = ((data[offset + 3]) & 255) << 24;
				result = ((((b0 + b1) + b2) + b3) & 0xffffffff);
			}
			return result;
		}

		/// <summary>
		/// Copies four bytes from offset. When they don't all fit, the array stays all zeros, and
		/// ReadSingle then decodes it as 0f.
		/// </summary>
		internal static byte[] ReadBytes4(byte[] data, int offset)
		{
			byte[] result = new byte[4];
			if (offset <= data.Length - 4)
			{
				result[0] = ((byte)((data[offset]) & 255));
				result[1] = ((byte)((data[offset + 1]) & 255));
				result[2] = ((byte)((data[offset + 2]) & 255));
				result[3] = ((byte)((data[offset + 3]) & 255));
			}
			return result;
		}

		/// <summary>
		/// ORs four shifted bytes into a signed int, so bit 31 becomes the sign: FF FF FF FF yields
		/// -1, whereas ReadInt64 yields 4294967295. It returns 0 when fewer than four bytes remain.
		/// </summary>
		internal static int ReadInt32(byte[] data, int offset)
		{
			int result = 0;
			if (offset <= data.Length - 4)
			{
				int b0 = (data[offset]) & 255;
				int b1 = ((data[offset + 1]) & 255) << 8;
				int b2 = ((data[offset + 2]) & 255) << 16;
				int b3 = ((data[offset + 3]) & 255) << 24;
				result = ((int)((((b0 | b1) | b2) | b3)));
			}
			return result;
		}

		/// <summary>
		/// Sign-extends by casting the shifted high byte to short before ORing in the low byte. For
		/// example, bytes 18 FC give (short)0xFC00 = -1024, then -1024 | 0x18 = -1000. This is how
		/// WMF coordinates can be negative. It returns 0 when fewer than two bytes remain.
		/// </summary>
		internal static int ReadInt16(byte[] data, int offset)
		{
			int result = 0;
			if (offset <= data.Length - 2)
			{
				int low = (data[offset]) & 255;
				result = ((short)(((data[offset + 1]) & 255) << 8 & 65535));
				result |= low & 255;
			}
			return result;
		}

		internal static int ReadByte(byte[] data, int offset)
		{
			int result = 0;
			if (offset < data.Length)
			{
				result = (data[offset] & 255);
			}
			return result;
		}

		/// <summary>
		/// Returns null, not an empty array, when offset + count exceeds the buffer length; a count
		/// of 0 inside the buffer gives an empty array.
		/// </summary>
		internal static byte[] ReadBytes(byte[] data, int offset, int count)
		{
			byte[] result = null;
			if (offset + count <= data.Length)
			{
				result = new byte[count];
				for (int i = 0; i < count; i++)
				{
					result[i] = data[offset + i];
				}
			}
			return result;
		}

		internal static Point ReadPoint16(byte[] data, int offset)
		{
			int x = ReadInt16(data, offset);
			int y = ReadInt16(data, offset + 2);
			return new Point(x, y);
		}

		internal static Point ReadPoint32(byte[] data, int offset)
		{
			int x = ReadInt32(data, offset);
			int y = ReadInt32(data, offset + 4);
			return new Point(x, y);
		}

		/// <summary>
		/// Takes the four 16-bit fields directly as x, y, width and height, whereas ReadRectangle32
		/// reads left, top, right and bottom and derives the size.
		/// </summary>
		internal static System.Drawing.Rectangle ReadRectangle16(byte[] data, int offset)
		{
			int x = ReadInt16(data, offset);
			int y = ReadInt16(data, offset + 2);
			int width = ReadInt16(data, offset + 4);
			int height = ReadInt16(data, offset + 6);
			return new System.Drawing.Rectangle(x, y, width, height);
		}

		/// <summary>
		/// Turns edges into a size. For example, left 10, top 20, right 110 and bottom 70 give
		/// Rectangle(10, 20, 100, 50).
		/// </summary>
		internal static System.Drawing.Rectangle ReadRectangle32(byte[] data, int offset)
		{
			int left = ReadInt32(data, offset);
			int top = ReadInt32(data, offset + 4);
			int right = ReadInt32(data, offset + 8);
			int bottom = ReadInt32(data, offset + 12);
			int width = right - left;
			int height = bottom - top;
			return new System.Drawing.Rectangle(left, top, width, height);
		}

		/// <summary>
		/// Reads six consecutive 4-byte floats, 24 bytes in all; any element whose bytes lie past
		/// the end comes back as 0f through ReadBytes4.
		/// </summary>
		internal static float[] ReadTransform(byte[] data, int offset)
		{
			float[] result = new float[6];
			for (int i = 0; i < 6; i++)
			{
				result[i] = ReadSingle(data, offset + i * 4);
			}
			return result;
		}

		/// <summary>
		/// BitConverter.ToSingle uses the host's byte order, so the bytes are read as little-endian
		/// only on little-endian machines.
		/// </summary>
		internal static float ReadSingle(byte[] data, int offset)
		{
			return BitConverter.ToSingle(ReadBytes4(data, offset), 0);
		}

		/// <summary>
		/// Builds each UTF-16 code unit from a low and a high byte. The strict &lt; test returns
		/// null unless at least one byte follows the last character: with a length of 10, offset 2
		/// and count 4, 2 + 8 = 10 fails, and the method returns null.
		/// </summary>
		internal static char[] ReadChars(byte[] data, int offset, int count)
		{
			char[] result = null;
			if (offset + count * 2 < data.Length)
			{
				result = new char[count];
				for (int i = 0; i < count; i++)
				{
					char low = ((char)((data[offset + i * 2]) & 255));
					char high = ((char)((data[offset + 1 + i * 2]) & 255));
					result[i] = ((char)(((int)(low)) + (((int)(high)) << 8)));
				}
			}
			return result;
		}

		/// <summary>
		/// Takes the low three bytes of the four-byte value as red, green and blue, in that order,
		/// and forces alpha to 255. For example, bytes 10 20 30 00 give R = 0x10, G = 0x20 and B =
		/// 0x30.
		/// </summary>
		internal static System.Drawing.Color ReadColor(byte[] data, int offset)
		{
			int value = ((int)(ReadInt64(data, offset)));
			int red = value & 255;
			int green = (value & 65280) >> 8;
			int blue = (value & 16711680) >> 16;
			return System.Drawing.Color.FromArgb(0xFF, red, green, blue);
		}

		internal static Size ReadSize32(byte[] data, int offset)
		{
			int width = ReadInt32(data, offset);
			int height = ReadInt32(data, offset + 4);
			return new Size(width, height);
		}

		internal static Size ReadSize16(byte[] data, int offset)
		{
			int width = ReadInt16(data, offset);
			int height = ReadInt16(data, offset + 2);
			return new Size(width, height);
		}
	}

	/// <summary>
	/// Base for the record parsers. ReadRecord picks the reader for the record's format, and each
	/// reader does nothing unless a subclass overrides it, so an unhandled format leaves the
	/// subclass fields as they were from the previous record.
	/// </summary>
	abstract class RecordParser
	{
		public virtual void ReadWMFRecord(byte[] arr)
		{
		}
		public virtual void ReadEMFRecord(byte[] arr)
		{
		}

		public virtual void ReadEMFPlusRecord(byte[] arr)
		{
		}

		public virtual void ReadRecord(byte[] arr, CADImport.Export.MetaExport.EmfTypeRecords emfTpRec)
		{
			switch (emfTpRec)
			{
					#region WMF
				case CADImport.Export.MetaExport.EmfTypeRecords.Wmf:
					ReadWMFRecord(arr);
					break;
					#endregion
					#region EMF
				case CADImport.Export.MetaExport.EmfTypeRecords.Emf:
					ReadEMFRecord(arr);
					break;
					#endregion
					#region EMF+
				case CADImport.Export.MetaExport.EmfTypeRecords.EmfPlus:
					ReadEMFPlusRecord(arr);
					break;
					#endregion
			}
		}
	}

	/// <summary>
	/// Parses poly-polygon records into one point count per polygon plus flat x and y arrays
	/// holding every point in order. PolyPolygonRecord later splits the flat arrays back into
	/// polygons using those counts.
	/// </summary>
	abstract class PolyPolygonParser : RecordParser
	{
		const byte PolygonCountOffset = 0x10;
		const byte PointCountOffset = 0x14;
		const byte PolygonCountsOffset = 0x18;
		/// <summary>
		/// totalPointCount is clamped to what the buffer holds, so it can be smaller than the sum
		/// of polygonPointCounts. For EMF it comes from the header, so it can also be larger than
		/// that sum.
		/// </summary>
		internal int polygonCount, totalPointCount;
		internal int[] polygonPointCounts;
		internal int[] xCoords, yCoords;
		const byte WmfPolygonCountOffset = 0x00;
		const byte WmfPolygonCountsOffset = 0x02;

		/// <summary>
		/// Only ReadEMFRecord reads this flag; the WMF reader always reads 16-bit points.
		/// </summary>
		internal bool is16Bit = true;

		public PolyPolygonParser(bool b16Bit)
		{
			is16Bit = b16Bit;
		}

		/// <summary>
		/// WMF layout read here: a 16-bit polygon count at 0, one 16-bit point count per polygon,
		/// then 16-bit x,y pairs. Both counts are clamped to what fits, so a corrupt count gives
		/// fewer points instead of an index error.
		/// </summary>
		public override void ReadWMFRecord(byte[] arr)
		{
			polygonCount = RecordReader.ReadInt16(arr, 0);			//Number of polygons
			// Caps the count at the number of 2-byte entries after the first field, and negative
			// counts become 0. For example, with a 20-byte record and a stored count of 50, the
			// count is min(50, 18 / 2) = 9.
			polygonCount = Math.Max(0, Math.Min(polygonCount, (arr.Length - 2) / 2));
			polygonPointCounts = new int[polygonCount];
			totalPointCount = 0;
			int pos;
			for (int i = 0; i < polygonCount; i++)
			{
				polygonPointCounts[i] = RecordReader.ReadInt16(arr, 2 + i * 2);			//numbers of points for each polygon in array
				totalPointCount += polygonPointCounts[i];
			}
			//now totalPointCount is a total number of points
			pos = 2 + polygonCount * 2;				//start for sum of 4*totalPointCount
			// Caps the total at the number of whole 4-byte pairs after the count table. With 2
			// polygons, pos is 6, so a 30-byte record allows (30 - 6) / 4 = 6 points.
			totalPointCount = Math.Max(0, Math.Min(totalPointCount, (arr.Length - pos) / 4));
			xCoords = new int[totalPointCount];
			yCoords = new int[totalPointCount];
			// Unlike the EMF path and PolyPointsParser, y is stored here without being negated.
			for (int i = 0; i < totalPointCount; i++)
			{
				xCoords[i] = RecordReader.ReadInt16(arr, pos);			//Information aboint x-coordinate of points
				yCoords[i] = RecordReader.ReadInt16(arr, pos + 2); //and y-coordinate also pair values - y-coordinates
				pos += 4;				//Increase unit for 4 positions
			}
		}

		/// <summary>
		/// EMF layout read here: the polygon count at 0x10, the total point count at 0x14, the
		/// per-polygon counts from 0x18, then the points as 16-bit or 32-bit pairs, as chosen by
		/// is16Bit.
		/// </summary>
		public override void ReadEMFRecord(byte[] arr)
		{
			polygonCount = RecordReader.ReadInt32(arr, PolygonCountOffset); //poLyPolyCount of structure 
			// Caps the count at the number of 4-byte entries after 0x18. A 40-byte record allows
			// (40 - 24) / 4 = 4 polygons.
			polygonCount = Math.Max(0, Math.Min(polygonCount, (arr.Length - PolygonCountsOffset) / 4));
			totalPointCount = RecordReader.ReadInt32(arr, PointCountOffset); //count of structure
			polygonPointCounts = new int[polygonCount];	//indexes
			int pos;
			for (int i = 0; i < polygonCount; i++)
			{
				polygonPointCounts[i] = RecordReader.ReadInt32(arr, PolygonCountsOffset + i * 4);
			}

			pos = PolygonCountsOffset + polygonCount * 4; //start for points 
			// The divisor is the size of one point: 4 bytes for 16-bit pairs and 8 for 32-bit
			// pairs.
			totalPointCount = Math.Max(0, Math.Min(totalPointCount, (arr.Length - pos) / (is16Bit ? 4 : 8)));
			xCoords = new int[totalPointCount];	//x
			yCoords = new int[totalPointCount];	//y

			for (int i = 0; i < totalPointCount; i++)
			{
				if (is16Bit) //16bit
				{
					xCoords[i] = RecordReader.ReadInt16(arr, pos); //Information about x-coordinate of points
					// y is stored negated, and AddToDXF later adds mf.Height, so a stored y of 30
					// with a Height of 100 ends at 70.
					yCoords[i] = -RecordReader.ReadInt16(arr, pos + 2);
					pos += 4; //Increase unit for 4 positions
				}
				else //32bit
				{
					xCoords[i] = RecordReader.ReadInt32(arr, pos); //Information about x-coordinate of points
					yCoords[i] = -RecordReader.ReadInt32(arr, pos + 4);
					pos += 8; //Increase unit for 8 positions
				}
			}
		}
	}

	/// <summary>
	/// Parses a single point list, a count followed by x,y pairs. y is stored negated in both the
	/// WMF and the EMF forms, and is16Bits picks 4-byte or 8-byte points for both.
	/// </summary>
	abstract class PolyPointsParser : RecordParser
	{
		internal int pointCount;
		internal int[] xCoordinates, yCoordinates;
		protected int[] protectedXs = null;
		protected int[] protectedYs = null;
		bool is16Bits = true;

		public PolyPointsParser(bool b16Bits)
		{
			is16Bits = b16Bits;
		}

		/// <summary>
		/// The two readers differ only in where the count is and where the points start; ReadPoints
		/// clamps and decodes for both.
		/// </summary>
		public override void ReadWMFRecord(byte[] arr)
		{
			pointCount = RecordReader.ReadInt16(arr, 0);               //numbers of points
			ReadPoints(0x02, arr);     //start from 2 byte
		}

		public override void ReadEMFRecord(byte[] arr)
		{
			pointCount = RecordReader.ReadInt32(arr, 0x10);			//count of apexes
			ReadPoints(0x14, arr);         //first point - 20 byte
		}

		protected int GetPointCount()
		{
			return pointCount;
		}

		protected int[] GetXCoordinates()
		{
			return xCoordinates;
		}

		protected int[] GetYCoordinates()
		{
			return yCoordinates;
		}

		/// <summary>
		/// Replaces both coordinate arrays on every call, so nothing from the previous record
		/// survives. The count is first clamped to what fits after start: a 34-byte EMF record with
		/// 16-bit points allows (34 - 20) / 4 = 3 points, and a negative count becomes 0.
		/// </summary>
		bool ReadPoints(int start, byte[] data)
		{
			pointCount = Math.Max(0, Math.Min(pointCount, (data.Length - start) / (is16Bits ? 0x04 : 0x08)));
			xCoordinates = new int[pointCount];
			yCoordinates = new int[pointCount];

			int pos = start;
			for (int i = 0; i < pointCount; i++)
			{
				if (is16Bits)
				{
					xCoordinates[i] = RecordReader.ReadInt16(data, pos);
					yCoordinates[i] = -RecordReader.ReadInt16(data, pos + 2);
					pos += 0x04;
					//Increase unit for 4 positions
				}
				else
				{
					xCoordinates[i] = RecordReader.ReadInt32(data, pos);
					yCoordinates[i] = -RecordReader.ReadInt32(data, pos + 4);
					pos += 0x08;
					//Increase unit for 8 positions
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Exports a Bezier point list as one DXF poly-Bezier. Unless the record is the "To" form, the
	/// first point is appended again at the end.
	/// </summary>
	class PolyBezierRecord : PolyPointsParser
	{
		bool isBezierTo;

		//PolyBezier 4-digit values with close( 16 and 32 bits).
		public PolyBezierRecord(bool b16Bits, bool bezierTo)
			: base(b16Bits)
		{
			isBezierTo = bezierTo;
		}

		/// <summary>
		/// The record is read before the brush check, so pointCount and the coordinate arrays
		/// reflect this record even when no brush is current and nothing is emitted. mf.dxfData is
		/// shared by all records, so it is reset with Clear and given a fresh point list before it
		/// is filled.
		/// </summary>
		public void AddToDXF(CADImport.Export.MetaExport.MetaForm mf, byte[] arr, CADImport.Export.MetaExport.EmfTypeRecords emfTpRec)
		{
			ReadRecord(arr, emfTpRec); //read arr, set count and coordinates
			if (mf.currentBrush == null)
				return;
			mf.dxfData.Clear();
			mf.dxfData.points = new ArrayList();
			for (int i = 0; i < pointCount; i++)
			{
				mf.dxfData.points.Add(new SimpleCADtoDXF.DXFPoint((float)xCoordinates[i], (float)yCoordinates[i] + mf.Height, 0));
			}
			// Closes the figure by repeating the first point, so A, B, C, D becomes A, B, C, D, A.
			// This is skipped for the "To" form and for an empty list.
			if (!isBezierTo && pointCount > 0)
				mf.dxfData.points.Add(new SimpleCADtoDXF.DXFPoint((float)xCoordinates[0], (float)yCoordinates[0] + mf.Height, 0));
			// Colour and thickness come from the current BrushInfo's fin and fim fields.
			mf.dxfData.color = mf.currentBrush.fin;
			mf.dxfData.thickness = mf.currentBrush.fim;
			mf.dxfExport.AddPolyBezier(mf.dxfData);

		}
	}

	/// <summary>
	/// Exports the point list as one open DXF polyline. It reads, checks the brush and transforms
	/// coordinates exactly as PolyBezierRecord does, but never closes the figure.
	/// </summary>
	class PointListRecord : PolyPointsParser // Polyline
	{//polyline
		public PointListRecord(bool b16Bits)
			: base(b16Bits)
		{
		}

		public void AddToDXF(CADImport.Export.MetaExport.MetaForm mf, byte[] arr, CADImport.Export.MetaExport.EmfTypeRecords emfTpRec)
		{
			ReadRecord(arr, emfTpRec); //read arr, set count and coordinates
			if (mf.currentBrush == null)
				return;
			mf.dxfData.Clear();
			mf.dxfData.points = new ArrayList();
			for (int i = 0; i < pointCount; i++)
			{
				mf.dxfData.points.Add(new SimpleCADtoDXF.DXFPoint((float)xCoordinates[i], (float)yCoordinates[i] + mf.Height, 0));
			}
			mf.dxfData.color = mf.currentBrush.fin;
			mf.dxfData.thickness = mf.currentBrush.fim;
			mf.dxfExport.AddPolyLine(mf.dxfData);
		}
	}

	/// <summary>
	/// Parses text-output records and emits the string as DXF MText, placed from the reference
	/// point plus the rectangle's top-left corner.
	/// </summary>
	class TextRecord : RecordParser
	{
		Point textOrigin;
		int textOptions;
		Rectangle textBounds;
		string text;
		bool isWideChar = true;

		public TextRecord(bool bWideCharVersion)
		{
			isWideChar = bWideCharVersion;
		}

		/// <summary>
		/// WMF layout read here: y at 0, x at 2, the string length at 4 and the options at 6, then
		/// an optional 8-byte rectangle, then the string bytes.
		/// </summary>
		public override void ReadWMFRecord(byte[] arr)
		{
			//Text
			int x = RecordReader.ReadInt16(arr, 2);
			int y = RecordReader.ReadInt16(arr, 0);
			int length = RecordReader.ReadInt16(arr, 4);
			int options = RecordReader.ReadInt16(arr, 6);
			textOptions = options;
			textOrigin = new Point(x, y);
			int textOffset = 8;
			// If either bit in mask 6 is set, a rectangle sits at offset 8 and the string moves
			// from offset 8 to 16. Otherwise textBounds is empty and adds nothing to the position
			// in AddToDXF.
			if ((options & 6) != 0)
			{
				textBounds = RecordReader.ReadRectangle16(arr, 8);
				textOffset += 8;
			}
			else
			{
				textBounds = default(Rectangle);
			}
			// length is used as a byte count and the bytes are decoded with CADConst.unicode;
			// ReadBytes gives null if the length runs past the end.
			text = CADImport.CADConst.unicode.GetString(RecordReader.ReadBytes(arr, textOffset, length));
		}

		/// <summary>
		/// EMF layout read here: the reference point at 28, the character count at 36, the string
		/// offset at 40, the options at 44 and the rectangle at 48.
		/// </summary>
		public override void ReadEMFRecord(byte[] arr)
		{
			textOrigin = RecordReader.ReadPoint32(arr, 28);
			textOptions = RecordReader.ReadInt32(arr, 44);
			textBounds = RecordReader.ReadRectangle32(arr, 48);
			int charCount = RecordReader.ReadInt32(arr, 36);
			// The stored string offset has 8 subtracted before use, so a stored 76 makes the read
			// start at arr[68].
			int textOffset = RecordReader.ReadInt32(arr, 40) - 8;

			// The wide form reads 2 bytes per character through ReadChars; the narrow form reads
			// charCount bytes and decodes them with CADConst.unicode.
			if (isWideChar)
			{
				text = new String(RecordReader.ReadChars(arr, textOffset, charCount));
			}
			else
			{
				text = CADImport.CADConst.unicode.GetString(RecordReader.ReadBytes(arr, textOffset, charCount));
			}
		}


		/// <summary>
		/// Unlike the shape records, this method makes no null check on the current objects. Height
		/// and style come from mf.currentFont, colour from mf.textColor, and thickness from
		/// mf.penWidth.
		/// </summary>
		public void AddToDXF(CADImport.Export.MetaExport.MetaForm mf, byte[] arr, CADImport.Export.MetaExport.EmfTypeRecords emfTpRec)
		{
			ReadRecord(arr, emfTpRec);

			mf.dxfData.Clear();

			//correct start text coordinates in drawing
			mf.dxfData.point.X = textOrigin.X + textBounds.Left;
			mf.dxfData.point.Y = textOrigin.Y + textBounds.Top;

			mf.dxfData.height = mf.currentFont.text_size;


			mf.dxfData.text = text;

			//not quite a correct conversion of coordinates
			//because it is necessary to adjust the location of the text changing origin coordinates
			//and Y is distance from the upper bound of the window
			mf.dxfData.point.Y = -mf.dxfData.point.Y + mf.Height - textBounds.Height / 2f;

			mf.dxfData.color = mf.textColor;
			mf.dxfData.thickness = mf.penWidth;
			mf.ApplyTextStyle(mf.currentFont.text_style);
			mf.dxfExport.AddMText(mf.dxfData);
		}
	}

	/// <summary>
	/// Static decoders for small state records. Most switch on the format, reading 16-bit fields
	/// for WMF and 32-bit fields for EMF, and return 0 or Point.Empty for EMF+.
	/// </summary>
	abstract class RecordUtils
	{
		public static int GetTextAligment(byte[] arr, CADImport.Export.MetaExport.EmfTypeRecords emfTpRec)
		{
			switch (emfTpRec)
			{
				case CADImport.Export.MetaExport.EmfTypeRecords.Wmf:
					return RecordReader.ReadInt16(arr, 0x00);

				case CADImport.Export.MetaExport.EmfTypeRecords.Emf:
					return RecordReader.ReadInt32(arr, 0x00);
				
				case CADImport.Export.MetaExport.EmfTypeRecords.EmfPlus:
					return 0;

				default:
					return 0;
			}
		}

		/// <summary>
		/// Reads the same first field and returns the same defaults as GetTextAligment.
		/// </summary>
		public static int GetStretchBltMode(byte[] arr, CADImport.Export.MetaExport.EmfTypeRecords emfTpRec)
		{
			switch (emfTpRec)
			{
				case CADImport.Export.MetaExport.EmfTypeRecords.Wmf:
					return RecordReader.ReadInt16(arr, 0x0);

				case CADImport.Export.MetaExport.EmfTypeRecords.Emf:
					return RecordReader.ReadInt32(arr, 0x00);

				case CADImport.Export.MetaExport.EmfTypeRecords.EmfPlus:
					return 0;

				default:
					return 0;
			}
		}

		/// <summary>
		/// WMF stores y before x, with y at 0 and x at 2, while EMF stores x at 0 and y at 4; both
		/// return Point(x, y), and the WMF values are sign-extended.
		/// </summary>
		public static Point GetWindowOrgRecord(byte[] arr, CADImport.Export.MetaExport.EmfTypeRecords emfTpRec)
		{
			int y = 0;
			switch (emfTpRec)
			{
				case CADImport.Export.MetaExport.EmfTypeRecords.Wmf:
					int wmfX;
					wmfX = RecordReader.ReadInt16(arr, 2);
					y = RecordReader.ReadInt16(arr, 0);
					return new Point(wmfX, y);

				case CADImport.Export.MetaExport.EmfTypeRecords.Emf:
					int emfX;
					emfX = RecordReader.ReadInt32(arr, 0x00);
					y = RecordReader.ReadInt32(arr, 0x04);
					return new Point(emfX, y);

				case CADImport.Export.MetaExport.EmfTypeRecords.EmfPlus:
					return Point.Empty;

				default:
					return Point.Empty;
			}

		}

		/// <summary>
		/// WMF and EMF take the low three bytes as R, G, B through RecordReader.ReadColor. For EMF+
		/// the bytes are passed to FromArgb(red, green, blue) as arr[+2], arr[+1], arr[+0], so the
		/// first byte becomes blue. That path indexes arr directly and throws if beginIndex + 2 is
		/// out of range.
		/// </summary>
		public static int ReadColor(byte[] arr, CADImport.Export.MetaExport.EmfTypeRecords emfTpRec, int beginIndex)
		{
			switch (emfTpRec)
			{
				case CADImport.Export.MetaExport.EmfTypeRecords.Wmf:
					return SimpleCADtoDXF.DXFExport.ColorToDXF(RecordReader.ReadColor(arr, beginIndex));

				case CADImport.Export.MetaExport.EmfTypeRecords.Emf:
					return SimpleCADtoDXF.DXFExport.ColorToDXF(RecordReader.ReadColor(arr, beginIndex));

				case CADImport.Export.MetaExport.EmfTypeRecords.EmfPlus:
					byte b = arr[beginIndex + 2];
					byte g = arr[beginIndex + 1];
					byte r = arr[beginIndex + 0];
					return SimpleCADtoDXF.DXFExport.ColorToDXF(Color.FromArgb(b, g, r));

				default:
					return 0;
			}
		}

		/// <summary>
		/// Decoded with exactly the same field order and format handling as GetWindowOrgRecord.
		/// </summary>
		public static Point GetWindowExtentRecord(byte[] arr, CADImport.Export.MetaExport.EmfTypeRecords emfTpRec)
		{
			return GetWindowOrgRecord(arr, emfTpRec);
		}

		public static CADImport.Export.MetaExport.Rop2Mode GetRop2Mode(byte[] arr)
		{
			return (CADImport.Export.MetaExport.Rop2Mode)RecordDataReader.GetInt32Value(arr, 0);
		}

		/// <summary>
		/// Builds a MetafileHeader from the start of the file. EMF fills the bounds, record count
		/// and DPI. WMF checks for a placeable prefix and then requires the standard header. EMF+
		/// and any other format get an empty header.
		/// </summary>
		public static MetafileHeader GetHeader(byte[] arr, CADImport.Export.MetaExport.EmfTypeRecords emfTpRec)
		{
			MetafileHeader header = new MetafileHeader();
			switch (emfTpRec)
			{
				case CADImport.Export.MetaExport.EmfTypeRecords.Emf: //now read EMF header - type 1 (record 0)
					header.m_bounds = RecordReader.ReadRectangle32(arr, 0x00);

					// Both sizes grow by one, so left 0 and right 99 give a width of 100, not 99.
					header.m_bounds.Width++;
					header.m_bounds.Height++;

					// " EMF" signature
					if (RecordReader.ReadInt64(arr, 0x20) != 0x464D4520)
					{
						// Without the signature, only the bounds are filled; the record count and
						// DPI keep their defaults.
						return header;
					}
					header.m_numRecords = ((int)RecordReader.ReadInt64(arr, 0x2C));
					Size szInPx = RecordReader.ReadSize32(arr, 0x40);
					Size szInMm = RecordReader.ReadSize32(arr, 0x48);
					// Rounds by adding 0.5 before the int cast. The pixel size is scaled by
					// CADConst.bmj and divided by the millimetre size read at 0x48.
					header.m_dpiX = ((int)(((szInPx.Width * CADImport.CADConst.bmj) / szInMm.Width) + 0.5));
					header.m_dpiY = ((int)(((szInPx.Height * CADImport.CADConst.bmj) / szInMm.Height) + 0.5));

					System.Drawing.Rectangle r = RecordReader.ReadRectangle16(arr, 0x10);

					return header;

				case CADImport.Export.MetaExport.EmfTypeRecords.Wmf:

					long magic = RecordReader.ReadInt64(arr, 0x00);
					int offset = 0;
					if (magic == RecordReader.PlaceableKey)
					{
						//Aldus placeable metafile format
						int left = RecordReader.ReadInt16(arr, 6);
						int top = RecordReader.ReadInt16(arr, 8);
						int right = RecordReader.ReadInt16(arr, 10);
						int bottom = RecordReader.ReadInt16(arr, 12);
						int inch = RecordReader.ReadInt16(arr, 14);

						header.m_bounds = new Rectangle(0, 0, right - left, bottom - top);
						header.m_dpiX = inch;
						header.m_dpiY = inch;

						offset = 0x16;
					}
					else
					{
						// any default value
						header.m_bounds = new Rectangle(0, 0, 1000, 1000);
					}
					// Metafile header
					int type = RecordReader.ReadInt16(arr, offset + 0x00);
					int cbHeaderSize = RecordReader.ReadInt16(arr, offset + 0x02);

					// With or without the prefix, the standard header must start with type 1 and
					// header size 9; anything else throws an Exception.
					if (type != 1 || cbHeaderSize != 9)
					{
						throw new Exception("Not a valid WMF file");
					}
					return header;
				case CADImport.Export.MetaExport.EmfTypeRecords.EmfPlus:
					return new MetafileHeader();
				default:
					return new MetafileHeader();
			}
		}

		public static Point GetViewportExtEx(byte[] arr)
		{
			return new Point(RecordDataReader.GetInt32Value(arr, 0x00), RecordDataReader.GetInt32Value(arr, 0x04));
		}

		/// <summary>
		/// Selects a GDI object by index. WMF reads the index as sign-extended 16 bits and EMF as
		/// an unsigned 32-bit value; EMF+ always uses 0. A table entry wins; only an index missing
		/// from mf.objectTable is tried as a stock object.
		/// </summary>
		public static void GetSelectObject(byte[] arr, CADImport.Export.MetaExport.MetaForm mf, CADImport.Export.MetaExport.EmfTypeRecords emfTpRec)
		{
			long index = 0;

			switch (emfTpRec)
			{
				case CADImport.Export.MetaExport.EmfTypeRecords.Wmf:
					index = RecordReader.ReadInt16(arr, 0x00);
					break;
				case CADImport.Export.MetaExport.EmfTypeRecords.Emf:
					index = RecordReader.ReadInt64(arr, 0x00);
					break;
				case CADImport.Export.MetaExport.EmfTypeRecords.EmfPlus:
					index = 0;
					break;
			}


			ObjectRecord gdiObject = null;

			//try to find in the hash table
			if (mf.objectTable.ContainsKey(index))
			{
				gdiObject = mf.objectTable[index] as ObjectRecord;
			}

			if (gdiObject != null)
			{
				// Routing follows the Type value: Font goes to SetFontRecord, Brush to
				// SetPenRecord as PenInfo, and Pen to SetBrushRecord as BrushInfo, matching the
				// crossed stock fields. Region objects change nothing.
				switch (gdiObject.Type)
				{
					case CADImport.Export.MetaExport.GDITypeObject.Font:
						mf.SetFontRecord(gdiObject as FontInfo);
						break;
					case CADImport.Export.MetaExport.GDITypeObject.Brush:
						mf.SetPenRecord(gdiObject as PenInfo);
						break;
					case CADImport.Export.MetaExport.GDITypeObject.Pen:
						mf.SetBrushRecord(gdiObject as BrushInfo);
						break;
					case CADImport.Export.MetaExport.GDITypeObject.Region:
						break;
				}
			}
			else
			{
				// Stock Object ?
				if ((index & RecordReader.HighBitFlag) == RecordReader.HighBitFlag)
				{
					long stockIndex = index & ~RecordReader.HighBitFlag;

					switch (stockIndex)
					{
						case 0: mf.SetPenRecord(RecordReader.BlackBrush); break; //WHITE_BRUSH
						case 1: mf.SetPenRecord(RecordReader.WhiteBrush); break; //LTGRAY_BRUSH
						case 2: mf.SetPenRecord(RecordReader.LightGrayBrush); break; //GRAY_BRUSH
						case 3: mf.SetPenRecord(RecordReader.DarkGrayBrush); break; //DKGRAY_BRUSH
						case 4: mf.SetPenRecord(RecordReader.GrayBrush); break; //BLACK_BRUSH
						case 5: mf.SetPenRecord(RecordReader.NullBrush); break; //NULL_BRUSH
						case 6: mf.SetBrushRecord(RecordReader.BlackPen); break; //WHITE_PEN
						case 7: mf.SetBrushRecord(RecordReader.WhitePen); break; //BLACK_PEN
						case 8: mf.SetBrushRecord(RecordReader.NullPen); break; //NULL_PEN	
						case 10: mf.SetFontRecord(RecordReader.MonospaceFont); break; //OEM_FIXED_FONT - Terminal	
						case 11: mf.SetFontRecord(RecordReader.MonospaceFont); break; //ANSI_FIXED_FONT - Courier New	
						case 12: mf.SetFontRecord(RecordReader.SansSerifFont); break; //ANSI_VAR_FONT - MS Sans Serif	
						case 13: mf.SetFontRecord(RecordReader.SystemFont); break; //SYSTEM_FONT - System
						case 14: mf.SetFontRecord(RecordReader.DialogFont); break; //DEVICE_DEFAULT_FONT - Small Fonts	
						case 16: mf.SetFontRecord(RecordReader.MonospaceFont); break; //SYSTEM_FIXED_FONT - System	
					}
				}
			}

		}

		/// <summary>
		/// Removes an object from mf.objectTable and resets the selection that matches its class to
		/// a stock default: a font to MonospaceFont, a BrushInfo to WhitePen, a PenInfo to
		/// BlackBrush. The reset happens whether or not the deleted object was the one selected. An
		/// index missing from the table is ignored, and the index is read as in GetSelectObject.
		/// </summary>
		public static void DeleteObject(byte[] arr, CADImport.Export.MetaExport.MetaForm mf, CADImport.Export.MetaExport.EmfTypeRecords emfTpRec)
		{
			long idx = 0;

			switch (emfTpRec)
			{
				case CADImport.Export.MetaExport.EmfTypeRecords.Wmf:
					idx = RecordReader.ReadInt16(arr, 0x00);
					break;
				case CADImport.Export.MetaExport.EmfTypeRecords.Emf:
					idx = RecordReader.ReadInt64(arr, 0x00);
					break;
				case CADImport.Export.MetaExport.EmfTypeRecords.EmfPlus:
					idx = 0;
					break;
			}

			if (mf.objectTable.ContainsKey(idx))
			{
				ObjectRecord gdiObject = mf.objectTable[idx] as ObjectRecord;
				if (gdiObject is FontInfo)
				{
					mf.SetFontRecord(RecordReader.MonospaceFont);
				}
				if (gdiObject is BrushInfo)
				{
					mf.SetBrushRecord(RecordReader.WhitePen);
				}
				if (gdiObject is PenInfo)
				{
					mf.SetPenRecord(RecordReader.BlackBrush);
				}
				mf.objectTable.Remove(idx);

			}
		}
	}

	/// <summary>
	/// Exports a poly-polygon as one DXF polyline per polygon, all using the current brush's fin
	/// and fim.
	/// </summary>
	class PolyPolygonRecord : PolyPolygonParser //Polypolyline
	{
		public PolyPolygonRecord(bool b16Bits)
			: base(b16Bits)
		{
		}

		public void AddToDXF(CADImport.Export.MetaExport.MetaForm mf, byte[] arr, CADImport.Export.MetaExport.EmfTypeRecords emfTpRec)
		{
			ReadRecord(arr, emfTpRec); //read arr, set count and coordinates
			if (mf.currentBrush == null)
				return;

			mf.dxfData.Clear();
			mf.dxfData.points = new ArrayList();
			mf.dxfData.color = mf.currentBrush.fin;
			mf.dxfData.thickness = mf.currentBrush.fim;
			int pointIndex = 0;
			// currIdx is the index of the last point of the polygon being filled. When pointIndex
			// passes it, the collected points are flushed and currIdx moves on by the next count.
			// For counts {3, 2}: i = 0 sets currIdx to 2, i = 3 flushes points 0 to 2 and sets
			// currIdx to 4, and points 3 and 4 go out in the final call after the loop.
			int currIdx = -1;
			int posCount = 0;
			int arrLength = polygonPointCounts.Length;

			for (int i = 0; i < totalPointCount; i++)
			{
				if (pointIndex > currIdx)
				{
					if (currIdx != -1)
					{
						mf.dxfExport.AddPolyLine(mf.dxfData);
						mf.dxfData.points.Clear();
					}
					// When the counts are used up but points remain, which can happen with an EMF
					// total larger than the sum of the counts, currIdx stops moving. Each further
					// point then triggers a flush and lands in a polyline of its own.
					if (posCount < arrLength)
						currIdx += polygonPointCounts[posCount];
					posCount++;
				}
				mf.dxfData.points.Add(new SimpleCADtoDXF.DXFPoint((float)xCoords[i], (float)yCoords[i] + mf.Height, 0));
				pointIndex++;
			}

			// Flushes the last polygon. With zero points this still calls AddPolyLine with an
			// empty list.
			mf.dxfExport.AddPolyLine(mf.dxfData);
		}
	}

	/// <summary>
	/// Produces the same output as PointListRecord: one open polyline from the point list, using
	/// the current brush's fin and fim.
	/// </summary>
	class PolyLineRecord : PolyPointsParser // Polyline16
	{//polyline16
		public PolyLineRecord(bool b16Bits)
			: base(b16Bits)
		{

		}

		public void AddToDXF(CADImport.Export.MetaExport.MetaForm mf, byte[] arr, CADImport.Export.MetaExport.EmfTypeRecords emfTpRec)
		{
			ReadRecord(arr, emfTpRec); //read arr, set count and coordinates
			if (mf.currentBrush == null)
				return;
			mf.dxfData.Clear();
			mf.dxfData.points = new ArrayList();
			for (int i = 0; i < pointCount; i++)
			{
				mf.dxfData.points.Add(new SimpleCADtoDXF.DXFPoint((float)xCoordinates[i], (float)yCoordinates[i] + mf.Height, 0));
			}
			mf.dxfData.color = mf.currentBrush.fin;
			mf.dxfData.thickness = mf.currentBrush.fim;
			mf.dxfExport.AddPolyLine(mf.dxfData);
		}
	}

	/// <summary>
	/// Exports a point list as a DXF hatch with one boundary.
	/// </summary>
	class HatchRecord : PolyPointsParser
	{
		public HatchRecord(bool b16Bits)
			: base(b16Bits)
		{
		}

		public void AddToDXF(CADImport.Export.MetaExport.MetaForm mf, byte[] arr, CADImport.Export.MetaExport.EmfTypeRecords emfTpRec)
		{
			ReadRecord(arr, emfTpRec); //read arr, set count and coordinates
			// Hatches depend on currentPen, not currentBrush, so nothing is exported when no
			// PenInfo is selected.
			if (mf.currentPen == null)
				return;
			mf.dxfData.Clear();
			mf.dxfData.points = new ArrayList();
			// Here points holds nested lists rather than points: the only boundary is element 0,
			// and count is set to 1 to match it.
			mf.dxfData.points.Add(new ArrayList());
			for (int i = 0; i < pointCount; i++)
			{
				((ArrayList)mf.dxfData.points[0]).Add(new SimpleCADtoDXF.DXFPoint((float)xCoordinates[i], (float)yCoordinates[i] + mf.Height, 0));
			}
			mf.dxfData.count = 1;
			// Hatch style, colour and type come from the current PenInfo: fij picks the style
			// through SetHatchStyle, fik gives the colour, and selfType is fixed at 0.
			mf.SetHatchStyle(mf.currentPen.fij);
			mf.dxfData.color = mf.currentPen.fik;
			mf.dxfData.selfType = 0;
			mf.dxfExport.AddHatch(mf.dxfData);
		}
	}
}
