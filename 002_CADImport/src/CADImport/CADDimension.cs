/*
 * Builds the drawing of a dimension entity: lines, text, arrowheads, ticks and definition points,
 * all placed into the block held in aqe. Each style-backed property reads from either the shared
 * style or this entity's own override style, depending on a per-setting bit in overrides, and
 * every setter sets that bit before writing. Loaded calls RenderDimension once the converter has
 * finished reading. RenderDimension runs CalcDefPoint, prepares the block and the arrow and tick
 * blocks, adds the definition points, and then runs CreateDimensionLines, which creates and places
 * the text through PlaceText, ApplyTextPlacement and AddOutsideLeader, before AddArrows. The
 * textFrame field is scratch state shared by these steps and holds data only while a render is
 * running.
 */
using System;
using System.Globalization;
using System.Drawing;

namespace CADImport
{
    /// <summary>
    /// Class CADDimension - represents Dimension entity
    /// </summary>
	[Serializable]
	public class CADDimension : CADInsert
	{
		/// <summary>
		/// CalcDefPoint rebuilds defPoint from linDefPoint2 and extLineHeight before each render,
		/// so a value set through DefPoint only counts when extLineHeight is -1 and it is used to
		/// work out that height.
		/// </summary>
		private DPoint
			defPoint,
			arcDefPoint,
			auxDefPoint;

		/// <summary>
		/// Only stored and returned through AssociatedEntity; Dispose drops the reference without
		/// disposing the entity.
		/// </summary>
		private CADEntity
			associatedEntity;

		/// <summary>
		/// style is shared by reference with other entities, while overrideStyle is created by this
		/// instance (in StyleFor, Properties or AssignEntity) and holds the values set on this
		/// dimension alone.
		/// </summary>
		private CADDimensionStyle
			style,
			overrideStyle;

		/// <summary>
		/// dimAngle is in degrees; the constructors and CalcDefPoint set it to 0, 90 or the aligned
		/// angle. measuredLength is the value that CreateText formats, and CreateDimensionLines
		/// fills it in when it is still zero.
		/// </summary>
		internal double
			dimAngle,
			measuredLength;

		/// <summary>
		/// Signed distance from linDefPoint2 to the dimension line. The value -1 tells CalcDefPoint
		/// to derive it from the current defPoint.
		/// </summary>
		private double
			extLineHeight;

		/// <summary>
		/// Bits 0 to 4 (mask 31) select rotated (zero) or aligned layout. Bit 128 keeps middlePoint
		/// as the given text position instead of recomputing it. RenderDimension adds bit 32 after
		/// it runs.
		/// </summary>
		private byte
			flags;

		/// <summary>
		/// The two measured points: linDefPoint1 anchors the extension line in lines[1], and
		/// linDefPoint2 anchors lines[0] and defPoint.
		/// </summary>
		private DPoint
			linDefPoint1,
			linDefPoint2;

		private double
			leaderLength;

		/// <summary>
		/// middlePoint is the text position; CreateDimensionLines overwrites it with the computed
		/// text point unless flags has bit 128.
		/// </summary>
		private DPoint
			middlePoint,
			radDefPoint;

		/// <summary>
		/// Text angle in degrees; CreateDimensionLines replaces it with dimAngle unless DIMTIH
		/// forces horizontal text.
		/// </summary>
		private double
			textRotation;

		/// <summary>
		/// An empty string or "&lt;&gt;" makes SetDimText show the measured value; any other text
		/// replaces it entirely.
		/// </summary>
		private string
			textOverride;

		/// <summary>
		/// Corners of the text box in the order top-left, top-right, bottom-right, bottom-left,
		/// filled by UpdateTextFrame. RenderDimension allocates it at the start and sets it to null
		/// at the end, so the placement helpers may only use it during a render.
		/// </summary>
		private DPoint[]
			textFrame;

		/// <summary>
		/// Each DimName bit set here makes StyleFor read that setting from overrideStyle instead of
		/// the shared style.
		/// </summary>
		private DimName
			overrides;		


		/// <summary>
		/// IDisposable clean-up method
		/// </summary>		
		public override void Dispose()
		{
			associatedEntity = null;
			style = null;
			// Only overrideStyle is disposed because this instance created it; the shared style
			// object is only dereferenced.
			CADConst.DisposeObject((IDisposable)overrideStyle);
			overrideStyle = null;
			textFrame = null;
			base.Dispose();
		}

		/// <summary>
		/// Gets/Sets the distance the extension lines extend beyond the dimension line.(DIMEXE)
		/// </summary>
		public double ExtLineExt
		{
			// The getter goes through StyleFor so that a setting that was never overridden falls
			// back to the shared style; the other style-backed properties below follow the same
			// pattern.
			get { return StyleFor(DimName.DIMEXE).ExtLineExt; }
			set
			{
				// The bit is set before the value is written, so later reads of this setting come
				// from the override style and not from the shared one.
				SetOverride(DimName.DIMEXE, true);
				Properties.ExtLineExt = value;
			}
		}

		/// <summary>
		/// Gets/Sets the distance to offset the extension lines from the origin points. (DIMEXO)
		/// </summary>
		public double ExtLineOffset
		{
			get { return StyleFor(DimName.DIMEXO).ExtLineOffset; }
			set
			{
				SetOverride(DimName.DIMEXO, true);
				Properties.ExtLineOffset = value;
			}
		}

		/// <summary>
		/// Gets/Sets the dimension line, arrowhead, and dimension leader color.(DIMCLRD)
		/// </summary>
		public Color DIMCLRD
		{
			// Used by the rendering code to colour dimension lines, leaders, shelves and the arrow
			// and tick block geometry.
			get { return StyleFor(DimName.DIMCLRD).DIMCLRD; }
			set
			{
				SetOverride(DimName.DIMCLRD, true);
				Properties.DIMCLRD = value;
			}
		}

		/// <summary>
		/// Gets/Sets the extension line color.(DIMCLRE)
		/// </summary>
		public Color DIMCLRE
		{
			// ApplyLineProperties gives this colour to the extension lines, lines[0] and lines[1].
			get { return StyleFor(DimName.DIMCLRE).DIMCLRE; }
			set
			{
				SetOverride(DimName.DIMCLRE, true);
				Properties.DIMCLRE = value;
			}
		}

		/// <summary>
		/// Gets/Sets the dimension text color.(DIMCLRT)
		/// </summary>
		public Color DIMCLRT
		{
			// CreateText uses this as the colour of the generated text.
			get { return StyleFor(DimName.DIMCLRT).DIMCLRT; }
			set
			{
				SetOverride(DimName.DIMCLRT, true);
				Properties.DIMCLRT = value;
			}
		}

		/// <summary>
		/// Gets/Sets the number of decimal places displayed for primary units. This value is not applied to angular dimensions.(DIMDEC)
		/// </summary>
		public int DIMDEC
		{
			// Also drives the format choice in CreateText, where DIMDEC + 1 zeros form the search
			// string.
			get { return StyleFor(DimName.DIMDEC).DIMDEC; }
			set
			{
				SetOverride(DimName.DIMDEC, true);
				Properties.DIMDEC = value;
			}
		}

		/// <summary>
		/// Gets/Sets the overall dimension scale factor applied to:
		/// distances, radii, and diameters; but not to angles.(DIMLFAC)
		/// </summary>
		public double DIMLFAC
		{
			// CreateText multiplies measuredLength by this factor through MeasurementsScale before
			// formatting.
			get { return StyleFor(DimName.DIMLFAC).DIMLFAC; }
			set
			{
				SetOverride(DimName.DIMLFAC, true);
				Properties.DIMLFAC = value;
			}
		}

		/// <summary>
		/// Sets/Gets the dimension line default weight.(DIMLWD)
		/// </summary>
		public double DIMLWD
		{
			get { return StyleFor(DimName.DIMLWD).DIMLWD; }
			set
			{
				SetOverride(DimName.DIMLWD, true);
				Properties.DIMLWD = value;
			}
		}

		/// <summary>
		/// Gets/Sets the extension line default weight.(DIMLWE)
		/// </summary>
		public double DIMLWE
		{
			get { return StyleFor(DimName.DIMLWE).DIMLWE; }
			set
			{
				SetOverride(DimName.DIMLWE, true);
				Properties.DIMLWE = value;
			}
		}

		/// <summary>
		/// Gets/Sets the force text inside extensions option for dimensions.(DIMTIX)
		/// </summary>
		public int DIMTIX
		{
			get { return StyleFor(DimName.DIMTIX).DIMTIX; }
			set
			{
				SetOverride(DimName.DIMTIX, true);
				Properties.DIMTIX = value;
			}
		}

		/// <summary>
		/// Gets/Sets the force horizontal text inside extensions for radius and diameter
		/// dimensions.(DIMTIH)
		/// </summary>
		public bool DIMTIH
		{
			// CreateDimensionLines keeps textRotation unchanged only when this is true; otherwise
			// it copies dimAngle into it.
			get { return StyleFor(DimName.DIMTIH).DIMTIH; }
			set
			{
				SetOverride(DimName.DIMTIH, true);
				Properties.DIMTIH = value;
			}
		}

		/// <summary>
		/// Gets/Sets the force horizontal text outside extensions for radius and diameter
		/// dimensions.(DIMTOH)
		/// </summary>
		public bool DIMTOH
		{
			get { return StyleFor(DimName.DIMTOH).DIMTOH; }
			set
			{
				SetOverride(DimName.DIMTOH, true);
				Properties.DIMTOH = value;
			}
		}

		/// <summary>
		/// Gets/Sets the suppresses the first dimension extension line.(DIMSD1)
		/// </summary>
		public bool DIMSD1
		{
			// ApplyLineProperties hides lines[2] when this is true.
			get { return StyleFor(DimName.DIMSD1).DIMSD1; }
			set
			{
				SetOverride(DimName.DIMSD1, true);
				Properties.DIMSD1 = value;
			}
		}

		/// <summary>
		/// Gets/Sets the suppresses the second dimension extension line.(DIMSD2)
		/// </summary>
		public bool DIMSD2
		{
			// ApplyLineProperties hides lines[3] when this is true.
			get { return StyleFor(DimName.DIMSD2).DIMSD2; }
			set
			{
				SetOverride(DimName.DIMSD2, true);
				Properties.DIMSD2 = value;
			}
		}

		/// <summary>
		/// Gets/Sets the suppresses display of the extension line for the first end of the
		/// dimension line.(DIMSE1)
		/// </summary>
		public bool DIMSE1
		{
			// ApplyLineProperties hides lines[0] when this is true.
			get { return StyleFor(DimName.DIMSE1).DIMSE1; }
			set
			{
				SetOverride(DimName.DIMSE1, true);
				Properties.DIMSE1 = value;
			}
		}

		/// <summary>
		/// Gets/Sets the suppresses display of the extension line for the second end of the
		/// dimension line.(DIMSE2)
		/// </summary>
		public bool DIMSE2
		{
			// ApplyLineProperties hides lines[1] when this is true.
			get { return StyleFor(DimName.DIMSE2).DIMSE2; }
			set
			{
				SetOverride(DimName.DIMSE2, true);
				Properties.DIMSE2 = value;
			}
		}

		/// <summary>
		/// Gets / Sets the arc definition point
		/// </summary>
		public DPoint ArcDefPoint
		{
			get { return arcDefPoint; }
			set { arcDefPoint = value; }
		}

		/// <summary>
		/// Reads and writes the same field as ArcDefPoint.
		/// </summary>
		internal DPoint ArcDefPoint2
		{
			get { return arcDefPoint; }
			set { arcDefPoint = value; }
		}
		
		/// <summary>
		/// Gets/Sets the radial definition point.
		/// </summary>
		public DPoint RadDefPoint
		{
			get { return radDefPoint; }
			set { radDefPoint = value; }
		}

		/// <summary>
		/// Gets/Sets the primary arrowhead type(DIMBLK1)
		/// </summary>
		public byte ArrowType1
		{
			// The rendering code picks arrow blocks by name (CADConst.z or CADConst.Z), not by
			// this value.
			get { return StyleFor(DimName.DIMBLK1).ArrowType1; }
			set
			{
				SetOverride(DimName.DIMBLK1, true);
				Properties.ArrowType1 = value;
			}
		}				
		
