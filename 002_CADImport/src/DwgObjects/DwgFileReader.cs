/*
 * Parses a DWG stream of fixed tables and entity sections into a CADConverter. The constructor
 * reads the header of section offsets and table descriptors, then ReadSections walks block
 * records, viewports, styles, line types, layers and the two entity ranges in a fixed order, since
 * later steps index collections filled by earlier ones. For each entity record NewObject picks an
 * EntityReader subclass by kind; ReadEntities reads the shared header fields, the reader reads its
 * own data, and GetOwner decides which group receives the entity. PendingBlock and LastOwner carry
 * state between consecutive records so block contents, vertices and attributes attach to what came
 * before.
 */
using System;
using System.Drawing;
using System.Text;
using CADImport;
using FaceModule = CADImport.FaceModule;

namespace DwgObjects {
    internal class DwgFileReader : DwgReader {
        /// <summary>
        /// The open block definition during the block pass; the default GetOwner adds entities to
        /// it, and ReadSections clears it before the entity pass.
        /// </summary>
        internal CADEntity PendingBlock;
        /// <summary>
        /// The entity most recently given an owner by the default GetOwner; vertex, attribute and
        /// seqend readers look at it.
        /// </summary>
        internal CADEntity LastOwner;
        /// <summary>
        /// Running byte count of processed table and entity data.
        /// </summary>
        private int progressPosition;
        private int totalSize;
        /// <summary>
        /// Offset of the entity record being read; NextBlockName uses it to find the block's name.
        /// </summary>
        private int currentOffset;
        private HeaderSections header;
        private System.IO.BinaryReader binaryReader;
        /// <summary>
        /// Parallel lists filled by ReadBlockNames: entry i holds a block's record offset relative
        /// to the block section and its name.
        /// </summary>
        private System.Collections.Generic.List<int> blockOffsets	= new System.Collections.Generic.List<int>();
		private System.Collections.Generic.List<string> blockNames	= new System.Collections.Generic.List<string>();
		
		/// <summary>
		/// All parsing runs in the constructor, so the converter is filled once it returns;
		/// binaryReader and fStream share one stream position.
		/// </summary>
		public DwgFileReader(CADConverter conv, System.IO.MemoryStream fStream, DWGVersion ver)
			: base(conv)
        {
			dse				= conv;
			this.fStream	= fStream;
			Version			= ver;
			binaryReader	= new System.IO.BinaryReader(fStream);
			try {
				ReadHeader();
				ReadSections();
            }
            catch (Exception)
            {
                throw;
            }
        }
        
		/// <summary>
		/// Header values are read in a fixed sequence from byte 20; each table descriptor is a
		/// 16-bit record size, a count from the low 16 bits of ReadStreamRL's value, and a start
		/// offset.
		/// </summary>
		private void ReadHeader() {
			header = new HeaderSections();
			fStream.Position = 20L;
			header.Entities		= ReadStreamRL(fStream);
			header.EntEnd		= ReadStreamRL(fStream);
			header.Blocks		= ReadStreamRL(fStream);
			header.Unused1		= ReadStreamRL(fStream);
			header.BlockEnd		= ReadStreamRL(fStream);
			header.Unused2		= ReadStreamRL(fStream);
			header.BlockRecordTable.Size	= ReadUShort(fStream);
			header.BlockRecordTable.Nr		= ReadStreamRL(fStream) & 0xFFFF;
			header.BlockRecordTable.Start	= ReadStreamRL(fStream);
			header.LayerTable.Size	= ReadUShort(fStream);
			header.LayerTable.Nr		= ReadStreamRL(fStream) & 0xFFFF;
			header.LayerTable.Start	= ReadStreamRL(fStream);
			header.StyleTable.Size	= ReadUShort(fStream);
			header.StyleTable.Nr		= ReadStreamRL(fStream) & 0xFFFF;
			header.StyleTable.Start	= ReadStreamRL(fStream);
			header.LineTypeTable.Size	= ReadUShort(fStream);
			header.LineTypeTable.Nr		= ReadStreamRL(fStream) & 0xFFFF;
			header.LineTypeTable.Start	= ReadStreamRL(fStream);

			// Versions above 0 keep the viewport descriptor at offset 0x500; otherwise it stays
			// zeroed and no viewports are read.
			if ((int)Version > 0) {
				fStream.Position = 0x500L;
				header.ViewPortTable.Size	= ReadUShort(fStream);
				header.ViewPortTable.Nr		= ReadStreamRL(fStream) & 0xFFFF;
				header.ViewPortTable.Start	= ReadStreamRL(fStream);
			}
			// A zero block end is taken as running to the end of the stream.
			if (header.BlockEnd == 0) {
				header.BlockEnd = (int)fStream.Length;
			}
        }

