/*
 * Ends a block definition by loading the pending block into the converter; it creates no entity,
 * and returning null adds nothing.
 */
using CADImport;
using System;
namespace DwgObjects
{
    class EndBlockReader : EntityReader
    {
		public override CADEntity GetOwner()
		{
			if (Reader.PendingBlock != null)
			{
				Reader.Converter.Loads(Reader.PendingBlock);
			}
			return null;
		}
	}
}
