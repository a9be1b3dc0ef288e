using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using CADImport;

namespace App.Registration
{
	// объект хранит в себе битовую матрицу 
	// и сопутствующие subFunc для работы с этой матрицей
	internal class EntityPicker : IDisposable
	{
		#region Const
		/// <summary>
		/// Each entity is drawn into the bitmap in a color that encodes its index in entitiesArray,
		/// so a pixel's RGB read back through ColorToIndex gives that index. White is the empty
		/// background.
		/// </summary>
		private static readonly Color
			defaultBackgroundColor = Color.White;
		/// <summary>
		/// White decodes to 0xFFFFFF (255 + 255&lt;&lt;8 + 255&lt;&lt;16), so this index means "no
		/// entity" in the hit tests.
		/// </summary>
		private static readonly int
			maxCshForEnt = 0xFFFFFF;
		private const int
			defaultSearchRadius = 6;
		#endregion

		#region Fields
		private CADImage image;
		private System.Drawing.Rectangle clipArea;
		private int transparent_searchAreaRadius;
		private bool checkInEntity;
		private Bitmap bitmap;
		private ArrayList entitiesArray;
		private Graphics graphics;
		private Pen pen;
		private SolidBrush brush;
		private System.Drawing.Point pointByEntity;
		internal System.Drawing.Point hitPoint;
		private int indexOfImageEntity;
		#endregion

		#region ReadOnly and writteble properties
		/// <summary>
		/// Gets the point where the mouse clicked positioned
		/// The point is set by GetMatrix fuction.
		/// </summary>
		public System.Drawing.Point PointByEntity
		{
			get { return pointByEntity; }
		}

		internal System.Drawing.Point bvf => pointByEntity;

		internal CADEntityCollection bvk(Rectangle border) => FindIntersections(border);

		/// <summary>
		/// Gets the Graphics for bitmap (trace) matrix.	
		/// </summary>
		public Graphics Graph
		{
			get { return graphics; }
		}

		/// <summary>
		/// Gets or sets the distance for figure search. 
		/// </summary>
		public int Precision
		{
			get	{ return transparent_searchAreaRadius; }
			set
			{
				// Zero is accepted and makes GetEntityAt read only the exact pixel. Negative
				// values fall back to 6.
				if (value >= 0)
					transparent_searchAreaRadius = value;
				else
					transparent_searchAreaRadius = 6;
			}
		}
		/// <summary>
		/// Gets or sets the size of matrix.
		/// </summary>
		public SizeF Size
		{
			get { return new SizeF(bitmap.Width, bitmap.Height); }
			set
			{
				// The old bitmap is released before its replacement is created.
				CADConst.DisposeObject(bitmap);
				try
				{
					bitmap = new Bitmap((int)value.Width, (int)value.Height);
					graphics = Graphics.FromImage(bitmap);
					ClearCanvas();
				}
				catch (System.Exception)
				{
					// On failure both the bitmap and its Graphics are dropped, and painting onto
					// the map is switched off so nothing targets a null bitmap.
					CADConst.DisposeObject(graphics);
					CADConst.DisposeObject(bitmap);
					graphics = null;
					bitmap = null;
					image.Painter.IsDrawOnBitMap = false;
				}
			}
		}
		
		/// <summary>
		/// Gets the current pen.
		/// </summary>
		public Pen Pen
		{
			get { return pen; }
		}

		/// <summary>
		/// Gets the current brush.
		/// </summary>
		public SolidBrush Brush
		{
			get { return brush; }
		}
		#endregion
		
		/// <summary>
		/// Initializes a new instance of the EntityPicker class.
		/// </summary>
		/// <param name="img">The current image.</param>
		public EntityPicker(CADImage img)
		{
			try
			{
				image = img;
				clipArea = System.Drawing.Rectangle.Empty;
				entitiesArray = new ArrayList();
				Size scrT = ScreenSize();
				bitmap = new Bitmap(scrT.Width, scrT.Height);
				graphics = Graphics.FromImage(bitmap);
				transparent_searchAreaRadius = 6;
				pointByEntity = new System.Drawing.Point();
				hitPoint = System.Drawing.Point.Empty;
				pen = new Pen(defaultBackgroundColor);
				brush = new SolidBrush(defaultBackgroundColor);
				ClearCanvas();
			}
			catch (System.Exception)
			{
				// Any failure here releases whatever was already created.
				Dispose();
			}
		}

		/// <summary>
		/// The screen's working area; without a display (a server) 1x1: PickerPainter.Fill grows the map to the drawn area.
		/// </summary>
		private static Size ScreenSize()
		{
			try
			{
				return Screen.AllScreens[0].WorkingArea.Size;
			}
			catch (System.Exception)
			{
				return new Size(1, 1);
			}
		}