        /// <summary>
        /// Little-endian: the first byte is the low byte, e.g. bytes 0x34 then 0x12 give 0x1234.
        /// </summary>
        public ushort ReadUShort(System.IO.MemoryStream ms) {
            return (ushort)(ms.ReadByte() + 256 * ms.ReadByte());
        }

        public double ReadDouble() {
            return binaryReader.ReadDouble();
        }

        /// <summary>
        /// Converts stored radians to degrees, e.g. 1.5708 gives about 90.
        /// </summary>
        public double ReadAngle() {
            return ReadDouble() * 180.0 / Math.PI;
        }

        /// <summary>
        /// Order matters: block names must exist before block records are read, line types before
        /// layers, which look them up by index, and layers and styles before entities, which index
        /// both sections.
        /// </summary>
        private void ReadSections() {
            progressPosition = 0;
            totalSize = header.LayerTable.Size * header.LayerTable.Nr + header.LineTypeTable.Size * header.LineTypeTable.Nr + header.EntEnd - header.Entities + header.BlockEnd - header.Blocks + header.ViewPortTable.Size * header.ViewPortTable.Nr;
            ReadBlockNames();
            if ((int)Version > 0) {
                ReadViewPorts();
            }
            ReadStyles(header.StyleTable, dse.GetSection(FaceModule.ConvSection.Styles));
            ReadLineTypes(header.LineTypeTable, dse.GetSection(FaceModule.ConvSection.LTypes));
            ReadLayers(header.LayerTable, dse.GetSection(FaceModule.ConvSection.Layers));
            ReadEntities(header.Blocks, header.BlockEnd);
            // Clearing the pending block sends second-pass entities to the Entities section
            // instead of the last block.
            PendingBlock = null;
            ReadEntities(header.Entities, header.EntEnd);
            dse.Loads(Converter.GetSection(FaceModule.ConvSection.Entities));
        }

		/// <summary>
		/// Each block record is a flag byte, a fixed-width name and an offset; the name and offset
		/// lists stay index-aligned with the table.
		/// </summary>
		private void ReadBlockNames() {
			int index;
			string text;
			CADImport.DWG.BlockRecord blockRecord;
			index = 0;
			blockRecord = default(CADImport.DWG.BlockRecord);

			blockOffsets.Clear();
			blockNames.Clear();
			int offset = header.BlockRecordTable.Start;
			while (index < header.BlockRecordTable.Nr) {
				fStream.Position = offset;
				blockRecord.Flag = (byte)fStream.ReadByte();
				text = ReadTableName();
				int num = ReadStreamRL(fStream);
				// Flag bit 1 makes the name unique by appending the record index, e.g. name A at
				// index 3 becomes A3.
				if ((blockRecord.Flag & 1) != 0) {
					text += index.ToString();
				}

				// Masking with 0x3FFFFFFF clears the top two bits, leaving the offset
				// NextBlockName compares with.
				blockOffsets.Add(num & 1073741823);
				blockNames.Add(text);
				offset += header.BlockRecordTable.Size;
                index++;
			}
		}

