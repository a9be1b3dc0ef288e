/*
 * Opens a block definition: its data gives the base offset and name, and GetOwner makes it the
 * pending block that following entities join until an end-block record loads it.
 */
using CADImport;
using System;
using FaceModule = CADImport.FaceModule;
namespace DwgObjects
{
    class BlockReader : EntityReader
    {
		/// <summary>
		/// Delay keeps ReadEntities from loading the block now; the block itself is added to the
		/// Blocks section.
		/// </summary>
		public override CADEntity GetOwner()
		{
			Delay = true;
			Reader.PendingBlock = Entity;
			return Reader.Converter.GetSection(FaceModule.ConvSection.Blocks);
		}
		public override void ReadData()
		{
			CADBlock cADBlock = (CADBlock)Entity;
			cADBlock.tileMode = -1;
			cADBlock.Offset = ReadPoint(false);
			cADBlock.Name = Reader.NextBlockName();
			// (Opts & 6) == 4 means bit 4 set and bit 2 clear; the stored name then replaces the
			// table name unless the table name starts with it, e.g. table name A3 and stored A
			// keep A3.
			if ((Opts & 6) == 4)
			{
				string text = ReadLengthPrefixedString();
				if (cADBlock.Name.IndexOf(text) != 0)
				{
					cADBlock.Name = text;
					return;
				}
			}
			else
			{
				// Otherwise bit 2 marks an external reference: its path is read and Flags bit 4 is
				// set.
				if ((Opts & 2) != 0)
				{
					cADBlock.XrefPath = ReadLengthPrefixedString();
					cADBlock.Flags |= 4;
				}
			}
		}
	}
}
