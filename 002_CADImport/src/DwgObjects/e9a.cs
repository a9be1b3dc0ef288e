/*
 * Parses block header and block record objects. BlockObject reads a block's name, flags, base
 * point and xref path into the Blocks section and remembers the handle of its block record. When
 * references are resolved it reconciles names with that record and swaps extended data and handles
 * with it. BlockRecordObject reads only a name into the BlockRecords section.
 */
using CADImport;
using System;
using FaceModule = CADImport.FaceModule;

namespace DwgObjects
{
	[Serializable]
	internal class BlockObject : DwgObject
	{
		internal override CADEntity CreateEntity(DwgReader r_r)
		{
			return r_r.Converter.GetSection(FaceModule.ConvSection.Blocks);
		}

		private ulong _BlockControlHadle;

		internal override void ReadData(DwgReader r_r)
		{
		  CADBlock block = (CADBlock)Entity;
		  int flags = 0;
		  byte ind = 0;

		  block.Name = r_r.ReadObjectName(this, ref flags, Version);

		  // Four flag bits are ORed over the flags returned by the name read, e.g. bits 1, 0, 1, 0
		  // give 5. A result with 4 or 8 set, such as 5, skips the subentity count.
		  flags |= (r_r.ReadBit(ref r_r.pointer));
		  flags |= (r_r.ReadBit(ref r_r.pointer) << 1);
		  flags |= (r_r.ReadBit(ref r_r.pointer) << 2);
		  flags |= (r_r.ReadBit(ref r_r.pointer) << 3);

		  block.Flags = (byte)flags;

		  if(Version >= DWGVersion.R2000) r_r.ReadBit(ref r_r.pointer);

		  if((flags & 12) == 0 && Version >= DWGVersion.R2004) SubEnts = r_r.ReadBL(ref r_r.pointer);

		  block.PointP1 = r_r.Read3D(ref r_r.pointer);
		  block.XrefPath = r_r.ReadText(this, ref r_r.pointer);

		  if(Version >= DWGVersion.R2000)
		  {
			// Bytes are skipped up to and including a zero byte; after one text, a 32-bit count of
			// bytes is skipped as count × 8 bits.
			do { } while(r_r.ReadRC(ref r_r.pointer) != 0);
			r_r.ReadText(this, ref r_r.pointer);
			flags = r_r.ReadBL(ref r_r.pointer);
			r_r.pointer = r_r.pointer + flags * 8;
		  }

		  // Handles are skipped until one with code 5; the handle after it is the block record.
		  do 
		  {
			r_r.ReadHandle(ref r_r.pointer, ref ind, this.Handle, this);
		  }
		  while(ind != 5);
		  _BlockControlHadle = r_r.ReadHandle(ref r_r.pointer, ref ind, Handle, this);
		  r_r.ReadLimits(r_r.pointer, this);
		}

		internal override void ResolveReferences(DwgReader r_r)
		{
		  CADBlockRecord parent_blk_rec = r_r.ObjByHandle<CADBlockRecord>(_BlockControlHadle);
		  if(parent_blk_rec == null) return;
		  bool empty_block = parent_blk_rec.Name == "";
		  CADBlock block = Entity as CADBlock;
		  // Nothing is changed when the record is missing or its name is empty. An anonymous
		  // record with the same name makes the block name unique by appending its block index. A
		  // name starting with "*" copies the record name to the block; otherwise the block name
		  // goes to the record.
		  if(!empty_block)
		  {
			if(parent_blk_rec.TreatedAsAnonymous)
			{
			  if(parent_blk_rec.RecordName == block.Name) block.Name += block.BlockIndex.ToString();
			  parent_blk_rec.RecordName = block.Name;
			}
			else if(parent_blk_rec.Name.StartsWith("*"))
			  block.Name = parent_blk_rec.RecordName;
			else 
			{
			  parent_blk_rec.RecordName = block.Name;
			}

			// Xdata is exchanged with the block record
			XtomesList _v = Entity.ExtendedData;
			Entity.ExtendedData = parent_blk_rec.ExtendedData;
			parent_blk_rec.ExtendedData = _v;

			ulong _h = Entity.Handle;
			Entity.Handle = parent_blk_rec.Handle;
			parent_blk_rec.Handle = _h;

			block.ObjSetFlag = -1;
		  }
		}

	}

	[Serializable]
	internal class BlockRecordObject : EntityObject
	{
		internal override CADEntity CreateEntity(DwgReader r_r)
		{
			return r_r.Converter.GetSection(FaceModule.ConvSection.BlockRecords);
		}

		internal override void ReadEntityFields(DwgReader r_r)
		{
			((CADBlockRecord)Entity).Name = r_r.ReadText(this, ref r_r.pointer);
		}		
	}
}