		/// <summary>
		/// Names take 32 bytes, or 34 for versions above 2.
		/// </summary>
		internal string ReadTableName() {
			return ReadFixedString(32 + Convert.ToInt32((int)Version > 2) * 2);
		}

		/// <summary>
		/// Reads up to lng bytes, stopping at the first zero; bytes 192 to 255 become chars 1040 to
		/// 1103, e.g. 200 becomes 1048, and other bytes keep their value.
		/// </summary>
		internal string ReadFixedString(int lng) {
			long position = fStream.Position;
			StringBuilder stringBuilder = new StringBuilder();
			System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
			for (int i = 0; i < lng; i++) {
				byte b = (byte)fStream.ReadByte();
				if (b == 0) {
					break;
				}
				arrayList.Add(b);
			}
			stringBuilder.Length = arrayList.Count;
			for (int j = 0; j < stringBuilder.Length; j++) {
				if ((byte)arrayList[j] >= 192 && (byte)arrayList[j] <= 255) {
					stringBuilder[j] = (char)((byte)arrayList[j] + 848);
				}
				else {
					stringBuilder[j] = (char)(byte)arrayList[j];
				}
			}
			// The position always advances by the full field width, whatever the string length, so
			// the next field is read from its fixed place.
			fStream.Position = position + lng;
			return stringBuilder.ToString();
		}

		private void ReadViewPorts() {
			int num;
			CADImport.DWG.VPortRecord vPortRecord;
			// The buffer is at least as large as VPortRecord, so marshaling never reads past its
			// end even when table records are shorter.
			byte[] array = new byte[Math.Max((int)header.ViewPortTable.Size, System.Runtime.InteropServices.Marshal.SizeOf(typeof(CADImport.DWG.VPortRecord)))];
			num = header.ViewPortTable.Start;
			for (int i = 0; i < header.ViewPortTable.Nr; i++) {
				fStream.Position = num;
				fStream.ReadByte();
				string name = ReadTableName();
				// The Size bytes after the flag and name are copied, then the pinned buffer is
				// converted to a VPortRecord and unpinned.
				fStream.Read(array, 0, (int)header.ViewPortTable.Size);
				System.Runtime.InteropServices.GCHandle pin = System.Runtime.InteropServices.GCHandle.Alloc(array, System.Runtime.InteropServices.GCHandleType.Pinned);
				vPortRecord = (CADImport.DWG.VPortRecord)System.Runtime.InteropServices.Marshal.PtrToStructure(pin.AddrOfPinnedObject(), typeof(CADImport.DWG.VPortRecord));
				pin.Free();
				CADVPort cADVPort = new CADVPort();
				cADVPort.Name = name;
				cADVPort.CircleZoomPercent = vPortRecord.CircleZoomPercent;
				cADVPort.ViewAspectRatio = vPortRecord.ViewAspectRatio;
				cADVPort.ViewCenterPoint = (DPoint)vPortRecord.ViewCenter;
				cADVPort.ViewDirection = vPortRecord.ViewDirrection;
				cADVPort.ViewHeight = vPortRecord.ViewHeight;
				cADVPort.ViewTwistAngle = (float)(180.0 * vPortRecord.ViewTwistAngle / System.Math.PI);
				// The viewport named *ACTIVE also becomes the converter's active viewport and
				// supplies its view direction and twist angle.
				if (name == "*ACTIVE") {
					dse.ActiveVPort = cADVPort;
					dse.VPort = cADVPort.ViewDirection;
					dse.Angle = cADVPort.ViewTwistAngle;
				}
				dse.GetSection(FaceModule.ConvSection.VPorts).AddEntity(cADVPort);
				num += header.ViewPortTable.Size;
			}
		}

