/*
 * Presents a whole entity collection as one group labelled with its size, e.g. "All (3)" for three
 * entities. Count reads the raw collection, while Entities reads and replaces the inherited list
 * of wrapper objects.
 */
namespace App.Registration
{
	using CADImport;

	using System.Collections.Generic;

	internal class AllEntitiesGroup : ObjEntities
	{
		protected internal CADEntityCollection allEntities;

		public AllEntitiesGroup(CADEntityCollection entLst)
			: base(entLst)
		{
			this.allEntities = entLst;
		}


		public List<ObjEntity> Entities
		{
			get { return ChildEntities; }
			set { ChildEntities = value; }
		}

		public int Count
		{
			get { return allEntities.Count; }
		}

		public override string ToString()
		{
			return "All (" + Count.ToString() + ")";
		}
	}
}
