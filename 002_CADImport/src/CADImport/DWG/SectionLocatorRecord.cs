using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace CADImport.DWG
{
	/// <summary>
	/// One record in a dwg document section locator
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 9)]
	internal struct SectionLocatorRecord
	{
		/// <summary>
		///  Size of structure on disk
		/// </summary>
		public const int LocatorSize = 9;

		/// <summary>
		/// ID for this record
		/// </summary>
		private byte recordID;
		/// <summary>
		/// Section offset in file
		/// </summary>
		private int seeker;
		/// <summary>
		/// Section length
		/// </summary>
		private int size;

		/// <summary>
		/// After Parse these point into a shared array. The setters then write through at _index:
		/// byte 0 holds the ID, bytes 1-4 the offset and bytes 5-8 the length, in BitConverter's
		/// machine byte order.
		/// </summary>
		private byte[] arr_ref;
		private int _index;

		#region Underlying byte array support
		/// <summary>
		/// Creates a record that is not bound to a byte array
		/// </summary>
		public SectionLocatorRecord(byte id, int seeker, int size)
		{
			this.recordID = id;
			this.seeker = seeker;
			this.size = size;
			this.arr_ref = null;
			// A null array with index -1 marks an unbound record, and GetBytes then serializes the
			// fields.
			this._index = -1;
		}

		/// <summary>
		/// Underlying ID for this record
		/// </summary>
		public byte RecordID
		{
			get { return recordID; }
			set
			{
				recordID = value;
				if (arr_ref != null)
					Buffer.SetByte(arr_ref, _index, recordID);
			}
		}

		/// <summary>
		/// Underlying section offset in file
		/// </summary>
		public int Seeker
		{
			get { return seeker; }
			set
			{
				seeker = value;
				if (arr_ref != null)
					Buffer.BlockCopy(BitConverter.GetBytes(seeker), 0, arr_ref, _index + 1, 4);
			}
		}

		/// <summary>
		/// Underlying section length
		/// </summary>
		public int Size
		{
			get { return size; }
			set
			{
				size = value;
				if (arr_ref != null)
					Buffer.BlockCopy(BitConverter.GetBytes(size), 0, arr_ref, _index + 5, 4);
			}
		}

		/// <summary>
		/// Parse locator record information from given array
		/// </summary>
		public void Parse(byte[] array, int index)
		{
			// The array needs LocatorSize bytes from index, or BitConverter throws. A struct copy
			// keeps its own fields: a setter on one copy updates the shared array but not the
			// other copy's fields.
			arr_ref = array;
			_index = index;

			recordID = array[index];
			index++;

			seeker = BitConverter.ToInt32(array, index);
			index += 4;

			size = BitConverter.ToInt32(array, index);
		}

		/// <summary>
		/// Create locator file representation
		/// </summary>
		public byte[] GetBytes()
		{
			// A bound record returns a copy of its nine bytes, so direct edits to the array are
			// included.
			if (arr_ref != null)
			{
				byte[] result = new byte[LocatorSize];
				Buffer.BlockCopy(arr_ref, _index, result, 0, result.Length);
				return result;
			}

			MemoryStream result1 = new MemoryStream(LocatorSize);
			result1.WriteByte(recordID);
			result1.Write(BitConverter.GetBytes(seeker), 0, 4);
			result1.Write(BitConverter.GetBytes(size), 0, 4);
			return result1.ToArray();
		}
		#endregion
	}
}