		/// <summary>
		/// Reads each style record into a CADStyle for the Styles group; dtr() returning true ends
		/// the loop early, as in the other table readers.
		/// </summary>
		private void ReadStyles(CADImport.DWG.DWG12Table dataTable, CADGroup cADGroup) {
			for (int i = 0; i < dataTable.Nr; i++) {
				// Each record is read from its own slot, Start + i * Size, so bytes left unread do
				// not shift the next record.
				fStream.Position = dataTable.Start + i * dataTable.Size;
				progressPosition += (int)(fStream.Position - dataTable.Start);
				if (dtr()) {
					break;
				}
				CADStyle cADStyle = new CADStyle();
				cADStyle.Flags = (byte)fStream.ReadByte();
				cADStyle.arv = ReadTableName();
				cADStyle.ark = (float)ReadDouble();
				cADStyle.art = (float)ReadDouble();
				cADStyle.aro = (float)ReadAngle();
				cADStyle.ars = (byte)fStream.ReadByte();
				cADStyle.arn = (float)ReadDouble();
				cADStyle.arp = ReadFixedString(128);
				cADStyle.arl = cADStyle.arp;
				// Only styles the group accepts are passed to Loads.
				if (!cADGroup.AddEntity(cADStyle)) {
					cADStyle = null;
				}
				else {
					dse.Loads(cADStyle);
				}
			}
		}

		private void ReadLineTypes(CADImport.DWG.DWG12Table dataTable, CADGroup cADGroup) {
			for (int i = 0; i < dataTable.Nr; i++) {
				CADLineType cADLineType = new CADLineType();
				fStream.Position = dataTable.Start + i * dataTable.Size;
				progressPosition += (int)(fStream.Position - dataTable.Start);
				if (dtr()) {
					break;
				}
				LTypeRecord record = new LTypeRecord();
				record.Flag = (byte)fStream.ReadByte();
				record.Name = ReadTableName();
				// 49 bytes between the name and the dash count are skipped.
				fStream.Position += 49L;
				record.Count = (byte)fStream.ReadByte();
				// Count is clamped to 12 because dashLengths has 13 slots and Count + 1 doubles
				// are read.
				if (record.Count > 12) {
					record.Count = 12;
				}
				for (int j = 0; j < record.Count + 1; j++) {
					record.dashLengths[j] = ReadDouble();
				}
				cADLineType.Name = record.Name;
                // Element j takes dashLengths[j] for j from 1 to Count; the first double read is
                // not used as an element.
                for (int j = 1; j <= record.Count; j++)
                {
					LTypeElementStruct lTypeElement = new LTypeElementStruct(1.0);
					lTypeElement.Dash = record.dashLengths[j];
					cADLineType.Lines.Add(lTypeElement);
                }
				dse.Loads(cADLineType);
				if (!cADGroup.AddEntity(cADLineType)) {
					cADLineType = null;
				}
			}
		}

		/// <summary>
		/// Reads each layer record into a CADLayer; ReadEntities later finds layers by their index
		/// in this group.
		/// </summary>
		private void ReadLayers(CADImport.DWG.DWG12Table dataTable, CADGroup cADGroup) {
			for (int i = 0; i < dataTable.Nr; i++) {
				CADLayer cADLayer = new CADLayer();
				fStream.Position = dataTable.Start + i * dataTable.Size;
				progressPosition += (int)(fStream.Position - dataTable.Start);
				if (dtr()) {
					break;
				}
				LayerRecord record = new LayerRecord();
				record.Flag = (byte)fStream.ReadByte();
				record.Name = ReadTableName();
				record.Color = (short)ReadUShort(fStream);
				record.Style = (short)ReadUShort(fStream);
				cADLayer.Flags = record.Flag;
				cADLayer.Name = record.Name;
				// Layers with an empty name keep only their flags, with no color or line type.
				if (cADLayer.Name != "") {
					// A negative color sets flag bit 1 instead of assigning a color.
					if (record.Color < 0) {
						cADLayer.Flags = (byte)(cADLayer.Flags | 1);
					}
					else {
						cADLayer.Color = CADConverter.IntToColor(record.Color);
					}
					// A style index outside the line-type section is ignored, leaving the layer's
					// line type unset.
					if (record.Style >= 0 && record.Style < dse.GetCounts(FaceModule.ConvSection.LTypes)) {
						cADLayer.arh = (CADLineType)dse.GetSection(FaceModule.ConvSection.LTypes).Entities[(int)record.Style];
					}
				}
				if (!cADGroup.AddEntity(cADLayer)) {
					cADLayer = null;
				}
				else {
					dse.Loads(cADLayer);
				}
			}
		}

