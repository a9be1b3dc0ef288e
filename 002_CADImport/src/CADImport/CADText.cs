using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Text;
using App.Registration;
using b;

namespace CADImport
{
	/// <summary>
	/// This class responsible for DXF entity.
	/// </summary>
	[Serializable()]
	public class CADText : CADCustomVertex
	{
		internal string FontNameRaw;

		internal string BigFontName;

		internal DRect BoundsRect;

		internal DRect BaselineRect;

		internal double VerticalGap;

		internal bool IsFractionStack;

		private byte horizontalAlign;

		internal double BaseHeight;

		internal CADMText MTextFallback;

		internal float SkewAngle;

		internal float RotationAngle;

		internal float WidthScale;

		internal DPoint AlignOffset;

		internal CADStyle AppliedStyle;

		protected string TextContent;

		internal byte VAlignCode;

		internal bool UsesWinFont;

		internal bool IsItalic;

		internal bool IsBold;

		internal bool IsUnderline;

		internal bool IsStrikeout;

		internal bool IsFitToWidth;

		internal DPoint InsertionPoint;

		private DPoint extrusion;

		internal bool isMTextPart;

		private byte generationFlags;

		internal FontMetricsHolder Metrics;

		internal string UnicodeContent;

		internal bool HasUnicodeContent;

		internal bool UsesShxFont;

		internal string FontOverride;

		internal string LayoutText;

		internal string ShxGlyphText;

		internal CADMatrix GlyphTransform;

		internal float StackHeight;

		internal double lineWeightValue;

		internal int SpareCount;

		private DPoint mirrorFactors;

		private double mirrorBase;

		internal double TrailingGap;

		internal double LeadingOffset;

		internal double AscentOffset;

		internal int PrimaryIndex;

		internal int SecondaryIndex;

		/// <summary>
		/// Не используется.
		/// </summary>
		internal bool IsDirty;

		private string displaySymbols;

		internal List<int> ReversedRuns;

		internal JustificationType JustificationMode;

		private List<SHXSymbolType> symbolMap;

		/// <summary>
		/// Cleans allocated memory.
		/// </summary>
		public override void Dispose()
		{
			FontNameRaw = null;
			// The CADMText and Metrics are owned by this text and disposed with it.
			CADConst.DisposeObject((IDisposable)MTextFallback);
			MTextFallback = null;
			AppliedStyle = null;
			TextContent = null;
			CADConst.DisposeObject((IDisposable)Metrics);
			Metrics = null;
			UnicodeContent = null;
			FontOverride = null;
			LayoutText = null;
			ShxGlyphText = null;
			base.Dispose();
		}

		/// <summary>
		/// Set or get SHX symbols type.
		/// </summary>
		internal List<SHXSymbolType> SymbolMap
		{
			set
			{
				symbolMap = value;
			}
			get
			{
				return symbolMap;
			}
		}

		/// <summary>
		/// Set or get entity selection.
		/// </summary>
		public override bool Selected
		{
			set
			{
				this.selected = value;
				// Selection is mirrored to the CADMText so both highlight together.
				if (MTextFallback != null)
				{
					MTextFallback.Selected = value;
				}
			}
			get
			{
				return this.selected;
			}
		}

		/// <summary>
		/// Get or set entity transformation matrix if the entity is SHX converted.
		/// </summary>
		internal CADMatrix SHXMatrix
		{
			set
			{
				GlyphTransform = value;
			}
			get
			{
				return GlyphTransform;
			}
		}

		/// <summary>
		/// Check for vertical of text entity.
		/// </summary>
		internal bool IsVertical => Style != null && Style.Vertical;

		/// <summary>
		/// Coping entity from the source.
		/// </summary>
		/// <param name="source">
		/// Source entity.
		/// </param>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			if (!(source is CADText))
			{
				return;
			}
			CADText cADText = source as CADText;
			FontNameRaw = cADText.FontNameRaw;
			BoundsRect = cADText.BoundsRect;
			horizontalAlign = cADText.horizontalAlign;
			BaseHeight = cADText.BaseHeight;
			MTextFallback = cADText.MTextFallback;
			SkewAngle = cADText.SkewAngle;
			RotationAngle = cADText.RotationAngle;
			WidthScale = cADText.WidthScale;
			AlignOffset = cADText.AlignOffset;
			AppliedStyle = cADText.AppliedStyle;
			TextContent = cADText.TextContent;
			VAlignCode = cADText.VAlignCode;
			UsesWinFont = cADText.UsesWinFont;
			IsItalic = cADText.IsItalic;
			IsBold = cADText.IsBold;
			IsUnderline = cADText.IsUnderline;
			IsStrikeout = cADText.IsStrikeout;
			IsFitToWidth = cADText.IsFitToWidth;
			InsertionPoint = cADText.InsertionPoint;
			extrusion = cADText.extrusion;
			isMTextPart = cADText.isMTextPart;
			generationFlags = cADText.generationFlags;
			// Metrics is cloned, while the CADMText and style are shared by reference. When the
			// source has no Metrics, this entity keeps its own.
			if (cADText.Metrics != null)
			{
				Metrics = (FontMetricsHolder)cADText.Metrics.Clone();
			}
			this.color = cADText.color;
			UnicodeContent = cADText.UnicodeContent;
			HasUnicodeContent = cADText.HasUnicodeContent;
			UsesShxFont = cADText.UsesShxFont;
			FontOverride = cADText.FontOverride;
			LayoutText = cADText.LayoutText;
			ShxGlyphText = cADText.ShxGlyphText;
			SHXMatrix = cADText.SHXMatrix;
			GlyphTransform = cADText.GlyphTransform;
			StackHeight = cADText.StackHeight;
			lineWeightValue = cADText.lineWeightValue;
			JustificationMode = cADText.JustificationMode;
		}

		/// <summary>
		/// Add markers to markers list.
		/// </summary>
		/// <param name="Data">
		/// List of markers.
		/// </param>
		internal override void AddMarker(CADCollection<Professional.Marker> Data)
		{
			if (!CADImage.fzu() && Data != null)
			{
				DPoint point = Point1;
				Data.Add(new Professional.Marker(this, 10, 0, point));
			}
		}

		/// <summary>
		/// Change the entity on vector in case of selection.
		/// </summary>
		/// <param name="dx">
		/// Vector X coordinate.
		/// </param>
		/// <param name="dy">
		/// Vector Y coordinate.
		/// </param>
		/// <param name="dz">
		/// Vector Z coordinate.
		/// </param>
		/// <param name="conv">
		/// Converter reference.
		/// </param>
		/// <returns>
		/// True if successfull otherwise false.
		/// </returns>
		protected override bool ChangeEntityExt(double dx, double dy, double dz, CADConverter conv)
		{
			DPoint point = Point1;
			// Both points move by the same vector so alignment and rotation are kept. The
			// converter then recomputes the layout.
			point = new DPoint(point.X + dx, point.Y + dy, point.Z + dz);
			Point1 = point;
			point = Point;
			point = new DPoint(point.X + dx, point.Y + dy, point.Z + dz);
			Point = point;
			conv.Loads(this);
			return true;
		}

		/// <summary>
		/// Checks if entity has 2 points.
		/// </summary>
		/// <param name="pts">
		/// List of entity points.
		/// </param>
		/// <param name="conv">
		/// Converter reference.
		/// </param>
		/// <returns>
		/// True if successfull otherwise false.
		/// </returns>
		protected override bool ChangeEntityExt(DPoint[] pts, CADConverter conv)
		{
			// Left and baseline texts move ajw, other texts move InsertionPoint. The converter
			// then recomputes the layout.
			if (horizontalAlign == 0 && VAlignCode == 0)
			{
				ajw = pts[0];
			}
			else
			{
				InsertionPoint = pts[0];
			}
			conv.Loads(this);
			return true;
		}

		/// <summary>
		/// Get or set entity lineweight.
		/// </summary>
		public override double LineWeight
		{
			set
			{
				lineWeightValue = value;
			}
			get
			{
				return lineWeightValue;
			}
		}

		/// <summary>
		/// Checks if entity has second point.
		/// </summary>
		internal bool HasSecond => Point1.X != -9.382356058112E+13 && !(Point1.Y == -9.382356058112E+13);

		/// <summary>
		/// Gets entity type.
		/// </summary>
		public override EntityType EntType => EntityType.Text;

		/// <summary>
		/// Get or set text style.
		/// </summary>
		public FontStyle TextStyle
		{
			set
			{
				IsBold = (value & FontStyle.Bold) != 0;
				IsItalic = (value & FontStyle.Italic) != 0;
				IsUnderline = (value & FontStyle.Underline) != 0;
				IsStrikeout = (value & FontStyle.Strikeout) != 0;
			}
			get
			{
				FontStyle fontStyle = FontStyle.Regular;
				if (IsBold)
				{
					fontStyle |= FontStyle.Bold;
				}
				if (IsItalic)
				{
					fontStyle |= FontStyle.Italic;
				}
				if (IsUnderline)
				{
					fontStyle |= FontStyle.Underline;
				}
				if (IsStrikeout)
				{
					fontStyle |= FontStyle.Strikeout;
				}
				return fontStyle;
			}
		}

		/// <summary>
		/// Get or set font name.
		/// </summary>
		public string FontName
		{
			set
			{
				FontNameRaw = value;
			}
			get
			{
				// Mtext parts and unstyled texts report the raw name. Styled texts report the
				// style's arl, or arp when arl is empty.
				if (AppliedStyle == null || isMTextPart)
				{
					return FontNameRaw;
				}
				if (AppliedStyle.arl != string.Empty)
				{
					return AppliedStyle.arl;
				}
				return AppliedStyle.arp;
			}
		}

