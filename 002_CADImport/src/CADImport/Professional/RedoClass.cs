namespace CADImport.Professional
{
	using System;
	using CADImport.FaceModule;

	/// <summary>
	/// Represent a entity that can be undone or redone
	/// </summary>
	public class RedoClass
    {
        #region Fields
        #region internal
        public CADEntityCollection entityCollection;
		public Operation operation;
        #endregion
        #endregion

        #region Properties
		/// <summary>
		/// Gets or sets a collection of entities
		/// </summary>
		public CADEntityCollection EntityCollection
		{
			get	
			{	
				// Created on first access, so this getter never returns null.
				if (entityCollection==null) entityCollection=new CADEntityCollection();
				return entityCollection;	
			}
			set	{	entityCollection = value;	}
		}
		/// <summary>
		/// Gets or sets a Entity
		/// </summary>
		public CADEntity Entity
		{
			get	
			{	
				// Entity is the first entry; with an empty collection the getter returns null and
				// the setter does nothing.
				if (entityCollection!=null && entityCollection.Count!=0) return entityCollection[0] ;
				return null;
			}
			set
			{	
				if (entityCollection!=null && entityCollection.Count!=0) 
					entityCollection[0]=value ;	
			}
		}

        #endregion

        #region Methods
		public void AddEntityToCollect(CADEntity ent)
		{
			// An entity with the same Handle is replaced: the old one is removed and the new one
			// appended at the end, so a handle never appears twice.
			if (this.EntityCollection[ent.Handle] != null)
			{
				this.EntityCollection.Remove(ent.Handle);
			}
			this.entityCollection.Add(ent);
        }
		public RedoClass() {}
        #endregion

    }

    #region --------------------------- public enum Operation ---------------------------------
    /// <summary>
	/// Operation type
	/// </summary>
	public enum Operation
	{
		Move,
        Rotate,
        Mirror,
        Scale,
        Delete,
        Copy,
        Array,
        Add,
        Change,
        Create
	}
    #endregion
}
