/*
 * Holds the header read by DwgFileReader.ReadHeader: byte offsets bounding the entity and block
 * sections, and one descriptor per table. Entities with EntEnd and Blocks with BlockEnd are each
 * passed to ReadEntities as a start and end pair, and Blocks is also the base that block-record
 * offsets are relative to.
 */
namespace DwgObjects
{
    class HeaderSections
    {
		private int entities;
		private int entEnd;
		private int blocks;
		/// <summary>
		/// Unused1 and Unused2 are read so that the header fields after them come from the right
		/// place.
		/// </summary>
		private int unused1;
		private int unused2;
		/// <summary>
		/// ReadHeader replaces a zero BlockEnd with the stream length.
		/// </summary>
		private int blockEnd;
		internal CADImport.DWG.DWG12Table BlockRecordTable;
		internal CADImport.DWG.DWG12Table LayerTable;
		internal CADImport.DWG.DWG12Table StyleTable;
		internal CADImport.DWG.DWG12Table LineTypeTable;
		internal CADImport.DWG.DWG12Table ViewPortTable;
		public HeaderSections() {
			BlockRecordTable = default(CADImport.DWG.DWG12Table);
			LayerTable = default(CADImport.DWG.DWG12Table);
			StyleTable = default(CADImport.DWG.DWG12Table);
			LineTypeTable = default(CADImport.DWG.DWG12Table);
			ViewPortTable = default(CADImport.DWG.DWG12Table);
		}

		internal int Entities {
			get { return entities; }
			set { entities = value; }
		}

		public int EntEnd {
			get { return entEnd; }
			set { entEnd = value; }
		}

		public int Blocks {
			get { return blocks; }
			set { blocks = value; }
		}

		public int Unused1 {
			get { return unused1; }
			set { unused1 = value; }
		}

		public int Unused2 {
			get { return unused2; }
			set { unused2 = value; }
		}

		public int BlockEnd {
			get { return blockEnd; }
			set { blockEnd = value; }
		}
	}
}