		/// <summary>
		/// Gets if text inversion.
		/// </summary>
		public bool Backward
		{
			get
			{
				if (isMTextPart)
				{
					return false;
				}
				return (generationFlags & 2) != 0;
			}
		}

		/// <summary>
		/// Get or set horizontal alignment.
		/// </summary>
		public byte HAlign
		{
			set
			{
				horizontalAlign = value;
			}
			get
			{
				return horizontalAlign;
			}
		}

		/// <summary>
		/// Get or set font height.
		/// </summary>
		public double Height
		{
			set
			{
				BaseHeight = value;
			}
			get
			{
				return BaseHeight;
			}
		}

		/// <summary>
		/// Get or set text oblique angle.
		/// </summary>
		public float ObliqueAngle
		{
			set
			{
				// 90 is stored as 0 because the shear uses its tangent, which has no finite value
				// at 90°.
				if (value == 90f)
				{
					SkewAngle = 0f;
				}
				else
				{
					SkewAngle = value;
				}
			}
			get
			{
				return SkewAngle;
			}
		}

		/// <summary>
		/// Apply style.
		/// </summary>
		/// <param name="style">
		/// Style object.
		/// </param>
		public void ApplyStyle(CADStyle style)
		{
			if (style != null)
			{
				ObliqueAngle = style.ObliqueAngle;
				Style = style;
				WidthScale = style.WidthFactor;
			}
		}

		/// <summary>
		/// Get or set text rotation.
		/// </summary>
		public float Rotation
		{
			set
			{
				RotationAngle = value;
			}
			get
			{
				return RotationAngle;
			}
		}

		/// <summary>
		/// Get or set x scale.
		/// </summary>
		public float XScale
		{
			set
			{
				// Zero and negative scales fall back to 1.
				if (value > 0f)
				{
					WidthScale = value;
				}
				else
				{
					WidthScale = 1f;
				}
			}
			get
			{
				return WidthScale;
			}
		}

		/// <summary>
		/// Gets text start point.
		/// </summary>
		public DPoint StartPoint => AlignOffset;

		/// <summary>
		/// Get or set text style.
		/// </summary>
		public CADStyle Style
		{
			set
			{
				if (value != null)
				{
					AppliedStyle = value;
				}
			}
			get
			{
				return AppliedStyle;
			}
		}

		/// <summary>
		/// Get or set entity text.
		/// </summary>
		public string Text
		{
			set
			{
				if (isMTextPart)
				{
					TextContent = CADConst.boa(value, false);
				}
				else
				{
					TextContent = CADConst.boa(value, true);
				}
			}
			get
			{
				return TextContent;
			}
		}

		/// <summary>
		/// Gets and skews and plane mirrored text attribute.
		/// </summary>
		public bool UpsideDown
		{
			get
			{
				if (AppliedStyle != null && !InsideMText)
				{
					// The style's generation flags are combined with the entity's only for
					// standalone text. Bit 2 means backward and bit 4 means upside down.
					return ((generationFlags | AppliedStyle.TextGenFlags) & 4) != 0;
				}
				return (generationFlags & 4) != 0;
			}
		}

		/// <summary>
		/// Get or set vertical alignment.
		/// </summary>
		public byte VAlign
		{
			set
			{
				VAlignCode = value;
			}
			get
			{
				return VAlignCode;
			}
		}

		/// <summary>
		/// Check font.
		/// </summary>
		internal bool WinFont => UsesWinFont;

		/// <summary>
		/// Точка текста (то же, что Point)
		/// </summary>
		internal ref DPoint TextPoint => ref ajw;

		/// <summary>
		/// Середина текста (центр его границ)
		/// </summary>
		internal DPoint CenterPt => Box.Center;

		/// <summary>
		/// Get or set first text point.
		/// </summary>
		public DPoint Point1
		{
			set
			{
				InsertionPoint = value;
			}
			get
			{
				return InsertionPoint;
			}
		}

		/// <summary>
		/// Get or set text extrusion.
		/// </summary>
		public DPoint Extrusion
		{
			set
			{
				extrusion = value;
			}
			get
			{
				return extrusion;
			}
		}

		/// <summary>
		/// Get whether entity inside mtext entity.
		/// </summary>
		public bool InsideMText => isMTextPart;

		/// <summary>
		/// Unicode text string.
		/// </summary>
		public string UnicodeText => UnicodeContent;

		/// <summary>
		/// Gets True if has unicode string.
		/// </summary>
		public bool IsUnicodeText => HasUnicodeContent;

		/// <summary>
		/// Glyph text generation.
		/// </summary>
		internal byte Generation
		{
			set
			{
				SetGeneration(value);
			}
			get
			{
				return GetGeneration();
			}
		}

		/// <summary>
		/// Check if SHX font.
		/// </summary>
		public bool IsSHXFont => UsesShxFont;

		/// <summary>
		/// Check for empty string.
		/// </summary>
		internal bool IsEmpty
		{
			get
			{
				bool flag = true;
				if (TextContent != null)
				{
					flag = TextContent.Length == 0;
				}
				if (UnicodeContent != null)
				{
					flag &= UnicodeContent.Length == 0;
				}
				return flag;
			}
		}

		/// <summary>
		/// Check for empty string.
		/// </summary>
		internal virtual bool IsVoid
		{
			get
			{
				bool flag = true;
				if (TextContent != null)
				{
					// Whitespace-only text counts as void here but not as empty in IsEmpty. A null
					// string counts as empty or void.
					flag = TextContent.Trim().Length == 0;
				}
				if (UnicodeContent != null)
				{
					flag &= UnicodeContent.Trim().Length == 0;
				}
				return flag;
			}
		}

		/// <summary>
		/// Check for unicode symbol.
		/// </summary>
		/// <param name="source">
		/// String to check.
		/// </param>
		/// <returns>
		/// Cheked string.
		/// </returns>
		private string ReplaceHardSpaces(string source)
		{
			if (isMTextPart)
			{
				// Only inside mtext does the two-character sequence \~ become a single space.
				return source.Replace("\\~", " ");
			}
			return source;
		}

		/// <summary>
		/// Get associated entities thickness.
		/// </summary>
		internal override double Thickness => lineWeightValue;

		/// <summary>
		/// Get entities text boundary box.
		/// </summary>
		public override DRect Box => BoundsRect;

		/// <summary>
		/// Get or set DXF entitiy name.
		/// </summary>
		public override string EntName => base.EntName + " " + TextContent;

		/// <summary>
		/// Text entity class default constructor.
		/// </summary>
		public CADText()
		{
			TextContent = string.Empty;
			BoundsRect = DRect.BadRect;
			FontOverride = string.Empty;
			LayoutText = string.Empty;
			ShxGlyphText = string.Empty;
			UnicodeContent = string.Empty;
			isMTextPart = false;
			FontNameRaw = "Arial";
			BigFontName = string.Empty;
			this.color = HeadVarStruct.DefaultValue.color;
			WidthScale = 1f;
			// This sentinel marks the second point as unset for HasSecond.
			InsertionPoint = new DPoint(-9.382356058112E+13, -9.382356058112E+13, 0.0);
			extrusion = new DPoint(0.0, 0.0, 1.0);
			HasUnicodeContent = false;
			GlyphTransform = default(CADMatrix);
			PrimaryIndex = 0;
			SecondaryIndex = 0;
			VerticalGap = 0.0;
			IsDirty = false;
			IsFractionStack = false;
			ReversedRuns = new List<int>();
			symbolMap = new List<SHXSymbolType>();
		}

		/// <summary>
		/// Analysis second point and determine height, oblique angle and justification.
		/// </summary>
		/// <param name="aWidth">
		/// Width percentage of entity text.
		/// </param>
		/// <param name="about">
		/// Above text percentage of entity text.
		/// </param>
		/// <param name="aunder">
		/// Below text percentage of entity text.
		/// </param>
		private void ApplyJustification(double aWidth, double about, double aunder)
		{
			AlignOffset = DPoint.Empty;
			DPoint point;
			if ((horizontalAlign | VAlignCode) == 0)
			{
				point = ajw;
			}
			else
			{
				point = InsertionPoint;
			}
			switch (horizontalAlign)
			{
			case 1:
			case 4:
				// Centre (1) and middle (4) shift left by half the scaled width, for example width
				// 10 with WidthScale 0.8 gives −4. Right (2) shifts by the full width, here −8,
				// and only for a positive width.
				AlignOffset.X = -aWidth * (double)WidthScale / 2.0;
				break;
			case 2:
				if (aWidth > 0.0)
				{
					AlignOffset.X = -aWidth * (double)WidthScale;
				}
				break;
			}
			// For aligned (3) and fit (5), the factor is the distance between the two points
			// divided by aWidth, for example 20 / 10 = 2. Aligned scales both height and width.
			// For fit with baseline alignment, WidthScale is replaced by the factor instead of
			// being multiplied by it.
			if (aWidth > 0.0 && (horizontalAlign == 3 || horizontalAlign == 5))
			{
				point = ajw;
				DPoint aSource2D = new DPoint(InsertionPoint.X - ajw.X, InsertionPoint.Y - ajw.Y, InsertionPoint.Z - ajw.Z);
				float num = (float)(Math.Sqrt(CADMath.Sqr(aSource2D.X) + CADMath.Sqr(aSource2D.Y)) / aWidth);
				if (horizontalAlign == 3)
				{
					BaseHeight *= num;
					about *= num;
				}
				WidthScale *= num;
				if (horizontalAlign == 5 && VAlignCode == 0)
				{
					RotationAngle = 0f;
					// Atan2 is used only when both components are nonzero. A vertical vector gives
					// 90 going up and 270 going down. Horizontal and zero-length vectors leave the
					// angle at 0.
					if (aSource2D.X != 0.0 && aSource2D.Y != 0.0)
					{
						RotationAngle = (float)CADConst.bnx(Math.Atan2(aSource2D.Y, aSource2D.X));
					}
					else if (aSource2D.X == 0.0 && aSource2D.Y != 0.0)
					{
						RotationAngle = 90f + 180f * (float)Convert.ToInt32(Math.Sign(aSource2D.Y) == -1);
					}
					WidthScale = num;
				}
				FlipRotation();
			}
			switch (VAlignCode)
			{
			// Example with above 3: top (1) gives +1, middle (2) gives −1.5, and 3 or 4 give −3.
			// horizontalAlign 4 then replaces Y with −aunder/2.
			case 0:
				AlignOffset.Y = 0.0;
				break;
			case 1:
				AlignOffset.Y = about / 3.0;
				break;
			case 2:
				AlignOffset.Y = (0.0 - about) / 2.0;
				break;
			case 3:
			case 4:
				AlignOffset.Y = 0.0 - about;
				break;
			}
			if (horizontalAlign == 4)
			{
				AlignOffset.Y = (0.0 - aunder) / 2.0;
			}
			// The offset is rotated before it is added to the base point. Z comes from the base
			// point alone.
			AlignOffset = AlignOffset.Rotate(RotationAngle);
			AlignOffset = new DPoint(AlignOffset.X + point.X, AlignOffset.Y + point.Y, point.Z);
			if (DPoint.Extruded(extrusion))
			{
				CADConst.bnx(ref AlignOffset, extrusion);
			}
		}

