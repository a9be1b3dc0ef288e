/*
 * Typed list of ListItem used as CADListView.Items. Its indexer returns null for out-of-range
 * reads instead of throwing, and CADListView's selection code relies on that null to ignore clicks
 * past the last item.
 */
using System;
using System.Collections;

namespace CADImport.FaceModule
{
	public class ListItemCollection : CollectionBase
	{
		public ListItem this[int index]
        {
            get
            {
                // Both negative and too-large indices give null; writes through the setter still
                // go to the underlying list unchecked.
                if( index >= Count || index < 0)
                {
                    return null;
                }
                return ((ListItem)(this.List[index]));
            }
            set
            {
                this.List[index] = value;
            }
        }
        public int Add(ListItem value)
        {
            return (this.List.Add(value));
        }
        public int IndexOf(ListItem value)
        {
            return (this.List.IndexOf(value));
        }
        public void Insert(int index, ListItem value)
        {
            this.List.Insert(index, value);
        }
        public void Remove(ListItem value)
        {
            this.List.Remove(value);
        }
        public bool Contains(ListItem value)
        {
            return (this.List.Contains(value));
        }
        /// <summary>
        /// Rejects any value that is not a ListItem, including null, with ArgumentException.
        /// </summary>
        protected override void OnValidate(Object value)
        {
            if (!(value is ListItem))
                throw new ArgumentException("value must be of type ListItem.", "value");
        }
        public ListItemCollection(){}
	}
}
