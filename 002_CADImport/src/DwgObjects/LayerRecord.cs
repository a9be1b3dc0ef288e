/*
 * Scratch record for one layer table entry. ReadLayers treats a negative Color as a signal to set
 * layer flag bit 1 instead of a color, and Style as an index into the line-type section.
 */
namespace DwgObjects
{
    class LayerRecord
    {
		private byte flag;
		private string name;
		private ushort used;
		private short color;
		private short style;
		public byte Flag {
			get { return flag; }
			set { flag = value; }
		}

		public string Name {
			get { return name; }
			set { name = value; }
		}

		public ushort Used {
			get { return used; }
			set { used = value; }
		}

		public short Color {
			get { return color; }
			set { color = value; }
		}

		public short Style {
			get { return style; }
			set { style = value; }
		}
	}
}
