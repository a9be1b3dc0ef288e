/*
 * Defines the base types that parse DWG object records from the reader's bit stream. Each object
 * builds or fetches its CADEntity in CreateEntity, consumes its record from r_r.pointer in
 * ReadData, and turns stored handles into objects in ResolveReferences. EntityObject.ReadData
 * reads the common entity header, hands the type-specific part to the ReadEntityFields hook, then
 * reads the handle section; the layer, linetype, color and next handles it keeps are applied in
 * ResolveReferences. Shared helpers decode extended data, owner handles, line weights and embedded
 * records.
 */
using System.Collections.Generic;
using System;
using System.Text;
using App.Registration;
using CADImport;

namespace DwgObjects
{
	[Serializable]
	internal class DwgObject
	{
		private CADEntity _Entity;
		internal ulong objectHandle;
		private int _SubEnts;
		private ulong _SrcStart;
		private ulong _SrcEnd;
		public CADCollection<ulong> children;
		private DWGVersion _Version;
		private long _ObjectBeginning;
		private long _BitSize;
		internal long limitMinX;
		internal long limitMinY;
		internal long limitMaxX;
		internal long limitMaxY;
		protected int handleCount;
		/// <summary>
		/// Filled by ReadOwnerHandles with the handles that precede the owner handle.
		/// </summary>
		internal List<ulong> ownedHandles = new List<ulong>();
		protected bool hasOwnerHandle;
		protected ulong ownerHandle;

		public DWGVersion Version 
		{ 
			get {return _Version;} 
			set {_Version = value;}
		}

		/// <summary>
		/// Drawing entity
		/// </summary>
		public CADEntity Entity
		{
			get { return _Entity; }
			set { _Entity = value; }
		}

		public ulong Handle
		{
			get { return objectHandle; }
			set { objectHandle = value; }
		}

		public int SubEnts
		{
			get { return _SubEnts; }
			set { _SubEnts = value; }
		}

		public ulong SrcStart
		{
			get { return _SrcStart; }
			set { _SrcStart = value; }
		}

		public ulong SrcEnd
		{
			get { return _SrcEnd; }
			set { _SrcEnd = value; }
		}

		/// <summary>
		/// File position to begining 
		/// </summary>
		public long ObjectBeginning
		{
			get { return _ObjectBeginning; }
			set { _ObjectBeginning = value; }
		}

		/// <summary>
		/// Object bit size
		/// </summary>
		public long BitSize
		{
			get { return _BitSize; }
			set { _BitSize = value; }
		}

		internal virtual CADEntity CreateEntity(DwgReader r_r)
		{
			return new CADEntity();
		}

		internal virtual void ReadData(DwgReader r_r) { }

		/// <summary>
		/// Before R2000 a 32-bit value is skipped; from R2004 a 0 bit means an owner handle follows
		/// the owned handles; R2013 adds one skipped bit.
		/// </summary>
		public virtual void ReadObjHeader(DwgReader r_r)
		{
		  if (Version < DWGVersion.R2000) r_r.ReadRL(ref r_r.pointer);
		  handleCount = r_r.ReadBL(ref r_r.pointer);
		  if (Version >= DWGVersion.R2004) hasOwnerHandle = r_r.ReadBit(ref r_r.pointer) != 1;
		  if (Version >= DWGVersion.R2013) r_r.pointer++; //skip byte
		}

		/// <summary>
		/// Starts a new extended-data group named after the pen table item at AHandle; returns
		/// false and adds nothing when the handle resolves to no such item.
		/// </summary>
		public virtual bool CanApplyED(DwgReader r_r, ulong AHandle)
		{
		  CADPenTableItem pen_item = r_r.ObjByHandle<CADPenTableItem>(AHandle);
		  if (pen_item == null) return false;
		  Entity.ExtendedData.AddTome(new Xtome(pen_item.Name, false));
		  return true;
		}