		#region Graphic methods
		/// <summary>
		/// Draws the bitmap (trace) matrix on the specified Graphics.
		/// </summary>
		/// <param name="g">The target Graphics.</param>
		internal void DrawTo(Graphics g)
		{
			g.DrawImage(bitmap, 0, 0);
		}

		/// <summary>
		/// Stamps every pixel of other that differs from the image background onto the map at
		/// location, in the current pen color, one row at a time. A pixel already holding an entity
		/// is overwritten only when the pen's index is higher than that entity's.
		/// </summary>
		internal void CopyBitmapAt(Bitmap other, System.Drawing.Point location)
		{
			// Columns of other that fall left of the map are skipped. For example, location.X = -3
			// skips 3 columns.
			int srcSw	= (location.X < 0) ? -location.X : 0;
			// The copied width is clipped at the right edge. For example, map width 100, X = 90
			// and other width 20 give 100 - 90 = 10 columns.
			int cpSx	= ((location.X + other.Width >= bitmap.Width) ?
				bitmap.Width - location.X : other.Width) - srcSw;
			if (cpSx <= 0)
				return;
			// 32bppArgb uses 4 bytes per pixel, in the order B, G, R, A.
			int stride	= cpSx * 4;
			for (int i = 0; i < other.Height; i++)
			{
				int trgSy = location.Y + i;
				// Rows past the bottom end the copy. Rows above the map (trgSy < 0) are skipped.
				if (trgSy >= bitmap.Height)
					return;
				if (trgSy >= 0)
				{
					Rectangle rSrc = new Rectangle(srcSw, i, cpSx, 1);
					BitmapData bmdSrc = other.LockBits(rSrc, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
					IntPtr ptrSrc = bmdSrc.Scan0;
					byte[] pixsSrc = new byte[stride];
					Marshal.Copy(ptrSrc, pixsSrc, 0, stride);
					other.UnlockBits(bmdSrc);
					Rectangle rTrg = new Rectangle(location.X + srcSw, location.Y + i, cpSx, 1);
					BitmapData bmdTrg = bitmap.LockBits(rTrg, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
					IntPtr ptrTrg = bmdTrg.Scan0;
					byte[] pixsTrg = new byte[stride];
					Marshal.Copy(ptrTrg, pixsTrg, 0, stride);
					for (int j = 0; j < cpSx; j++)
					{
						int idx = j * 4;
						// Source pixels equal to the image background (alpha ignored) count as
						// transparent.
						if (pixsSrc[idx] == image.BackgroundColor.B &&
							pixsSrc[idx + 1] == image.BackgroundColor.G &&
							pixsSrc[idx + 2] == image.BackgroundColor.R)
							continue;
						if (pixsTrg[idx + 2] != 0xFF || pixsTrg[idx + 1] != 0xFF || pixsTrg[idx] != 0xFF)// != defaultBackgroundColor
						{
							// Same encoding as ColorToIndex, built from the raw B, G and R bytes.
							int c = pixsTrg[idx] + (pixsTrg[idx + 1] << 8) + (pixsTrg[idx + 2] << 16);
							if (ColorToIndex(pen.Color) <= c)
								continue;
						}
						pixsTrg[idx] = pen.Color.B;
						pixsTrg[idx + 1] = pen.Color.G;
						pixsTrg[idx + 2] = pen.Color.R;
					}
					Marshal.Copy(pixsTrg, 0, ptrTrg, stride);
					bitmap.UnlockBits(bmdTrg);
				}
			}
		}

		/// <summary>
		/// Copies a part of the bitmap (trace) matrix onto its own Graphics.
		/// </summary>
		protected void CopyRegion(System.Drawing.Point target, System.Drawing.Point size, System.Drawing.Point source)
		{
			Rectangle srcRect = new Rectangle(source.X, source.Y, size.X, size.Y);
			Rectangle destRect = new Rectangle(target.X, target.Y, size.X, size.Y);
			Graph.DrawImage(bitmap, destRect, srcRect, GraphicsUnit.Pixel);
		}
		#endregion
		
		#region Private methods
		/// <summary>
		/// Takes linePelNum + 1 steps. The first step is applied before sampling, so the start
		/// pixel itself is not read. Positions outside the map are clamped onto its border row or
		/// column. Every pixel that decodes to a CADPenLine is recorded, with its index in ind.
		/// </summary>
		private void Bresenham(int linePelNum, System.Drawing.Point linePos, System.Drawing.Point lineStep, List<System.Drawing.Point> iPoint, List<int> ind)
		{
			for (int i = 0; i <= linePelNum; i++)
			{
				linePos.X += lineStep.X;
				linePos.Y += lineStep.Y;
				if (linePos.X < 0)
					linePos.X = 0;
				if (linePos.X >= bitmap.Width)
					linePos.X = bitmap.Width - 1;
				if (linePos.Y < 0)
					linePos.Y = 0;
				if (linePos.Y >= bitmap.Height)
					linePos.Y = bitmap.Height - 1;
				int ii = ColorToIndex(bitmap.GetPixel(linePos.X, linePos.Y));
				if (ii < entitiesArray.Count)
				{
					CADEntity obj = entitiesArray[ii] as CADEntity;
					if (obj != null && obj is CADPenLine)
					{
						iPoint.Add(linePos);
						ind.Add(ii);
					}
				}
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Walks the rectangle's outline clockwise. For each pen line it keeps the first and last
		/// outline pixel it was seen on as a segment. It returns the first two segments that
		/// CADConst.Intersection reports as crossing, or an empty collection.
		/// </summary>
		internal CADEntityCollection FindIntersections(Rectangle border)
		{
			CADEntityCollection objList = new CADEntityCollection();
			SortedDictionary<int, PointPair> a = new SortedDictionary<int, PointPair>();
			List<System.Drawing.Point> iPoint = new List<System.Drawing.Point>();
			List<int> ind = new List<int>();
			Bresenham(border.Width, new System.Drawing.Point(border.Left, border.Top), new System.Drawing.Point(1, 0), iPoint, ind);
			Bresenham(border.Height, new System.Drawing.Point(border.Right, border.Top), new System.Drawing.Point(0, 1), iPoint, ind);
			Bresenham(border.Width, new System.Drawing.Point(border.Right, border.Bottom), new System.Drawing.Point(-1, 0), iPoint, ind);
			Bresenham(border.Height, new System.Drawing.Point(border.Left, border.Bottom), new System.Drawing.Point(0, -1), iPoint, ind);
			for (int i = 0; i < ind.Count; i++)
			{
				// -1 marks hits already folded into an earlier segment. Because of this, each
				// index reaches a.Add only once, and the call cannot throw on a duplicate key.
				if (ind[i] != -1)
				{
					PointPair cl = new PointPair();
					a.Add(ind[i], cl);
					cl.point1.X = iPoint[i].X;
					cl.point1.Y = iPoint[i].Y;
					cl.point2.X = iPoint[i].X;
					cl.point2.Y = iPoint[i].Y;
					for (int j = i + 1; j < ind.Count; j++)
					{
						if (ind[j] == ind[i])
						{
							cl.point2.X = iPoint[j].X;
							cl.point2.Y = iPoint[j].Y;
							ind[j] = -1;
						}
					}
				}
			}
			// Fewer than two lines crossing the border cannot give a pair.
			if (a.Count < 2)
				return objList;
			CADImport.DPoint z = CADImport.DPoint.Empty;
			CADImport.IntersectionMode iMode = CADImport.IntersectionMode.None;
			List<int> tmp = new List<int>(a.Keys);
			// Keys come out of the SortedDictionary in ascending order, so pairs are tried from
			// the highest index downward. At most two entities are ever returned.
			for (int i = a.Count; --i > 0; )
			{
				PointPair vl = a[tmp[i]];
				for (int j = i; j-- > 0; )
				{
					PointPair vl1 = a[tmp[j]];
					z = CADConst.Intersection(vl, vl1, ref iMode);
					if (iMode != CADImport.IntersectionMode.None)
					{
						objList.Add((CADEntity)entitiesArray[tmp[i]]);
						objList.Add((CADEntity)entitiesArray[tmp[j]]);
						return objList;
					}
				}
			}
			return objList;
		}

		/// <summary>
		/// Set the drafting area. The current area is kept when rectangle is empty.
		/// </summary>
		/// <param name="r">Specifying the drafting area.</param>
		protected void SetClipRectangle(System.Drawing.Rectangle r)
		{
			if (r != System.Drawing.Rectangle.Empty)
				clipArea = r;
		}
		
		/// <summary>
		/// IDisposable.
		/// </summary>
		public void Dispose()
		{
			entitiesArray.Clear();
			entitiesArray = null;
			CADConst.DisposeObject(bitmap);
			CADConst.DisposeObject(brush);
			CADConst.DisposeObject(pen);
			CADConst.DisposeObject(graphics);
			bitmap = null;
			brush = null;
			pen = null;
			graphics = null;
		}
		
		/// <summary>
		/// An instance of the System.Drawing.Graphics class associated with the bitmap (trace) matrix.
		/// </summary>
		internal void ClearCanvas()
		{
			// Pen and brush go back to white, so anything drawn before the next AddElement paints
			// background.
			pen.Color = defaultBackgroundColor;
			brush.Color = defaultBackgroundColor;
			Graph.FillRectangle(new SolidBrush(defaultBackgroundColor), Graph.ClipBounds);
			// Emptying the list restarts the color indices at 0 for the next fill.
			entitiesArray.Clear();
		}

		#region GetMatrix
		/// <summary>
		/// Get the mouse position for a semi-transparent bitmap (trace) matrix.
		/// </summary>
		/// <param name="x">X-coordinate of next element.</param>
		/// <param name="y">Y-coordinate of next element.</param>
		/// <returns>An instance of Entity that represents the figure under mouse click.</returns>
		public object GetMatrix(int x, int y)
		{
			return GetEntityAt(x, y);
		}

		/// <summary>
		/// Get the mouse position for a semi-transparent bitmap (trace) matrix.
		/// </summary>
		/// <param name="x">X-coordinate of next element.</param>
		/// <param name="y">Y-coordinate of next element.</param>
		/// <param name="snapmode">Set to true if you interested in ImageEntity, otherwise it set to false.</param>
		/// <returns>An instance of Entity that represents the figure under mouse click.</returns>
		public object GetMatrix(int x, int y, bool snapmode)
		{
			// While this flag is set, image entities are returned like any other hit. It is
			// cleared again before returning.
			checkInEntity = true;
			object answ = GetEntityAt(x, y);
			checkInEntity = false;
			return answ;
		}

		/// <summary>
		/// Get an element of the collection under the specified point.
		/// </summary>
		/// <param name="x">X-coordinate.</param>
		/// <param name="y">Y-coordinate.</param>
		/// <returns>The element under the point, or null.</returns>
		private object GetEntityAt(int x, int y)
		{
			int ind = -1;
			// With radius 0, GetPixel is called directly, so x and y must lie inside the map or it
			// throws.
			if (transparent_searchAreaRadius < 1)
				ind = ColorToIndex(bitmap.GetPixel(x, y));
			else
				ind = DetectPixelColor(x, y);
			pointByEntity.X = x;
			pointByEntity.Y = y;
			if (ind > -1 && ind < entitiesArray.Count)
				return entitiesArray[ind];
			// After a miss, PointByEntity reads as Point.Empty rather than the clicked point.
			pointByEntity = System.Drawing.Point.Empty;
			return null;
		}

		/// <summary>
		/// Checks whether the pixel is inside the figure or not.
		/// </summary>
		/// <param name="x">X-coordinate of next element.</param>
		/// <param name="y">Y-coordinate of next element.</param>
		/// <param name="index">The index of an element in the collection if the pixel is inside the figure. Overwise, this value set to -1.</param>
		/// <returns>True if the pixel is inside the figure, otherwise false</returns>
		private bool DetectPixelColor(int x, int y, ref int index)
		{
			if (bitmap == null)
				return false;
			try
			{
				if (bitmap.PixelFormat == PixelFormat.DontCare)
					return false;
				// Row 0 and column 0 are never reported as hits.
				if (x >= bitmap.Width || y >= bitmap.Height ||
					x <= 0 || y <= 0)
					return false;
				index = ColorToIndex(bitmap.GetPixel(x, y));
			}
			catch (System.Exception)
			{
				return false;
			}
			bool result = (index > -1) && (index < maxCshForEnt);
			if (result)
			{
				if (!checkInEntity)
				{
					// The index is checked against the document's entities here, not against
					// entitiesArray. A matching image entity is only remembered, so the search
					// goes on looking for something else. It is returned only if nothing else is
					// found.
					CADEntityCollection entities = image.Document.Entities;
					if (index < entities.Count && entities[index].EntType == EntityType.ImageEnt)
					{
						indexOfImageEntity = index;
						index = -1;
						return false;
					}
				}
				hitPoint = new System.Drawing.Point(x, y);
			}
			return result;
		}

		/// <summary>
		/// Scans the square ring given by rect around (x, y) in this order: top edge, right edge
		/// both ways, bottom edge, left edge both ways. It stops at the first hit, leaving its
		/// index in index.
		/// </summary>
		private void GetAnswerFromDetectPixelsColor(Rectangle rect, ref int index, int x, int y)
		{
			// horizontal
			for (int i = rect.Left; i < rect.Right; i++)
				if (DetectPixelColor(x + i, y + rect.Top, ref index))
					return;
			// verical1
			for (int i = rect.Top + 1; i < rect.Bottom; i++)
				if (DetectPixelColor(x + rect.Right, y + i, ref index))
					return;
			// verical2
			for (int i = rect.Top + 1; i < rect.Bottom; i++)
				if (DetectPixelColor(x + rect.Right, y - i, ref index))
					return;

			// horizontal
			for (int i = rect.Right - 1; i >= rect.Left; i--)
				if (DetectPixelColor(x + i, y + rect.Bottom, ref index))
					return;
			// verical1
			for (int i = rect.Bottom - 1; i >= rect.Top; i--)
				if (DetectPixelColor(x + rect.Left, y + i, ref index))
					return;
			// verical2
			for (int i = rect.Bottom - 1; i >= rect.Top; i--)
				if (DetectPixelColor(x + rect.Left, y - i, ref index))
					return;
		}

		/// <summary>
		/// Get the index of a drawable entity that was clicked on.
		/// </summary>
		/// <param name="x">X-coordinate.</param>
		/// <param name="y">Y-coordinate.</param>
		/// <returns>The index of a drawable entity that was clicked on</returns>
		private int DetectPixelColor(int x, int y)
		{
			indexOfImageEntity = -1;
			int index = -1;
			// Rings grow outward by one pixel, so a nearer ring always wins. The outermost ring
			// lies radius - 1 pixels out, for example 5 for the default 6.
			for (int i = 0; i < transparent_searchAreaRadius; i++)
			{
				GetAnswerFromDetectPixelsColor(
					new Rectangle(-i, -i, i * 2, i * 2), 
					ref index, 
					x, y);
				if (index > -1 && index < maxCshForEnt)
					return index;
			}
			return indexOfImageEntity;
		}
		#endregion

		/// <summary>
		/// Get <see cref="CADEntity">Entities</see> in an area.
		/// </summary>
		/// <param name="x">A value specifying the center of the circle.</param>
		/// <param name="y">A value specifying the center of the circle.</param>
		/// <param name="_entities">An instance of collection that was got by requesting an area.</param>
		/// <param name="objInter">Set to true if you want unique objects, otherwise set to false.</param>
		internal
			void CollectEntitiesAround(int x, int y, ArrayList _entities, bool objInter)
		{
			// Checks every pixel of a (2r + 1)² square, for example 13 × 13 = 169 pixels for r =
			// 6. Pixels off the map are skipped. With objInter set, an entity already in _entities
			// is not added again; the check is a linear IndexOf.
			if (_entities != null)
			{
				int lx, ly;
				int xr = x + transparent_searchAreaRadius;
				int yr = y + transparent_searchAreaRadius;
				for (lx = x - transparent_searchAreaRadius; lx <= xr; lx++)
					for (ly = y - transparent_searchAreaRadius; ly <= yr; ly++)
					{
						if (lx < 0 || ly < 0 || lx >= bitmap.Width || ly >= bitmap.Height)
							continue;
						int ind = ColorToIndex(bitmap.GetPixel(lx, ly));
						if (ind > -1 && ind < entitiesArray.Count)
						{
							CADEntity obj = (CADEntity)entitiesArray[ind];
							if (!objInter || _entities.IndexOf(obj) < 0)
								_entities.Add(obj);
						}
					}
			}
		}

		/// <summary>
		/// Adds an element and sets the pen and brush to its color.
		/// </summary>
		public void AddElement(object val)
		{
			// The color is the index the element is about to receive. Everything drawn with pen or
			// brush until the next AddElement decodes back to this element. Index 0 is black.
			System.Drawing.Color colorT = IndexToColor(entitiesArray.Count);
			entitiesArray.Add(val);
			pen.Color = colorT;
			brush.Color = colorT;
		}

		/// <summary>
		/// R takes bits 16–23, G bits 8–15 and B bits 0–7. For example, 70000 = 0x011170 gives R =
		/// 1, G = 17, B = 112. -1 gives white, the background. Values of 0x1000000 or more make
		/// FromArgb throw and return Color.Empty.
		/// </summary>
		internal static Color IndexToColor(int a)
		{
			int aa = a >> 16;
			int gg = (a >> 8) - (aa << 8);
			int bb = a - (aa << 16) - (gg << 8);
			try
			{
				if (aa == -1)
					aa = 0xFF;
				return Color.FromArgb(aa, gg, bb);
			}
			catch
			{
				return Color.Empty;
			}
		}

		/// <summary>
		/// Inverse of IndexToColor for 0..0xFFFFFF. Alpha is ignored.
		/// </summary>
		internal static int ColorToIndex(Color x)
		{
			return x.B + (x.R << 16) + (x.G << 8);
		}
		#endregion
	}
}