		/// <summary>
		/// Create SHX glyphs mask for entity.
		/// </summary>
		/// <param name="AConverted">
		/// Converter object reference.
		/// </param>
		/// <param name="proc">
		/// Delegate, which performs creating the entities list.
		/// </param>
		/// <param name="procOne">
		/// Delegate, which performs creating the entities list.
		/// </param>
		internal override void ProcessEntity(CADConverter AConverted, CADEntityProc proc, CADEntityProc procOne)
		{
			if (!AConverted.sortedFlag && ((CADEntity)this).ahv(AConverted))
			{
				// When a CADMText exists, it is emitted in place of this text.
				if (MTextFallback == null)
				{
					proc(this);
				}
				else
				{
					MTextFallback.agk(AConverted, proc, procOne);
				}
			}
		}

		/// <summary>
		/// Mirror text.
		/// </summary>
		private void FlipRotation()
		{
			// Only TrueType text that is both backward and upside down turns by 180°, for example
			// 200 becomes 20 and 30 becomes 210.
			if (!UsesShxFont && Backward && UpsideDown)
			{
				if (RotationAngle > 180f)
				{
					RotationAngle -= 180f;
				}
				else
				{
					RotationAngle += 180f;
				}
			}
		}

		/// <summary>
		/// Codepage to string.
		/// </summary>
		/// <param name="name">
		/// Source string.
		/// </param>
		/// <param name="aCodePage">
		/// Codepage.
		/// </param>
		/// <returns>
		/// Converted string.
		/// </returns>
		internal static string RemapEncoding(string name, int aCodePage)
		{
			// When the code page already matches, the input is returned unchanged. Otherwise each
			// byte of the default encoding becomes one char of the same value, for example byte
			// 0xE9 becomes U+00E9.
			if (Encoding.Default.CodePage == aCodePage)
			{
				return name;
			}
			byte[] bytes = Encoding.Default.GetBytes(name);
			string text = string.Empty;
			for (int i = 0; i < bytes.Length; i++)
			{
				char c = Convert.ToChar(bytes[i]);
				text += c;
			}
			return text;
		}

		/// <summary>
		/// Convert text to SHX glyphs.
		/// </summary>
		/// <param name="st">
		/// Current string.
		/// </param>
		/// <param name="ast">
		/// String for unicode SHX.
		/// </param>
		/// <param name="tg">
		/// List of vertices.
		/// </param>
		/// <param name="vs">
		/// Font parameters.
		/// </param>
		/// <param name="symMap">
		/// SHX symbols type.
		/// </param>
		internal void LayoutGlyphsWithSymbols(string st, string ast, CADCollection<SHXVertex> tg, ref FontParams vs, List<SHXSymbolType> symMap)
		{
			// Nothing is measured when aia is null. The font is picked from the style's arq when
			// there is no override, then from the override with the big font, and otherwise from
			// the style name, which requires AppliedStyle.
			if (aia != null)
			{
				if (FontOverride == string.Empty && AppliedStyle != null && AppliedStyle.arq != null)
				{
					SHXFont.MeasureStyledText(aia.SHXFonts, AppliedStyle.arq, st, ast, false, Backward, tg, TextStyle, IsFitToWidth, ref vs.above, ref vs.below, ref vs.left, ref vs.bottom, ref vs.right, ref vs.top, aia.headerVars.CodePage, symMap);
				}
				else if (FontOverride != string.Empty)
				{
					SHXFont.MeasureFontPair(aia.SHXFonts, FontOverride, BigFontName, st, ast, false, Backward, tg, TextStyle, IsFitToWidth, ref vs.above, ref vs.below, ref vs.left, ref vs.bottom, ref vs.right, ref vs.top, aia.headerVars.CodePage, symMap);
				}
				else
				{
					SHXFont.MeasureStyleText(aia.SHXFonts, AppliedStyle.Name, st, ast, tg, TextStyle, IsFitToWidth, ref vs.above, ref vs.below, ref vs.left, ref vs.bottom, ref vs.right, ref vs.top, symMap);
				}
			}
		}

		/// <summary>
		/// Transform points and adds the resulting point to the list.
		/// </summary>
		/// <param name="ALst">
		/// The listed.
		/// </param>
		/// <param name="matr">
		/// The matr.
		/// </param>
		/// <param name="SourcePoint">
		/// The source point.
		/// </param>
		private void AddTransformedPoint(CADCollection<DPoint> ALst, CADMatrix matr, CAD2DPoint SourcePoint)
		{
			DPoint item = default(DPoint);
			item.X = SourcePoint.X * matr[0, 0] + SourcePoint.Y * matr[1, 0] + matr[3, 0];
			item.Y = SourcePoint.X * matr[0, 1] + SourcePoint.Y * matr[1, 1] + matr[3, 1];
			item.Z = SourcePoint.X * matr[0, 2] + SourcePoint.Y * matr[1, 2] + matr[3, 2];
			ALst.Add(item);
		}

		/// <summary>
		/// Transform points and adds the resulting point to the list.
		/// </summary>
		/// <param name="ALst">
		/// The listed.
		/// </param>
		/// <param name="matr">
		/// The matr.
		/// </param>
		/// <param name="SourcePoint">
		/// The source point.
		/// </param>
		private void AddTransformedPoint(CADCollection<DPoint> ALst, CADMatrix matr, SHXVertex SourcePoint)
		{
			// This overload rounds X and Y to whole numbers and writes Z as 0. The CAD2DPoint
			// overload keeps full precision and the Z term.
			ALst.Add(new DPoint(Math.Round(SourcePoint.x * matr[0, 0] + SourcePoint.y * matr[1, 0] + matr[3, 0]), Math.Round(SourcePoint.x * matr[0, 1] + SourcePoint.y * matr[1, 1] + matr[3, 1]), 0.0));
		}

		/// <summary>
		/// Convert SHX spline.
		/// </summary>
		/// <param name="ALst">
		/// Destination collection of vertises.
		/// </param>
		/// <param name="Matr">
		/// Matrix.
		/// </param>
		/// <param name="Center">
		/// Spline source center point.
		/// </param>
		/// <param name="End">
		/// Spline source end point.
		/// </param>
		/// <param name="Pos2D">
		/// Determines if point is 2D.
		/// </param>
		private void AddArcPoints(CADCollection<DPoint> ALst, CADMatrix Matr, SHXVertex Center, SHXVertex End, bool Pos2D)
		{
			// Each of the 47 steps turns by a 47th of the included angle 4·atan(bulge). The centre
			// lies on the chord's perpendicular at 0.5·(1/bulge − bulge) chord lengths from the
			// midpoint. Example: bulge 1 gives a half circle with step π/47 and the centre exactly
			// at the chord midpoint. The caller passes only vertices with a nonzero bulge, so the
			// division cannot hit zero.
			double num = 4.0 * Math.Atan(Center.bulge) / 47.0;
			double num2 = Math.Cos(num);
			double num3 = Math.Sin(num);
			double num4 = 0.5 * (1.0 / Center.bulge - Center.bulge);
			double x = (Center.x + End.x - num4 * (Center.y - End.y)) * 0.5;
			double y = (Center.y + End.y + num4 * (Center.x - End.x)) * 0.5;
			double x2 = End.x;
			double y2 = End.y;
			SHXVertex SourcePoint = default(SHXVertex);
			// The walk starts at End, the previous vertex, and rotates about the centre, so the
			// last of the 47 points lands on Center's own position.
			for (int i = 0; i < 47; i++)
			{
				SourcePoint.x = x + (x2 - x) * num2 - (y2 - y) * num3;
				SourcePoint.y = y + (x2 - x) * num3 + (y2 - y) * num2;
				if (Pos2D)
				{
					AddTransformedPoint(ALst, Matr, SourcePoint.pos);
				}
				else
				{
					AddTransformedPoint(ALst, Matr, SourcePoint);
				}
				x2 = SourcePoint.x;
				y2 = SourcePoint.y;
			}
		}