		public bool OldVersion() {
			return (int)Version < 3;
		}

		/// <summary>
		/// Walks entity records from start up to end; each opens with the eight-byte header, and
		/// the next record is found by adding its Length, whatever the reader consumed.
		/// </summary>
		private void ReadEntities(int start, int end) {
			EntityReader reader;
			CADEntity eOwn;
			int num;
			byte b;
			CADImport.DWG.EntRecord entRecord;
			entRecord = default(CADImport.DWG.EntRecord);
			while (start < end) {
				if (dtr()) {
					break;
				}
				currentOffset = start;
				fStream.Position = start;
				entRecord.Kind = (byte)fStream.ReadByte();
				entRecord.Flag = (byte)fStream.ReadByte();
				entRecord.Length = ReadUShort(fStream);
				entRecord.Layer = ReadUShort(fStream);
				entRecord.Opts = ReadUShort(fStream);
				// Unknown kinds give a null reader, and their records are skipped by Length.
				reader = (EntityReader)NewObject(entRecord.Kind);
				if (reader != null && reader.Entity != null) {
					reader.Entity.Color = CADConst.clByLayer;
				}
				if (reader != null) {
					reader.Reader = this;
					reader.Flag = entRecord.Flag;
					reader.Opts = entRecord.Opts;
					if (reader.Entity != null) {
						// The layer field is an index into the Layers section.
						reader.Entity.Layer = (CADLayer)dse.GetSection(FaceModule.ConvSection.Layers).Entities[(int)entRecord.Layer];
						b = 0;
						// Flag bit 0x40 adds an extra byte whose bit 2 marks extended data and bit
						// 4 a paper-space value; the optional fields then follow in the order
						// tested below.
						if ((entRecord.Flag & 0x40) != 0) {
							b = (byte)fStream.ReadByte();
						}
						if ((b & 2) != 0) {
							reader.ReadXData();
						}
						if ((entRecord.Flag & 1) != 0) {
							reader.Entity.Color = CADConverter.IntToColor(fStream.ReadByte());
						}
						// Line type index: one byte for versions below 3, else two; an index past
						// the section is ignored.
						if ((entRecord.Flag & 2) != 0) {
							if (OldVersion()) {
								num = fStream.ReadByte();
							}
							else {
								num = ReadUShort(fStream);
							}
							if (num < dse.GetCounts(FaceModule.ConvSection.LTypes)) {
								reader.Entity.SetLType(dse.GetSection(FaceModule.ConvSection.LTypes).Entities[num]);
							}
						}
						// Elevation Z is read for kinds above 2, or any kind below version 1, and
						// never for kind 22.
						if ((entRecord.Flag & 4) != 0 && ((int)Version < 1 || entRecord.Kind > 2) && entRecord.Kind != 22) {
							reader.Z = ReadDouble();
						}
						// Flag bit 8 holds a double that is read only to skip it.
						if ((entRecord.Flag & 8) != 0) {
							ReadDouble();
						}
						// Flag bit 0x20 holds a count byte followed by that many bytes, all
						// skipped.
						if ((entRecord.Flag & 0x20) != 0) {
							num = fStream.ReadByte();
							for (int i = 0; i < num; i++) {
								fStream.ReadByte();
							}
						}
						if ((b & 4) != 0) {
							reader.Entity.PaperSpace = Convert.ToInt32(ReadUShort(fStream) != 0);
						}
						reader.ReadData();
					}
					// A null owner, or one that refuses the entity, drops it; a Delay reader's
					// entity is added to its owner but loaded later by the end-block or seqend
					// reader.
					eOwn = reader.GetOwner();
					if (eOwn != null && !eOwn.AddEntity(reader.Entity)) {
						eOwn = null;
					}
					if (eOwn == null) {
						reader.Entity = null;
					}
					else if (!reader.Delay) {
						dse.Loads(reader.Entity);
					}
					reader = null;
				}
				start += entRecord.Length;
				progressPosition += entRecord.Length;
			}
		}

