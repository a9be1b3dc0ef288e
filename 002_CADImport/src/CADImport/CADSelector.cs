/*
 * Tracks which entities of one CADImage are selected and keeps them in step with markers and
 * screen repaints. Picks by device point go through the EntityPicker, which returns either a
 * CADEntity or a Marker. Frame picks walk the current layout's entities instead. Both update the
 * selectedEntities collection, each entity's Selected flag and the MarkerEditor's marker state,
 * then report the result to CADImportFace. Entities that are unselected are moved into
 * deselectedEntities, keyed by Handle, so that GetSelectEntityRegion can repaint the areas they
 * used to cover as well as the current selection.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using CADImport.FaceModule;
using CADImport.Professional;
using App.Registration;
using App.Trimming;

namespace CADImport
{
    /// <summary>
    /// Provides methods to select entities of a CADImage in 2D and 3D views.
    /// </summary>
    public class CADSelector : IDisposable
    {
        /// <summary>
        /// Holds the marker collections and the active marker. It is built from the same image in
        /// the constructor and shared by every selection path here.
        /// </summary>
        internal MarkerEditor state;
        CADImage image;
        internal EntityPicker hitTester;
        /// <summary>
        /// bvn, bvp, SelectionBitmap and bvq return the same objects as state, hitTester and
        /// selectedEntities, so each alias sees every change made through the main fields.
        /// </summary>
        internal MarkerEditor bvn => state;
        internal EntityPicker bvp => hitTester;
        internal EntityPicker SelectionBitmap => hitTester;
        internal CADEntityCollection bvq => selectedEntities;
        /// <summary>
        /// Returns the collection of selected entities.
        /// </summary>
        internal CADEntityCollection selectedEntities;
        /// <summary>
        /// Keyed by entity Handle, with the entity as value. UndoSelect and SelectMarked fill it,
        /// and SelectByEntityType removes an entity from it when that entity is selected again.
        /// </summary>
        internal SortedList deselectedEntities;

        /// <summary>
        /// Temporary markers collection.
        /// </summary>
        public System.Collections.Generic.Dictionary<ulong, CADCollection<CADImport.Professional.Marker> > Markers
        {
            // Returns the MarkerEditor's own dictionary, so clearing it here also clears it in
            // state. SelectMarked removes entries by entity Handle.
            get { return state.MarkerCollections; }
            set { state.MarkerCollections = value; }
        }
        
        /// <summary>
        /// Backs both SelectionEntityMode and SelectionMode. Only the SelectionMode setter also
        /// clears the current selection.
        /// </summary>
        SelectionEntityMode selectMode;
        /// <summary>
        /// Returns or sets the property of an entity to be used for searching.
        /// </summary>
        public SelectionEntityMode SelectionEntityMode
        {
            get { return selectMode; }
            set { selectMode = value; }
        }

        bool pbExtendedSelection = false;

        /// <summary>
        /// P&amp;ID only. Select line together with text and symbol.
        /// </summary>
        public bool PBExtendedSelection
        {
            get { return pbExtendedSelection; }
            set { pbExtendedSelection = value; }
        }

        /// <summary>
        /// When true, ProcessSelect clears the whole image selection for calls with clearSelection
        /// false. SelectByEntityType then always takes its add branch and never its unselect
        /// branch.
        /// </summary>
        bool bUseShiftToAddSelected = false;
        /// <summary>
        /// If false, the shift key will be used to invert input entity selection
        /// </summary>
        public bool UseShiftToAddSelected
        {
            get { return bUseShiftToAddSelected; }
            set { bUseShiftToAddSelected=value; }
        }		


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="image">CADImage object.</param>
        public CADSelector( CADImage image)
        {
            this.image = image;
            state = new MarkerEditor(this.image);
            pbExtendedSelection = false;
            selectedEntities = new CADEntityCollection();
            deselectedEntities = new System.Collections.SortedList();
            hitTester = new EntityPicker(image);
        }
        /// <summary>
        /// Selects an entity on a given coordinates of the 2D device.
        /// </summary>
        public CADEntity SelectExt(int x, int y, bool clearPrevSelection, bool visualSelect)
        {
            CADEntity entity;
            object objMatrix =	null;
            // The hit result is either a CADEntity or a Marker. The two casts below test which one
            // it is.
            objMatrix = hitTester.GetMatrix(x,y);
            entity = objMatrix as CADEntity;
            // Only one marker is active at a time, so the old one is unflagged before the new hit
            // replaces it; a hit that is not a marker leaves ActiveMarker null.
            if (state.ActiveMarker!=null)
                state.ActiveMarker.isSelected=false;
            state.ActiveMarker = objMatrix as CADImport.Professional.Marker;
            if (state.ActiveMarker!=null)
            {
                state.ActiveMarker.isSelected=true;
                selectedEntities.SetModified();
                // A click on a marker selects the entity that the marker belongs to.
                if (entity==null) entity = state.ActiveMarker.markedEntity;
            }
            
            // Runs before the null check, so in shift-add mode a click with clearPrevSelection
            // false on empty space still clears the image selection and markers.
            ProcessSelect(clearPrevSelection);
            if (entity == null) return null;

            // entity is passed by ref: in the unselect branch it comes back null, so the caller
            // then receives null.
            this.SelectByEntityType(ref entity, clearPrevSelection, visualSelect);
            selectedEntities.SetModified();
            // Exactly one entity is reported as a single object; zero or several are wrapped in
            // ObjEntities.
            if (selectedEntities.Count==1)
                CADImportFace.SelectObject(selectedEntities[0]);
            else
                CADImportFace.SelectObjects(new ObjEntities(selectedEntities));

            // Marker refresh only happens when no marker collections exist yet and the selection
            // is visual.
            if (state.MarkerCollections.Count==0 && visualSelect) state.UpdateEntityMarker(entity);

            // Stores the click converted to drawing coordinates, using the painter's current
            // drawingRect.
            state.LastPoint = CADConst.GetRealPoint(x, y, image, image.Painter.drawingRect);

            return entity;
        }
        private void ProcessSelect(bool clearSelection)
        {
            if(bUseShiftToAddSelected && !clearSelection)
            {
                selectedEntities.SetModified();
                image.ClearSelection();
                state.MarkerCollections.Clear();
            }
        }
        /// <summary>
        /// Applies one picked entity to the selection. With clearSelection true and shift-add off,
        /// the entity is toggled off: a selected entity is unselected through SelectMarked, an
        /// unselected one is left as it is, and in both cases entity becomes null. Otherwise an
        /// unselected entity is added and taken out of deselectedEntities. When visualSelect is
        /// true it is also flagged and given its markers. Already-selected entities are not added
        /// twice.
        /// </summary>
        private void SelectByEntityType(ref CADEntity entity, bool clearSelection, bool visualSelect)
        {
            bool wasSelected = entity.Selected;
            if(clearSelection && !bUseShiftToAddSelected)
            {
                if(wasSelected)
                {
                    this.SelectMarked(entity);
                }
                entity = null;
            }else
            {
                if(!wasSelected)
                {
                    selectedEntities.Add(entity);
                    deselectedEntities.Remove(entity.Handle);
                    if (visualSelect)
                    {
                        entity.Selected=true;
                        this.DoSelectEntity(entity);
                    }
                }
            }
        }

        /// <summary>
        /// Selects a set of entities. 
        /// </summary>
        /// <param name="lst">Entity collection to select.</param>
        public void DoSelectEntities(System.Collections.SortedList lst)
        {
            for(int i = 0; i < lst.Count; i++)
            {
                DoSelectEntity((CADEntity)lst.GetByIndex(i));
            }
        }
        /// <summary>
        /// Highlights an entity. 
        /// </summary>
        public virtual void DoSelectEntity(CADEntity ent)
        {
            state.UpdateEntityMarker(ent);
            ent.Selected=true;
        }
        /// <summary>
        /// Highlights an entity and returns the updated selection collection.
        /// </summary>
        /// <param name="ent">Entity to be highlighted.</param>
        public bool SelectEntityExt(CADEntity ent)
        {
            if(ent == null)
            {
                CADImportFace.SelectObject(null);
                return false;
            }
            else
            {
                SelectedEntities.Add(ent);
                selectedEntities.SetModified();
                CADImportFace.SelectObject(ent);
                DoSelectEntity(ent);
                return (ent.Selected);
            }
        }
        /// <summary>
        /// Highlights a set of entities. 
        /// </summary>
        /// <param name="lst">Collection of entities to hightlight.</param>
        public void DoSelectEntities(CADEntityCollection lst)
        {
            if (lst == null)
                return;
            for(int i =0; i< lst.Count; i++)
            {
                DoSelectEntity(lst[i]);
            }
        }
        /// <summary>
        /// Selects all entities from a given frame. 
        /// </summary>
        public virtual void MultipleSelect(DRect rect, bool clearSelCollection, bool visualSelect)
        {
            // Normalises the frame so that rect.Contains works when the user drags in any
            // direction.
            rect = ProcessRect(rect);
            ProcessSelect(clearSelCollection);
            
            CADEntity e;
            for(int i=0; i<image.CurrentLayout.Entities.Count; i++)
            {
                e = image.CurrentLayout.Entities[i];
                // Text entities are never picked by a frame.
                if((e is TextEntity) == false)
                {
                    // An entity qualifies only if it passes the painter's layer check and its
                    // whole Box lies inside the frame; partly covered entities are skipped.
                    if (image.Painter.CheckEntityByLayer(e, image.Painter.entityFilter.insert, false) && rect.Contains(e.Box))
                    {
                        this.SelectByEntityType(ref e, clearSelCollection, visualSelect);
                    }
                }
            }
            selectedEntities.SetModified();
            if (selectedEntities.Count==1)
                CADImportFace.SelectObject(selectedEntities[0]);
            else
                CADImportFace.SelectObjects(new ObjEntities(selectedEntities));
        }
        /// <summary>
        /// Returns a copy with left ≤ right and bottom ≤ top. For example, left 10, right 2, bottom
        /// 8, top 3 becomes left 2, right 10, bottom 3, top 8.
        /// </summary>
        private DRect ProcessRect(DRect at)
        {
            DRect outRect = at;
            if(outRect.left > outRect.right)
            {
                CADMath.SwapDouble(ref outRect.left,ref outRect.right);
            }
            if(outRect.bottom > outRect.top)
            {
                CADMath.SwapDouble(ref outRect.bottom,ref outRect.top);
            }
            return outRect;
        }
        #region Old implementation
        /// <summary>
        /// Selects the entity on a given coordinates of the 2D device.
        /// </summary>
        public bool Select(int x, int y)
        {
            CADEntity entity = null;

            object m_objMatrix =	null;

            m_objMatrix = hitTester.GetMatrix(x,y);
            entity = m_objMatrix as CADEntity;
            this.UndoSelect();
            state.MarkerCollections.Clear();

            state.ActiveMarker = m_objMatrix as CADImport.Professional.Marker;
            if (state.ActiveMarker!=null)
            {
                state.ActiveMarker.isSelected=true;
                if (entity==null)
                    entity = state.ActiveMarker.markedEntity;
            }
            return SelectEntityExt(entity);
        }
        /// <summary>
        /// Selects entities from a given frame.
        /// </summary>
        public virtual CADEntityCollection MultipleSelectExt(DRect rect, bool clearSelCollection, bool visualSelect)
        {
            MultipleSelect(rect, clearSelCollection, visualSelect);
            return image.Selector.selectedEntities;
        }
        #endregion
        #region Add or Remove selected entities to the select collection
        /// <summary>
        /// Returns or sets the list of selected entities.
        /// </summary>
        public CADEntityCollection SelectedEntities
        {
            get {return selectedEntities;}
            set {selectedEntities = value;}
        }
        /// <summary>
        /// Returns the number of entities that are currently selected.
        /// </summary>
        public int SelectEntitiesCount
        {
            get
            {
                if (selectedEntities==null)
                    return 0;
                return selectedEntities.Count;
            }
        }
        /// <summary>
        /// Adds an entity to the collection of selected entities.
        /// </summary>
        public void AddEntityToSelectCollection(CADEntity ent)
        {
            if (ent==null) return;
            selectedEntities.Add(ent);
        }
        /// <summary>
        /// Unselects all selected entities.
        /// </summary>
        public void ClearSelectCollection()
        {
            if (selectedEntities!=null)
                selectedEntities.Clear();
            state.MarkerCollections.Clear();
        }
        #endregion
        #region Region paint
        /// <summary>
        /// Restores the backgrond of an entity selected in drawing.
        /// </summary>
        public void InvalidateSelectEntity(Control cl1, float scale)
        {
            if (selectedEntities==null) return;
            if (selectedEntities.Count==0) return;
            CADEntity ent = new CADEntity();
            Region allReg = new Region();
            for(int i =0; i< selectedEntities.Count; i++)
            {
                ent = selectedEntities[i];
                Point tl = image.CAD2DPainter.GetPoint(ent.Box.TopLeft);
                Point br = image.CAD2DPainter.GetPoint(ent.Box.BottomRight);
                // Boxes with any nonzero z are grown further. shift = (z1+z2)·sin(0.5)·scale,
                // truncated to int; z1+z2 = 10 with scale 1 gives shift 4, so the rectangle starts
                // 2 pixels further up-left and is 4 pixels wider and taller.
                if (ent.Box.z1!=0 || ent.Box.z2!=0)
                {
                    int shift = (int)((ent.Box.z1 + ent.Box.z2)*Math.Sin(0.5)*scale);
                    allReg.Union(new Rectangle(tl.X - 2 - shift/2 , tl.Y - 2 - shift/2, br.X - tl.X + 5  + shift, br.Y - tl.Y + 5  + shift));
                }
                else
                    allReg.Union(new Rectangle(tl.X - 2, tl.Y - 2 , br.X - tl.X + 5, br.Y - tl.Y + 5));
            }
            cl1.Invalidate(allReg,false);
        }
        /// <summary>
        /// Returns the region where the entities are currently selected. 
        /// </summary>
        public Region GetSelectEntityRegion( Rectangle rect)
        {
            Region allReg = this.CreateRectRegion(selectedEntities,rect);
            Region reg = this.CreateRectRegion(deselectedEntities, rect);
            if (allReg!=null && reg !=null) 
                allReg.Union(reg);
            else
                if (allReg==null) 
                    return reg;
            return allReg;
        }
        /// <summary>
        /// Starts from an empty region, so an empty collection gives an empty region, not null. In
        /// 3D, or for a box with a nonzero z, the whole topRect is used. Otherwise the box is
        /// padded: tl (100,50) and br (140,80) give Rectangle(90,40,55,45).
        /// </summary>
        private Region CreateRectRegion(CADEntityCollection entityCollection, Rectangle topRect)
        {
            Point tl = new Point(0,0);
            Point br = new Point(0,0);
            CADEntity ent = null;
            if (entityCollection ==null) 
                return null;
            Region allReg = new Region(Rectangle.Empty);
            for(int i =0; i< entityCollection.Count; i++)
            {
                ent = entityCollection[i];
                tl = image.CAD2DPainter.GetPoint(ent.Box.TopLeft);
                br = image.CAD2DPainter.GetPoint(ent.Box.BottomRight);
                if (ent.Box.z1!=0 || ent.Box.z2!=0 || image.Is3D==true)
                    allReg.Union(topRect);
                else
                    allReg.Union(new Rectangle(tl.X - 10, tl.Y - 10 , br.X - tl.X + 15, br.Y - tl.Y + 15));
            }
            return allReg;
        }
        /// <summary>
        /// Same rules as the collection overload, for the Handle-keyed SortedList of unselected
        /// entities.
        /// </summary>
        private Region CreateRectRegion(System.Collections.SortedList entityCollection, Rectangle topRect)
        {
            Point tl = new Point(0,0);
            Point br = new Point(0,0);
            CADEntity ent = null;
            if (entityCollection ==null) 
                return null;
            Region allReg = new Region(Rectangle.Empty);
            for(int i =0; i< entityCollection.Count; i++)
            {
                ent = (CADEntity)entityCollection.GetByIndex(i);
                tl = image.CAD2DPainter.GetPoint(ent.Box.TopLeft);
                br = image.CAD2DPainter.GetPoint(ent.Box.BottomRight);
                if (ent.Box.z1!=0 || ent.Box.z2!=0 || image.Is3D==true)
                    allReg.Union(topRect);
                else
                    allReg.Union(new Rectangle(tl.X - 10, tl.Y - 10 , br.X - tl.X + 15, br.Y - tl.Y + 15));
            }
            return allReg;
        }
        #endregion
        #region Different selection techniques
        /// <summary>
        /// Unselects entities.
        /// </summary>
        public void UndoSelect()
        {
            CADEntity ent = null;
            if (selectedEntities!=null)
            {
                // deselectedEntities is cleared first, so afterwards it holds only the entities
                // unselected by this call.
                deselectedEntities.Clear();
                for(int i=0; i<selectedEntities.Count; i++)
                {
                    ent = selectedEntities[i];
                    ent.Selected = false;
                    if (deselectedEntities.ContainsKey(ent.Handle)==false)
                        deselectedEntities.Add(ent.Handle, ent);
                }
                // SetModified is only called when something was actually selected.
                if (selectedEntities.Count>0)
                    selectedEntities.SetModified();
                selectedEntities.Clear();
            }
            state.MarkerCollections.Clear();
        }
        /// <summary>
        /// Removes one entity from the selection by Handle, unflags it, records it as unselected
        /// and drops its markers from the dictionary.
        /// </summary>
        private void SelectMarked(CADEntity entity)
        {
            if (this.selectedEntities==null) 
                return;
            this.selectedEntities.Remove(entity.Handle);
            entity.Selected = false;
            if (this.deselectedEntities.ContainsKey(entity.Handle)==false)
                this.deselectedEntities.Add(entity.Handle, entity);
            state.MarkerCollections.Remove(entity.Handle);
        }
        /// <summary>
        /// Returns or sets a state of an entity.
        /// </summary>
        public SelectionEntityMode SelectionMode
        {
            get
            {
                return selectMode;
            }
            set
            {
                // bIgnoreNotify stays true while the Selected flags are reset and the collection
                // is cleared, and is set back to false after the new mode is stored.
                image.bIgnoreNotify = true;
                if (selectedEntities!=null)
                {
                    for(int i =0; i< selectedEntities.Count; i++)
                        selectedEntities[i].Selected = false;
                    selectedEntities.Clear();
                }
                selectMode = value;
                image.bIgnoreNotify = false;
            }
        }
        /// <summary>
        /// Unselects entities.
        /// </summary>
        public void ClearSelection()
        {
            if (selectedEntities!=null)
            {
                for(int i =0; i< selectedEntities.Count; i++)
                    selectedEntities[i].Selected = false;
                selectedEntities.Clear();
            }
        }
        #endregion
        #region Dispose
        /// <summary>
        /// Performs actual object deinitialization.
        /// </summary>
        public void Dispose()
        {
            // Both collections are set to null after being cleared, and hitTester is released
            // through CADConst.DisposeObject. Methods that read these fields can no longer be used
            // on this instance.
            deselectedEntities.Clear();
            deselectedEntities = null;
            selectedEntities.Clear();
            selectedEntities = null;
            CADConst.DisposeObject(hitTester);
            hitTester = null;
        }
        #endregion
    }
}