		/// <summary>
		/// Gets/Sets the second arrowhead type(DIMBLK2)
		/// </summary>
		public byte ArrowType2
		{
			get { return StyleFor(DimName.DIMBLK2).ArrowType2; }
			set
			{
				SetOverride(DimName.DIMBLK2, true);
				Properties.ArrowType2 = value;
			}
		}
		
		/// <summary>
		/// Gets/Sets the height of dimension text, in drawing units.(DIMTXT)
		/// </summary>
		public double TextHeight
		{
			// Copied to the generated text height in CreateText, before the text style is applied.
			get { return StyleFor(DimName.DIMTXT).TextHeight; }
			set
			{
				SetOverride(DimName.DIMTXT, true);
				Properties.TextHeight = value;
			}
		}

        /// <summary>
        /// Gets / Sets the offset from dimension line.(DIMGAP)
        /// </summary>
		public double TextOffset
		{
			// Used as the gap between text and lines: it sets the leader-to-text spacing, the
			// inside-fit test in PlaceText, and how far UpdateTextFrame grows the frame for SHX
			// fonts.
			get { return StyleFor(DimName.DIMGAP).TextOffset; }
			set
			{
				SetOverride(DimName.DIMGAP, true);
				Properties.TextOffset = value;
			}
		}

		/// <summary>
		/// Gets/Sets the angle of rotation for the dimension text.
		/// </summary>
		public double TextRotation
		{
			get { return textRotation; }
			set { textRotation = value; }
		}

		/// <summary>
		/// Gets/Sets the control dimension text placement along horizontal axis.
		/// </summary>
		/// <value>0 = Horizontally aligned (DIMTIH=1);
		/// 1 = Neither DIMTIH nor DIMTOH is set;
		/// 2 = Horizontal outside the extension lines (DIMTOH=1).
		/// </value>
		public int TextAlign
		{
			get
			{
				// DIMTIH is checked first, so when both flags are true the result is 0, not 2.
				if (StyleFor(DimName.DIMTIH).DIMTIH)
				{
					return 0;
				}
				if (StyleFor(DimName.DIMTOH).DIMTOH)
				{
					return 2;
				}

				return 1;
			}
			set
			{
				bool insideHorizontal = false;
				bool outsideHorizontal = false;
				// 2 sets only DIMTOH, 0 sets both flags, and any other value, including 1, clears
				// both. Both settings are always marked as overridden.
				if (value == 2)
				{
					outsideHorizontal = true;
				}
				else if (value == 0)
				{
					insideHorizontal = true;
					outsideHorizontal = true;
				}

				SetOverride(DimName.DIMTIH, true);
				Properties.DIMTIH = insideHorizontal;

				SetOverride(DimName.DIMTOH, true);
				Properties.DIMTOH = outsideHorizontal;
			}
		}

		/// <summary>
		/// Gets/Sets the dimension text override.(1)
		/// </summary>
		public string TextOverride
		{
			get { return textOverride; }
			set { textOverride = value; }
		}

		/// <summary>
		/// Gets/Sets the vertical text position relative to dimension line(DIMTAD)
		/// </summary>
		public DimTextPosVert TextPosVert
		{
			get { return StyleFor(DimName.DIMTAD).TextPosVert; }
			set
			{
				SetOverride(DimName.DIMTAD, true);
				Properties.TextPosVert = value;
			}
		}

		/// <summary>
		/// Gets/Sets the number of decimal places displayed for primary units. This value is not applied to angular dimensions.(DIMDEC)
		/// </summary>
		public int Precision
		{
			// Shares the DIMDEC bit and storage with the DIMDEC property, so setting either one
			// changes both.
			get { return StyleFor(DimName.DIMDEC).DIMDEC; }
			set
			{
				SetOverride(DimName.DIMDEC, true);
				Properties.DIMDEC = value;
			}
		}

		/// <summary>
		/// Gets/Sets the overall dimension scale factor applied to:
		/// distances, radii, and diameters; but not to angles.(DIMLFAC)
		/// </summary>
		public double MeasurementsScale
		{
			// The same setting as DIMLFAC under another name; CreateText reads it as the
			// multiplier for the measured length.
			get { return StyleFor(DimName.DIMLFAC).DIMLFAC; }
			set
			{
				SetOverride(DimName.DIMLFAC, true);
				Properties.DIMLFAC = value;
			}
		}

		/// <summary>
		/// Gets / Sets the style of the text in the dimension
		/// </summary>
		public CADStyle TextStyle
		{
			// CreateText passes this to ApplyStyle, so font and style settings take effect after
			// the height from TextHeight is set.
			get { return StyleFor(DimName.DIMTXSTY).TextStyle; }
			set
			{
				SetOverride(DimName.DIMTXSTY, true);
				Properties.TextStyle = value;
			}
		}

		/// <summary>
		/// Gets/Sets associated entity.
		/// </summary>
		internal CADEntity AssociatedEntity
		{
			get { return associatedEntity; }
			set { associatedEntity = value; }
		}

		/// <summary>
		/// Gets block offset for inserted objects
		/// </summary>
		/// <returns>Point offset</returns>
		protected override DPoint GetBlockOffset()
		{
			// Returns no offset because the generated block holds drawing coordinates directly;
			// RenderDimension also resets Point to empty.
			return DPoint.Empty;
		}

		private CADDimensionStyle StyleFor(DimName name)
		{
			// Falls back to the override when there is no shared style at all, so a dimension
			// without a style still returns a usable object. The override is created on first use
			// as a copy of the shared style.
			if (style == null || (overrides & name) != 0)
			{
				if (overrideStyle == null)
				{
					overrideStyle = new CADDimensionStyle();
					overrideStyle.AssignEntity(style);
				}
				return overrideStyle;
			}
			return style;
		}

		private void SetOverride(DimName name, bool value)
		{
			if (value)
			{
				// Every caller in this class passes true; clearing a bit through the else branch
				// makes that setting read from the shared style again.
				overrides |= name;
			}
			else
			{
				overrides &= ~name;
			}
		}

		/// <summary>
		/// Constructor - initializes instance of CADDimension.
		/// </summary>
		public CADDimension()
			: base()
		{
			style = null;
			textOverride = string.Empty;

			// 1 matches DimensionType.Aligned, so the parameterless constructor produces an
			// aligned dimension.
			flags = 1;

			this.dimAngle = 0;

			// -1 marks the height as unknown, which makes CalcDefPoint measure it from defPoint at
			// render time.
			this.extLineHeight = -1;
		}

		/// <summary>
		/// Constructor - initializes a linear dimension.
		/// </summary>
		/// <param name="dType">Dimension type - Rotated or Aligned</param>
		/// <param name="LnDefPoint1">First point for linear, i.e. start point of extention line</param>
		/// <param name="LnDefPoint2">Second point for linear , i.e. end point of extention line</param>
		/// <param name="ExtLine2height">Height of extention line.</param>
		/// <param name="rotatedToAxisX">When true the dimension angle is 90 degrees, otherwise 0.</param>
		public CADDimension(CADDimension.DimensionType dType, DPoint LnDefPoint1, DPoint LnDefPoint2, double ExtLine2height,
			bool rotatedToAxisX)
			: base()
		{
			this.style = null;
			this.textOverride = String.Empty;

			// Stores the enum value as flags, so Rotated gives 0 and Aligned gives 1 for the mask
			// test in CalcDefPoint.
			this.flags = (byte)dType;
			this.dimAngle = rotatedToAxisX ? 90 : 0;
			this.extLineHeight = ExtLine2height;
			this.linDefPoint1 = LnDefPoint1;
			this.linDefPoint2 = LnDefPoint2;
		}

		/// <summary>
		/// Places defPoint on the dimension line at distance extLineHeight from linDefPoint2 and
		/// sets measuredLength. The rotated branch measures only the X or Y span; the aligned
		/// branch offsets perpendicular to the measured segment and measures its true length.
		/// </summary>
		private void CalcDefPoint()
		{
			int sign;
			// The derived height keeps a sign: positive when defPoint lies above linDefPoint2. For
			// defPoint (0,5) and linDefPoint2 (0,0) the height is +5. When the Y values are equal,
			// the X order gives the sign and the dimension turns vertical (90).
			if (this.extLineHeight == -1)
			{
				this.extLineHeight = Distance(this.defPoint, this.linDefPoint2);
				sign = System.Math.Sign((this.defPoint.Y - this.linDefPoint2.Y));
				if (sign == 0)
				{
					sign = System.Math.Sign((this.linDefPoint2.X - this.defPoint.X));
					this.dimAngle = 90;
				}
				this.extLineHeight = (this.extLineHeight * (double)sign);
			}
			double delta;
			// Rotated layout. With dimAngle 0, linDefPoint1 (0,0), linDefPoint2 (10,0) and height
			// 5, defPoint becomes (10,5) and measuredLength 10. Angles other than 0 or 90 leave
			// defPoint and measuredLength untouched.
			if ((this.flags & 31) == 0)
			{
				delta = 0;
				if (this.dimAngle == 0)
				{
					this.defPoint = new DPoint(this.linDefPoint2);
					delta = (this.linDefPoint2.X - this.linDefPoint1.X);
					this.defPoint.Y += this.extLineHeight;
				}
				else
				{
					if (this.dimAngle != 90)
					{
						return;
					}
					this.defPoint = new DPoint(this.linDefPoint2);
					delta = (this.linDefPoint2.Y - this.linDefPoint1.Y);
					// For a vertical dimension a positive height moves the dimension line to the
					// left of linDefPoint2.
					this.defPoint.X -= this.extLineHeight;
				}
				this.measuredLength = System.Math.Abs(delta);
				return;
			}
			this.defPoint = new DPoint(this.linDefPoint2);
			double dx = (this.linDefPoint2.X - this.linDefPoint1.X);
			double dy = (this.linDefPoint2.Y - this.linDefPoint1.Y);
			double length = System.Math.Sqrt(dx * dx + dy * dy);
			// Coincident measured points give no direction, so defPoint stays at linDefPoint2 and
			// measuredLength keeps its prior value.
			if (length == 0)
			{
				return;
			}
			// Aligned offset. For linDefPoint1 (0,0), linDefPoint2 (3,4) and height 5: length is
			// 5, Y grows by 5·3/5 = 3 to 7, the ratio is 0.75, dimAngle is atan(4/3) ≈ 53.13°,
			// shiftX is -4, and defPoint ends at (-1,7), perpendicular to the segment.
			this.defPoint.Y += this.extLineHeight * System.Math.Abs(dx) / length;
			double ratio = 0;
			// When dy is 0 the ratio stays 0 and dimAngle keeps its previous value; shiftX is then
			// zero anyway.
			if (dx == 0)
			{
				this.dimAngle = 90;
			}
			else if (dy != 0)
			{
				ratio = dx / dy;
				// 57.29577951308232 is 180/π, so the angle is stored in degrees.
				this.dimAngle = System.Math.Atan(1 / ratio) * 57.29577951308232;
			}
			if (this.dimAngle < 0)
			{
				this.dimAngle += 360;
			}
			double shiftX = this.extLineHeight * System.Math.Abs(dy) / length;
			if (ratio >= 0)
			{
				shiftX = -shiftX;
			}
			this.defPoint.X += shiftX;
			this.measuredLength = length;
		}

		/// <summary>
		/// Gets the style that holds the values overridden for this dimension.
		/// </summary>
		protected CADDimensionStyle Properties
		{
			get
			{
				// When a setter runs before any getter, this creates an override with default
				// values instead of a copy of the shared style. That is harmless while style
				// exists, because only the overridden bits are read from it.
				if (overrideStyle == null)
				{
					overrideStyle = new CADDimensionStyle();
				}
				return overrideStyle;
			}
		}
		
