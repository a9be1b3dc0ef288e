/*
 * Gathers entities of one runtime type into a group that starts empty and is labelled like
 * "TypeName (2)". AddEntity appends to both the raw collection and the wrapper list, which keeps
 * the two in step.
 */
namespace App.Registration
{
	using CADImport;
	using CADImport.FaceModule;

	using System;


	internal class EntityTypeGroup : AllEntitiesGroup
	{
		Type type;

		public EntityTypeGroup(Type type)
			: base(new CADEntityCollection())
		{
			this.type = type;
		}

		public Type Type
		{
			get { return type; }
			set { type = value; }
		}

		public override string ToString()
		{
			return type.Name + " (" + Count.ToString() + ")";
		}

		public void AddEntity(CADEntity ent)
		{
			allEntities.Add(ent);
			ChildEntities.Add(CADImportFace.CreateObjEntity(ent));
		}
	}

}
