/*
 * Plain value holders for the fixed-layout DWG data that DwgFileReader fills field by field: a
 * table descriptor, a block-record flag and name pair, and the common header of each entity
 * record.
 */
namespace CADImport.DWG
{
    /// <summary>
    /// Describes one table: Start is the stream offset of the first record, Size the bytes per
    /// record and Nr the record count, so record i sits at Start + i * Size.
    /// </summary>
    internal struct DWG12Table
	{
		private ushort size;
		private int nr;
		private int start;
		public ushort Size {
			get { return size; }
			set { size = value; }
		}

		public int Nr {
			get { return nr; }
			set { nr = value; }
		}

		public int Start {
			get { return start; }
			set { start = value; }
		}
	}

	internal struct BlockRecord
	{
		private byte flag;
		private string name;
		public byte Flag {
			get { return flag; }
			set { flag = value; }
		}

		public string Name {
			get { return name; }
			set { name = value; }
		}
	}

	/// <summary>
	/// The eight bytes that open every entity record: kind and flag bytes, then Length, Layer and
	/// Opts as little-endian 16-bit values; Length is the whole record size, used to reach the next
	/// record.
	/// </summary>
	internal struct EntRecord
	{
		private byte kind;
		private byte flag;
		private ushort length;
		private ushort layer;
		private ushort opts;
		public byte Kind {
			get { return kind; }
			set { kind = value; }
		}

		public byte Flag {
			get { return flag; }
			set { flag = value; }
		}

		public ushort Length {
			get { return length; }
			set { length = value; }
		}

		public ushort Layer {
			get { return layer; }
			set { layer = value; }
		}

		public ushort Opts {
			get { return opts; }
			set { opts = value; }
		}
	}
}