		/// <summary>
		/// Reads records until the pointer reaches end_pointer. Each record starts with a one-byte
		/// code, and its value is stored under code + 1000, e.g. 40 becomes 1040.
		/// </summary>
		internal virtual void ReadXData(DwgReader r_r, long end_pointer) 
		{
		  object value = "";
		  int code;
		  int cnt = 0;
		  while (r_r.pointer < end_pointer) 
		  {
			code = r_r.ReadRC(ref r_r.pointer);
			switch (code) 
			{
			  case 0:
			  {
				value = string.Empty;
				int length = r_r.ReadRS(ref r_r.pointer);
				// From R2007 the length counts 16-bit characters and no code page byte is stored;
				// before R2007 a code page byte follows the length and the bytes are decoded with
				// it.
				if (Version >= DWGVersion.R2007)
				{
				  if (length != 0)
				  {
					// The builder is prefilled to the full length so each position can be set
					// through the indexer.
					StringBuilder sb = new StringBuilder(new string('c', length));
					for (int i = 0; i < length; i++)
					  sb[i] = (char)r_r.ReadRS(ref r_r.pointer);
					value = sb.ToString();
				  }
				}
				else
				{
				  byte codePage = r_r.ReadRC(ref r_r.pointer);
				  if (length != 0)
				  {
					byte[] bytes = new byte[length];
					for (int i = 0; i < length; i++)
					  bytes[i] = r_r.ReadRC(ref r_r.pointer);
					Encoding encoding;
					// A code page index beyond the reader's CodePages table falls back to ASCII.
					if (codePage <= r_r.CodePages.GetUpperBound(0))
					  encoding = Encoding.GetEncoding(r_r.CodePages[codePage]);
					else
					  encoding = Encoding.ASCII;
					value = encoding.GetString(bytes);
				  }
				}
				break;
			  }
			  case 2:
			  {
				byte[] brace = r_r.ReadBytes(ref r_r.pointer, 1);
				// 0 becomes 123 ('{') and 1 becomes 1 + 124 = 125 ('}'); other bytes are kept as
				// they are.
				if (brace[0] == 0 || brace[0] == 1)
				  brace[0] += (byte)(123 + brace[0]);
				value = (char)brace[0];
				break;
			  }
			  case 3:
			  case 5:
				value = ReadRawHandle(r_r);
				break;
			  case 4:
				// A one-byte count comes first, then that many bytes of binary data.
				value = r_r.ReadBytes(ref r_r.pointer, r_r.ReadRC(ref r_r.pointer));
				break;
			  case 10:
			  case 11:
			  case 12:
			  case 13:
				value = r_r.Read3RD(ref r_r.pointer);
				break;
			  case 40:
			  case 41:
			  case 42:
				value = r_r.ReadRD(ref r_r.pointer);
				break;
			  case 70:
				value = r_r.ReadRS(ref r_r.pointer);
				break;
			  case 71:
				value = r_r.ReadRL(ref r_r.pointer);
				break;
			}
			AddRecord(code + 1000, value, ref cnt);
		  }
		}

		/// <summary>
		/// Points with codes 1010 to 1013 are split into three items per axis, e.g. 1010 becomes
		/// 1010 for X, 1020 for Y and 1030 for Z. All items are appended to Entity.lastTome.
		/// </summary>
		protected virtual void AddRecord(int code, object data, ref int cVal)
		{
		  if (code >= 1010 && code <= 1013) 
		  {
			DPoint pnt = (DPoint)data;
			for (int i = 0; i < 3; i++) 
					Entity.lastTome.Items.Add(new Xdata(code + 10 * i, pnt[i]));
		  }
		  else Entity.lastTome.Items.Add(new Xdata(code, data));
		}

		private ulong ReadRawHandle(DwgReader r_r)
		{
		  ulong ret_value = 0;
		  // Eight bytes with the first byte most significant, e.g. seven zero bytes followed by
		  // 0x2A give 0x2A.
		  for (int i = 0; i < 8; i++) ret_value = (ret_value << 8) + r_r.ReadRC(ref r_r.pointer);
		  return ret_value;
		}

		internal virtual void ResolveReferences(DwgReader r_r)
		{
		}

		/// <summary>
		/// From R2004 exactly handleCount owned handles are read, then the owner handle if the
		/// header flagged one.
		/// </summary>
		internal void ReadOwnerHandles(DwgReader r_r)
		{
		  byte code = 0;
		  if (Version >= DWGVersion.R2004)
		  {
			for (int i = 0; i < handleCount; i++)
			  ownedHandles.Add(r_r.ReadHandle(ref r_r.pointer, ref code, Handle, this));
			if (hasOwnerHandle)
			  ownerHandle = r_r.ReadHandle(ref r_r.pointer, ref code, Handle, this);
		  }
		  else
		  {
			// Before R2004 handles are read until one with code 3 appears: code 4 handles are
			// owned, the code 3 handle becomes the owner, and others are dropped.
			do
			{
			  ulong value = r_r.ReadHandle(ref r_r.pointer, ref code, objectHandle, this);
			  if (code == 4)
				ownedHandles.Add(value);
			  else if (code == 3)
				ownerHandle = value;
			}
			while (code != 3);
		  }
		}