		/// <summary>
		/// Copies entity.
		/// </summary>
		/// <param name="source">Source entity</param>
		public override void AssignEntity(CADEntity source)
		{
			// The override style is deep-copied so the two entities never share it, while the
			// named style is shared by reference. Fields not assigned here, such as textOverride
			// or extLineHeight, keep this instance's values.
			base.AssignEntity(source);
			if (source is CADDimension)
			{
				CADDimension dimension = source as CADDimension;
				this.overrides = dimension.overrides;
				if (dimension.overrideStyle != null)
				{
					this.overrideStyle = new CADDimensionStyle();
					this.overrideStyle.AssignEntity(dimension.overrideStyle);
				}
				this.defPoint = dimension.defPoint;
				this.style = dimension.style;
				this.flags = dimension.flags;
				this.linDefPoint1 = dimension.linDefPoint1;
				this.linDefPoint2 = dimension.linDefPoint2;
				this.middlePoint = dimension.middlePoint;
			}
		}

		/// <summary>
		/// Gets/Sets the force text inside extensions option for dimensions.(DIMTIX)
		/// </summary>
		public int ForceText
		{
			get { return StyleFor(DimName.DIMTIX).DIMTIX; }
			set
			{
				SetOverride(DimName.DIMTIX, true);
				Properties.DIMTIX = value;
			}
		}

		/// <summary>
		/// Gets/Sets the arrowhead type size.(DIMASZ)
		/// </summary>
		public double ArrowSize
		{
			get { return StyleFor(DimName.DIMASZ).ArrowSize; }
			set
			{
				SetOverride(DimName.DIMASZ, true);
				Properties.ArrowSize = value;
			}
		}

		/// <summary>
		/// Gets Entity type
		/// </summary>
		public override EntityType EntType
		{
			get { return EntityType.Dimension; }
		}

		/// <summary>
		/// Gets/Sets dimension definition point
		/// </summary>
		public DPoint DefPoint
		{
			get { return defPoint; }
			set { defPoint = value; }
		}

		/// <summary>
		/// Gets/Sets dimension flags
		/// </summary>
		public byte Flags
		{
			get { return flags; }
			set { flags = value; }
		}

		/// <summary>
		/// Gets/Sets dimension leader length
		/// </summary>
		internal double LeaderLength
		{
			get { return leaderLength; }
			set { leaderLength = value; }
		}

		/// <summary>
		/// Gets/Sets first definition point of extension line (13, 23, 33)
		/// </summary>
		public DPoint LinDefPoint1
		{
			get { return linDefPoint1; }
			set { linDefPoint1 = value; }
		}

		/// <summary>
		/// Gets/Sets second definition point of extension line(14, 24, 34)
		/// </summary>
		public DPoint LinDefPoint2
		{
			get { return linDefPoint2; }
			set { linDefPoint2 = value; }
		}

		/// <summary>
		/// Gets/Sets middle point of dimension text (11, 21, 31)
		/// </summary>
		public DPoint MiddlePoint
		{
			get { return middlePoint; }
			set { middlePoint = value; }
		}

		/// <summary>
		/// Gets / Sets the style of the dimension
		/// </summary>
		/// <example>C# Example
		/// <code>
		///	void SetDimStyle(CADConverter Converter)
		///	{
		///		foreach (CADEntity e in Converter.Main.Entities)
		///		{
		///			if (e.EntType == EntityType.Dimension)
		///			{
		///				CADDimension dim = (CADDimension)e;
		///				dim.Style = Converter.DimensionStyleByName("CSTM_DIM_STYLE");
		///			}
		///		}
		///	}
		/// </code>
		/// </example>
		public CADDimensionStyle Style
		{
			get
			{
				// With no style set, each call returns a new default instance that is not stored,
				// so changes made to it are not kept; assign a style through the setter instead.
				if (style == null)
				{
					return new CADDimensionStyle();
				}

				return style;
			}
			set
			{
				style = value;
			}
		}

		internal override bool IsDimension
		{
			get { return true; }
		}

		internal bool IsInternalDimension
		{
			// RenderDimension names the blocks it generates with CADConst.bmp, so any block it
			// built, or the absence of a block, counts as internal and is re-rendered on load.
			get { return aqe == null ? true : aqe.Name.IndexOf(CADConst.bmp) != -1; }
		}

		/// <summary>
		/// Performs additional operations with loaded entities, including solids and polylines.
		/// </summary>
		/// <param name="AConverter">Converter instance</param>
		public override void Loaded(CADConverter AConverter)
		{
			// The converter is stored first because UpdateTextFrame and other steps call Converter
			// during rendering.
			Converter = AConverter;
			if (style == null)
			{
				// Dimensions without a style get the converter's style named CADConst.bmo, so the
				// StyleFor lookups used during the render read that style.
				style = Converter.DimensionStyleByName(CADConst.bmo);
			}
			// Rendering waits for readDone so that the named blocks and styles it looks up are
			// already loaded. base.Loaded runs afterwards on the filled block.
			if (AConverter.readDone && IsInternalDimension)
			{
				RenderDimension(AConverter);
			}
			base.Loaded(AConverter);
		}

		/// <summary>
		/// Returns the direction from start to end in radians in the range [0, 2π). The quadrant
		/// bits are dx&lt;0 (X) and dy&lt;0 (Y). For example, from (0,0) to (-1,-1) the base angle
		/// is 45°, case 3 gives 225°, and the result is about 3.927.
		/// </summary>
		private double GetAngle(DPoint start, DPoint end)
		{
			double dx;
			double dy;
			double result;
			Point quadrant = new Point();
			dx = end.X - start.X;
			dy = end.Y - start.Y;
			quadrant.X = Convert.ToInt32(dx < 0);
			quadrant.Y = Convert.ToInt32(dy < 0);
			dx = System.Math.Abs(dx);
			dy = System.Math.Abs(dy);
			// Near-vertical segments skip the division and return 90° when going up or 270° when
			// going down.
			if (dx < CADMath.accuracy)
			{
				result = 90 + 180 * quadrant.Y;
			}
			else
			{
				result = 57.29577951308232 * System.Math.Atan(dy / dx);
				switch ((quadrant.X << 1) + quadrant.Y)
				{
					case 1:
						result = 360 - result;
						break;
					case 2:
						result = 180 - result;
						break;
					case 3:
						result = 180 + result;
						break;
				}
			}
			// 0.017453292519943295 is π/180, which converts the degree result to radians.
			result = result * 0.017453292519943295;
			return result;
		}

		private double HalfTextHeight(CADText text)
		{
			return (text.BoundsRect.top - text.BoundsRect.bottom) * 0.5;
		}

		private double HalfTextWidth(CADText text)
		{
			return (text.BoundsRect.right - text.BoundsRect.left) * 0.5;
		}

		private double Distance(DPoint start, DPoint end)
		{
			return System.Math.Sqrt(CADMath.Sqr(end.X - start.X) + CADMath.Sqr(end.Y - start.Y));
		}

		private bool NotParallel(DPoint a1, DPoint a2, DPoint b1, DPoint b2)
		{
			// Zero cross product of the two direction vectors means parallel; anything below
			// CADMath.accuracy is treated as parallel too.
			return System.Math.Abs((a1.X - a2.X) * (b1.Y - b2.Y) - (a1.Y - a2.Y) * (b1.X - b2.X)) >= CADMath.accuracy;
		}

		private DPoint ProjectToLine(double slope, double intercept, DPoint point)
		{
			DPoint result = default(DPoint);
			// Foot of the perpendicular from point onto y = slope·x + intercept. For slope 1,
			// intercept 0 and point (2,0): x = (0 + 0 + 2)/2 = 1, y = 1.
			result.X = (-intercept * slope + point.Y * slope + point.X) / (1 + slope * slope);
			result.Y = slope * result.X + intercept;
			result.Z = 0;
			return result;
		}

		private bool TryProjectToLine(DPoint lineStart, DPoint lineEnd, DPoint point, ref DPoint result)
		{
			double slope;
			double intercept;
			double dx = lineEnd.X - lineStart.X;
			// Near-vertical lines have no finite slope, so the method returns false and leaves
			// result untouched for the caller to handle.
			bool flag = System.Math.Abs(dx) > CADMath.accuracy;
			if (flag)
			{
				slope = (lineEnd.Y - lineStart.Y) / dx;
				intercept = lineStart.Y - slope * lineStart.X;
				result = ProjectToLine(slope, intercept, point);
			}
			return flag;
		}

		private DPoint ProjectToLine(DPoint lineStart, DPoint lineEnd, DPoint point)
		{
			double slope;
			double intercept;
			double dx = lineEnd.X - lineStart.X;
			DPoint result;
			if (System.Math.Abs(dx) > CADMath.accuracy)
			{
				slope = (lineEnd.Y - lineStart.Y) / dx;
				intercept = lineStart.Y - slope * lineStart.X;
				result = ProjectToLine(slope, intercept, point);
			}
			else
			{
				// A vertical line keeps the point's Y and takes the line's X.
				result = default(DPoint);
				result.X = lineStart.X;
				result.Y = point.Y;
				result.Z = 0;
			}
			return result;
		}
		
		/// <summary>
		/// Returns an angle in radians from asin(|dy|/length) with quadrant fixes based on start
		/// minus end. For start (0,0) and end (-1,-1) both deltas are positive, giving π + π/4. If
		/// either delta is exactly zero, or the points coincide, the result is 0.
		/// </summary>
		private double GetLineAngle(DPoint start, DPoint end)
		{
			double dx;
			double dy = start.Y - end.Y;
			dx = start.X - end.X;
			double length = Distance(start, end);
			double angle;
			if (length > CADMath.accuracy)
			{
				angle = System.Math.Asin(System.Math.Abs(dy) / length);
				if (dx < 0 && dy > 0)
				{
					angle = 2 * Math.PI - angle;
				}
				else if (dx > 0 && dy < 0)
				{
					angle = Math.PI - angle;
				}
				else if (dx > 0 && dy > 0)
				{
					angle = Math.PI + angle;
				}
				else if (dx < 0 && dy < 0)
				{
				}
				else
				{
					angle = 0;
				}
			}
			else
			{
				angle = 0;
			}
			return angle;
		}
		
		private bool IntersectSegments(DPoint a1, DPoint a2, DPoint b1, DPoint b2, ref DPoint result)
		{
			double ta;
			double tb;
			bool found = false;
			double adx = a2.X - a1.X;
			double ady = a2.Y - a1.Y;
			double bdx = b2.X - b1.X;
			double bdy = b2.Y - b1.Y;
			double low = -CADMath.accuracy;
			// Both parameters may fall slightly outside [0,1] so that hits at segment ends still
			// count.
			double high = 1.000001;
			double denominator = adx * bdy - bdx * ady;
			// Parallel or nearly parallel segments report no hit and leave result unchanged.
			if (System.Math.Abs(denominator) > CADMath.accuracy)
			{
				double ox = a1.X - b1.X;
				double oy = a1.Y - b1.Y;
				// ta and tb are the positions along each segment. For a from (0,0) to (2,0) and b
				// from (1,-1) to (1,1): the denominator is 4, ta = 0.5, tb = 0.5, and the hit is
				// (1,0).
				ta = (oy * bdx - ox * bdy) / denominator;
				tb = (oy * adx - ox * ady) / denominator;
				if (ta >= low && ta <= high && tb >= low && tb <= high)
				{
					result = new DPoint(a1.X + ta * adx, a1.Y + ta * ady, 0);
					found = true;
				}
			}
			return found;
		}

		/// <summary>
		/// Finds up to two points where the segment from start to end crosses the text frame,
		/// writing them into points[0..1], and records which frame sides were crossed in edges.
		/// </summary>
		private void IntersectTextFrame(CADText text, DPoint start, DPoint end, ref int hits, ref int edges, ref DPoint[] points)
		{
			hits = 0;
			// The first pass uses the unrotated bounds, closed into a loop by repeating the first
			// corner. A segment that misses it returns with hits 0 and edges untouched.
			DPoint[] corners = new DPoint[5];
			corners[0] = text.BoundsRect.TopLeft;
			corners[2] = text.BoundsRect.BottomRight;
			corners[1] = corners[0];
			corners[1].X = corners[2].X;
			corners[3] = corners[2];
			corners[3].X = corners[0].X;
			corners[4] = corners[0];
			for (int index = 0; index < 4; index++)
			{
				if (IntersectSegments(start, end, corners[index], corners[index + 1], ref points[hits]))
				{
					hits++;
				}
				if (hits > 1)
				{
					break;
				}
			}
			if (hits == 0)
			{
				return;
			}
			hits = 0;
			edges = 0;
			// The second pass uses textFrame, which may be rotated. Edges are coded as decimal
			// digits: top 1, right 10, bottom 100, left 1000. A horizontal line through the text
			// crosses left and right, giving 1010.
			for (int edge = 0; edge < 3; edge++)
			{
				if (IntersectSegments(start, end, textFrame[edge], textFrame[edge + 1], ref points[hits]))
				{
					switch (edge)
					{
						case 0:
							edges++;
							break;
						case 1:
							edges += 10;
							break;
						case 2:
							edges += 100;
							break;
					}
					hits++;
				}
				if (hits > 1)
				{
					break;
				}
			}
			// The closing side from corner 3 back to corner 0 is tested only when fewer than two
			// hits were found.
			if (hits < 2 && IntersectSegments(start, end, textFrame[0], textFrame[3], ref points[hits]))
			{
				hits++;
				edges += 1000;
			}
		}

