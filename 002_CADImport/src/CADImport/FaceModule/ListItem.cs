using System;
using System.Drawing;

namespace CADImport.FaceModule
{
	/// <summary>
	/// One cell of CADListView.
	/// </summary>
	public class ListItem : ICloneable
	{
		#region Переменные
		/// <summary>
		/// Item's Image.
		/// </summary>
		private Image imImage;
		/// <summary>
		/// Item's text.
		/// </summary>
		private string sText;
		/// <summary>
		/// Selection flag.
		/// </summary>
		private bool selected;
		/// <summary>
		/// Background color.
		/// </summary>
		private Color bkColor;
		/// <summary>
		/// Text visibility.
		/// </summary>
		private bool _txtInVisible;
		/// <summary>
		/// Image rectangle.
		/// </summary>
		private  Rectangle imageRect;
		/// <summary>
		/// Closed by the color of the panel.
		/// </summary>
		private bool drawColorRectF;
		#endregion
		/// <summary>
		/// Индекс картинки.
		/// </summary>
		private int imageIndex;
        public event DrawListItemCell DrawCellEvent;
		public ListItem()
		{
			// -1 means no ImageList image.
			imageIndex = -1;
		}
		/// <summary>
		///  Индекс картинок.
		/// </summary>
		public int ImageIndex
		{
			get
			{
				return imageIndex;
			}
			set
			{
				imageIndex = value;
			}
		}
        public object Clone()
        {
            ListItem item = new ListItem();
            // The image is cloned so the copy owns its own bitmap, while DrawCellEvent handlers
            // are shared.
            item.imImage = imImage != null ? (Image)imImage.Clone() : null;
            item.sText = sText;
            item.DrawCellEvent = DrawCellEvent;
            item.selected = selected;
            item.bkColor = bkColor;
            item._txtInVisible = _txtInVisible;
            item.imageRect = imageRect;
            item.drawColorRectF = drawColorRectF;
            item.imageIndex = imageIndex;
            return item;
        }
		/// <summary>
		/// Закрашен ли прямоугольник цветом панели.
		/// </summary>
		public bool  DrawColorRect
		{
			get
			{
				return drawColorRectF;
			}
			set
			{
				drawColorRectF = value;
			}
		}
		/// <summary>
		/// Положение картинки.
		/// </summary>
		public Rectangle ImageRect
		{
			// Empty means the image stretches over the cell. Otherwise this is an offset and size
			// relative to the cell corner.
			get
			{
				return this.imageRect;
			}
			set
			{
				imageRect = value;
			}
		}
		/// <summary>
		///		Видимость текста.
		/// </summary>
		public bool TextInVisible
		{
			get
			{
				return _txtInVisible;
			}
			set
			{
				_txtInVisible = value;
			}
		}
		public void OnDrawCell(Graphics graph, int posX, int posY, int sizeX, int sizeY)
		{
			if( DrawCellEvent != null)
            {
                DrawCellEvent( graph, posX, posY, sizeX, sizeY );
            }
		}
		/// <summary>
		/// The default Color.Empty means no fill. Clear sets White, which is drawn.
		/// </summary>
		public Color BackColor
		{
			get
			{
				return bkColor;
			}
			set
			{
				bkColor = value;
			}
		}
		public bool Selected
		{
			get
			{
				return this.selected;
			}
			set
			{
				this.selected = value;
			}
		}
		/// <summary>
		/// Item's image.
		/// </summary>
		public Image Image
		{
			get
			{
				return this.imImage;
			}
			set
			{
				imImage = value;
			}
		}
		/// <summary>
		/// Item's text.
		/// </summary>
		public string Text
		{
			get
			{
				return this.sText;
			}
			set
			{
				this.sText = value;
			}
		}

		public void Clear()
		{
			imImage = null;
			sText = String.Empty;
			if (DrawCellEvent != null )
			{	DrawCellEvent -= this.DrawCellEvent; 	}
			selected = false;
			bkColor = Color.White;
			_txtInVisible = false;
			drawColorRectF = false;
			selected = false;
		}		
	}
}