		internal double GetLineWeight(int index)
		{
		  // Indices 0 to 31 select a table value and larger indices give -1. Positive values are
		  // scaled by 0.01, e.g. index 7 gives 25, then 0.25; 0 and the negative values are
		  // returned unscaled.
		  int[] weights = new int[] { 0, 5, 9, 13, 15, 18, 20, 25, 30, 35, 40, 50, 53, 60, 70, 80, 90, 100, 106, 120, 140, 158, 200, 211, -1, -1, -1, -1, -1, -1, -2, -3 };
		  double weight = index > 31 ? -1d : weights[index];
		  if (weight > 0d) weight *= 0.01;
		  return weight;
		}

		/// <summary>
		/// Same mapping as GetLineWeight, stored on Entity.LineWeight.
		/// </summary>
		internal void SetLineWeight(int index, DwgReader r_r)
		{
		  int[] weights = new int[] { 0, 5, 9, 13, 15, 18, 20, 25, 30, 35, 40, 50, 53, 60, 70, 80, 90, 100, 106, 120, 140, 158, 200, 211, -1, -1, -1, -1, -1, -1, -2, -3 };
		  Entity.LineWeight = index > 31 ? -1d : weights[index];
		  if (Entity.LineWeight > 0d)
			Entity.LineWeight = 0.01 * Entity.LineWeight;
		}

		/// <summary>
		/// When the flag is not 1 and no records were collected, records becomes null and nothing
		/// more is read. Otherwise the flag and the following fields are appended under fixed group
		/// codes in stream order, so records must not be null.
		/// </summary>
		protected virtual void ReadEmbeddedData(DwgReader r_r, ref DxfRecordList records)
		{
		  short flag = r_r.ReadBS(ref r_r.pointer);
		  if (flag != 1 && records.Count == 0)
		  {
			records = null;
			return;
		  }
		  records.Add(new KeyValuePair<int, object>(70, flag));
		  foreach (int code in new int[] { 10, 20, 30, 11, 21, 31, 40, 41, 42, 43 })
			records.Add(new KeyValuePair<int, object>(code, r_r.ReadBD(ref r_r.pointer)));
		  records.Add(new KeyValuePair<int, object>(71, r_r.ReadBS(ref r_r.pointer)));
		  records.Add(new KeyValuePair<int, object>(72, r_r.ReadBS(ref r_r.pointer)));
		  records.Add(new KeyValuePair<int, object>(44, r_r.ReadBD(ref r_r.pointer)));
		  records.Add(new KeyValuePair<int, object>(45, r_r.ReadBD(ref r_r.pointer)));
		  records.Add(new KeyValuePair<int, object>(73, r_r.ReadBit(ref r_r.pointer)));
		  records.Add(new KeyValuePair<int, object>(74, r_r.ReadBit(ref r_r.pointer)));
		  records.Add(new KeyValuePair<int, object>(46, r_r.ReadBD(ref r_r.pointer)));
		}
	}

	[Serializable]
	internal class EntityObject : DwgObject
	{
		private byte mode;
		private ulong ownerBlockHandle;
		internal ulong layerHandle;
		internal ulong lineTypeHandle;
		private ulong nextHandle;
		private ulong colorHandle;
		private double lineTypeScale;
		private ulong lineTypeFlags;
		protected DxfRecordList embeddedRecords;
		/// <summary>
		/// Defaults to ByLayer; ReadData overwrites it with the stream color unless it is already
		/// an RGB color.
		/// </summary>
		protected CADColor entityColor = CADColor.ByLayer();
		/// <summary>
		/// A subclass sets this to false in ReadEntityFields so that ReadData stops before the
		/// handle section.
		/// </summary>
		internal bool readComplete = true;

		internal byte Mode
		{
			get { return mode; }
		}