		/// <summary>
		/// Sets the dimension text: the override text when one is given, otherwise the measured value.
		/// </summary>
		/// <param name="text">Text</param>
		/// <param name="value">Measured value as string</param>
		private void SetDimText(CADText text, string value)
		{
			// Only an exact "<>" means "use the measured value"; text that merely contains "<>" is
			// shown as written.
			if (this.textOverride != String.Empty && this.textOverride != "<>")
			{
				text.Text = this.textOverride;
				return;
			}
			
			text.Text = value;
		}

		/// <summary>
		/// Bounding box of the start points of all four lines; the parameter order (minX, maxY,
		/// minY, maxX) matches InBounds.
		/// </summary>
		private void GetBounds(CADLine[] lines, ref double minX, ref double maxY, ref double minY, ref double maxX)
		{
			minX = lines[0].Point.X;
			maxX = minX;
			minY = lines[0].Point.Y;
			maxY = minY;
			for (int index = 0; index < 4; index++)
			{
				if (maxX < lines[index].Point.X)
				{
					maxX = lines[index].Point.X;
				}
				else if (minX > lines[index].Point.X)
				{
					minX = lines[index].Point.X;
				}
				if (maxY < lines[index].Point.Y)
				{
					maxY = lines[index].Point.Y;
				}
				else if (minY > lines[index].Point.Y)
				{
					minY = lines[index].Point.Y;
				}
			}
		}

		private bool InBounds(DPoint point, double minX, double maxY, double minY, double maxX)
		{
			// The box edges count as inside.
			return point.X >= minX && point.Y >= minY && point.X <= maxX && point.Y <= maxY;
		}

		/// <summary>
		/// Draws a leader and places the text outside the extension lines when it does not fit
		/// between them. The leader starts at the end of the dimension line nearer to basePoint and
		/// points away from the other end; angle is returned as the leader's slope in [0, π/2].
		/// </summary>
		private void AddOutsideLeader(bool shortLeader, CADLine[] lines, CADConverter converter, ref double angle, CADText text, CADDimensionStyle dimStyle)
		{
			double dx;
			double dy;
			double length;
			double dist3;
			double cos;
			double sin;
			CADLine leader;
			CADLine shelf;
			int direction;
			DPoint farPoint;
			DPoint nearPoint;
			DPoint basePoint;
			// Flags below 128 measure from defPoint; a user-placed text position (128 or more)
			// measures from middlePoint.
			if (flags < 128)
			{
				basePoint = defPoint;
			}
			else
			{
				basePoint = middlePoint;
			}
			double dist2 = Distance(basePoint, lines[2].Point);
			dist3 = Distance(basePoint, lines[3].Point);
			if (dist2 > dist3)
			{
				farPoint = lines[2].Point;
				nearPoint = lines[3].Point;
			}
			else
			{
				farPoint = lines[3].Point;
				nearPoint = lines[2].Point;
			}
			leader = new CADLine();
			converter.OnCreate(leader);
			leader.Color = DIMCLRD;
			leader.Point = nearPoint;
			leader.Point1 = DPoint.Empty;
			dx = farPoint.X - nearPoint.X;
			dy = farPoint.Y - nearPoint.Y;
			if (System.Math.Abs(dx) < CADMath.accuracy)
			{
				length = Distance(farPoint, nearPoint);
				if (length > CADMath.accuracy)
				{
					angle = System.Math.Asin(System.Math.Abs(dy / length));
				}
				else
				{
					angle = 0;
				}
			}
			else
			{
				// The absolute value folds every direction into the first quadrant; the sign is
				// restored through direction and the Y comparisons below.
				angle = System.Math.Atan(System.Math.Abs(dy / dx));
			}
			sin = System.Math.Sin(angle);
			cos = System.Math.Cos(angle);
			if (nearPoint.X > farPoint.X)
			{
				direction = 1;
			}
			else
			{
				direction = -1;
			}
			// Flags other than 129 extend the leader along the line by one ArrowSize (short) or
			// two. For ArrowSize 2.5, angle 0, direction 1 and a short leader, ajh.X = avg.X +
			// 2.5.
			if (flags != 129)
			{
				if (shortLeader)
				{
					leader.ajh.X = leader.avg.X + direction * cos * ArrowSize;
					if (nearPoint.Y > farPoint.Y)
					{
						leader.ajh.Y = leader.avg.Y + sin * ArrowSize;
					}
					else
					{
						leader.ajh.Y = leader.avg.Y - sin * ArrowSize;
					}
				}
				else
				{
					leader.ajh.X = leader.avg.X + direction * cos * (ArrowSize * 2);
					if (nearPoint.Y > farPoint.Y)
					{
						leader.ajh.Y = leader.avg.Y + sin * (ArrowSize * 2);
					}
					else
					{
						leader.ajh.Y = leader.avg.Y - sin * (ArrowSize * 2);
					}
				}
				bool shelfAdded = false;
				// 0.2617993877991494 rad is 15°. When the leader turns more than that from the
				// text angle and horizontal text is forced, a horizontal shelf one ArrowSize long
				// is added and the text sits at its end.
				if (System.Math.Abs(angle - CADMath.Radian(textRotation)) > 0.2617993877991494 && (DIMTIH || DIMTOH))
				{
					shelf = new CADLine();
					converter.OnCreate(shelf);
					shelf.Color = DIMCLRD;
					shelf.Point = leader.Point1;
					shelf.ajh.Z = 0;
					shelf.ajh.Y = shelf.avg.Y;
					shelf.ajh.X = leader.ajh.X + direction * ArrowSize;
					text.InsertionPoint.Y = shelf.ajh.Y;
					text.InsertionPoint.X = shelf.ajh.X;
					converter.Loads(shelf);
					aqe.AddEntity(shelf);
					shelfAdded = true;
				}
				if (!shelfAdded)
				{
					text.InsertionPoint = leader.Point1;
					text.InsertionPoint.X = leader.ajh.X + direction * TextOffset;
				}
				// Moves the text by half the frame width so its centre lies beyond the leader end
				// and not on it.
				text.InsertionPoint.X += direction * (textFrame[2].X - textFrame[0].X) / 2;
			}
			else
			{
				// Flags 129: the shelf starts at middlePoint and is stretched toward the near end
				// by TextOffset plus half the text width.
				shelf = new CADLine();
				converter.OnCreate(shelf);
				shelf.Color = CADConst.clByBlock;
				shelf.Point = middlePoint;
				if (middlePoint.X < nearPoint.X)
				{
					direction = 1;
				}
				else
				{
					direction = -1;
				}
				shelf.avg.X = shelf.avg.X + direction * (TextOffset + text.Box.Width * 0.5);
				shelf.ajh.Y = shelf.avg.Y;
				// A leader flatter than 15° ends at middlePoint, pulled back by half the text
				// width when it is longer than ArrowSize + TextOffset.
				if (angle < 0.2617993877991494)
				{
					dx = text.Box.Width * 0.5;
					leader.ajh = middlePoint;
					if (Distance(leader.avg, leader.ajh) > ArrowSize + TextOffset)
					{
						if (nearPoint.X > farPoint.X)
						{
							leader.ajh.X = leader.ajh.X - dx;
						}
						else
						{
							leader.ajh.X = leader.ajh.X + dx;
						}
					}
					if (nearPoint.Y > farPoint.Y)
					{
						leader.ajh.Y = leader.ajh.Y - sin * (ArrowSize + Convert.ToInt32(shortLeader) * ArrowSize);
					}
					else
					{
						leader.ajh.Y = leader.ajh.Y + sin * (ArrowSize + Convert.ToInt32(shortLeader) * ArrowSize);
					}
					shelf.Point = leader.Point;
					shelf.Point1 = leader.Point;
					text.Point1 = leader.Point1;
					if (leader.ajh.X > leader.avg.X)
					{
						text.InsertionPoint.X = leader.ajh.X - direction * ArrowSize;
					}
					else
					{
						text.InsertionPoint.X = leader.ajh.X - direction * TextOffset - dx;
					}
				}
				else
				{
					// Steeper leaders end where the shelf's height meets the line through the near
					// and far points, found by linear interpolation along that line.
					shelf.ajh.X = (shelf.ajh.Y - farPoint.Y) * (nearPoint.X - farPoint.X) / (nearPoint.Y - farPoint.Y) + farPoint.X;
					leader.Point1 = shelf.Point1;
					shelf.avg.X = shelf.ajh.X - direction * ArrowSize;
					text.Point1 = shelf.avg;
					if (shelf.avg.X > shelf.ajh.X)
					{
						text.InsertionPoint.X += TextOffset;
					}
					else
					{
						text.InsertionPoint.X -= TextOffset + text.Box.Width;
					}
				}
				text.InsertionPoint.X -= direction * (textFrame[2].X - textFrame[0].X) / 2;
				converter.Loads(shelf);
				aqe.AddEntity(shelf);
			}
			// The leader is added to the block here, but the text is only reloaded;
			// CreateDimensionLines adds the text to the block after placement.
			converter.Loads(leader);
			aqe.AddEntity(leader);
			converter.Loads(text);
		}

		private void ApplyLineProperties(CADLine[] lines)
		{
			lines[2].Visibility = !DIMSD1;
			lines[3].Visibility = !DIMSD2;
			lines[0].Visibility = !DIMSE1;
			lines[1].Visibility = !DIMSE2;
			lines[2].Color = DIMCLRD;
			lines[3].Color = DIMCLRD;
			lines[0].Color = DIMCLRE;
			lines[1].Color = DIMCLRE;
			lines[2].LineWeight = DIMLWD;
			lines[3].LineWeight = DIMLWD;
			lines[0].LineWeight = DIMLWE;
			lines[1].LineWeight = DIMLWE;
		}

		private void ApplyTextPlacement(int placement, CADLine[] lines, DPoint[] points, CADConverter converter, CADText text, CADDimensionStyle dimStyle, ref double angle, ref bool flipped, ref DPoint swap, ref string arrowBlock, ref double lineLength, ref double textWidth)
		{
			this.ApplyLineProperties(lines);
			switch (placement)
			{
				case 0:
					// Inside placement: each half of the dimension line stops at whichever
					// text-frame hit lies nearer its own start, leaving a gap for the text.
					bool flag = this.Distance(lines[2].avg, points[0]) < this.Distance(lines[2].avg, points[1]);
					lines[2].Point1 = points[Convert.ToInt32(!flag)];
					lines[3].Point1 = points[Convert.ToInt32(flag)];
					break;
				case 1:
					// Text outside with a short leader; both halves span the whole line, so the
					// arrows stay inside.
					this.AddOutsideLeader(true, lines, converter, ref angle, text, dimStyle);
					lines[2].Point1 = lines[3].Point;
					lines[3].Point1 = lines[2].Point;
					break;
				case 2:
					// Arrows outside: the start points are swapped and both halves collapse to
					// zero length. arrowBlock switches to the CADConst.Z block, which has a tail
					// line, and flipped stops AddArrows from turning the angle by π.
					flipped = true;
					swap = lines[2].Point;
					lines[2].Point = lines[3].Point;
					lines[3].Point = swap;
					lines[2].Point1 = lines[2].Point;
					lines[3].Point1 = lines[3].Point;
					arrowBlock = CADConst.Z;
					break;
				case 3:
					flipped = true;
					swap = lines[2].Point;
					lines[2].Point = lines[3].Point;
					lines[3].Point = swap;
					lines[2].Point1 = lines[2].Point;
					lines[3].Point1 = lines[3].Point;
					arrowBlock = CADConst.Z;
					// For flags 129, AddOutsideLeader is not called in this case, so no leader is
					// added.
					if ((this.flags != 129))
					{
						this.AddOutsideLeader(false, lines, converter, ref angle, text, dimStyle);
					}
					break;
				default:
					break;
			}
		}
		