		/// <summary>
		/// Convert SHX text to glyphs path.
		/// </summary>
		/// <param name="afntl">
		/// List of SHX font layouts.
		/// </param>
		/// <param name="ALstLst">
		/// List of paths.
		/// </param>
		/// <param name="secondTransMatr">
		/// Transformation matrix.
		/// </param>
		/// <param name="lineDist">
		/// List of entity vertices in case of multyline text.
		/// </param>
		internal void BuildOutlines(SHXFontList afntl, CADCollection<CADCollection<DPoint>> ALstLst, CADMatrix secondTransMatr, ArrayList lineDist)
		{
			if (ALstLst == null)
			{
				return;
			}
			CADCollection<SHXVertex> CADCollection2 = new CADCollection<SHXVertex>();
			FontParams vs = default(FontParams);
			try
			{
				LayoutGlyphsWithSymbols(LayoutText, ShxGlyphText, CADCollection2, ref vs, SymbolMap);
				if (CADCollection2.Count <= 0)
				{
					return;
				}
				int num = 0;
				int num2 = 0;
				CADCollection<DPoint> aLst = null;
				CADMatrix matr;
				if (vs.above != 0.0)
				{
					// Scales glyph units so that vs.above maps to Height, for example Height 2.5
					// with above 10 gives 0.25. A zero above keeps unit scale rather than dividing
					// by zero. The scale is applied before SHXMatrix and then secondTransMatr.
					double d = Height / vs.above;
					matr = CADMatrix.StdMat(new DPoint(d, d, 1.0), DPoint.Empty);
				}
				else
				{
					matr = CADMatrix.StdMat(new DPoint(1.0, 1.0, 1.0), DPoint.Empty);
				}
				matr *= SHXMatrix;
				matr *= secondTransMatr;
				// A null lineDist selects full-precision points. A non-null list selects rounded
				// points with per-line point counts.
				bool pos2D = lineDist == null;
				aLst = new CADCollection<DPoint>();
				ALstLst.Add(aLst);
				if (pos2D)
				{
					AddTransformedPoint(aLst, matr, CADCollection2[0].pos);
				}
				else
				{
					AddTransformedPoint(aLst, matr, CADCollection2[0]);
				}
				for (int i = 1; i < CADCollection2.Count; i++)
				{
					SHXVertex center = CADCollection2[i];
					SHXVertex shxVertex = CADCollection2[i - 1];
					if (center.penDown)
					{
						if (center.bulge == 0.0)
						{
							if (pos2D)
							{
								AddTransformedPoint(aLst, matr, center.pos);
							}
							else
							{
								AddTransformedPoint(aLst, matr, center);
							}
						}
						else
						{
							AddArcPoints(aLst, matr, center, shxVertex, pos2D);
						}
						continue;
					}
					// A pen-up vertex starts a new path. In 2D mode, a path holding a single point
					// is cleared and reused, while a longer path is left in ALstLst and a fresh
					// list is appended for the new stroke.
					if (pos2D)
					{
						int count = aLst.Count;
						if (count != 0)
						{
							if (count == 1)
							{
								aLst.Clear();
							}
							else
							{
								aLst = new CADCollection<DPoint>();
								ALstLst.Add(aLst);
							}
						}
					}
					else
					{
						// Half the number of points added since the last recorded break. A run is
						// kept and its count recorded in lineDist only when this exceeds 1;
						// otherwise its points are removed. Example: num = 10 and Count = 16 give
						// (16 − 10) >> 1 = 3, which is recorded, and num moves to 16.
						num2 = aLst.Count - num >> 1;
						if (num2 > 1)
						{
							lineDist.Add(num2);
							num = aLst.Count;
						}
						else
						{
							aLst.RemoveRange(num, aLst.Count - num);
						}
					}
					if (pos2D)
					{
						AddTransformedPoint(aLst, matr, center.pos);
					}
					else
					{
						AddTransformedPoint(aLst, matr, center);
					}
				}
				if (pos2D)
				{
					// The last path is dropped together with its ALstLst entry when it holds no
					// more than one point, so every path left behind has at least two points.
					if (aLst.Count >= 0 && aLst.Count <= 1)
					{
						aLst.Clear();
						ALstLst.RemoveAt(ALstLst.Count - 1);
					}
				}
				else
				{
					num2 = aLst.Count - num >> 1;
					if (num2 > 1)
					{
						lineDist.Add(num2);
					}
					else
					{
						aLst.RemoveRange(num, aLst.Count - num);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Convert text to SHX glyphs.
		/// </summary>
		/// <param name="st">
		/// Current string.
		/// </param>
		/// <param name="ast">
		/// String for unicode SHX.
		/// </param>
		/// <param name="tg">
		/// List of vertices.
		/// </param>
		/// <param name="vs">
		/// Font parameters.
		/// </param>
		internal void LayoutGlyphs(string st, string ast, CADCollection<SHXVertex> tg, ref FontParams vs)
		{
			LayoutGlyphsDetailed(st, ast, tg, ref vs, symbolMap);
		}

		/// <summary>
		/// Convert text to SHX glyphs.
		/// </summary>
		/// <param name="st">
		/// Current string.
		/// </param>
		/// <param name="ast">
		/// String for unicode SHX.
		/// </param>
		/// <param name="tg">
		/// List of vertices.
		/// </param>
		/// <param name="vs">
		/// Font parameters.
		/// </param>
		/// <param name="symMap">
		/// SHX symbols type.
		/// </param>
		internal void LayoutGlyphsDetailed(string st, string ast, CADCollection<SHXVertex> tg, ref FontParams vs, List<SHXSymbolType> symMap)
		{
			if (aia != null)
			{
				if (FontOverride == string.Empty && AppliedStyle != null && AppliedStyle.arq != null)
				{
					SHXFont.MeasureStyleFromTable(aia.SHXFonts, AppliedStyle.arq, st, ast, false, TextStyle, IsFitToWidth, ref vs.above, ref vs.below, ref vs.width, ref vs.height, ref vs.left, ref vs.bottom, ref vs.right, ref vs.top, ref vs.after, aia.headerVars.CodePage, symMap);
				}
				else if (FontOverride != string.Empty)
				{
					SHXFont.MeasureNamedFont(aia.SHXFonts, FontOverride, BigFontName, st, ast, false, TextStyle, IsFitToWidth, ref vs.above, ref vs.below, ref vs.width, ref vs.height, ref vs.left, ref vs.bottom, ref vs.right, ref vs.top, ref vs.after, aia.headerVars.CodePage, symMap);
				}
				else
				{
					SHXFont.MeasureNamedStyle(aia.SHXFonts, AppliedStyle.Name, st, ast, false, TextStyle, IsFitToWidth, ref vs.above, ref vs.below, ref vs.width, ref vs.height, ref vs.left, ref vs.bottom, ref vs.right, ref vs.top, ref vs.after, aia.headerVars.CodePage, symMap);
				}
			}
		}

		/// <summary>
		/// Convert SHX text parameters to TTF glyphs.
		/// </summary>
		/// <param name="vs">
		/// Font parameters.
		/// </param>
		internal void ApplyFontMetrics(FontParams vs)
		{
			if (Metrics != null)
			{
				// Ratio of entity height to the font's above value, for example BaseHeight 5 with
				// above 10 gives 0.5. vs.above must be nonzero. dy is zeroed when it falls below
				// CADMath.accuracy, which includes negative values.
				double num = BaseHeight / vs.above;
				Metrics.fontParams.above = vs.above * num;
				Metrics.fontParams.below = vs.below * num;
				Metrics.fontParams.width = vs.width * num;
				Metrics.fontParams.height = vs.height * num;
				Metrics.fontParams.top = vs.top * num;
				Metrics.fontParams.left = vs.left * num;
				Metrics.fontParams.bottom = vs.bottom * num;
				Metrics.fontParams.right = vs.right * num;
				Metrics.fontParams.dx = vs.after * num - Metrics.fontParams.right;
				Metrics.fontParams.dy = Metrics.fontParams.top - Metrics.fontParams.above;
				if (Metrics.fontParams.dy < CADMath.accuracy)
				{
					Metrics.fontParams.dy = 0.0;
				}
			}
		}

		/// <summary>
		/// Loads entity from the output converter.
		/// </summary>
		/// <param name="AConverter">
		/// Converter reference.
		/// </param>
		public override void Loaded(CADConverter AConverter)
		{
			base.Loaded(AConverter);
			if (MTextFallback != null)
			{
				MTextFallback = null;
			}
			UsesShxFont = false;
			if (AppliedStyle == null)
			{
				Style = AConverter.StyleByName(CADConst.bmo);
			}
			if (!isMTextPart)
			{
				UnicodeContent = string.Empty;
				ChangeByStyle(AppliedStyle);
				bool flag = false;
				if (AppliedStyle.SHXStyle != null)
				{
					// Texts with %%U or %%O in any letter case, or with these escaped code points
					// under an SHX style whose arq.bxq is set, are laid out through a CADMText.
					// This entity then takes its box from that CADMText.
					flag = AppliedStyle.arq.bxq && (TextContent.Contains("\\U+2205") || TextContent.Contains("\\U+00B0") || TextContent.Contains("\\U+00B1"));
				}
				string upper = TextContent.ToUpper();
				flag |= upper.Contains("%%U") || upper.Contains("%%O");
				if (flag)
				{
					FlipRotation();
					MTextFallback = new CADMText();
					AConverter.OnCreate(MTextFallback);
					// The style is shared with the CADMText, and the height, colour, layer and
					// line weight are copied to it.
					MTextFallback.Style = AppliedStyle;
					MTextFallback.aqf = new DPoint(WidthScale, 1.0, 1.0);
					// Left, aligned and fit texts with baseline alignment anchor at ajw. All other
					// alignments anchor at InsertionPoint, the same split that ChangeEntityExt
					// uses.
					if (VAlignCode == 0 && (horizontalAlign == 0 || horizontalAlign == 3 || horizontalAlign == 5))
					{
						MTextFallback.ajw = ajw;
					}
					else
					{
						MTextFallback.ajw = InsertionPoint;
					}
					CADExtrusion.DoExtrusion(ref MTextFallback.ajw, extrusion);
					MTextFallback.extrusion = extrusion;
					MTextFallback.aqy(RotationAngle);
					MTextFallback.Color = this.color;
					MTextFallback.Height = BaseHeight;
					MTextFallback.linkedText = this;
					MTextFallback.Align = 10;
					MTextFallback.Text = TextContent;
					MTextFallback.Layer = Layer;
					// The %%u and %%o codes are passed along with the MText underline and overline
					// on/off code pairs.
					MTextFallback.Text = CADConst.bnx(MTextFallback.Text, "%%u", $"{"\\L"}", $"{"\\l"}");
					MTextFallback.Text = CADConst.bnx(MTextFallback.Text, "%%o", $"{"\\O"}", $"{"\\o"}");
					MTextFallback.aqr = lineWeightValue;
					// The first load builds the block so its box width and first sub-text can be
					// read. This needs at least one entity in the block. The second load below
					// applies the offsets adjusted in between.
					AConverter.Loads(MTextFallback);
					LeadingOffset = ((MTextFallback.Block.Entities[0] as CADText).LeadingOffset * (double)WidthScale);
					foreach (CADText subText in MTextFallback.Block.Entities)
					{
						// Sub-texts take this entity's alignment codes rather than their own.
						subText.horizontalAlign = horizontalAlign;
						subText.VAlignCode = VAlignCode;
					}
					double num = MTextFallback.Angle * Math.PI / 180.0;
					switch (horizontalAlign)
					{
					case 1:
						// The box width is divided by WidthScale. Example: width 10 with
						// WidthScale 2 shifts the block by 2.5 for centre and by 5 for right.
						MTextFallback.Block.Offset += new DPoint(MTextFallback.Box.Width / (double)WidthScale / 2.0, 0.0, 0.0);
						break;
					case 2:
						MTextFallback.Block.Offset += new DPoint(MTextFallback.Box.Width / (double)WidthScale, 0.0, 0.0);
						break;
					}
					switch (VAlignCode)
					{
					case 0:
						MTextFallback.Block.Offset -= new DPoint(0.0, MTextFallback.storedWidth, 0.0);
						if (horizontalAlign == 4)
						{
							MTextFallback.Block.Offset += new DPoint((Point1.X - Point.X - LeadingOffset) / (double)WidthScale, Point1.Y - Point.Y, 0.0);
						}
						break;
					case 1:
					{
						CADBlock block = MTextFallback.Block;
						block.Offset -= new DPoint(0.0, MTextFallback.Box.Height - Math.Abs(MTextFallback.Box.Width * Math.Sin(num)), 0.0);
						break;
					}
					case 2:
						MTextFallback.Block.Offset -= new DPoint(0.0, MTextFallback.Height / 2.0, 0.0);
						break;
					}
					AConverter.Loads(MTextFallback);
					BoundsRect = MTextFallback.aqk;
					// The remaining layout in this method does not run for texts drawn through the
					// CADMText.
					return;
				}
				else
				{
					symbolMap.Clear();
					AConverter.entityHolder.age(TextContent, UsesWinFont, ref UnicodeContent, this, AConverter.SHXSettings.UseSHXFonts);
				}
			}
			else if (symbolMap.Count == 0)
			{
				// The symbol map of an mtext part is filled with one Undefined entry per character
				// so that its length matches UnicodeContent.
				for (int j = 0; j < UnicodeContent.Length; j++)
				{
					symbolMap.Add(SHXSymbolType.Undefined);
				}
			}
			// With no converted Unicode string, the raw text is used, and the symbol map is
			// rebuilt to match its length.
			if (UnicodeContent.Length == 0)
			{
				UnicodeContent = Text;
				symbolMap.Clear();
				for (int k = 0; k < UnicodeContent.Length; k++)
				{
					symbolMap.Add(SHXSymbolType.Undefined);
				}
			}
			BuildReversedRuns();
			// Without a second point, alignment is forced to left and baseline, so the
			// justification code never reads the unset coordinates.
			if (!HasSecond)
			{
				horizontalAlign = 0;
				VAlignCode = 0;
			}
			Converter = AConverter;
			if (Layer == null)
			{
				Layer = AConverter.LayerByName("0");
			}
			// The box stays BadRect for blank texts that are not part of an mtext.
			BoundsRect = DRect.BadRect;
			if (IsVoid && !InsideMText)
			{
				return;
			}
			string aSHX = string.Empty;
			string aUnicSHX = string.Empty;
			string aUni = string.Empty;
			double num2 = 0.0;
			// The SHX path is taken only when a style is set, the font is not TrueType, SHX use is
			// on and at least one search path exists.
			if (AppliedStyle != null && !UsesWinFont && AConverter.SHXSettings.UseSHXFonts && AConverter.SHXFonts.SearchPath.Count != 0)
			{
				aUnicSHX = Text;
				aSHX = FontOverride;
				FontParams vs = default(FontParams);
				if (aSHX == string.Empty)
				{
					aSHX = AppliedStyle.PrimaryFont;
				}
				LayoutText = aUnicSHX;
				aUni = string.Empty;
				// Big-font and Unicode SHX fonts take the glyph text through aUni and
				// ShxGlyphText. Other fonts measure LayoutText.
				if (AppliedStyle.arj.Length > 0 || BigFontName.Length > 0 || SHXFont.IsUnicodeSHX(AConverter.SHXFonts, aSHX))
				{
					if (aUnicSHX == CADConst.bng && FontNameRaw == CADConst.bni)
					{
						aUni = CADConst.bnh;
					}
					else
					{
						aUni = UnicodeContent;
					}
					if (AppliedStyle.arj.Length == 0 && aUni.Length == 0)
					{
						if (AConverter.CodePage != 0)
						{
							aUni = RemapEncoding(aUnicSHX, Converter.CodePage);
							if (aUni.Length == 0)
							{
								aUni = aUnicSHX;
							}
						}
						else
						{
							aUni = TextContent;
						}
					}
				}
				else
				{
					if (UnicodeContent.Length > 0)
					{
						LayoutText = UnicodeContent;
					}
					ShxGlyphText = string.Empty;
				}
				// Once aUni is set, LayoutText is cleared, so measurement uses ShxGlyphText alone.
				if (aUni.Length > 0)
				{
					LayoutText = string.Empty;
					ShxGlyphText = aUni;
				}
				CADCollection<SHXVertex> CADCollection2 = new CADCollection<SHXVertex>();
				try
				{
					LayoutText = ReplaceHardSpaces(LayoutText);
					ShxGlyphText = ReplaceHardSpaces(ShxGlyphText);
					LayoutGlyphsWithSymbols(LayoutText, ShxGlyphText, CADCollection2, ref vs, SymbolMap);
					if (CADCollection2.Count > 0)
					{
						// The first call fills above, below, left, bottom, right and top. This
						// second call also fills width, height and after, which ApplyFontMetrics
						// needs.
						LayoutGlyphs(LayoutText, ShxGlyphText, CADCollection2, ref vs);
						ApplyFontMetrics(vs);
						num2 = BaseHeight / vs.above;
						BoundsRect = new DRect(vs.left * num2, vs.top * num2, 0.0, vs.right * num2, vs.bottom * num2, 0.0);
						UsesShxFont = true;
						TrailingGap = (vs.after - vs.right) * num2 * (double)WidthScale;
						LeadingOffset = vs.left * num2 * (double)WidthScale;
						// The extra height of top over above is added only when top exceeds above.
						// The Convert.ToInt32 of the comparison acts as a 1 or 0 gate.
						AscentOffset = BaseHeight + num2 * (vs.top - vs.above) * (double)Convert.ToInt32(vs.above < vs.top);
						PrepareMirrorMatrix();
						if (IsFractionStack)
						{
							CADCollection2.Clear();
							List<SHXSymbolType> list = new List<SHXSymbolType>();
							for (int l = 0; l < 3; l++)
							{
								list.Add(SHXSymbolType.Undefined);
							}
							// Stacked fractions measure their baseline rectangle from a fixed
							// sample string, so its vertical extent does not depend on the actual
							// characters.
							LayoutGlyphsWithSymbols("Qhy", "Qhy", CADCollection2, ref vs, list);
							LayoutGlyphsDetailed("Qhy", "Qhy", CADCollection2, ref vs, list);
							BaselineRect = new DRect(BoundsRect.left, vs.top * num2, 0.0, BoundsRect.right, vs.bottom * num2, 0.0);
						}
						else
						{
							// num3 is the part of above that lies over top, counted only when
							// positive. num4 adds 2 glyph units when bottom is positive. num5 adds
							// two thirds of |bottom|, and only for underlined text.
							double num3 = (vs.above - vs.top) * (double)Convert.ToInt32(vs.above > vs.top);
							double num4 = (double)Convert.ToInt32(vs.bottom > 0.0) * 2.0;
							double num5 = Math.Abs(vs.bottom * 2.0 / 3.0 * (double)Convert.ToInt32(IsUnderline));
							BaselineRect = new DRect(BoundsRect.left, (vs.bottom + vs.height + num3) * num2, 0.0, BoundsRect.right, (vs.bottom - num4 - num5) * num2, 0.0);
						}
						AdjustUnderlineGap();
						ApplyMTextJustification(BoundsRect.left * mirrorFactors.X, BoundsRect.Width * mirrorFactors.X, BaseHeight * mirrorFactors.Y, mirrorBase, mirrorFactors, 0);
						// The order is width scale, then rotation about the extrusion, then
						// mirroring with translation to AlignOffset. The rotation sign flips when
						// exactly one axis is mirrored, that is when X·Y = −1.
						GlyphTransform *= new CADMatrix(new DPoint(WidthScale, 1.0, 1.0), DPoint.Empty);
						GlyphTransform *= CADExtrusion.MatFromExtr(extrusion, (float)((double)RotationAngle * mirrorFactors.X * mirrorFactors.Y));
						GlyphTransform *= new CADMatrix(new DPoint(mirrorFactors.X, mirrorFactors.Y, 1.0), AlignOffset);
						BoundsRect.TransRectCorners(GlyphTransform);
						BaselineRect.TransRectCorners(GlyphTransform);
					}
				}
				catch (Exception)
				{
					// A failure here switches the converter's shared settings from SHX to
					// TrueType, so every entity loaded afterwards also skips SHX.
					AConverter.SHXSettings.UseSHXFonts = false;
					AConverter.SHXSettings.UseTTFFonts = true;
					AConverter.SHXSettings.UseMultyTTFFonts = true;
				}
				finally
				{
					CADCollection2.Clear();
				}
			}
			if (!UsesShxFont | DRect.IsBadRect(BoundsRect))
			{
				// displaySymbols was set by BuildReversedRuns earlier in this method, and this
				// Replace relies on that order.
				UnicodeContent = UnicodeContent.Replace(char.Parse("∅"), 'Ø');
				displaySymbols = displaySymbols.Replace(char.Parse("∅"), 'Ø');
				if ((TextContent.IndexOf(CADConst.bng) == -1 || !(FontName == CADConst.bni)) && UnicodeContent.Length == 0 && aia.CodePage != 0)
				{
					UnicodeContent = TextContent;
				}
				AConverter.SHXSettings.GetFontName(this);
				HasUnicodeContent = UnicodeContent.Length > 0;
				string str = ReplaceHardSpaces(UnicodeContent);
				GlyphRenderer gtVar = TextGlyphContainer.containerOfTextGlyphs[FontNameRaw, TextStyle];
				// Glyphs are loaded for the text with hard spaces already replaced.
				gtVar.Loaded(str);
				double num6 = (double)BaseHeight * gtVar.edj / 5472.0;
				PrepareMirrorMatrix();
				GlyphTransform *= new CADMatrix(new DPoint((double)WidthScale * num6, num6, 1.0), DPoint.Empty);
				FontParams dc = default(FontParams);
				// This first measurement uses only the width scale, so the width that
				// justification needs excludes rotation and offset. The second measurement below
				// uses the full matrix.
				BoundsRect = gtVar.edo(str, GlyphTransform, ref dc);
				TransformRect(ref BoundsRect, GlyphTransform);
				if (Metrics != null)
				{
					Metrics.fontParams = dc;
				}
				// Width without the width factor, for example 8 with WidthScale 2 gives 4. It
				// stays unchanged when WidthScale is near zero.
				double num7 = BoundsRect.right - BoundsRect.left;
				if (Math.Abs(WidthScale) > CADMath.accuracy)
				{
					num7 /= (double)WidthScale;
				}
				ApplyMTextJustification(0.0, mirrorFactors.X * num7, mirrorFactors.Y * (double)BaseHeight, BoundsRect.Height, mirrorFactors, 1);
				GlyphTransform *= CADExtrusion.MatFromExtr(extrusion, (float)((double)RotationAngle * mirrorFactors.X * mirrorFactors.Y));
				GlyphTransform *= new CADMatrix(new DPoint(mirrorFactors.X, mirrorFactors.Y, 1.0), AlignOffset);
				if (Metrics != null)
				{
					BoundsRect = gtVar.edo(str, GlyphTransform, ref Metrics.fontParams);
				}
				else
				{
					Metrics = new FontMetricsHolder();
					Metrics.fontParams = default(FontParams);
					BoundsRect = gtVar.edo(str, GlyphTransform, ref Metrics.fontParams);
				}
				BaselineRect = gtVar.eds(BoundsRect);
				TransformRect(ref BoundsRect, GlyphTransform);
				TransformRect(ref BaselineRect, GlyphTransform);
				AdjustUnderlineGap();
				// Only stacked fractions keep a separate baseline rectangle. Other texts use the
				// full box.
				if (!IsFractionStack)
				{
					BaselineRect = BoundsRect;
				}
			}
			GlyphTransform.aao(12);
		}

		/// <summary>
		/// Находит ограничивающую точку для текста содержащего подчеркнутый символ c обратным порядком.
		/// </summary>
		private void AdjustUnderlineGap()
		{
			if (BoundsRect.top > BaselineRect.top && !IsFractionStack)
			{
				// The gap is half the height by which the box top exceeds the baseline top. It is
				// dropped when below a twentieth of the height, for example 0.1 for height 2.
				VerticalGap = (BoundsRect.top - BaselineRect.top) / 2.0;
				BaselineRect.top = BoundsRect.top;
				if (VerticalGap < (double)(BaseHeight / 20.0))
				{
					VerticalGap = 0.0;
				}
			}
			if (IsUnderline)
			{
				if (VerticalGap > 0.0)
				{
					double num = BoundsRect.bottom - BaselineRect.bottom;
					// For underlined text the gap is capped at the difference between the box
					// bottom and the baseline bottom.
					VerticalGap = ((!(num > VerticalGap)) ? VerticalGap : num);
				}
				BoundsRect.bottom = BaselineRect.bottom;
			}
		}

		/// <summary>
		/// "Трансформирует" боуд согласно заданной матрицы, получает новые углы бода.
		/// </summary>
		/// <param name="r">
		/// Обрамляющий бод.
		/// </param>
		/// <param name="matr">
		/// Матрица.
		/// </param>
		private void TransformRect(ref DRect r, CADMatrix matr)
		{
			r.TransRectCorners(matr);
			// Both corners take their Z from the matrix translation, whatever Z they had before.
			r.z1 = matr[3, 2];
			r.z2 = matr[3, 2];
		}

		/// <summary>
		/// Analysis second point and determine height, oblique angle and justification for the MText Entity.
		/// </summary>
		/// <param name="aLeading">
		/// Leading parameter.
		/// </param>
		/// <param name="aWidth">
		/// Width parameter of text entity.
		/// </param>
		/// <param name="about">
		/// Above parameter.
		/// </param>
		/// <param name="aunder">
		/// Below parameter.
		/// </param>
		/// <param name="Scyin">
		/// Row and column scaling factors.
		/// </param>
		/// <param name="aDir">
		/// Text direction flag.
		/// </param>
		private void ApplyMTextJustification(double aLeading, double aWidth, double about, double aunder, DPoint Scyin, int aDir)
		{
			AlignOffset = DPoint.Empty;
			bool flag = horizontalAlign == 0 || horizontalAlign == 3 || horizontalAlign == 5;
			DPoint point;
			if (flag && VAlignCode == 0)
			{
				point = Point;
				if (aWidth > 0.0)
				{
					DPoint aSource2D = new DPoint(Point1.X - Point.X, Point1.Y - Point.Y, Point1.Z - Point.Z);
					double num = Math.Sqrt(CADMath.Sqr(aSource2D.X) + CADMath.Sqr(aSource2D.Y));
					double num2 = aWidth * (double)WidthScale + LeadingOffset + TrailingGap;
					// The trailing gap is left out when the estimated length differs from the
					// point distance by more than 10% of LeadingOffset, or when there is no
					// leading. Example: width 10, scale 1, leading 0.5, trailing 0.3 give 10.8. A
					// distance of 12 differs by 1.2 > 0.05, so 10.5 is used and the factor is
					// about 1.143.
					if (Math.Abs(num2 - num) > LeadingOffset * 0.1 || LeadingOffset == 0.0)
					{
						num2 -= TrailingGap;
					}
					num2 = num / num2;
					if (horizontalAlign == 3)
					{
						BaseHeight *= num2;
						about *= num2;
						BoundsRect.Width *= num2;
					}
					if (horizontalAlign == 5)
					{
						if (aSource2D.X != 0.0 && aSource2D.Y != 0.0)
						{
							RotationAngle = (float)CADConst.bnx(Math.Atan2(aSource2D.Y, aSource2D.X));
						}
						else if (aSource2D.X == 0.0 && aSource2D.Y != 0.0)
						{
							RotationAngle = 90f + 180f * Convert.ToSingle(Math.Sign(aSource2D.Y) == -1);
						}
						WidthScale *= (float)num2;
					}
					FlipRotation();
				}
			}
			else
			{
				point = Point1;
				switch (horizontalAlign)
				{
				case 1:
				case 4:
					// Scyin.Z carries the sign from the mirror factors, so with Z = −1 a width of
					// 10 shifts by −5.
					AlignOffset.X = Scyin.Z * aWidth * (double)WidthScale / 2.0;
					break;
				case 2:
					// The right shift is skipped only when the width is negative and the X factor
					// is positive.
					if (!(aWidth < 0.0) || !(Scyin.X > 0.0))
					{
						AlignOffset.X = Scyin.Z * aWidth * (double)WidthScale;
					}
					break;
				}
			}
			switch (VAlignCode)
			{
			case 0:
				AlignOffset.Y = 0.0;
				break;
			case 1:
				AlignOffset.Y = about / 3.0;
				break;
			case 2:
				AlignOffset.Y = (0.0 - about) / 2.0;
				break;
			case 3:
			case 4:
				AlignOffset.Y = 0.0 - about;
				break;
			}
			if (horizontalAlign == 4)
			{
				// Only the TrueType call passes aDir 1, which also lifts middle-aligned text by
				// the bottom of its box.
				AlignOffset.Y = (0.0 - aunder) / 2.0 - BoundsRect.bottom * (double)aDir;
			}
			if (isMTextPart)
			{
				aLeading = 0.0 - aLeading;
			}
			// Leading is subtracted only for alignments other than left, aligned and fit, and its
			// sign is reversed inside an mtext.
			AlignOffset.X -= aLeading * (double)WidthScale * (double)Convert.ToInt32(!flag);
			AlignOffset = AlignOffset.Rotate(RotationAngle);
			AlignOffset = new DPoint(AlignOffset.X + point.X, AlignOffset.Y + point.Y, point.Z);
			if (DPoint.Extruded(Extrusion))
			{
				CADConst.bnx(ref AlignOffset, Extrusion);
			}
		}

		/// <summary>
		/// Expand the specification point.
		/// </summary>
		/// <param name="x">
		/// Position X.
		/// </param>
		/// <param name="y">
		/// Position Y.
		/// </param>
		/// <param name="matrix">
		/// Matrix.
		/// </param>
		/// <param name="r">
		/// Box.
		/// </param>
		public void ExpR(double x, double y, CADMatrix matrix, ref DRect r)
		{
			DPoint pt = new DPoint(x, y, 0.0);
			pt = matrix.PtXMat(pt);
			r.Expand(pt);
		}

		/// <summary>
		/// Expand the given frame boundary.
		/// </summary>
		/// <param name="r">
		/// Box.
		/// </param>
		/// <param name="matrix">
		/// Matrix.
		/// </param>
		private void ExpandRect(ref DRect r, CADMatrix matrix)
		{
			DRect r2 = DRect.BadRect;
			ExpR(r.left, r.top, matrix, ref r2);
			ExpR(r.left, r.top, matrix, ref r2);
			ExpR(r.left, r.bottom, matrix, ref r2);
			ExpR(r.left, r.bottom, matrix, ref r2);
			ExpR(r.right, r.top, matrix, ref r2);
			ExpR(r.right, r.top, matrix, ref r2);
			ExpR(r.right, r.bottom, matrix, ref r2);
			ExpR(r.right, r.bottom, matrix, ref r2);
			r = r2;
		}

		/// <summary>
		/// Sets the alignment of the entities.
		/// </summary>
		/// <param name="aWidth">
		/// Width of the entities.
		/// </param>
		/// <param name="about">
		/// Above parameter.
		/// </param>
		/// <param name="aunder">
		/// Below parameter.
		/// </param>
		/// <param name="Scyin">
		/// Row and column scaling factors.
		/// </param>
		private void ApplyScaledJustification(double aWidth, double about, double aunder, DPoint Scyin)
		{
			AlignOffset = DPoint.Empty;
			DPoint point;
			if ((horizontalAlign | VAlignCode) == 0)
			{
				point = ajw;
			}
			else
			{
				point = InsertionPoint;
			}
			switch (horizontalAlign)
			{
			case 1:
			case 4:
				AlignOffset.X = Scyin.Z * aWidth * (double)WidthScale / 2.0;
				break;
			case 2:
				if (!(aWidth < 0.0) || !(Scyin.X > 0.0))
				{
					AlignOffset.X = Scyin.Z * aWidth * (double)WidthScale;
				}
				break;
			}
			if (aWidth > 0.0 && (horizontalAlign == 3 || horizontalAlign == 5))
			{
				point = Point;
				DPoint aSource2D = new DPoint(InsertionPoint.X - ajw.X, InsertionPoint.Y - ajw.Y, InsertionPoint.Z - ajw.Z);
				double num = Math.Sqrt(CADMath.Sqr(aSource2D.X) + CADMath.Sqr(aSource2D.Y)) / aWidth;
				if (horizontalAlign == 3)
				{
					BaseHeight *= num;
					about *= num;
				}
				WidthScale = (float)((double)WidthScale * num);
				if (horizontalAlign == 5 && VAlignCode == 0)
				{
					RotationAngle = 0f;
					if (aSource2D.X != 0.0 && aSource2D.Y != 0.0)
					{
						RotationAngle = (float)CADConst.bnx(Math.Atan2(aSource2D.Y, aSource2D.X));
					}
					else if (aSource2D.X == 0.0 && aSource2D.Y != 0.0)
					{
						RotationAngle = 90f + 180f * Convert.ToSingle(Math.Sign(aSource2D.Y) == -1);
					}
					WidthScale = (float)num;
				}
				FlipRotation();
			}
			switch (VAlignCode)
			{
			case 0:
				AlignOffset.Y = 0.0;
				break;
			case 1:
				AlignOffset.Y = about / 3.0;
				break;
			case 2:
				AlignOffset.Y = (0.0 - about) / 2.0;
				break;
			case 3:
			case 4:
				AlignOffset.Y = 0.0 - about;
				break;
			}
			if (horizontalAlign == 4)
			{
				// Middle alignment here centres on StackHeight instead of aunder.
				AlignOffset.Y = (0.0 - StackHeight) / 2.0;
			}
			AlignOffset = AlignOffset.Rotate(RotationAngle);
			AlignOffset = new DPoint(AlignOffset.X + point.X, AlignOffset.Y + point.Y, point.Z);
			if (DPoint.Extruded(extrusion))
			{
				CADConst.bnx(ref AlignOffset, extrusion);
			}
		}

		/// <summary>
		/// Gets the sign function of the input number.
		/// </summary>
		/// <param name="aValue">
		/// Input number.
		/// </param>
		/// <returns>
		/// Can return -1, 0 or 1.
		/// </returns>
		private int SignOf(double aValue)
		{
			if (aValue < 0.0)
			{
				return -1;
			}
			if (aValue > 0.0)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Doing the horizontal of the text.
		/// </summary>
		internal void SyncInsertPoint()
		{
			// Only left and baseline texts copy Point into Point1, which keeps HasSecond true for
			// them.
			if (HAlign == 0 && VAlign == 0)
			{
				Point1 = Point;
			}
		}

		/// <summary>
		/// Prepares mirror factors and the glyph transformation matrix.
		/// </summary>
		private void PrepareMirrorMatrix()
		{
			if (UpsideDown)
			{
				mirrorFactors.Y = -1.0;
			}
			else
			{
				mirrorFactors.Y = 1.0;
			}
			// The index is 2·style backward + entity backward. 0 means neither is backward. 2
			// means only the style is backward. 1 and 3 share the default case. Entity Backward is
			// always false for mtext parts.
			switch ((Convert.ToInt32(AppliedStyle.Backward) << 1) + Convert.ToInt32(Backward))
			{
			case 0:
				mirrorFactors.X = 1.0;
				mirrorFactors.Z = -1.0;
				break;
			case 2:
				mirrorFactors.X = -1.0;
				mirrorFactors.Z = 1.0;
				break;
			default:
				mirrorFactors.X = -1.0;
				mirrorFactors.Z = -1.0;
				break;
			}
			if (UpsideDown)
			{
				mirrorBase = 2.0 * BoundsRect.bottom - BoundsRect.top;
			}
			else
			{
				mirrorBase = BoundsRect.bottom + BoundsRect.top;
			}
			// A bad box withdraws the SHX flag, so the caller falls through to the TrueType path.
			UsesShxFont = UsesShxFont && !DRect.IsBadRect(BoundsRect);
			GlyphTransform = default(CADMatrix);
			GlyphTransform.IdentityMat();
			// Without a crossover matrix, the glyph Y axis is flipped.
			if (!Converter.IsCrossoverMatrix)
			{
				GlyphTransform = CADMatrix.StdMat(new DPoint(1.0, -1.0, 1.0), DPoint.Empty);
			}
			if (SkewAngle != 0f)
			{
				try
				{
					// The shear term is tan(skew)/WidthScale, for example 15° with WidthScale 1
					// gives about 0.268.
					GlyphTransform[1, 0] = Math.Tan(CADMath.Radian(SkewAngle)) / WidthScale;
				}
				catch
				{
					GlyphTransform.IdentityMat();
				}
			}
		}

		/// <summary>
		/// Sets the alignment of the entities.
		/// </summary>
		/// <param name="aWidth">
		/// Width of the entities.
		/// </param>
		/// <param name="about">
		/// Above parameter.
		/// </param>
		/// <param name="aunder">
		/// Below parameter.
		/// </param>
		/// <param name="Scyin">
		/// Row and column scaling factors.
		/// </param>
		private void ApplyFloatJustification(float aWidth, float about, float aunder, DPoint Scyin)
		{
			AlignOffset = DPoint.Empty;
			DPoint point;
			if ((horizontalAlign | VAlignCode) == 0)
			{
				point = ajw;
			}
			else
			{
				point = InsertionPoint;
			}
			switch (horizontalAlign)
			{
			case 1:
			case 4:
				AlignOffset.X = Scyin.Z * aWidth * WidthScale / 2.0;
				break;
			case 2:
				if (!(aWidth < 0f) || !(Scyin.X > 0.0))
				{
					AlignOffset.X = Scyin.Z * aWidth * WidthScale;
				}
				break;
			}
			if (aWidth > 0f && (horizontalAlign == 3 || horizontalAlign == 5))
			{
				point = ajw;
				DPoint aSource2D = new DPoint(InsertionPoint.X - ajw.X, InsertionPoint.Y - ajw.Y, InsertionPoint.Z - ajw.Z);
				float num = (float)Math.Sqrt(CADMath.Sqr(aSource2D.X) + CADMath.Sqr(aSource2D.Y)) / aWidth;
				if (horizontalAlign == 3)
				{
					BaseHeight *= num;
					about *= num;
				}
				WidthScale *= num;
				if (horizontalAlign == 5 && VAlignCode == 0)
				{
					RotationAngle = 0f;
					if (aSource2D.X != 0.0 && aSource2D.Y != 0.0)
					{
						RotationAngle = (float)CADConst.bnx(Math.Atan2(aSource2D.Y, aSource2D.X));
					}
					else if (aSource2D.X == 0.0 && aSource2D.Y != 0.0)
					{
						RotationAngle = 90f + 180f * Convert.ToSingle(SignOf(aSource2D.Y) == -1);
					}
					WidthScale = num;
				}
				FlipRotation();
			}
			switch (VAlignCode)
			{
			case 0:
				AlignOffset.Y = 0.0;
				break;
			case 1:
				AlignOffset.Y = about / 3.0;
				break;
			case 2:
				AlignOffset.Y = -about / 2.0;
				break;
			case 3:
			case 4:
				AlignOffset.Y = -about;
				break;
			}
			if (horizontalAlign == 4)
			{
				AlignOffset.Y = -aunder / 2.0;
			}
			AlignOffset = AlignOffset.Rotate(RotationAngle);
			AlignOffset = new DPoint(AlignOffset.X + point.X, AlignOffset.Y + point.Y, point.Z);
			if (DPoint.Extruded(extrusion))
			{
				CADExtrusion.DoExtrusion(ref AlignOffset, extrusion);
			}
		}

		/// <summary>
		/// Analysis second point and determine height, oblique angle and justification for the Attribute Definition Entity.
		/// </summary>
		/// <param name="alab">
		/// Above text below parameters.
		/// </param>
		internal void ComputeRefAlignment(ref float aWidth, ref float alab, ref DPoint P, ref DPoint Q)
		{
			float num = 0f;
			// The results go out through P and Q. A VAlign of 3 leaves Q.Y unchanged, and aligned
			// and fit leave Q.X unchanged.
			P = ((horizontalAlign | VAlignCode) == 0) ? ajw : InsertionPoint;
			switch (horizontalAlign)
			{
			case 1:
			case 4:
				Q.X = (0.0 - aWidth) / 2.0;
				break;
			case 2:
				Q.X = 0.0 - aWidth;
				break;
			}
			// Widths at or below CADMath.accuracy skip the aligned and fit scaling, which prevents
			// a division by a near-zero width.
			if (aWidth > CADMath.accuracy && (horizontalAlign == 3 || horizontalAlign == 5))
			{
				P = ajw;
				DPoint aSource2D = new DPoint(InsertionPoint.X - ajw.X, InsertionPoint.Y - ajw.Y, InsertionPoint.Z - ajw.Z);
				num = (float)Math.Sqrt(CADMath.Sqr(aSource2D.X) + CADMath.Sqr(aSource2D.Y)) / aWidth;
				if (horizontalAlign == 3)
				{
					BaseHeight *= num;
					alab = alab * num;
				}
				WidthScale *= num;
				if (horizontalAlign == 5 && VAlignCode == 0)
				{
					RotationAngle = 0f;
					if (aSource2D.X != 0.0 && aSource2D.Y != 0.0)
					{
						RotationAngle = (float)CADConst.bnx(Math.Atan2(aSource2D.Y, aSource2D.X));
					}
					else if (aSource2D.X == 0.0 && aSource2D.Y != 0.0)
					{
						RotationAngle = 90f + 180f * (float)Convert.ToInt32(this.SignOf(aSource2D.Y) == -1);
					}
				}
				FlipRotation();
			}
			switch (VAlignCode)
			{
			case 0:
				Q.Y = alab * 0.8;
				break;
			case 1:
				Q.Y = alab;
				break;
			case 2:
				Q.Y = alab / 2.0;
				break;
			}
			if (horizontalAlign == 4)
			{
				Q.Y = alab / 2.0;
			}
		}

		/// <summary>
		/// The analysis and determine the height, the oblique angle and bringing it text entity style.
		/// </summary>
		/// <param name="AStyle">
		/// Entity style.
		/// </param>
		public void ChangeByStyle(CADStyle AStyle)
		{
			AppliedStyle = AStyle;
			FontNameRaw = AppliedStyle.arl;
			if (NeedsFontSubstitute(FontNameRaw))
			{
				// The substitute name is also written back to the style, which changes it for
				// every text sharing that style.
				FontNameRaw = (AppliedStyle.arl = "SimSun.ttf");
			}
			// A style without a font name gives Regular regardless of its FontStyle.
			TextStyle = ((!(FontNameRaw == string.Empty)) ? AppliedStyle.FontStyle : FontStyle.Regular);
			UsesWinFont = true;
			if (AppliedStyle.arp == string.Empty)
			{
				if (AppliedStyle.arl == string.Empty)
				{
					FontNameRaw = FontsParameters.defaultTTFFont;
				}
				else
				{
					// An SHX extension anywhere in the name, compared in upper case, marks the
					// font as SHX. For TrueType names the extension and everything after it are
					// cut off.
					int num = AppliedStyle.arl.ToUpper().IndexOf(FontsParameters.ShxExtension);
					UsesWinFont = num < 0;
					if (UsesWinFont)
					{
						num = AppliedStyle.arl.ToUpper().IndexOf(FontsParameters.TtfExtension.ToUpper());
						if (num > -1)
						{
							FontNameRaw = AppliedStyle.arl.Substring(0, num);
						}
					}
				}
			}
			else
			{
				int num = AppliedStyle.arp.ToUpper().IndexOf(FontsParameters.TtfExtension.ToUpper());
				if (num == -1)
				{
					num = AppliedStyle.arp.ToUpper().IndexOf(FontsParameters.ShxExtension);
					// A name without a TTF extension counts as TrueType only when it has no SHX
					// extension, the SHX font is not found, no big-font path is set and
					// CADConst.bnt lists the upper-case name.
					UsesWinFont = num == -1 && !AppliedStyle.arq.fontExists && AppliedStyle.arq.bigFontPath == string.Empty && CADConst.bnt.Contains(AppliedStyle.arp.ToUpper());
					num = AppliedStyle.arp.Length;
				}
				FontNameRaw = (UsesWinFont ? ((FontNameRaw == string.Empty) ? AppliedStyle.arp.Substring(0, num) : FontNameRaw) : AppliedStyle.arp);
			}
			// Mtext parts take the style's oblique angle and width factor only while they still
			// hold the defaults 0 and 1.
			if (isMTextPart)
			{
				if (SkewAngle == 0f)
				{
					SkewAngle = AppliedStyle.ObliqueAngle;
				}
				if (WidthScale == 1f)
				{
					WidthScale = AppliedStyle.art;
				}
			}
		}

		/// <summary>
		/// Determines whether the drawing uses a Chinese double-byte codepage.
		/// </summary>
		/// <param name="aConverter">
		/// Converter.
		/// </param>
		/// <returns>
		/// True if codepage is 936 or 950.
		/// </returns>
		private bool IsChineseCodePage(CADConverter aConverter)
		{
			// A null converter counts as not Chinese.
			if (aConverter == null)
			{
				return false;
			}
			if (aConverter.HeadStruct.CodePage != 936 && aConverter.HeadStruct.CodePage != 950)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Replace font name if it does not exist.
		/// </summary>
		/// <param name="aFontName">
		/// Font name.
		/// </param>
		/// <returns>
		/// Replaced font name.
		/// </returns>
		private bool NeedsFontSubstitute(string aFontName)
		{
			if (IsChineseCodePage(aia) && !IsFontInstalled(aFontName))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Check for installed fonts.
		/// </summary>
		/// <param name="aFontName">
		/// Font name.
		/// </param>
		/// <returns>
		/// True if exists otherwise false.
		/// </returns>
		private bool IsFontInstalled(string aFontName)
		{
			InstalledFontCollection installedFontCollection = new InstalledFontCollection();
			bool result = false;
			FontFamily[] families = installedFontCollection.Families;
			foreach (FontFamily fontFamily in families)
			{
				// The comparison with family names is exact and case-sensitive.
				if (fontFamily.Name == aFontName)
				{
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Replace arabian string.
		/// </summary>
		private void BuildReversedRuns()
		{
			ReversedRuns.Clear();
			for (int i = 0; i < UnicodeContent.Length; i++)
			{
				// The shift by 3 makes the test select code points 1426 through 2047. Each run
				// adds its start and end index, so ReversedRuns holds pairs.
				int num = UnicodeContent[i] << 3;
				if (num > 11400 && num < 16384)
				{
					ReversedRuns.Add(i);
					bool flag = false;
					bool flag2;
					do
					{
						if (i >= UnicodeContent.Length - 1)
						{
							break;
						}
						num = UnicodeContent[++i] << 3;
						flag = CADConst.gba(num);
						flag2 = num > 11400 && num < 16384;
					}
					while (flag2 || flag);
					ReversedRuns.Add(i);
				}
			}
			// The pairs are consumed two at a time. An odd trailing entry is ignored.
			displaySymbols = ReplaceHardSpaces(UnicodeContent);
			int num2 = 0;
			while (ReversedRuns.Count > num2 + 1)
			{
				int index = ReversedRuns[num2++];
				int num3 = ReversedRuns[num2++];
				string text = displaySymbols.Substring(index, num3 - index + 1);
				char[] array = text.ToCharArray();
				Array.Reverse((Array)array);
				displaySymbols = displaySymbols.Replace(text, new string(array));
			}
		}

		/// <summary>
		/// Get unicode symbols.
		/// </summary>
		internal string UniSymbols => displaySymbols;

		/// <summary>
		/// Changing charset.
		/// </summary>
		/// <param name="aConverter">
		/// CAD converted reference.
		/// </param>
		internal void ReloadGlyphs(CADConverter aConverter)
		{
			// The cached glyphs for this font and style are passed to gcu before the full reload,
			// so the layout uses the current charset.
			TextGlyphContainer.containerOfTextGlyphs.gcu(FontNameRaw, TextStyle);
			Loaded(aConverter);
		}

		/// <summary>
		/// Set text generation values.
		/// </summary>
		/// <param name="value">
		/// Text generation flags.
		/// </param>
		private void SetGeneration(byte value)
		{
			generationFlags = value;
		}

		/// <summary>
		/// Gets text generation flags.
		/// </summary>
		/// <returns>
		/// Text generation flags.
		/// </returns>
		private byte GetGeneration()
		{
			// The value is rebuilt from Backward and UpsideDown, so other stored bits are not
			// returned and the style's bits are included. Example: stored 6 reads back as 6, or as
			// 4 for an mtext part.
			return (byte)(2 * Convert.ToByte(Backward) + 4 * Convert.ToByte(UpsideDown));
		}
	}
}