		/// <summary>
		/// A nonzero owner block handle selects that object. Otherwise mode 1 selects Layouts[1]
		/// and any other mode Layouts[0], and the layout's block becomes the owner. nextHandle is
		/// also copied to the reader.
		/// </summary>
		internal override CADEntity CreateEntity(DwgReader r_r)
		{
		  CADEntity entity = new CADEntity();
		  if (ownerBlockHandle != 0)
			entity = r_r.ObjByHandle<CADEntity>(ownerBlockHandle);
		  else
		  {
			CADLayout layout = r_r.Converter.Layouts[Convert.ToInt32(mode == 1)];
			if (layout.LayoutBlock == null)
			  layout.PaperSpaceBlock.ObjSetFlag = -1;
			entity = layout.LayoutBlock;
		  }
		  r_r.next = nextHandle;
		  return entity;
		}

		public virtual void ReadEntProxyData(DwgReader r_r)
		{
		  if (r_r.ReadBit(ref r_r.pointer) != 0) DoReadEntProxyData(r_r);
		}

		/// <summary>
		/// The stored size is in bytes and is shifted left by 3 to skip bits, e.g. 10 bytes move
		/// the pointer 80 bits; versions after R2007 store the size as 64 bits.
		/// </summary>
		public virtual void DoReadEntProxyData(DwgReader r_r)
		{
		  long Offset;
		  if (r_r.Version > DWGVersion.R2007) 
			Offset = (long)r_r.ReadUint64(ref r_r.pointer) << 3;
		  else Offset = r_r.ReadRL(ref r_r.pointer) << 3;
		  r_r.pointer += Offset;
		}

		/// <summary>
		/// The common header, the type-specific fields and the handle section are read in this
		/// fixed order, and each read advances r_r.pointer. The version checks must follow the
		/// stream layout exactly, because one missed field shifts every later read.
		/// </summary>
		internal override void ReadData(DwgReader r_r)
		{
		  bool hasLinks;
		  bool hasPlotStyle = false;
		  bool hasMaterial = false;
		  byte code = 0;
		  bool skipLineTypeHandle = false;

		  ReadEntProxyData(r_r);
		  if (Version < DWGVersion.R2000)
			BitSize = r_r.ReadRL(ref r_r.pointer);
		  mode = r_r.ReadBB(ref r_r.pointer);
		  handleCount = r_r.ReadBL(ref r_r.pointer);
		  if (Version < DWGVersion.R2000)
			skipLineTypeHandle = r_r.ReadBit(ref r_r.pointer) != 0;
		  // A 0 bit means previous and next entity handles are stored.
		  hasLinks = r_r.ReadBit(ref r_r.pointer) == 0;
		  if (r_r.Version >= DWGVersion.R2013)
			r_r.pointer++;

		  // Bit 0x4000 of this index later tells R2004+ readers that a color handle follows.
		  short colorIndex = r_r.ReadBS(ref r_r.pointer);
		  CADColor color = r_r.ReadENCSection(colorIndex, ref r_r.pointer);
		  if (entityColor.Active != CADActiveColor.acRGBColor)
			entityColor = color;

		  lineTypeScale = r_r.ReadBD(ref r_r.pointer);
		  if (Entity is CADPlotEntity)
			((CADPlotEntity)Entity).LineTypeScale = (float)lineTypeScale;

		  hasPlotStyle = false;
		  if (Version >= DWGVersion.R2000)
		  {
			lineTypeFlags = r_r.ReadBB(ref r_r.pointer);
			// Only flag value 3 stores an explicit linetype handle. Flag 2 clears the linetype
			// here, and ResolveReferences maps 1 to ByBlock and 2 to Continuous.
			skipLineTypeHandle = lineTypeFlags != 3;
			if (Version >= DWGVersion.R2007)
			{
			  hasMaterial = r_r.ReadBB(ref r_r.pointer) == 3;
			  r_r.ReadRC(ref r_r.pointer);
			}
			hasPlotStyle = r_r.ReadBB(ref r_r.pointer) == 3;
			if (lineTypeFlags == 2)
			  Entity.SetLType(null);
		  }

		  // Three optional handles, each preceded by a presence bit, are read and discarded.
		  if (Version > DWGVersion.R2007)
		  {
			for (int i = 0; i < 3; i++)
			{
			  if (Convert.ToBoolean(r_r.ReadBit(ref r_r.pointer)))
				r_r.ReadHandle(ref r_r.pointer, ref code, objectHandle, this);
			}
		  }

		  // A stored value of 1 makes the entity invisible.
		  Entity.Visibility = r_r.ReadBS(ref r_r.pointer) != 1;
		  if (Version >= DWGVersion.R2000)
			SetLineWeight(r_r.ReadRC(ref r_r.pointer), r_r);

		  ReadEntityFields(r_r);
		  if (!readComplete) return;

		  if (mode == 0)
			ownerBlockHandle = r_r.ReadHandle(ref r_r.pointer, ref code, Handle, this);
		  ReadOwnerHandles(r_r);
		  if (Version < DWGVersion.R2000)
			ReadLayerAndLineType(r_r, skipLineTypeHandle);

		  // Without links the next entity is taken to be Handle + 1.
		  if (!hasLinks)
			nextHandle = Handle + 1;
		  else
		  {
			if (Version < DWGVersion.R2004)
			  r_r.ReadHandle(ref r_r.pointer, ref code, Handle, this);
			nextHandle = r_r.ReadHandle(ref r_r.pointer, ref code, Handle, this);
			// From R2004 without a flagged owner handle, the next handle is used as the owner.
			if (Version < DWGVersion.R2004 || hasOwnerHandle)
			  Entity.OwnerHandle = ownerHandle;
			else
			  Entity.OwnerHandle = nextHandle;
		  }

		  if (Version >= DWGVersion.R2004 && (colorIndex & 0x4000) != 0)
			colorHandle = r_r.ReadHandle(ref r_r.pointer, ref code, Handle, this);
		  // From R2000 layer and linetype come after the color handle; before R2000 they follow
		  // the owner handles.
		  if (Version >= DWGVersion.R2000)
			ReadLayerAndLineType(r_r, skipLineTypeHandle);
		  if (hasPlotStyle)
			r_r.ReadHandle(ref r_r.pointer, ref code, Handle, this);
		  if (hasMaterial)
			r_r.ReadHandle(ref r_r.pointer, ref code, Handle, this);
		}