		private bool InSpecialAngleRange(double angle)
		{
			// Ranges are in degrees and inclusive at both ends.
			return (angle >= 60.0 && angle <= 80.0) || (angle >= 100.0 && angle <= 120.0) || (angle >= 240.0 && angle <= 260.0) || (angle >= 180.0 && angle <= 200.0);
		}
		
		/// <summary>
		/// Chooses one of four placements (0 inside, 1 outside with a short leader, 2 arrows
		/// outside, 3 arrows outside with a long leader), then lets ApplyTextPlacement act on it.
		/// points receives the frame hits that split the dimension line.
		/// </summary>
		private void PlaceText(ref bool flipped, CADLine[] lines, DPoint[] points, CADConverter converter, CADText text, CADDimensionStyle dimStyle, ref double angle, ref DPoint swap, ref string arrowBlock, ref double lineLength, ref double shiftY, ref double textWidth, ref int hits, ref int edges, ref int placement, ref double minX, ref double maxY, ref double minY, ref double maxX)
		{
			double dist2;
			double dist3;
			flipped = false;
			this.IntersectTextFrame(text, lines[2].avg, lines[3].avg, ref hits, ref edges, ref points);
			// With fewer than two hits, both split points fall at the line's midpoint and the full
			// text width is used.
			if (hits < 2)
			{
				points[0] = DPoint.Middle(lines[2].Point, lines[3].Point);
				points[1] = points[0];
				textWidth = text.Box.Width;
			}
			else
			{
				textWidth = this.Distance(points[0], points[1]);
				// The order of the hit points is fixed so that points[0] is on the expected side;
				// 1010, a crossing through the left and right sides, keeps the found order.
				if (shiftY > 0 && edges != 1010)
				{
					swap = points[0];
					points[0] = points[1];
					points[1] = swap;
				}
				else if (this.flags == 0 && lines[2].Point.X < lines[3].Point.X && points[0].X > points[1].X)
				{
					double value = points[0].X;
					points[0].X = points[1].X;
					points[1].X = value;
					value = points[0].Y;
					points[0].Y = points[1].Y;
					points[1].Y = value;
					value = points[0].Z;
					points[0].Z = points[1].Z;
					points[1].Z = value;
				}
			}
			lineLength = this.Distance(lines[2].Point, lines[3].Point);
			if (this.flags < 129)
			{
				double relAngle = CADMath.Radian((this.textRotation - this.dimAngle));
				double cos = System.Math.Cos(relAngle);
				double sin = System.Math.Sin(relAngle);
				// textExtent is the length of the text frame along the dimension line after the
				// relative rotation.
				double textExtent = System.Math.Abs(((this.textFrame[2].X - this.textFrame[0].X) * cos)) + System.Math.Abs(((this.textFrame[2].Y - this.textFrame[0].Y) * sin));
				if (lineLength > 2 * this.ArrowSize + textExtent + 2 * this.TextOffset)
				{
					placement = 0;
				}
				else if (lineLength >= 4 * this.ArrowSize)
				{
					// Since this test passes for any length above 0.9, the angle and 3·ArrowSize
					// tests below only decide for lines of 0.9 or less.
					if (lineLength > 0.9)
					{
						placement = 2;
					}
					else if (this.InSpecialAngleRange(CADConst.bnx(this.GetLineAngle(lines[2].Point, lines[3].Point))))
					{
						placement = 2;
					}
					else if (lineLength > 3 * this.ArrowSize)
					{
						placement = 1;
					}
					else
					{
						placement = 3;
					}
				}
				else if (lineLength > 3 * this.ArrowSize)
				{
					placement = 1;
				}
				else
				{
					placement = 3;
				}
			}
			else
			{
				// Flags 129 and above decide from whether both frame hits lie inside the box of
				// the line ends and keep at least one ArrowSize of clearance from those ends.
				dist2 = this.Distance(lines[2].Point, points[0]);
				dist3 = this.Distance(lines[3].Point, points[1]);
				this.GetBounds(lines, ref minX, ref maxY, ref minY, ref maxX);
				if (this.InBounds(points[0], minX, maxY, minY, maxX) && this.InBounds(points[1], minX, maxY, minY, maxX) && hits > 1)
				{
					if (dist2 > this.ArrowSize && dist3 > this.ArrowSize)
					{
						placement = 0;
					}
					else
					{
						placement = 2;
					}
				}
				else if (hits > 1 || this.middlePoint.X > lines[2].Point.X && this.middlePoint.X < lines[3].Point.X || this.middlePoint.X < lines[2].Point.X && this.middlePoint.X > lines[3].Point.X)
				{
					placement = 3;
				}
				else if (lineLength > 3 * this.ArrowSize)
				{
					placement = 1;
				}
				else
				{
					placement = 3;
				}
			}
			// A user-placed text (flags 128) stays inside only when its X lies between the two
			// line ends; otherwise it gets a short leader.
			if (this.flags == 128 && placement == 0)
			{
				if (text.Point1.X > lines[2].Point.X && text.Point1.X < lines[3].Point.X || text.Point1.X < lines[2].Point.X && text.Point1.X > lines[3].Point.X)
				{
					placement = 0;
				}
				else
				{
					placement = 1;
				}
			}
			this.ApplyTextPlacement(placement, lines, points, converter, text, dimStyle, ref angle, ref flipped, ref swap, ref arrowBlock, ref lineLength, ref textWidth);
		}

		private void ExtendExtensionLines(int first, int last, CADLine baseLine, CADLine[] lines, ref double angle, CADDimensionStyle dimStyle, ref double length)
		{
			// The sine of the angle is the base line's vertical rise over its length; a
			// zero-length base line is treated as vertical (asin 1).
			length = Distance(baseLine.ajh, baseLine.avg);
			if (length > CADMath.accuracy)
			{
				angle = (baseLine.ajh.Y - baseLine.avg.Y) / length;
			}
			else
			{
				angle = 1;
			}
			angle = System.Math.Asin(angle);
			double sin = System.Math.Sin(angle);
			double cos = System.Math.Cos(angle);
			// Each line in the range first..last moves its avg end by ExtLineOffset and its ajh
			// end by ExtLineExt along the base line's direction; the X sign follows how the two
			// ends are ordered.
			for (int index = first; index <= last; index++)
			{
				if (lines[index].avg.Y > lines[index].ajh.Y)
				{
					lines[index].avg.Y = lines[index].avg.Y + sin * ExtLineOffset;
					lines[index].ajh.Y = lines[index].ajh.Y + sin * ExtLineExt;
				}
				else
				{
					lines[index].avg.Y = lines[index].avg.Y + sin * ExtLineOffset;
					lines[index].ajh.Y = lines[index].ajh.Y + sin * ExtLineExt;
				}
				if (lines[index].avg.X > lines[index].ajh.X)
				{
					lines[index].avg.X = lines[index].avg.X - cos * ExtLineOffset;
					lines[index].ajh.X = lines[index].ajh.X - cos * ExtLineExt;
				}
				else
				{
					lines[index].avg.X = lines[index].avg.X + cos * ExtLineOffset;
					lines[index].ajh.X = lines[index].ajh.X + cos * ExtLineExt;
				}
			}
		}

		/// <summary>
		/// Moves both extension line ends onto the line through middlePoint with their current
		/// slope, or onto middlePoint's X when they are vertical.
		/// </summary>
		private void AlignExtLineEnds(CADLine[] lines)
		{
			double slope;
			double intercept;
			double dx = lines[1].ajh.X - lines[0].ajh.X;
			if (System.Math.Abs(dx) > CADMath.accuracy)
			{
				slope = (lines[1].ajh.Y - lines[0].ajh.Y) / dx;
				intercept = middlePoint.Y - slope * middlePoint.X;
				lines[0].ajh = ProjectToLine(slope, intercept, lines[0].ajh);
				lines[1].ajh = ProjectToLine(slope, intercept, lines[1].ajh);
			}
			else
			{
				lines[0].ajh.X = middlePoint.X;
				lines[1].ajh.X = middlePoint.X;
			}
		}

		private void ProjectPoints(DPoint lineStart, DPoint lineEnd, DPoint[] points, ref DPoint[] projected)
		{
			// points and projected must each hold at least four entries; each point is projected
			// onto the line with the same formula as ProjectToLine.
			for (int index = 0; index < 4; index++)
			{
				double slope;
				double intercept;
				double x;
				double y;
				double dx = lineEnd.X - lineStart.X;
				if (System.Math.Abs(dx) > CADMath.accuracy)
				{
					slope = (lineEnd.Y - lineStart.Y) / dx;
					intercept = lineStart.Y - slope * lineStart.X;
					x = (-intercept * slope + points[index].Y * slope + points[index].X) / (1 + slope * slope);
					y = slope * x + intercept;
				}
				else
				{
					x = lineEnd.X;
					y = points[index].Y;
				}
				projected[index] = new DPoint(x, y, 0);
			}
		}

		/// <summary>
		/// Largest perpendicular distance of the four points from the line. With four finite points
		/// the result is never negative.
		/// </summary>
		private double MaxProjectionDistance(DPoint lineStart, DPoint lineEnd, DPoint[] points, ref DPoint[] projected)
		{
			double distance;
			double maxDistance = double.MinValue;
			ProjectPoints(lineStart, lineEnd, points, ref projected);
			for (int index = 0; index < 4; index++)
			{
				distance = System.Math.Sqrt(CADMath.Sqr(points[index].X - projected[index].X) + CADMath.Sqr(points[index].Y - projected[index].Y));
				if (distance > maxDistance)
				{
					maxDistance = distance;
				}
			}
			return maxDistance;
		}

		private int SideOfLine(DPoint lineStart, DPoint lineEnd, DPoint point)
		{
			double value;
			double dx = lineEnd.X - lineStart.X;
			double dy;
			if (System.Math.Abs(dx) > CADMath.accuracy)
			{
				dy = lineEnd.Y - lineStart.Y;
				value = point.Y - (point.X - lineStart.X) * dy / dx + lineStart.Y;
			}
			else
			{
				value = lineStart.X - point.X;
			}
			int result;
			// Values above CADMath.accuracy give 1 and values below it give -1.
			if (value > CADMath.accuracy)
			{
				result = 1;
			}
			else if (value < CADMath.accuracy)
			{
				result = -1;
			}
			else
			{
				result = 1;
			}
			return result;
		}

		/// <summary>
		/// Loads the text unrotated so that BoundsRect is axis-aligned, then rebuilds textFrame
		/// from it. Only a rotation above CADMath.accuracy is put back on the text.
		/// </summary>
		private void UpdateTextFrame(CADText text, double lineAngle)
		{
			text.Rotation = 0;
			Converter.Loads(text);
			if (textRotation > CADMath.accuracy)
			{
				text.Rotation = (float)textRotation;
			}
			// The existing array is reused when it already has four entries, so callers that hold
			// a reference see the new corners.
			if (this.textFrame == null || this.textFrame.Length != 4)
			{
				this.textFrame = new DPoint[4];
			}
			this.textFrame[0] = text.BoundsRect.TopLeft;
			this.textFrame[2] = text.BoundsRect.BottomRight;
			// SHX text gets the frame enlarged by TextOffset on each side.
			if (text.UsesShxFont)
			{
				this.textFrame[0].X -= TextOffset;
				this.textFrame[0].Y += TextOffset;
				this.textFrame[2].X += TextOffset;
				this.textFrame[2].Y -= TextOffset;
			}
			this.textFrame[1] = this.textFrame[0];
			this.textFrame[1].X = this.textFrame[2].X;
			this.textFrame[3] = this.textFrame[2];
			this.textFrame[3].X = this.textFrame[0].X;
			// The corners are rotated about the frame centre only when the text is rotated and
			// lineAngle is neither 0 nor 360; callers that pass 0 keep an axis-aligned frame.
			if (System.Math.Abs(textRotation) > CADMath.accuracy && lineAngle != 0 && lineAngle != 360)
			{
				DPoint center = DPoint.Middle(this.textFrame[0], this.textFrame[2]);
				Converter.Loads(text);
				this.textFrame[0] = DPoint.Rotate(this.textFrame[0], center, false, text.Rotation);
				this.textFrame[1] = DPoint.Rotate(this.textFrame[1], center, false, text.Rotation);
				this.textFrame[2] = DPoint.Rotate(this.textFrame[2], center, false, text.Rotation);
				this.textFrame[3] = DPoint.Rotate(this.textFrame[3], center, false, text.Rotation);
			}
		}

