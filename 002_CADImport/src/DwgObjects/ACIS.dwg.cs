/*
 * Copies the ACIS data of a DWG entity into the entity's RawData text. A leading bit flag picks
 * one of two layouts. In the first, each chunk has a length before it and its bytes are mapped one
 * by one. In the second, bytes are read in blocks of up to 1024 until an end marker is found.
 * Decode then turns those typed binary records into text tokens, and each character is XORed with
 * 95. The finally block adds a warning for an empty result and runs the base class reading,
 * however the method exits. The four empty subclasses inherit this reading unchanged.
 */
namespace DwgObjects
{
    using System;
    using System.Text;
    using CADImport;
    using DWGStreamReader = DwgObjects.DwgReader;
    using CADImport.DWG;

    [Serializable()]
	internal class AcisEntityReader:PositionedDwgObject
	{
		internal override void ReadEntityFields(DWGStreamReader R)
		{
			try
			{
				StringBuilder rstring;
				int i, k;
				byte num;
				int len = 1024;
				((CADACISEntity)this.Entity).RawData = new StringBuilder("");
				// The flag picks the layout and is also stored as PreserveKnots; non-zero means
				// length-prefixed chunks.
				bool is2007 = R.ReadBB(ref R.pointer) != 0;
				((CADACISEntity)this.Entity).PreserveKnots = is2007;
				// Any byte other than 0x40 ends reading with RawData empty, so the finally block
				// adds a warning.
				if (R.ReadRC(ref R.pointer) != 0x40)
				{
					return;
				}
				R.ReadBD(ref R.pointer);
				string begin = string.Empty;
				while (true)
				{
					if (is2007)
					{
						i = R.ReadBL(ref R.pointer);
					}
					else 
					{
						// The chunk size is the number of bytes left in the object, clamped to
						// 0..1024. The bit difference is shifted right by 3, so 100 bits left
						// gives 12 bytes.
						i = (int)Math.Max(0, Math.Min(len, (ObjectBeginning + BitSize - R.pointer) >> 3));
					}
					if (i == 0)
					{
						break;
					}
					rstring = new StringBuilder("");
					while (i > 0)
					{
						i--;
						num = R.ReadRC(ref R.pointer);
						// In the chunked layout, byte 9 becomes a space and bytes outside 32..127
						// are dropped. The rest map through (0x9F - b) XOR 95, so 32 stays 32 and
						// 65 becomes 1.
						if ((is2007)&&(num == 9))
						{
							rstring.Append(" ");
							continue;
						}
						if (!is2007)
						{
							rstring.Append(((char)num).ToString());
							continue;
						}
						if (!(((num >= 32) && (num <= 127))))
							continue;
						num = (byte)(0x9f - num);
						rstring.Append((char)(((byte)(num ^ 95))));
					}
					if (!is2007)
					{
						// begin holds the previous chunk followed by this one, so a marker split
						// across two chunks is still found.
						begin += rstring.ToString();
						k = this.End.Length;
						// End is searched first and EndOld only when End is absent; k is the
						// length of whichever matched.
						i = begin.IndexOf(this.End);
						if (i < 0)
						{
							i = begin.IndexOf(this.EndOld);
							k = this.EndOld.Length;
						}
						if (i >= 0)
						{
							// len2 is the position just past the marker in begin. When it reaches
							// 1024, i is shifted back by 1024 to count from the later part of
							// begin. A negative result clears the current chunk; otherwise the
							// chunk is cut.
							int len2 = i + k;
							if (len2 >= len)
							{
								i -= len;
							}
							// The shift by 3 turns the byte count into bits for the bit pointer.
							R.pointer -= (rstring.Length + ((CADACISEntity)this.Entity).RawData.Length - len2) << 3;
							if (i >= 0)
							{
								rstring.Remove(i - 1, rstring.Length - i);
							}
							else 
							{
								rstring.Remove(0, rstring.Length);
							}
						}
						begin = rstring.ToString();
					}
					((CADACISEntity)this.Entity).RawData.Append(rstring.ToString());
					// A positive i means a marker was placed, which ends reading. In the chunked
					// layout the inner loop counts i down to 0, so only a zero chunk length ends
					// the loop.
					if (i > 0)
					{
						break;
					}
				}
				// Chunked data is kept as mapped; only the bare layout goes through Decode.
				if (is2007)
				{
					return;
				}
				rstring = Decode(((CADACISEntity)this.Entity).RawData);
				for (int j = 0; j < rstring.Length; j++)
				{
					rstring[j] = (char)((byte)rstring[j] ^ 95);
				}

				((CADACISEntity)this.Entity).RawData = rstring;
			}
			finally
			{
				if (((CADACISEntity)this.Entity).RawData.Length == 0)
				{
					R.WarningAdd(this.Entity);
				}
				base.ReadEntityFields(R);
			}
		}

