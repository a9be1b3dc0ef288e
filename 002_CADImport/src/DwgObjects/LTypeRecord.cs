/*
 * Scratch record for one line-type table entry while ReadLineTypes turns it into a CADLineType.
 */
namespace DwgObjects
{
    class LTypeRecord
    {
		private byte flag;
		private string name;
		private byte count;
		internal double[] dashLengths;
		public LTypeRecord() {
			// Thirteen slots fit the Count + 1 doubles read after Count is clamped to 12.
			dashLengths = new double[13];
		}

		public byte Flag {
			get { return flag; }
			set { flag = value; }
		}

		public string Name {
			get { return name; }
			set { name = value; }
		}

		public byte Count {
			get { return count; }
			set { count = value; }
		}
	}
}
