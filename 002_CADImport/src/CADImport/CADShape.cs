/*
 * Treats a shape as one text character laid out with an SHX font. Loaded matches the shape number
 * and name against the converter's SHX fonts and turns the number into the text character. It then
 * lays out the glyph and transforms the metric bounds by height, width scale, extrusion, rotation
 * and the insertion point. Moving the shape shifts its insertion point and reloads it.
 */
using System;
using System.Drawing;


using DN = CADImport.FaceModule;

namespace CADImport
{
	/// <summary>
	/// Shape entity.
	/// </summary>
	[Serializable]
	public class CADShape : CADText
	{
		private ushort shapeNumber;
		private string shapeName = string.Empty;

		///<summary>Dispose</summary>
		public override void Dispose()
		{
			shapeName = null;
			base.Dispose();
		}
		///<summary> Name of shape </summary>
		public string ShapeName
		{
			get {return shapeName;}
			set {shapeName=value;}
		}

		///<summary> Shape number </summary>
		public UInt16 ShapeNumber
		{
			get {return shapeNumber;}
			set {shapeNumber=value;}
		}
	
		///<summary> Scale factor</summary>
		public float Scale
		{
			// Scale is stored as WidthScale, so it also widens the glyph transform that Loaded
			// builds.
			get {return WidthScale;}
			set {WidthScale=value;}
		}

		///<summary>ENTITY TYPE: GRX Shape</summary>
		public override EntityType EntType {get {return EntityType.Shape;}}
		///<summary>Is void</summary>
		internal override bool IsVoid { get { return false; } }
		
		internal override void Traverse(CADCollection<CADImport.Professional.Marker> marker)
		{
			// Adds a single marker at the insertion point; a null list is ignored.
			if (marker == null) {return;}
			DPoint StartPoint = this.Point;
			CADImport.Professional.Marker Mr;
			Mr = new CADImport.Professional.Marker(this, 10, 0, StartPoint);
			marker.Add(Mr);
		}

		/// <summary>See CADEntity.</summary>
		protected override bool ChangeEntityExt(double dx, double dy, double dz, CADConverter conv)
		{
			// Shifts the insertion point by the offsets and reloads through the converter, so the
			// bounds follow the move.
			ajw = new DPoint(ajw.X+dx, ajw.Y+dy, ajw.Z+dz);
			conv.Loads(this);
			return true;
		}

		///<summary>Loaded</summary>
		public override void Loaded(CADConverter AConverter)
		{
			ChangeHandle(AConverter);
			BoundsRect = DRect.BadRect;
			UsesShxFont = true;
			AlignOffset = Point;
			GlyphTransform.IdentityMat();
			if (ObliqueAngle != 0)
			{
				try
				{
					// The skew goes into the shear cell of GlyphTransform. For example, SkewAngle
					// 45 with Scale 0.5 gives tan 45° / 0.5 = 2. An exception restores the
					// identity transform.
					GlyphTransform[1, 0] = Math.Tan(SkewAngle * Math.PI / 180) / Scale;
				}
				catch (System.Exception) { GlyphTransform.IdentityMat(); }
			}
			if (Style != null)
			{
				this.FontOverride = Style.PrimaryFont.ToUpper();
			}
			// FindShape can change shapeNumber, shapeName and FontOverride through ref. A nonzero
			// number then becomes the text character, so 65 gives "A".
			bool found = SHXFont.FindShape(AConverter.SHXFonts, ref shapeNumber, ref shapeName, ref FontOverride);
			if (shapeNumber != 0)
			{
				Text = ((char)shapeNumber).ToString();
			}
			LayoutText = Text;
			// Layout runs only when a shape was found with a nonempty font name. Exceptions are
			// swallowed, so the bounds keep whatever was set before the failure, starting from
			// BadRect.
			if ((found) && (FontOverride != string.Empty))
			{
				CADCollection<SHXVertex> Vertex = new CADCollection<SHXVertex>();
				FontParams aCB;
				aCB = new FontParams();
				try
				{
					LayoutGlyphsWithSymbols(LayoutText, string.Empty, Vertex, ref aCB, SymbolMap);

					if (Vertex.Count > 0)
					{
						LayoutGlyphs(LayoutText, string.Empty, null, ref aCB);
						ApplyFontMetrics(aCB);
						BoundsRect = new DRect(aCB.left, aCB.top, aCB.right, aCB.bottom);
						// Transform order: scale by Height times width scale and Height, then
						// extrusion and rotation, then the move to the insertion point.
						GlyphTransform = new CADMatrix(new DPoint(Height * Scale, Height, 1), DPoint.Empty);
						GlyphTransform *= CADExtrusion.MatFromExtr(Extrusion, Rotation);
						GlyphTransform *= new CADMatrix(DPoint.One, StartPoint);
						BoundsRect.TransRectCorners(GlyphTransform);
					}
				}
				catch (System.Exception )
				{
				}
				finally
				{
					Vertex.Clear();
				}
			}
		}

		///<summary>Copy specified entity to current one</summary>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			if (source is CADShape)
			{
				this.ShapeName = ((CADShape)source).ShapeName;
			}
		}
	}
}
