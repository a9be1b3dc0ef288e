/*
 * Presents a list of CAD entities as one editable object for a property grid. The constructor
 * wraps each entity in an ObjEntity child and also sorts the entities by runtime type into
 * EntityTypeGroup instances. Shared properties report the common value when all entities agree,
 * and otherwise *Varies*, or White for Color. Their setters push the new value to every child. The
 * geometry bounds are hidden from browsing.
 */
namespace CADImport
{
	using App.Registration;
	using CADImport.FaceModule;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Resources;

	public class ObjEntities : ObjEntity
	{
		private CADEntityCollection _entitiesList;
		protected internal List<ObjEntity> ChildEntities;
		/// <summary>
		/// Keyed by exact runtime type, so a subclass gets a group of its own.
		/// </summary>
		private Dictionary<Type, EntityTypeGroup> groups;
		private string varies = "*Varies*";

		public ObjEntities(CADEntityCollection entLst)
			: base(entLst)
		{
			this._entitiesList = entLst;

			ChildEntities = new List<ObjEntity>(entLst.Count);

			groups = new Dictionary<Type, EntityTypeGroup>();
			for (int i = 0; i < entLst.Count; i++)
			{
				ChildEntities.Add(CADImportFace.CreateObjEntity(entLst[i]));

				// A type seen for the first time creates a new group, and later entities of that
				// type join it, e.g. two entities of one type and one of another give groups with
				// counts 2 and 1.
				Type type = _entitiesList[i].GetType();
				if (groups.ContainsKey(type))
				{
					groups[type].AddEntity(entLst[i]);
				}
				else
				{
					EntityTypeGroup t = new EntityTypeGroup(type);
					t.AddEntity(entLst[i]);
					groups.Add(type, t);
				}
			}
		}

		#region Properties
		internal AllEntitiesGroup AllGroup
		{
			// A new group object is built on every read, so callers never share one instance.
			get { return new AllEntitiesGroup(_entitiesList); }
		}

		#region Common

		#region ColorType
		public override string Color_type
		{
			get
			{
				// Agreement is judged on the raw entities' Color values, not on the children's
				// Color_type strings.
				if (EntitesColorAsOne())
					return ChildEntities[0].Color_type;
				else
					return varies;
			}
			set
			{
				for (int i = 0; i < ChildEntities.Count; i++)
				{
					ChildEntities[i].Color_type = value;
				}
			}
		}
		#endregion

		#region Weight
		public override string Line_weight
		{
			get
			{
				if (EntitesWeightAsOne())
					return ChildEntities[0].Line_weight;
				else
					return varies;
			}
			set
			{
				foreach (ObjEntity entity in ChildEntities)
				{
					entity.Line_weight = value;
				}
			}
		}
		#endregion

		#region Layer
		public override string Layer
		{
			get
			{
				if (EntitesLayerAsOne())
					return _entitiesList[0].Layer.Name;
				else
					return varies;
			}
			set
			{
				foreach (ObjEntity entity in ChildEntities)
				{
					entity.Layer = value;
				}
			}
		}
		#endregion

		/// <summary>
		/// Each entity is compared with the first, starting at index 1, so a list of zero or one
		/// entities counts as agreeing; the other AsOne checks work the same way.
		/// </summary>
		private bool EntitesLayerAsOne()
		{
			for (int i = 1; i < _entitiesList.Count; i++)
			{
				if (string.Compare(_entitiesList[0].Layer.Name, _entitiesList[i].Layer.Name) != 0)
					return false;
			}
			return true;
		}

		private bool EntitesColorAsOne()
		{
			for (int i = 1; i < _entitiesList.Count; i++)
			{
				if (_entitiesList[i].Color != _entitiesList[0].Color)
					return false;
			}
			return true;
		}

		private bool EntitesWeightAsOne()
		{
			for (int i = 1; i < ChildEntities.Count; i++)
			{
				// Weight names are compared without regard to case.
				if (string.Compare(ChildEntities[0].Line_weight, ChildEntities[i].Line_weight, true) != 0)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Compares the children's Color values for the Color property, whereas EntitesColorAsOne
		/// checks the raw entities.
		/// </summary>
		private bool ObjEntitiesColorAsOne()
		{
			for (int i = 1; i < ChildEntities.Count; i++)
			{
				if (ChildEntities[0].Color != ChildEntities[i].Color)
					return false;
			}
			return true;
		}
		#endregion

		#region Specific
		internal List<EntityTypeGroup> Groups
		{
			get
			{
				// Copies the groups into a new list in the dictionary's enumeration order.
				List<EntityTypeGroup> l = new List<EntityTypeGroup>();
				foreach (KeyValuePair<Type, EntityTypeGroup> item in groups)
				{
					l.Add(item.Value);
				}
				return l;
			}
		}

		[Description("Gets a name of the entity."),
		Category("Common")]
		public string Name
		{
			get { return "Group entities"; }
		}

		[Description("Gets a count of entities in list."),
		Category("Specific")]
		public int Count_entities
		{
			get
			{
				if (_entitiesList != null)
					return _entitiesList.Count;
				else
					return 0;
			}
		}
		#endregion

		#region Geometry

		/// <summary>
		/// These bounds return the base values unchanged and stay readable from code, but are
		/// hidden from the property grid.
		/// </summary>
		[Browsable(false)]
		public override double Top
		{
			get { return base.Top; }
		}

		[Browsable(false)]
		public override double Bottom
		{
			get { return base.Bottom; }
		}

		[Browsable(false)]
		public override double Left
		{
			get { return base.Left; }
		}

		[Browsable(false)]
		public override double Right
		{
			get { return base.Right; }
		}

		[Browsable(false)]
		public override double Z1
		{
			get
			{
				return base.Z1;
			}
		}

		[Browsable(false)]
		public override double Z2
		{
			get
			{
				return base.Z2;
			}
		}

		#endregion

		#region Appearance
		public override Color Color
		{
			get
			{
				// When the children's colors differ, White is shown in place of a mixed value.
				if (ObjEntitiesColorAsOne())
					return ChildEntities[0].Color;
				else
					return System.Drawing.Color.White;
			}
			set
			{
				foreach (ObjEntity entity in ChildEntities)
				{
					entity.Color = value;
				}
			}
		}
		#endregion
		#endregion
	}
}
