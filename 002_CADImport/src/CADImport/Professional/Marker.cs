namespace CADImport.Professional
{
	using System;
	using System.Drawing;
	using CADImport.Professional;
	using CADImport.FaceModule;

	/// <summary>
	///  class provides drawing marker
	/// </summary>
	public class Marker
	{
        #region Fields
            #region internal
            internal CADEntity markedEntity;
			internal DPoint markerPoint ;
			internal int markerIndex;
			internal byte pointType;
			internal bool isSelected;
            #endregion
        #endregion

        #region Properties
		/// <summary>
		/// Gets a entity
		/// </summary>
		public CADEntity Entity
		{
			get	{	return markedEntity;	}
		}
		/// <summary>
		/// Gets a entity index
		/// </summary>
		public int Index
		{
			get	{	return markerIndex;	}
		}
		/// <summary>
		/// Gets or sets a marker point
		/// </summary>
		public DPoint Point
		{
			get	{	return markerPoint;	}
			set	{	markerPoint = value;	}
		}
		/// <summary>
		/// Gets or sets a marker status
		/// </summary>
		public bool Selected
		{
			get	{	return isSelected;	}
			set	{	isSelected = value;	}
		}
        #endregion

		#region Methods
		#region Constructors
		/// <summary>
		/// Constructor, initialize a new instance of  class
		/// </summary>
		/// <param name="ent">Entity</param>
		/// <param name="typePt">Marker point type</param>
		/// <param name="index">Entity index</param>
		/// <param name="pt">Marker point</param>
		public Marker(CADEntity ent, byte typePt, int index, DPoint pt)
		{
			this.markedEntity = ent;
			markerIndex=index;	
			markerPoint=pt;		
			pointType=typePt;		
		}
		#endregion

		#region Painting
		/// <summary>
		/// Draw a marker
		/// </summary>
		/// <param name="gr">Graphics</param>
		public void Paint(Graphics gr, CADImage img)
		{
            // In bitmap mode the painter also processes the marker here, before the clip test, so
            // markers outside the clip are processed too.
            if (img.Painter.IsDrawOnBitMap) img.Painter.ProcessMarker(this);
            Point pt = img.GDIPainter.GetPoint(markerPoint);
            if (!img.GDIPainter.DrawTarget.ClipBounds.Contains(pt.X, pt.Y)) return;
			// An 8 x 8 square centred on the point: filled tomato when selected, yellow otherwise,
			// outlined blue in both cases.
			Rectangle rect = new Rectangle(pt.X - 4, pt.Y - 4, 8, 8);
            if (isSelected)
            {
                gr.FillRectangle(Brushes.Tomato, rect);
            }
            else
            {
                gr.FillRectangle(Brushes.Yellow, rect);
            }
			gr.DrawRectangle(Pens.Blue, rect);

            if (img.Painter.IsDrawOnBitMap)
            {
                // The same square is also filled on the selection bitmap.
                img.Selector.SelectionBitmap.Graph.FillRectangle(img.Selector.SelectionBitmap.Brush, rect);
            }
            img.Painter.ProcessMarker(this);
        }
		#endregion

		#endregion
	}
}
