/*
 * Parses a GDSII stream into a list of structures and the set of layer numbers used. Read copies
 * the stream into memory when it is under 500,000,000 bytes and then loops over records. Each
 * record has a two-byte big-endian length, a record number and a data-type byte. The switch does
 * one of three things: it starts a structure or element, fills fields of the current element
 * (curEntity) or of the last structure (curStruct), or skips the payload. Elements join the
 * current structure at ENDEL, and any exception stops parsing and makes Read return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CADImport.GDS;

namespace GdsElements
{
	class GdsReader
	{
		Stream str;
		/// <summary>
		/// Scratch buffer for ReadInt32, reused for every four-byte value.
		/// </summary>
		byte[] buf4 = new byte[4];

		DateTime lastModified;
		DateTime lastAccessed;
		int reclen;
		internal double DbUnits;
		RecordNumbers recN;
		byte recordDataType = 0xff;
		short tmpFlag;
		short sflag;
		GDSObject curEntity;
		string libraryName;
		/// <summary>
		/// Gets each structure name when the structure is defined and loses it when a later SNAME
		/// names it. It ends up holding structures not referenced after their definition; a
		/// reference read before the definition does not remove the name.
		/// </summary>
		List<string> missingStructures = new List<string>();

		List<byte> layers = new List<byte>();
		public List<byte> Layers {
			get { return layers; }
			set { layers = value; }
		}

		List<GDSStructure> structures = new List<GDSStructure>();
		public List<GDSStructure> Structures {
			get { return structures; }
			set { structures = value; }
		}

		/// <summary>
		/// The structure being filled is always the last one added; before the first BGNSTR this
		/// indexer throws, which Read turns into a false result.
		/// </summary>
		GDSStructure curStruct { get { return structures[structures.Count - 1]; } }

		public bool Read(Stream stream)
		{
			try
			{
				Stream origStream = stream;
				//only 500 MB to memory
				if (stream.Length < 500 * 1000 * 1000)
				{
					// Only the bytes from the current position onward are copied, while the size
					// test uses the full length.
					byte[] b = new byte[stream.Length - stream.Position];
					stream.Read(b, 0, b.Length);
					str = new MemoryStream(b);
					str.Position = 0;
					b = null;
				}
				else
					str = stream;

				#region read stream
				while (str.Position < str.Length)
				{
					// The length includes the four header bytes (length, record number, data
					// type), which are subtracted below; an XY record with two points has length
					// 20 and leaves reclen 16.
					reclen = GetRecordLength();
					int rec = str.ReadByte();
					recN = (RecordNumbers)rec;
					recordDataType = (byte)str.ReadByte();
					reclen -= 4;
					#region switch (recN)
					switch (recN)
					{
						#region Header
						case RecordNumbers.rnHeader:
							readHeader();
							break;
						#endregion
						#region BgnLib
						case RecordNumbers.rnBgnLib:
							lastModified = ReadDate();
							lastAccessed = ReadDate();
							break;
						#endregion
						#region BgnStr
						case RecordNumbers.rnBgnStr:
							GDSStructure newStructure = new GDSStructure();
							newStructure.ModificationDate = ReadDate();
							newStructure.CreationDate = ReadDate();
							structures.Add(newStructure);
							break;
						#endregion
						#region StrName
						case RecordNumbers.rnStrName:
							curStruct.Name = ReadString();
							missingStructures.Add(curStruct.Name);
							break;
						#endregion
                    #region LibName
                        case RecordNumbers.rnLibName:
                        libraryName = ReadString();
						break;
					#endregion
					#region Units
						case RecordNumbers.rnUnits:
							readGDSUnits();
							break;
						#endregion
						#region EndLib
						case RecordNumbers.rnEndLib:
							// Moving to the end stops the loop, so any bytes after ENDLIB are
							// ignored.
							str.Position = str.Length;
							break;
						#endregion
						#region EndStr
						case RecordNumbers.rnEndStr:
							sflag = 0;
							break;
						#endregion
						#region EndEl
						case RecordNumbers.rnEndEl:
							// An element is only kept once its ENDEL arrives; every element record
							// before it fills curEntity.
							curStruct.Entities.Add(curEntity);
							curEntity = null;
							break;
						#endregion
						#region Boundary
						case RecordNumbers.rnBoundary:
							curEntity = new BoundaryElement(DbUnits);
							break;
						#endregion
						#region Path
						case RecordNumbers.rnPath:
							curEntity = new PathElement(DbUnits);
							break;
						#endregion
						#region Text
						case RecordNumbers.rnText:
							curEntity = new TextElement(DbUnits);
							break;
						#endregion
						#region Box
						case RecordNumbers.rnBox:
							curEntity = new BoxElement(DbUnits);
							break;
						#endregion
						#region SRef
						case RecordNumbers.rnSRef:
							curEntity = new GDSStructureReference(DbUnits);
							break;
						#endregion
						#region ARef
						case RecordNumbers.rnARef:
							curEntity = new ArrayReference(DbUnits);
							break;
						#endregion
						#region Layer
						case RecordNumbers.rnLayer:
							tmpFlag = GetTwoByteSignedInt();
							// Only the low 8 bits survive the cast: layer 300 is stored as 44.
							curEntity.Layer = (byte)tmpFlag;
							// Layers keeps each layer number once, in order of first appearance.
							if (!Layers.Contains(curEntity.Layer))
								Layers.Add(curEntity.Layer);
							break;
						#endregion
						#region DataType
						case RecordNumbers.rnDataType:
							curEntity.DataType = GetTwoByteSignedInt();
							break;
						#endregion
						#region TextType
						case RecordNumbers.rnTextType:
							((TextElement)curEntity).TextType = GetTwoByteSignedInt();
							break;
						#endregion
						#region Presentation
						case RecordNumbers.rnPresentation:
							((TextElement)curEntity).Presentation = GetTwoByteSignedInt();
							break;
						#endregion
						#region Width
						case RecordNumbers.rnWidth:
							// Width is scaled by DbUnits here, so it is in the same units GetPoint
							// produces.
							curEntity.Width = ReadInt32() * DbUnits;
							break;
						#endregion
						#region STrans
						case RecordNumbers.rnSTrans:
							sflag = GetTwoByteSignedInt();
							((GDSStransObject)curEntity).Strans = sflag;
							break;
						#endregion
						#region XY
						case RecordNumbers.rnXY:
							readXY();
							break;
						#endregion
						#region String
						case RecordNumbers.rnString:
							((TextElement)curEntity).Text = ReadString();
							break;
						#endregion
						#region PathType
						case RecordNumbers.rnPathType:
							((PathElement)curEntity).PathType = (byte)GetTwoByteSignedInt();
							break;
						#endregion
						#region BoxType
						case RecordNumbers.rnBoxType:
							((BoxElement)curEntity).BoxType = GetTwoByteSignedInt();
							break;
						#endregion
						#region SName
						case RecordNumbers.rnSName:
							string sn = ReadString();
							((GDSStructureReference)curEntity).StructName = sn;
							Log(sn);
							if (missingStructures.Contains(sn))
								missingStructures.Remove(sn);
							break;
						#endregion
						#region Mag
						case RecordNumbers.rnMag:
							((GDSStransObject)curEntity).Mag = ReadReal();
							break;
						#endregion
						#region Angle
						case RecordNumbers.rnAngle:
							((GDSStransObject)curEntity).Angle = ReadReal();
							break;
						#endregion
						#region ColRow
						// The column count comes first, then the row count, each as a signed
						// 16-bit value.
						case RecordNumbers.rnColRow:
							((ArrayReference)curEntity).Columns = GetTwoByteSignedInt();
							((ArrayReference)curEntity).Rows = GetTwoByteSignedInt();
							break;
						#endregion
						default:
							Log("Could not read");
							// Unhandled records are skipped by their remaining payload length,
							// which keeps the reader aligned on the next header.
							if (reclen > 0)
								str.Seek(reclen, SeekOrigin.Current);
							break;
					}
					#endregion
				}
				#endregion
				// Only the in-memory copy is disposed; a stream used directly stays open for the
				// caller.
				if (origStream != str)
				{
					str.Dispose();
					str = null;
				}
			}
			catch (Exception ex)
			{
				// Structures and layers read before the failure stay in their lists.
				Log(ex.Message);
				Log(ex.StackTrace);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads two byte (16-bit) signed integer
		/// </summary>
		/// <returns>Two byte signed integer</returns>
		public short GetTwoByteSignedInt()
		{
			setLenForBuf();
			str.Read(buf2, 0, 2);
			// Big-endian: bytes 0xFF 0xFE give -2, and 0x00 0x05 give 5.
			return (short)(buf2[0] << 8 | buf2[1]);
		}

		/// <summary>
		/// Reads length of the current record
		/// </summary>
		/// <returns>length of the current record.</returns>
		public int GetRecordLength()
		{
			setLenForBuf();
			str.Read(buf2, 0, 2);
			// Unsigned big-endian, so the range is 0..65535; 0x00 0x1C gives 28.
			return buf2[0] << 8 | buf2[1];
		}

		private void readXY()
		{
			Log((reclen / 8) + " Points");
	        // Each ReadInt32 takes 4 from reclen, so the loop runs reclen / 8 times. What AddPt
	        // does with a pair depends on the element: PointElement appends, references and text
	        // overwrite one point, and ArrayReference collects three.
	        while (reclen > 0)
	        {
	            int xy0 = ReadInt32();
	            int xy1 = ReadInt32();
	            curEntity.AddPt(xy0, xy1);
	        }
		}

		DateTime ReadDate()
		{
			// The six 16-bit fields are the year offset from 1900, month, day, hour, minute and
			// second. GetTwoByteSignedInt leaves reclen alone, so their 12 bytes are deducted
			// here.
			reclen -= 12;
			try
			{
				return new DateTime(GetTwoByteSignedInt() + 1900,
					GetTwoByteSignedInt(),
					GetTwoByteSignedInt(),
					GetTwoByteSignedInt(),
					GetTwoByteSignedInt(),
					GetTwoByteSignedInt());
			}
			catch (ArgumentOutOfRangeException)
			{
				return DateTime.MinValue; // all-zero dates are written by some tools
			}
		}

		private void readGDSUnits()
		{
			// The first real becomes DbUnits, which each element captures when it is created;
			// elements read before UNITS keep the earlier value (0 at start). The second real is
			// only logged.
			DbUnits = ReadReal();
			double uunits = ReadReal();
			Log("DB units " + DbUnits);
			Log("user units " + uunits);
		}

		private int ReadInt32()
		{
			str.Read(buf4, 0, 4);
			// GDSII integers are big-endian, so the bytes are reversed on little-endian hosts
			// before conversion.
			if (BitConverter.IsLittleEndian) Array.Reverse(buf4);
			reclen -= 4;
			return BitConverter.ToInt32(buf4, 0);
		}

		/// <summary>
		/// Reads eight byte real floating point value.
		/// </summary>
		/// <returns>value of floating point point value</returns>
		private double ReadReal()
		{
			if (buf2.Length < 8)
				buf2 = new byte[8];
			double sign = 1.0;
			double exp, res = 0.0;
			str.Read(buf2, 0, 8);
			// The top bit of the first byte is the sign; it is cleared in the buffer before the
			// exponent is taken.
			if ((buf2[0] & 0x80) > 0)
			{
				buf2[0] -= 0x80;
				sign = -1.0;
			}
			// The remaining 7 bits are a base-16 exponent biased by 64.
			exp = buf2[0] - 64;
			// Working back from the last byte builds the 56-bit fraction in [0, 1). For 0x41 0x10
			// followed by zeros, res = 0x10 / 256 = 0.0625 and the result is 0.0625 · 16 = 1.0; a
			// first byte of 0xC1 gives -1.0.
			for (int i = 7; i > 0; --i)
			{
				res += buf2[i];
				res /= 0x100;
			}
			reclen -= 8;
			return sign * (res * Math.Pow(16, exp));
		}

		private string ReadString()
		{
			// Reads the whole remaining payload as one string; buf2 grows to fit and never
			// shrinks, and trailing NUL padding is removed.
			if (buf2.Length < reclen)
				buf2 = new byte[reclen];
			str.Read(buf2, 0, reclen);
			return Encoding.ASCII.GetString(buf2, 0, reclen).TrimEnd('\0');
		}

		private void readHeader()
		{
			Log("Version " + GetTwoByteSignedInt());
		}

		/// <summary>
		/// Shared scratch buffer for 16-bit values, reals and strings; it starts at 8 bytes and
		/// only grows.
		/// </summary>
		byte[] buf2 = new byte[8];
		private void setLenForBuf()
		{
			if (buf2.Length < 2)
				buf2 = new byte[2];
		}

		private void Log(string p)
		{
		}
	}
}