		/// <summary>
		/// Appends len characters starting at offset and writes a space for each position past the
		/// end. With 5 characters, offset 3 and len 4, it adds two characters and two spaces.
		/// </summary>
		private void AddDec(System.Text.StringBuilder array, ref string s, int len, int offset)
		{
			for (int i = 0; i < len; i++)
			{
				if ((offset + i) < array.Length)
					s += array[offset + i].ToString();
				else 
					s += " ";
			}
		}

		/// <summary>
		/// Walks typed records: a type byte, then a payload whose size depends on the type. Each
		/// record becomes text tokens led by char 127. Types not listed consume only their type
		/// byte. Each character of sb is taken as one byte. The shared CADConst.FmtDouble separator
		/// is set to '.' during conversion and restored before returning.
		/// </summary>
		private StringBuilder Decode(StringBuilder sb)
		{
			int num;
			double num2, num3, num4;
			int index = 0;
			int len = sb.Length;
			byte type;
			bool intcurve = false;
			string dec = CADConst.FmtDouble.NumberDecimalSeparator;
			CADConst.FmtDouble.NumberDecimalSeparator = ".";
			StringBuilder res = new StringBuilder("");
			while (index < len)
			{
				string s = "";
				type = (byte)sb[index];
				index++;
				switch (type)
				{
					case 4: // integer
						num = System.BitConverter.ToInt32(new byte[] { (byte)sb[index], (byte)sb[index + 1], (byte)sb[index + 2], (byte)sb[index + 3] }, 0);
						index += 4;
						res.Append(((char)127).ToString() + num.ToString());
						break;
					case 6: // double
						num2 = System.BitConverter.ToDouble(new byte[] { (byte)sb[index], (byte)sb[index + 1], (byte)sb[index + 2], (byte)sb[index + 3], (byte)sb[index + 4], (byte)sb[index + 5], (byte)sb[index + 6], (byte)sb[index + 7] }, 0);
						index += 8;
						res.Append(((char)127).ToString() + ToStr(num2));
						break;
					case 7: // string
						num = (byte)sb[index];
						index++;
						AddDec(sb, ref s, num, index);
						index += num;
						// A string token is its length and then its text, each led by char 127:
						// "abc" gives char 127, 3, char 127, abc.
						s = ((char)127).ToString() + s.Length.ToString() + ((char)127).ToString() + s;
						res.Append(s);
						break;
					case 12: // sat-index
						num = System.BitConverter.ToInt32(new byte[] { (byte)sb[index], (byte)sb[index + 1], (byte)sb[index + 2], (byte)sb[index + 3] }, 0);
						index += 4;
						res.Append(((char)127).ToString() + "$" + num.ToString());
						break;
					case 13:
						num = (byte)sb[index];
						index++;
						AddDec(sb, ref s, num, index);
						index += num;
						res.Append(s);
						break;
					case 14:
						num = (byte)sb[index];
						index++;
						AddDec(sb, ref s, num, index);
						index += num;
						// Remembers whether the name was intcurve, so the next logical record
						// writes full instead of open. A '-' is added after the name.
						intcurve = (s == "intcurve");
						s += "-";
						res.Append(s);
						break;
					case 15: // start
						res.Append(((char)127).ToString() + "{");
						break;
					case 16: // end
						res.Append(((char)127).ToString() + "}");
						break;
					case 17:
						res.Append(((char)127).ToString() + "#");
						break;
					case 19:
						num2 = System.BitConverter.ToDouble(new byte[] { (byte)sb[index], (byte)sb[index + 1], (byte)sb[index + 2], (byte)sb[index + 3], (byte)sb[index + 4], (byte)sb[index + 5], (byte)sb[index + 6], (byte)sb[index + 7] }, 0);
						index += 8;
						num3 = System.BitConverter.ToDouble(new byte[] { (byte)sb[index], (byte)sb[index + 1], (byte)sb[index + 2], (byte)sb[index + 3], (byte)sb[index + 4], (byte)sb[index + 5], (byte)sb[index + 6], (byte)sb[index + 7] }, 0);
						index += 8;
						num4 = System.BitConverter.ToDouble(new byte[] { (byte)sb[index], (byte)sb[index + 1], (byte)sb[index + 2], (byte)sb[index + 3], (byte)sb[index + 4], (byte)sb[index + 5], (byte)sb[index + 6], (byte)sb[index + 7] }, 0);
						index += 8;
						s = ((char)127).ToString() + ToStr(num2) + ((char)127).ToString() + ToStr(num3) + ((char)127).ToString() + ToStr(num4);
						res.Append(s);
						break;
					case 20:
						num2 = System.BitConverter.ToDouble(new byte[] { (byte)sb[index], (byte)sb[index + 1], (byte)sb[index + 2], (byte)sb[index + 3], (byte)sb[index + 4], (byte)sb[index + 5], (byte)sb[index + 6], (byte)sb[index + 7] }, 0);
						index += 8;
						num3 = System.BitConverter.ToDouble(new byte[] { (byte)sb[index], (byte)sb[index + 1], (byte)sb[index + 2], (byte)sb[index + 3], (byte)sb[index + 4], (byte)sb[index + 5], (byte)sb[index + 6], (byte)sb[index + 7] }, 0);
						index += 8;
						num4 = System.BitConverter.ToDouble(new byte[] { (byte)sb[index], (byte)sb[index + 1], (byte)sb[index + 2], (byte)sb[index + 3], (byte)sb[index + 4], (byte)sb[index + 5], (byte)sb[index + 6], (byte)sb[index + 7] }, 0);
						index += 8;
						s = ((char)127).ToString() + ToStr(num2) + ((char)127).ToString() + ToStr(num3) + ((char)127).ToString() + ToStr(num4);
						res.Append(s);
						break;
					case 21: // logical
						num = (byte)sb[index]; index++;
						// 0 gives full after intcurve and open otherwise, 2 gives periodic, and
						// any other value adds nothing. The intcurve mark is cleared in every
						// case.
						switch (num)
						{
							case 0:
								if (intcurve)
									s = ((char)127).ToString() + "full";
								else
									s = ((char)127).ToString() + "open";
								break;
							case 2:
								s = ((char)127).ToString() + "periodic";
								break;
						}
						intcurve = false;
						res.Append(s);
						break;
				}
			}
			CADConst.FmtDouble.NumberDecimalSeparator = dec;
			return res;
		}

