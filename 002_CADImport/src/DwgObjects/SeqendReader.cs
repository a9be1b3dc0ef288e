/*
 * Closes a sequence: a LastOwner of exact type CADPolyLine is loaded now, and null drops the
 * sequence-end record itself.
 */
using CADImport;
using System;
namespace DwgObjects
{
    class SeqendReader : EntityReader
    {
		public override CADEntity GetOwner()
		{
			if (Reader.LastOwner.GetType() == typeof(CADPolyLine))
			{
				Reader.Converter.Loads(Reader.LastOwner);
			}
			return null;
		}
	}
}
