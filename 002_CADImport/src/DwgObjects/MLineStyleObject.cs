/*
 * Reads a multiline style record into the converter's multiline section: its name, remapped flags,
 * colour, and one entry per line with that line's offset and colour. Line types cannot be set
 * while reading, so their indices are kept in lType_index and applied in ResolveReferences.
 */
using CADImport;
using System;
using DwgHandleReader = DwgObjects.DwgReader;
using FaceModule = CADImport.FaceModule;

namespace DwgObjects
{
    [Serializable]
    internal class MLineStyleObject : TextValueObjectReader
    {
		internal override CADEntity CreateEntity(DwgHandleReader doubleHandleReader)
		{
			return doubleHandleReader.Converter.GetSection(FaceModule.ConvSection.MLine);
		}

		protected override void ReadItems(DwgHandleReader r_r)
		{
			var entity = this.Entity as CADMLineStyle;
			if (entity != null)
			{
				entity.Name = r_r.ReadText(this, ref r_r.pointer);
				string desc = r_r.ReadText(this, ref r_r.pointer);

				entity.Flags = fixFlags(r_r.ReadBS(ref r_r.pointer));
				entity.Color = r_r.ReadCMC(this, ref r_r.pointer);

				double StartAngle = r_r.ReadBD(ref r_r.pointer);
				double EndAngle = r_r.ReadBD(ref r_r.pointer);
				int NumLines = r_r.ReadRC(ref r_r.pointer);
				for (; NumLines > 0; --NumLines)
				{
					double Offset = r_r.ReadBD(ref r_r.pointer);
					System.Drawing.Color ElementColor = r_r.ReadCMC(this, ref r_r.pointer);
					// Index order must match entry order, because ResolveReferences pairs
					// lType_index[i] with Entries[i].
					lType_index.Add(r_r.ReadBS(ref r_r.pointer));
					entity.NewEntry(Offset, ElementColor, null, (byte)Version);
				}

				// For every version except ACR2004, the index list and the entries are reversed
				// together, which keeps the pairing aligned.
				if (Version != DWGVersion.ACR2004)
				{
					lType_index.Reverse();
					//invert elements
					entity.Invert();
				}
			}
		}

		/// <summary>
		/// Swaps the flag bit pairs 1/2, 32/64 and 512/1024 and leaves other bits as read; for
		/// example, 2 becomes 1 and 33 becomes 66.
		/// </summary>
		private short fixFlags(short flags)
		{
			short result;
			result = flags;

			bitCommute(flags, ref result, 2, 1);
			bitCommute(flags, ref result, 1, 2);
			bitCommute(flags, ref result, 32, 64);
			bitCommute(flags, ref result, 64, 32);
			bitCommute(flags, ref result, 512, 1024);
			bitCommute(flags, ref result, 1024, 512);
			return result;
		}

		private void bitCommute(short sourceVar, ref short resultVar, short sourceBit, short resultBit)
		{
			// The test reads the original value, not resultVar, so the paired calls in fixFlags do
			// not see each other's changes.
			if ((sourceVar & sourceBit) != 0)
				resultVar = (short)(resultVar | resultBit);
			else
				resultVar = (short)(resultVar & ~resultBit);
		}

		internal override void ResolveReferences(DwgHandleReader objDwg)
		{
			CADMLineStyle mlsh = this.Entity as CADMLineStyle;
			if (mlsh == null)
				return;
			mlsh.styleData.OwnerHandle = OwnerHandle;
			mlsh.styleData.OwnedHandles = ownedHandles;
			if (mlsh.Count > 0)
			{
				for (int i = 0; i < mlsh.Count; i++)
				{
					((CADMLineEntry)mlsh.Entries[i]).LineType = objDwg.LTypeByIndex(lType_index[i]);
				}
			}
		}

		private CADCollection<int> lType_index = new CADCollection<int>();
    }
}