		/// <summary>
		/// Formats with CADConst.FmtDouble. When an E is present, it drops the leading zeros of the
		/// exponent after its sign character. For 1.5E-004, p is 3, so it copies 1.5E-, skips two
		/// zeros and appends 4, giving 1.5E-4.
		/// </summary>
		private string ToStr(double value)
		{
			// Convert exponent to follow 'E' char 
			// Ex. E-004 -> E-4
			string s = string.Format(CADConst.FmtDouble, "{0}", value);
			int i;
			int p = s.IndexOf("E");
			if (p != -1)
			{
				i = p + 2;
				System.Text.StringBuilder rd = new System.Text.StringBuilder(s.Substring(0, i));
				for (; i < s.Length; i++)
				{
					if (s[i] != '0')
					{
						rd.Append(s[i]);
						i++;
						break;
					}
				}
				while (i < s.Length)
				{
					rd.Append(s[i]);
					i++;
				}
				return rd.ToString();
			}
			else 
				return s;
		}

		private string End = "End" + ((char)14).ToString() + ((char)2).ToString() + "of" + 
			((char)14).ToString() + ((char)4).ToString() + "ACIS" + ((char)13).ToString() + ((char)4).ToString() + "data";
		private string EndOld = "End-of-ACIS-data";
	}

	[Serializable()]
	internal class AcisBodyReader:AcisEntityReader
	{
	}

	[Serializable()]
	internal class AcisFaceReader:AcisEntityReader
	{
	}

	[Serializable()]
	internal class AcisCurveReader:AcisEntityReader
	{
	}

	[Serializable()]
	internal class AcisSurfaceReader:AcisEntityReader
	{
	}
}
