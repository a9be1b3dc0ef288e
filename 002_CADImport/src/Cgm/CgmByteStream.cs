using System;
using System.Collections.Generic;
using System.IO;

using CADImport;

namespace Cgm
{
	/// <summary>
	/// Summary description for CADtoCGMByteWriter
	/// </summary>
	internal class CgmByteStream : List<Byte>
	{
		/// <summary>
		/// Get if list have even count elements
		/// </summary>
		internal bool IsEven { get { return ((Count >> 1) << 1) == Count; } }

		/// <summary>
		/// Add string value
		/// </summary>
		/// <param name="value">String value</param>
		public void AddString(string value)
		{
			// The string is prefixed with its length as one character. Only the low byte of each
			// character is written later. Example: "CADtoCGM" becomes 9 characters, is padded to
			// 10, and is written as 5 words.
			var str = (char)value.Length + value;
			int length = str.Length;
			// An odd length gets a NUL appended so the characters pair up into whole words.
			if (((length >> 1) << 1) != length)
			{
				str += "\0";

				length++;
			}
			for (var i = 0; i < length - 1; i += 2)
			{
				AddWord(
					(ushort)((byte)str[i] << 8 |
						(byte)str[i + 1]
					)
				);
			}
		}

		/// <summary>
		/// Add float value
		/// </summary>
		/// <param name="value">Float value</param>
		public void AddFloat(float value)
		{
			var bytes = BitConverter.GetBytes(value);

			// Writes the four float bytes in reverse of BitConverter order, so the highest-order
			// byte comes first.
			this.Add(bytes[3]);

			this.Add(bytes[2]);

			this.Add(bytes[1]);

			this.Add(bytes[0]);
		}

		/// <summary>
		/// Add word length value
		/// </summary>
		/// <param name="value">Word value</param>
		public void AddWord(ushort value)
		{
			var bytes = new UShortBytes(value);

			var first = bytes[0];

			// Swaps the two bytes so that the byte placed in the high half (as AddString does) is
			// written first.
			bytes[0] = bytes[1];

			bytes[1] = first;

			var count = Count;

			if (count == 0)
			{
				this.Add(bytes[0]);

				this.Add(bytes[1]);
			}
			else
			{
				if (IsEven)
				{
					this.Add(bytes[0]);

					this.Add(bytes[1]);
				}
				else
				{
					// On an odd count, the trailing byte is removed and written again together
					// with the word as four bytes.
					var shifted = bytes.uInt16 << 16;

					var combined = new Int32Bytes(this[count - 1] | shifted);

					this.RemoveAt(count - 1);

					this.Add(combined[0]);

					this.Add(combined[1]);

					this.Add(combined[2]);

					this.Add(combined[3]);
				}
			}
		}

		/// <summary>
		/// Add int32 value
		/// </summary>
		/// <param name="value">long value</param>
		public void AddLongWord(App.Registration.LongWord value)
		{
			// The high word is written before the low word.
			AddWord(value.word1);

			AddWord(value.word0);
		}

		/// <summary>
		/// Save file to stream
		/// </summary>
		/// <param name="strm">Stream</param>
		public void SaveToStream(Stream strm)
		{
			strm.Write(ToArray(), 0, Count);
		}
	}
}