		/// <summary>
		/// Returns 1 when the point lies above the line by more than CADMath.accuracy. For a line
		/// from (0,0) to (10,0) and the point (5,3) the value is 3, giving 1. Points on the line
		/// give -1. When dx is not above accuracy, the X difference is used instead.
		/// </summary>
		private int SideSign(DPoint lineStart, DPoint lineEnd, DPoint point)
		{
			double dx = lineEnd.X - lineStart.X;
			double value = 0;
			if (dx > CADMath.accuracy)
			{
				value = point.Y - ((point.X - lineStart.X) * (lineEnd.Y - lineStart.Y) / dx + lineStart.Y);
			}
			else
			{
				value = lineStart.X - point.X;
			}
			if (value > CADMath.accuracy)
			{
				return 1;
			}
			return -1;
		}

		/// <summary>
		/// Moves the text off the dimension line by the farthest distance of a frame corner from
		/// the reference line, on the side chosen from TextPosVert. Centred and JIS positions leave
		/// the text where it is.
		/// </summary>
		private void OffsetTextFromLines(CADLine[] lines, CADText text, CADConverter converter, int placement, ref double angle, ref double distance, CADLine firstLine, CADLine secondLine, CADDimensionStyle dimStyle)
		{
			int side = 0;
			double sin = 0;
			double cos = 0;
			CADDimension.Line line = default(CADDimension.Line);
			DPoint[] projected = new DPoint[4];
			DPoint point = default(DPoint);
			if (TextPosVert == DimTextPosVert.Center || TextPosVert == DimTextPosVert.JIS)
			{
				return;
			}
			switch (placement)
			{
				case 0:
				case 2:
					// The offset direction comes from the first extension line that has length; if
					// both extension lines have no length, the dimension line's angle turned by a
					// quarter turn is used instead.
					if (lines[0].avg.Equals(lines[0].ajh))
					{
						if (lines[1].avg.Equals(lines[1].ajh))
						{
							angle = GetAngle(lines[2].avg, lines[2].ajh) - Math.PI / 2;
						}
						else
						{
							angle = GetAngle(lines[1].avg, lines[1].ajh);
						}
					}
					else
					{
						angle = GetAngle(lines[0].avg, lines[0].ajh);
					}
					sin = System.Math.Sin(angle);
					cos = System.Math.Cos(angle);
					if (lines[2].avg.Equals(lines[2].ajh))
					{
						if (lines[3].avg.Equals(lines[3].ajh))
						{
							line.Point1 = lines[0].Point1;
							line.Point2 = lines[1].Point1;
						}
						else
						{
							line.Point1 = lines[3].Point;
							line.Point2 = lines[3].Point1;
						}
					}
					else
					{
						line.Point1 = lines[2].Point;
						line.Point2 = lines[2].Point1;
					}
					if (TextPosVert == DimTextPosVert.Above)
					{
						distance = DPoint.Distance(line.Point1, line.Point2);
						if (distance < CADMath.accuracy)
						{
							// Degenerate reference lines use 1024 as the probe distance, so the
							// side test has a point well clear of the line.
							distance = 1024;
						}
						DPoint pt = text.Point1 + new DPoint(distance * cos, distance * sin, 0);
						side = SideSign(line.Point1, line.Point2, pt);
					}
					else
					{
						side = 1;
					}
					UpdateTextFrame(text, 0);
					distance = MaxProjectionDistance(lines[0].ajh, lines[1].ajh, textFrame, ref projected);
					if (distance > -1)
					{
						text.InsertionPoint.X += side * distance * cos;
						text.InsertionPoint.Y += side * distance * sin;
						if (placement == 0)
						{
							// With the text inside and moved off the line, both halves end at the
							// same point, so the dimension line is drawn without a gap.
							lines[2].ajh = lines[3].avg;
							lines[3].ajh = lines[3].avg;
							return;
						}
					}
					break;
				case 1:
				case 3:
					// For outside placements the side comes from the leader lines: Above takes the
					// opposite of the side the text is on, so it moves across.
					if (firstLine != null)
					{
						if (TextPosVert == DimTextPosVert.Above)
						{
							if (secondLine != null)
							{
								side = -SideSign(secondLine.Point, secondLine.Point1, text.Point1);
							}
							else
							{
								side = -SideSign(firstLine.Point, firstLine.Point1, text.Point1);
							}
						}
						else
						{
							side = SideSign(firstLine.Point, firstLine.Point1, text.Point1);
						}
					}
					UpdateTextFrame(text, 0);
					if (secondLine != null)
					{
						distance = MaxProjectionDistance(secondLine.avg, secondLine.ajh, textFrame, ref projected);
						if (firstLine != null && distance > -1)
						{
							text.InsertionPoint.Y += side * (distance + TextOffset);
							if (firstLine.avg.Equals(secondLine.Point) || firstLine.ajh.Equals(secondLine.Point))
							{
								point = secondLine.ajh;
							}
							else
							{
								point = secondLine.avg;
							}
							if (System.Math.Abs(point.X - text.BoundsRect.left) > System.Math.Abs(point.X - text.BoundsRect.right))
							{
								point.X = text.BoundsRect.left;
							}
							else
							{
								point.X = text.BoundsRect.right;
							}
						}
					}
					else if (firstLine != null)
					{
						distance = MaxProjectionDistance(firstLine.avg, firstLine.ajh, textFrame, ref projected);
						if (distance > -1)
						{
							text.InsertionPoint.Y += side * (distance + TextOffset);
							UpdateTextFrame(text, 0);
							ProjectPoints(firstLine.avg, firstLine.ajh, textFrame, ref projected);
							// After the move, the end of firstLine nearer to the farthest
							// projected frame corner is stretched to that corner, so the line
							// reaches under the whole text.
							double centerX = (firstLine.avg.X + firstLine.ajh.X) * 0.5;
							double centerY = (firstLine.avg.Y + firstLine.ajh.Y) * 0.5;
							double maxDistance = double.MinValue;
							for (int n = 0; n < 4; n++)
							{
								distance = System.Math.Sqrt(CADMath.Sqr(projected[n].X - centerX) + CADMath.Sqr(projected[n].Y - centerY));
								if (maxDistance < distance)
								{
									point = projected[n];
									maxDistance = distance;
								}
							}
							if (Distance(firstLine.avg, point) < Distance(firstLine.ajh, point))
							{
								firstLine.avg = point;
							}
							else
							{
								firstLine.ajh = point;
							}
						}
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Builds the four lines (0 and 1 are extension lines from linDefPoint2 and linDefPoint1; 2
		/// and 3 are the halves of the dimension line), the text, its position and its placement,
		/// then adds the lines and the text to the block. All input points are flattened to Z 0.
		/// </summary>
		private void CreateDimensionLines(CADConverter converter, ref CADLine[] lines, ref DPoint point, CADDimensionStyle dimStyle, DPoint[] textPoints, ref PointClassify classify, ref string arrowBlock, ref int hits, ref bool flipped, ref double textWidth, ref int edges, ref DPoint swapPoint)
		{
			double cos;
			double sin;
			double length = 0;
			double shiftX = 0;
			double shiftY = 0;
			double slope;
			double intercept;
			double minX = 0;
			double minY = 0;
			double maxX = 0;
			double maxY = 0;
			double angle = 0;
			double extLength = 0;
			int placement = 0;
			for (int index = 0; index < 4; index++)
			{
				lines[index] = new CADLine();
				lines[index].Color = CADConst.clByBlock;
				lines[index].Point = DPoint.Empty;
				lines[index].Point1 = DPoint.Empty;
				converter.OnCreate(lines[index]);
			}
			DPoint point1 = new DPoint(this.linDefPoint1.X, this.linDefPoint1.Y, 0);
			DPoint point2 = new DPoint(this.linDefPoint2.X, this.linDefPoint2.Y, 0);
			DPoint def = new DPoint(this.defPoint.X, this.defPoint.Y, 0);
			lines[0].Point = point2;
			lines[0].Point1 = def;
			lines[1].Point = point1;
			// cos first holds the distance from def to point2 to decide whether the extension
			// lines have any length; it is reused as a cosine below.
			cos = this.Distance(def, point2);
			if (cos > CADMath.accuracy)
			{
				extLength = this.Distance(lines[0].Point, lines[0].Point1);
				angle = this.GetAngle(lines[0].Point, lines[0].Point1);
				sin = System.Math.Sin(angle);
				cos = System.Math.Cos(angle);
				point.X = lines[1].Point.X + cos * extLength;
				point.Y = lines[1].Point.Y + sin * extLength;
				point.Z = 0;
				// The end of the second extension line is def projected onto a line through point1
				// that runs parallel to the first extension line. For point1 (0,0), point2 (10,0)
				// and def (10,5), the angle is 90°, point is (0,5), and the vertical fallback
				// gives (0,5).
				lines[1].ajh = this.ProjectToLine(point1, point, def);
				lines[0].avg.X = lines[0].avg.X + cos * this.ExtLineOffset;
				lines[0].avg.Y = lines[0].avg.Y + sin * this.ExtLineOffset;
				lines[1].avg.X = lines[1].avg.X + cos * this.ExtLineOffset;
				lines[1].avg.Y = lines[1].avg.Y + sin * this.ExtLineOffset;
				// The dimension line halves start where the extension lines end, before those
				// lines are extended by ExtLineExt past the dimension line.
				lines[2].avg = lines[0].ajh;
				lines[3].avg = lines[1].ajh;
				lines[0].ajh.X += cos * ExtLineExt;
				lines[0].ajh.Y += sin * ExtLineExt;
				lines[1].ajh.X += cos * ExtLineExt;
				lines[1].ajh.Y += sin * ExtLineExt;
			}
			else if (this.flags == 129)
			{
				shiftX = point2.X - point1.X;
				if (System.Math.Abs(shiftX) > CADMath.accuracy)
				{
					slope = (point2.Y - point1.Y) / shiftX;
					intercept = this.middlePoint.Y - this.middlePoint.X * slope;
					lines[0].ajh = ProjectToLine(slope, intercept, point2);
					lines[1].ajh = ProjectToLine(slope, intercept, point1);
				}
				else
				{
					lines[0].ajh.Y = point2.Y;
					lines[0].ajh.X = this.middlePoint.X;
					lines[1].ajh.Y = point1.Y;
					lines[1].ajh.X = this.middlePoint.X;
				}
				if (lines[0].ajh.X > lines[1].ajh.X)
				{
					minX = lines[1].ajh.X;
					maxX = lines[0].ajh.X;
				}
				else
				{
					minX = lines[0].ajh.X;
					maxX = lines[1].ajh.X;
				}
				if (lines[0].ajh.Y > lines[1].ajh.Y)
				{
					minY = lines[1].ajh.Y;
					maxY = lines[0].ajh.Y;
				}
				else
				{
					minY = lines[0].ajh.Y;
					maxY = lines[1].ajh.Y;
				}
				// When the text position lies outside the box of those ends and the lines are not
				// parallel, both ends are shifted by shiftX and shiftY toward the text side.
				if (!this.InBounds(this.middlePoint, minX, maxY, minY, maxX) && this.NotParallel(textPoints[0], textPoints[1], lines[0].avg, lines[1].avg))
				{
					length = this.Distance(lines[1].ajh, lines[1].avg);
					if (this.middlePoint.X < def.X && this.middlePoint.Y < def.Y)
					{
						length = CADMath.accuracy;
					}
					if (length > CADMath.accuracy)
					{
						angle = (lines[1].avg.Y - lines[1].ajh.Y) / length;
						angle = System.Math.Asin(angle);
						if (System.Math.Abs((lines[1].ajh.X - lines[1].avg.X)) > 0.2)
						{
							shiftY = System.Math.Abs((shiftX * System.Math.Tan(angle)));
						}
						else
						{
							shiftX = 0;
							shiftY = 0;
						}
					}
					else
					{
						shiftX = 0;
						shiftY = 0;
					}
					if (lines[0].ajh.X < lines[1].ajh.X)
					{
						angle = this.GetLineAngle(lines[0].ajh, lines[1].ajh);
					}
					else
					{
						angle = this.GetLineAngle(lines[1].ajh, lines[0].ajh);
					}
					if (angle > 2 * Math.PI)
					{
						angle -= 2 * Math.PI;
					}
					for (int index = 0; index < 2; index++)
					{
						if ((angle >= Math.PI / 2 && angle <= Math.PI)
							|| (angle >= 3 * Math.PI / 2 && angle <= 2 * Math.PI))
						{
							if (this.middlePoint.X > def.X && this.middlePoint.Y < def.Y)
							{
								lines[index].ajh.X = lines[index].ajh.X - shiftX;
							}
							else
							{
								lines[index].ajh.X = lines[index].ajh.X + shiftX;
							}
						}
						else
						{
							lines[index].ajh.X = lines[index].ajh.X - shiftX;
						}
						if (this.middlePoint.Y < def.Y)
						{
							lines[index].ajh.Y = lines[index].ajh.Y - shiftY;
						}
						else
						{
							lines[index].ajh.Y = lines[index].ajh.Y + shiftY;
						}
					}
				}
				lines[3].Point = lines[1].ajh;
				lines[2].Point = lines[0].ajh;
				this.ExtendExtensionLines(0, 1, lines[1], lines, ref angle, dimStyle, ref length);
			}
			else
			{
				// ClassifyPoint uses the sign of the cross product, so LEFT and RIGHT mean
				// middlePoint lies off the measured segment's line.
				classify = this.ClassifyPoint(this.middlePoint, this.linDefPoint1, this.linDefPoint2);
				if (this.flags == 0 && (classify == PointClassify.LEFT || classify == PointClassify.RIGHT))
				{
					// Near-vertical lines through def and middlePoint cannot be projected onto, so
					// point2 falls back to point1.
					if (!this.TryProjectToLine(def, this.middlePoint, point1, ref point2))
					{
						point2 = point1;
					}
					lines[0].Point1 = lines[0].Point;
					lines[1].Point = point1;
					lines[1].Point1 = point2;
					this.ExtendExtensionLines(1, 1, lines[1], lines, ref angle, dimStyle, ref length);
					lines[2].Point = point2;
					lines[2].Point1 = def;
					lines[3].Point = def;
					lines[3].Point1 = point2;
				}
				else
				{
					lines[1].ajh = lines[1].avg;
					lines[0].ajh = lines[0].avg;
					lines[3].Point = lines[1].ajh;
					lines[2].Point = lines[0].ajh;
				}
			}
			// If CalcDefPoint left no length, the distance between the dimension line start points
			// is used, and dimAngle takes the angle computed above.
			if (this.measuredLength == 0)
			{
				this.measuredLength = this.Distance(lines[2].avg, lines[3].avg);
				this.dimAngle = angle;
			}
			if (!this.DIMTIH)
			{
				this.textRotation = this.dimAngle;
			}
			CADText cADText = this.CreateText(converter, dimStyle);
			// Without bit 128 the text is centred on the dimension line; with it, the given
			// middlePoint is kept.
			if ((this.flags & 128) == 0)
			{
				this.middlePoint = DPoint.Middle(lines[2].Point, lines[3].Point);
			}
			// CreateText centres the text on the origin, so adding middlePoint centres it on that
			// point.
			cADText.Point1 = cADText.Point1 + this.middlePoint;
			this.UpdateTextFrame(cADText, 0);
			bool flag = false;
			// For rotated layouts, flag is true when defPoint lies right of (vertical) or below
			// (horizontal) at least one measured point, that is, on the negative side.
			if ((this.flags & 1) == 0)
			{
				if (this.dimAngle == 90)
				{
					flag = !(this.defPoint.X <= this.linDefPoint1.X) || !(this.defPoint.X <= this.linDefPoint2.X);
				}
				else
				{
					flag = !(this.defPoint.Y >= this.linDefPoint1.Y) || !(this.defPoint.Y >= this.linDefPoint2.Y);
				}
			}
			// num chooses the frame corner used for the vertical shift: 2 (bottom-right) for
			// Above, and 0 or 2 for OutSide depending on the side. Other positions keep -1 and no
			// shift.
			int num = -1;
			DimTextPosVert dimTextPosVert = TextPosVert;
			switch (dimTextPosVert)
			{
				case DimTextPosVert.Above:
					num = 2;
					break;
				case DimTextPosVert.OutSide:
					if (flag || (this.extLineHeight < 0 && (this.flags & 1) != 0))
					{
						num = 0;
					}
					else
					{
						num = 2;
					}
					break;
			}
			if (num >= 0)
			{
				// The shift is half the frame height, with its sign set by which side of the
				// chosen corner the text point lies on. With textRotation 0, a height of 2 and the
				// text above that corner, the text moves by (0,1).
				double num2 = System.Math.Sign((cADText.Point1.Y - this.textFrame[num].Y)) * ((this.textFrame[0].Y - this.textFrame[2].Y) / 2);
				// A vertical rotated dimension moves the text along X instead.
				if ((this.flags & 1) == 0 && this.dimAngle == 90)
				{
					cADText.Point1 = cADText.Point1 - new DPoint(num2, 0, 0);
				}
				else
				{
					double num3 = System.Math.Sin((this.textRotation * 0.017453292519943295)) * num2;
					double num4 = System.Math.Cos((this.textRotation * 0.017453292519943295)) * num2;
					cADText.Point1 = cADText.Point1 + new DPoint(-num3, num4, 0);
				}
			}
			if ((this.flags & 128) == 0)
			{
				this.middlePoint = cADText.Point1;
			}
			// The frame is rebuilt with the dimension line's angle in degrees, so a rotated text
			// gets a rotated frame for the hit tests in PlaceText.
			this.UpdateTextFrame(cADText, (this.GetAngle(lines[3].Point, lines[2].Point) * 57.29577951308232));
			this.PlaceText(ref flipped, lines, textPoints, converter, cADText, dimStyle, ref angle, ref swapPoint, ref arrowBlock, ref shiftX, ref shiftY, ref textWidth, ref hits, ref edges, ref placement, ref minX, ref maxY, ref minY, ref maxX);
			int index2 = 0;
			// The lines are loaded and added only after PlaceText has changed them, and the text
			// is added last.
			while (index2 < 4)
			{
				converter.Loads(lines[index2]);
				this.aqe.AddEntity(lines[index2]);
				index2++;
			}
			this.aqe.AddEntity(cADText);
		}

		private double VectorLength(DPoint vector)
		{
			try
			{
				double x = vector.X;
				double y = vector.Y;
				return System.Math.Sqrt(CADMath.Sqr(System.Math.Abs(x)) + CADMath.Sqr(System.Math.Abs(y)));
			}
			catch
			{
			}
			return 0;
		}

		/// <summary>
		/// Classifies point against the directed segment from start to end. For start (0,0) and end
		/// (10,0): (5,2) has cross product 20, so LEFT; (15,0) is on the line, not behind, and 15
		/// &gt; 10, so BEYOND; (5,0) stays BETWEEN.
		/// </summary>
		private PointClassify ClassifyPoint(DPoint point, DPoint start, DPoint end)
		{
			DPoint direction = new DPoint((end.X - start.X), (end.Y - start.Y), 0);
			DPoint offset = new DPoint((point.X - start.X), (point.Y - start.Y), 0);
			double num = direction.X * offset.Y - offset.X * direction.Y;
			PointClassify result = PointClassify.BETWEEN;
			if (num > CADMath.accuracy)
			{
				result = PointClassify.LEFT;
			}
			else if (num < -CADMath.accuracy)
			{
				result = PointClassify.RIGHT;
			}
			else if (direction.X * offset.X < 0 || direction.Y * offset.Y < 0)
			{
				result = PointClassify.BEHIND;
			}
			else if (this.VectorLength(direction) < this.VectorLength(offset))
			{
				result = PointClassify.BEYOND;
			}
			else if (start.X == point.X && start.Y == point.Y)
			{
				result = PointClassify.ORIGIN;
			}
			else if (end.X == point.X && end.Y == point.Y)
			{
				result = PointClassify.DESTINATION;
			}
			return result;
		}

		private void AddDefPoints(CADConverter converter)
		{
			// PointDisplayMode is forced to 0 while the two points are created and restored
			// afterwards, so the converter's setting is unchanged after the call.
			int pointDisplayMode = converter.headerVars.PointDisplayMode;
			CADPoint cADPoint = new CADPoint();
			converter.headerVars.PointDisplayMode = 0;
			converter.OnCreate(cADPoint);
			// The first point marks linDefPoint2 and the second linDefPoint1, both on the layer
			// named CADConst.bmu.
			cADPoint.ajw.X = this.linDefPoint2.X;
			cADPoint.ajw.Y = this.linDefPoint2.Y;
			cADPoint.ajw.Z = this.linDefPoint2.Z;
			cADPoint.Color = CADConst.clByBlock;
			cADPoint.Layer = converter.LayerByName(CADConst.bmu);
			converter.Loads(cADPoint);
			this.aqe.AddEntity(cADPoint);
			cADPoint = new CADPoint();
			converter.OnCreate(cADPoint);
			cADPoint.ajw.X = this.linDefPoint1.X;
			cADPoint.ajw.Y = this.linDefPoint1.Y;
			cADPoint.ajw.Z = this.linDefPoint1.Z;
			cADPoint.Color = CADConst.clByBlock;
			cADPoint.Layer = converter.LayerByName(CADConst.bmu);
			converter.Loads(cADPoint);
			this.aqe.AddEntity(cADPoint);
			converter.headerVars.PointDisplayMode = pointDisplayMode;
		}

		private void AddArrows(CADLine[] lines, ref double angle, CADConverter converter, bool flipped, CADDimensionStyle dimStyle, string arrowBlock)
		{
			CADInsert cADInsert;
			DPoint[] array = new DPoint[2];
			double num;
			double num2;
			double num3;
			// array[0] receives whichever dimension line end lies nearer to LinDefPoint1, so the
			// first arrow always goes to that side.
			bool flag = DPoint.Distance(lines[2].Point, this.LinDefPoint1) < DPoint.Distance(lines[3].Point, this.LinDefPoint1);
			array[Convert.ToInt32(!flag)] = lines[2].Point;
			array[Convert.ToInt32(flag)] = lines[3].Point;
			num2 = array[0].X - array[1].X;
			num3 = array[0].Y - array[1].Y;
			if (System.Math.Abs(num2) < CADMath.accuracy)
			{
				num = Distance(array[0], array[1]);
				if (num > CADMath.accuracy)
				{
					angle = System.Math.Asin(num3 / num);
				}
				else
				{
					angle = 0;
				}
			}
			else
			{
				// atan only covers half a turn; adding π when dx is negative points the arrow back
				// along the line, unless the arrows were flipped outside.
				angle = System.Math.Atan(num3 / num2);
			}
			if (num2 < 0 && !flipped)
			{
				angle += Math.PI;
			}
			angle = CADConst.bnx(angle);
			cADInsert = new CADInsert();
			converter.OnCreate(cADInsert);
			// Arrow blocks are looked up by name, so RenderDimension must create them before this
			// runs.
			cADInsert.aqe = converter.BlockByName(arrowBlock);
			cADInsert.Color = CADConst.clByBlock;
			cADInsert.Point = array[0];
			cADInsert.Angle = (float)angle;
			// The arrow blocks are drawn at unit size, so scaling by ArrowSize gives the final
			// arrow length.
			cADInsert.Scale = new DPoint(ArrowSize, ArrowSize, ArrowSize);
			converter.Loads(cADInsert);
			aqe.AddEntity(cADInsert);
			cADInsert = new CADInsert();
			converter.OnCreate(cADInsert);
			cADInsert.aqe = converter.BlockByName(arrowBlock);
			cADInsert.Color = CADConst.clByBlock;
			cADInsert.Point = array[1];
			// The second arrow faces the opposite way, 180 added to the first arrow's angle value.
			cADInsert.Angle = (float)(angle + 180);
			cADInsert.Scale = new DPoint(ArrowSize, ArrowSize, ArrowSize);
			converter.Loads(cADInsert);
			aqe.AddEntity(cADInsert);
			// Ticks are added only for flags below 128, at both ends, scaled by ExtLineExt and at
			// the same angle.
			if (flags < 128)
			{
				angle += 180;
				cADInsert = new CADInsert();
				converter.OnCreate(cADInsert);
				cADInsert.aqe = converter.BlockByName(CADConst.bmy);
				cADInsert.Color = CADConst.clByBlock;
				cADInsert.Point = array[0];
				cADInsert.Angle = (float)angle;
				cADInsert.Scale = new DPoint(ExtLineExt, ExtLineExt, ExtLineExt);
				converter.Loads(cADInsert);
				aqe.AddEntity(cADInsert);
				cADInsert = new CADInsert();
				converter.OnCreate(cADInsert);
				cADInsert.aqe = converter.BlockByName(CADConst.bmy);
				cADInsert.Color = CADConst.clByBlock;
				cADInsert.Point = array[1];
				cADInsert.Angle = (float)angle;
				cADInsert.Scale = new DPoint(ExtLineExt, ExtLineExt, ExtLineExt);
				converter.Loads(cADInsert);
				aqe.AddEntity(cADInsert);
			}
		}

		private CADText CreateText(CADConverter converter, CADDimensionStyle dimStyle)
		{
			// Create text.
			CADText result = new CADText();
			converter.OnCreate(result);
			// The measured value is scaled by MeasurementsScale, which is DIMLFAC.
			double num = this.measuredLength * this.MeasurementsScale;
			string text = num.ToString();
			int num2 = text.IndexOf(CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator);
			// With no decimal separator the whole number is formatted with "G" and its digit
			// count, for example 25 gives "G2" and prints "25".
			if (num2 == -1)
			{
				text = "G" + text.Length.ToString();
			}
			else
			{
				string str = "";
				for (int index = 0; index < this.DIMDEC + 1; ++index)
					str += "0";
				int num3 = text.IndexOf(str);
				// A run of DIMDEC + 1 zeros close after the separator means the extra digits are
				// noise. For 12.0000001 with DIMDEC 2, "000" is at index 3 and the separator at 2,
				// so "G4" prints "12". For 12.5 with DIMDEC 4 no run is found, so "F4" prints
				// "12.5000".
				if (num3 > 0 && num3 <= num2 + this.DIMDEC)
				{
					text = "G" + (num2 + this.DIMDEC).ToString();
				}
				else
				{
					text = "F" + DIMDEC.ToString();
				}
			}

			this.SetDimText(result, num.ToString(text));
            result.Color = DIMCLRT;
			result.Height = TextHeight;
			result.HAlign = 1;	// Align center.
			result.VAlign = 2;	// Align base.
			result.Point = DPoint.Empty;
			result.Point1 = result.Point;
			result.Rotation = 0;
			result.ApplyStyle(TextStyle);
			this.UpdateTextFrame(result, 0);
			// Moves the text so its frame centre is at the origin; CreateDimensionLines then adds
			// middlePoint to position it.
			result.Point1 -= DPoint.Middle(textFrame[0], textFrame[2]);
			return result;
		}
		
		private void ResetPoints()
		{
			this.defPoint = DPoint.Empty;
			this.linDefPoint1 = this.defPoint;
			this.linDefPoint2 = this.defPoint;
			this.middlePoint = this.defPoint;
			// 255 is not one of the flag values RenderDimension accepts, so a reset dimension
			// draws nothing.
			this.flags = 255;
		}

		private void CreateArrowBlock(CADConverter converter)
		{
			// Each arrow block is built only once per converter; later dimensions reuse it by
			// name.
			if (converter.BlockByName(CADConst.Z) == null)
			{
				// A blocks section with no name is added to Main and named "BLOCKS" before the
				// first block is put into it.
				if (converter.GetSection(CADImport.FaceModule.ConvSection.Blocks).Name == string.Empty)
				{
					converter.Main.AddEntity(converter.GetSection(CADImport.FaceModule.ConvSection.Blocks));
					converter.GetSection(CADImport.FaceModule.ConvSection.Blocks).Name = "BLOCKS";
				}
				CADBlock cADBlock;
				CADSolid cADSolid = new CADSolid();
				converter.OnCreate(cADSolid);
				// Unit arrow with its tip at the origin and its base at x = -1, 1/3 wide (±1/6),
				// plus a tail line from -1 to -2 on X. Point2 repeats Point, so the solid has
				// three distinct corners.
				cADSolid.Point = new DPoint(-1, 0.16666666666666666, 0);
				cADSolid.Point1 = DPoint.Empty;
				cADSolid.Point2 = cADSolid.Point;
				cADSolid.Point3 = new DPoint(-1, -0.16666666666666666, 0);
				cADSolid.Color = this.DIMCLRD;
				converter.Loads(cADSolid);
				CADLine cADLine = new CADLine();
				converter.OnCreate(cADLine);
				cADLine.Color = this.DIMCLRD;
				cADLine.Point = new DPoint(-1, 0, 0);
				cADLine.Point1 = new DPoint(-2, 0, 0);
				converter.Loads(cADLine);
				cADBlock = new CADBlock();
				cADBlock.Name = CADConst.Z;
				cADBlock.AddEntity(cADSolid);
				cADBlock.AddEntity(cADLine);
				converter.Loads(cADBlock);
				converter.GetSection(CADImport.FaceModule.ConvSection.Blocks).AddEntity(cADBlock);
			}
		}

		private void CreateSolidArrowBlock(CADConverter converter)
		{
			// The same unit triangle as CreateArrowBlock without the tail; RenderDimension uses
			// this block by default.
			if (converter.BlockByName(CADConst.z) == null)
			{
				if (converter.GetSection(CADImport.FaceModule.ConvSection.Blocks).Name == string.Empty)
				{
					converter.Main.AddEntity(converter.GetSection(CADImport.FaceModule.ConvSection.Blocks));
					converter.GetSection(CADImport.FaceModule.ConvSection.Blocks).Name = "BLOCKS";
				}
				CADBlock cADBlock;
				CADSolid cADSolid = new CADSolid();
				converter.OnCreate(cADSolid);
				cADSolid.Point = new DPoint(-1, 0.16666666666666666, 0);
				cADSolid.Point1 = DPoint.Empty;
				cADSolid.Point2 = cADSolid.Point;
				cADSolid.Point3 = new DPoint(-1, -0.16666666666666666, 0);
				cADSolid.Color = this.DIMCLRD;
				cADBlock = new CADBlock();
				cADBlock.Name = CADConst.z;
				converter.Loads(cADSolid);
				cADBlock.AddEntity(cADSolid);
				converter.Loads(cADBlock);
				converter.GetSection(CADImport.FaceModule.ConvSection.Blocks).AddEntity(cADBlock);
			}
		}

		private void CreateTickBlock(CADConverter converter)
		{
			// The tick is one line from (0,-1/3) to (0,-1). Unlike the arrow blocks, this method
			// does not check the name of the blocks section.
			if (converter.BlockByName(CADConst.bmy) == null)
			{
				CADBlock cADBlock = new CADBlock();
				cADBlock.Name = CADConst.bmy;
				CADLine cADLine = new CADLine();
				cADLine.Color = this.DIMCLRD;
				cADLine.Point = new DPoint(0, -0.3333333333333333, 0);
				cADLine.Point1 = new DPoint(0, -1, 0);
				cADBlock.AddEntity(cADLine);
				converter.OnCreate(cADBlock.Entities[0]);
				converter.Loads(cADBlock.Entities[0]);
				converter.GetSection(CADImport.FaceModule.ConvSection.Blocks).AddEntity(cADBlock);
				converter.Loads(cADBlock);
			}
		}
		
		private bool IsMiddleAtDefPoint()
		{
			// Only X and Y are compared, and exactly; RenderDimension skips drawing when the text
			// position equals defPoint.
			return this.middlePoint.X == this.defPoint.X && this.middlePoint.Y == this.defPoint.Y;
		}
		
		internal void RenderDimension(CADConverter converter)
		{
			// defPoint and measuredLength must be up to date before any geometry is built.
			this.CalcDefPoint();
			this.textFrame = new DPoint[4];
			int hits = 0;
			int edges = 0;
			CADLine[] lines = new CADLine[4];
			DPoint point = default(DPoint);
			DPoint swapPoint = default(DPoint);
			DPoint[] textPoints = new DPoint[2];
			double arrowAngle = 0;
			double textWidth = 0;
			string blockName;
			string arrowBlock;
			bool flipped = false;
			CADDimensionStyle dimStyle = Style;
			PointClassify classify = PointClassify.LEFT;
			// Without a block name, a new one is made from CADConst.bmp and the converter's
			// counter, which is then increased so the next generated name differs.
			if (this.aqm == string.Empty || this.aqm == null)
			{
				blockName = CADConst.bmp + converter.versionNumber;
				converter.versionNumber++;
			}
			else
			{
				blockName = this.aqm;
			}
			if (blockName != string.Empty && !this.IsMiddleAtDefPoint())
			{
				// Only these four flag values are drawn; because bit 32 is added at the end,
				// drawing again with the same flags produces nothing until flags is reset.
				if (this.flags == 0 || this.flags == 1 || this.flags == 128 || this.flags == 129)
				{
					// An existing block is emptied and reused, so entities from an earlier render
					// do not pile up.
					if (this.aqe != null)
					{
						w();
					}
					else
					{
						this.aqe = new CADBlock();
						this.aqe.Name = blockName;
						converter.GetSection(CADImport.FaceModule.ConvSection.Blocks).AddEntity(this.aqe);
					}

                    // Solid arrows are the default; ApplyTextPlacement changes this to the
                    // CADConst.Z block when it moves the arrows outside.
                    arrowBlock = CADConst.z;
                    this.CreateSolidArrowBlock(converter);
					this.CreateArrowBlock(converter);
					this.CreateTickBlock(converter);
					// The block has no offset and takes its colour from the layer, so the
					// generated geometry stays in drawing coordinates.
					this.aqe.m_offset = DPoint.Empty;
					this.aqe.Color = CADConst.clByLayer;
					this.AddDefPoints(converter);

					this.CreateDimensionLines(converter, ref lines, ref point, dimStyle, textPoints, ref classify, ref arrowBlock, ref hits, ref flipped, ref textWidth, ref edges, ref swapPoint);
					// Arrows come after the lines because their positions and flipped state come
					// from the placement step.
					this.AddArrows(lines, ref arrowAngle, converter, flipped, dimStyle, arrowBlock);

					converter.Loads(this.aqe);
					// The insertion point is cleared because the block already holds absolute
					// coordinates.
					this.Point = DPoint.Empty;
				}
			}
			// textFrame is dropped so that no stale frame is used outside a render.
			textFrame = null;
			if ((this.flags & 32) == 0)
			{
				this.flags += 32;
			}
		}

		// Empties the existing dimension block before it is rendered again.
		private void w()
		{
			this.aqe.aik.Clear();
		}

		/// <summary>
		/// Sets the shared style without changing overrides, the same as the Style setter.
		/// </summary>
		internal void SetStyle(CADDimensionStyle value)
		{
			style = value;
		}

		/// <summary>
		/// Dimension type
		/// </summary>
		public enum DimensionType
		{
			/// <summary>
			/// Rotated dimension type
			/// </summary>
			Rotated = 0,
			/// <summary>
			/// Aligned dimension type.
			/// </summary>
			Aligned = 1,
		}

		/// <summary>
		/// Pair of points describing a line
		/// </summary>
		protected struct Line
		{
			/// <summary>
			/// First point of the line
			/// </summary>
			public DPoint Point1;
			/// <summary>
			/// Second point of the line
			/// </summary>
			public DPoint Point2;
		};
	}
}