		/// <summary>
		/// Maps a record kind to a reader type and an entity type through two tables indexed by
		/// kind 0 to 23, e.g. kind 8 yields an ArcReader holding a new CADArc, kinds 1 and 21 both
		/// give lines, and kind 13 an EndBlockReader with no entity; kind 0 and kinds above 23 give
		/// null. Each new entity is passed to OnCreate.
		/// </summary>
		public object NewObject(byte kind) {
			object result = null;
			Type[] array = new Type[]
			{
				null,
				typeof(LineReader),
				typeof(PointReader),
				typeof(CircleReader),
				null,
				null,
				null,
				typeof(TextReader),
				typeof(ArcReader),
				typeof(SolidReader),
				null,
				typeof(SolidReader),
				typeof(BlockReader),
				typeof(EndBlockReader),
				typeof(InsertReader),
				typeof(AttdefReader),
				typeof(AttribReader),
				typeof(SeqendReader),
				null,
				typeof(PolyLineReader),
				typeof(VertexReader),
				typeof(LineReader),
				typeof(Face3dReader),
				typeof(DimensionEntityReader)
			};
			Type[] array2 = new Type[]
			{
				null,
				typeof(CADLine),
				typeof(CADPoint),
				typeof(CADCircle),
				null,
				null,
				null,
				typeof(CADText),
				typeof(CADArc),
				typeof(CADTrace),
				null,
				typeof(CADSolid),
				typeof(CADBlock),
				null,
				typeof(CADInsert),
				typeof(CADAttdef),
				typeof(CADAttrib),
				typeof(CADSeqend),
				null,
				typeof(CADPolyLine),
				typeof(CADVertex),
				typeof(CADLine),
				typeof(CAD3dFace),
				typeof(CADDimension)
			};
			if (kind <= 23 && array[(int)kind] != null) {
				result = Activator.CreateInstance(array[(int)kind]);
				if (array2[(int)kind] != null) {
					((EntityReader)result).Entity = (CADEntity)Activator.CreateInstance(array2[(int)kind]);
				}
				if (((EntityReader)result).Entity != null) {
					dse.OnCreate(((EntityReader)result).Entity);
				}
			}
			return result;
		}

		/// <summary>
		/// The current record's offset relative to the block section is matched against the
		/// block-table offsets, e.g. Blocks 1000 and a record at 1200 look up 200; with no match
		/// IndexOf gives -1 and the indexer throws.
		/// </summary>
		public string NextBlockName() {
			int value = currentOffset - header.Blocks;
			return blockNames[blockOffsets.IndexOf(value)];
		}

		/// <summary>
		/// Reads a 16-bit index into the block name list; an index past the list leaves the
		/// insert's block unset, while aqp is assigned either way.
		/// </summary>
		public void FindBlock(CADInsert ins) {
			string text;
			ushort num = ReadUShort(fStream);
			if (num < blockNames.Count) {
				text = blockNames[(int)num];
			}
			else {
				text = "";
			}
			if (text != "") {
				ins.Block = ins.aqz(Converter, text);
			}
			ins.aqp = Converter;
		}
	}
}