		internal virtual void ReadEntityFields(DwgReader r_r)
		{
		}

		private void SetLayer(CADLayer layer)
		{
		  Entity.Layer = layer;
		  if (Entity is CADPolyLine)
			((CADPolyLine)Entity).Layer = layer;
		}

		/// <summary>
		/// An explicit linetype handle takes priority over lineTypeFlags. A color handle that
		/// resolves to a color table item overrides the stored color, and a non-empty stored color
		/// is used otherwise.
		/// </summary>
		internal override void ResolveReferences(DwgReader r_r)
		{
		  if (lineTypeHandle != 0)
			Entity.SetLType(r_r.ObjByHandle<CADLineType>(lineTypeHandle));
		  else
		  {
			switch (lineTypeFlags)
			{
			  case 1:
				Entity.SetLType(r_r.Converter.LTypeByName(CADConst.ByBlockName));
				break;
			  case 2:
				Entity.SetLType(r_r.Converter.LTypeByName(CADConst.ContinuousName));
				break;
			  default:
				Entity.SetLType(null);
				break;
			}
		  }

		  if (layerHandle != 0)
		  {
			CADLayer layer = r_r.ObjByHandle<CADLayer>(layerHandle);
			if (layer != null)
			  SetLayer(layer);
		  }

		  if (colorHandle != 0)
		  {
			ColorTableItem item = r_r.ObjByHandle<ColorTableItem>(colorHandle);
			if (item != null)
			  Entity.Color = item.Color;
		  }
		  else if (!entityColor.IsEmpty())
			Entity.Color = entityColor.ToArgb();

		  Entity.EmbeddedRecords = embeddedRecords;
		}

		/// <summary>
		/// The layer handle is kept only when its reference code is 5, and the linetype handle is
		/// read only when the header said one is stored.
		/// </summary>
		private void ReadLayerAndLineType(DwgReader r_r, bool skipLineTypeHandle)
		{
		  byte code = 0;
		  layerHandle = r_r.ReadHandle(ref r_r.pointer, ref code, Handle, this);
		  if (code != 5)
			layerHandle = 0;
		  if (!skipLineTypeHandle)
			lineTypeHandle = r_r.ReadHandle(ref r_r.pointer, ref code, Handle, this);
		}
	}
}
