/*
 * Reuses AttdefReader's layout for attribute entities, which store a value and a tag, and attaches
 * each one to the most recent insert.
 */
using CADImport;
namespace DwgObjects
{
    class AttribReader : AttdefReader
    {
		/// <summary>
		/// LastOwner is not changed here, so successive attributes all attach to the same insert;
		/// if the last owner is not an insert, null makes ReadEntities drop the attribute.
		/// </summary>
		public override CADEntity GetOwner()
		{
			CADEntity cADEntity = Reader.LastOwner;
			if (!(cADEntity is CADInsert))
			{
				cADEntity = null;
			}
			return cADEntity;
		}
		internal override void ReadAttributeFields(CADEntity attrEnt)
		{
			(attrEnt as CADAttrib).Value = ReadLengthPrefixedString();
			(attrEnt as CADAttrib).Tag = ReadLengthPrefixedString();
		}
	}
}
