/*
 * Carries the item index passed to CADListView selection events, zero when built without one.
 */
namespace CADImport.FaceModule
{
	public class ListEventSelectArgs
	{
		internal int itemIndex;
        public int ItemIndex
        {
            get{return itemIndex; }
        }
		public ListEventSelectArgs()
		{
			itemIndex = 0;
		}

		public ListEventSelectArgs(int index)
		{
			itemIndex = index;
		}
	}
}
