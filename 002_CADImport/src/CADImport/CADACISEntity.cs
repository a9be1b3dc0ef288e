using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Globalization;

namespace CADImport {
	#region CADACISEntity
	/// <summary>
	/// Represents an ACIS solid entity in a CAD document.
	/// </summary>
	/// <remarks>
	/// <para>
	/// <b>CADACISEntity</b> keeps the encoded ACIS data of a solid. When the entity is loaded, 
	/// the data is decoded and the edges of the solid are added as 
	/// <see cref="CADLine"/>, <see cref="CADEllipse"/> and <see cref="CADSpline"/> entities.
	/// </para>
	/// </remarks>
	[Serializable]
	public class CADACISEntity : CADGroup {
		/// <summary>
		/// Contains encoded text of the ACIS data.
		/// </summary>
		internal StringBuilder RawData = new StringBuilder();
		internal bool Running = true;
		private StringBuilder decoded = new StringBuilder();
		private DPoint[] edgePoints = new DPoint[2];
		internal bool PreserveKnots;
		internal CADPenLine PenLine;
		private List<String> records = null;
		private CADMatrix transform = new CADMatrix();
		private CADMatrix rotation = new CADMatrix();
		private List<Int32> visited = null;
		/// <summary>
		/// [0] is the type field and [1] to [4] are the link fields. Loaded picks one of two
		/// layouts before each walk.
		/// </summary>
		private Int32[] fieldIndexes = new Int32[5];
		internal static readonly String BuildCurveToken = "bldcur";
		internal static readonly String BodyToken = "body";
		internal static readonly String ClosedToken = "closed";
		internal static readonly String ColorAttribToken = "color-adesk-attrib";
		internal static readonly String ConeSurfaceToken = "cone-surface";
		internal static readonly String EdgeToken = "edge";
		internal static readonly String EllipseCurveToken = "ellipse-curve";
		internal static readonly String ExactCurveToken = "exactcur";
		internal static readonly String FaceToken = "face";
		internal static readonly String IntCurveToken = "intcurve-curve";
		internal static readonly String LoopToken = "loop";
		internal static readonly String LumpToken = "lump";
		internal static readonly String NubsToken = "nubs";
		internal static readonly String NurbsToken = "nurbs";
		internal static readonly String OpenToken = "open";
		internal static readonly String ParCurveToken = "parcur";
		internal static readonly String PeriodicToken = "periodic";
		internal static readonly String PlaneSurfaceToken = "plane-surface";
		internal static readonly String PointToken = "point";
		internal static readonly String DollarToken = "$";
		internal static readonly String ReversedToken = "reversed";
		internal static readonly String StraightCurveToken = "straight-curve";
		internal static readonly String SurfIntCurveToken = "surfintcur";
		internal static readonly String TorusSurfaceToken = "torus-surface";
		internal static readonly String TransformToken = "transform";
		internal static readonly String VertexToken = "vertex";
		private const Char RecordMark = '#';
		private const Char Separator = (Char)127;

		/// <summary>
		/// This is parsing state shared between methods. AddEllipse and AddSpline overwrite buffer,
		/// position and length, so these calls must not interleave.
		/// </summary>
		private Boolean reversed = false;
		private String buffer = String.Empty;
		private String record = String.Empty;
		private Int32 length = 0;
		private Int32 position = 0;
		private Int32 markerPos = 0;
		private Int32 wordLength = 0;
		private Int32 lastLength = 0;
		private Int32 exactCurve = 0;
		private DPoint startPoint, endPoint, controlPoint;
		private Double numberValue = 0;
		private Int32 separatorPos = 0;
		private String token = String.Empty;
		#region public override void Dispose()
		/// <summary>
		/// Release all managed and unmanaged resources occupied by the instance.
		/// </summary>
		/// <remarks>
		/// <para>
		/// It is safe to call Dispose several times.
		/// </para>
		/// <note type="caution">
		/// Please, refer to the implementation notes of <see cref="CADEntity.Dispose">Dispose method of CADEntity.</see>
		/// </note>
		/// </remarks>
		/// <seealso cref="CADEntity.Dispose" />
		public override void Dispose() {
			CADConst.DisposeObject(this.PenLine);
			this.PenLine = null;
			// RawData may be shared with another entity through AssignEntity, so it is only
			// released here, not cleared.
			this.RawData = null;
			if (this.records != null) {
				this.records.Clear();
			}
			this.records = null;
			base.Dispose();
		}
		#endregion
		#region public CADACISEntity()
		/// <summary>
		/// Create an empty <b>CADACISEntity</b> object.
		/// </summary>
		public CADACISEntity() {
			this.PenLine = new CADPenLine();
			// Because PreserveKnots starts true, AddSpline reads a weight after each control point
			// of "exactcur" and "parcur" curves.
			this.PreserveKnots = true;
			this.transform = new CADMatrix();
			this.rotation = new CADMatrix();
			this.visited = null;
		}
		#endregion
		#region public override void AssignEntity(CADEntity source)
		/// <summary>
		/// Copy all parameters of entity to instance.
		/// </summary>
		/// <param name="source">An ACIS entity to assign.</param>
		/// <remarks>
		/// <note type="caution">
		/// The child entities of the instance are removed before copying.
		/// </note>
		/// </remarks>
		/// <seealso cref="CADEntity.AssignEntity" />
		public override void AssignEntity(CADEntity source) {
			base.AssignEntity(source);
			if (source is CADACISEntity) {
				CADACISEntity acis = (CADACISEntity)source;
				aik.Clear();
				// The StringBuilder is shared with the source, not copied.
				this.RawData = acis.RawData;
				this.PenLine.AssignEntity(acis.PenLine);
				this.PreserveKnots = acis.PreserveKnots;
			}
		}
		#endregion
		#region public override void SetLType(CADEntity Value)
		/// <summary>
		/// Set the line type of the basic pen line.
		/// </summary>
		/// <param name="Value">An entity which line type will been used.</param>
		public override void SetLType(CADEntity Value) {
			PenLine.SetLType(Value);
		}
		#endregion
		#region public override Color Color
		/// <summary>
		/// Get or set color of the basic pen line.
		/// </summary>
		/// <seealso cref="CADEntity.Color" />
		public override Color Color {
			get {
				return PenLine.Color;
			}
			set {
				PenLine.Color = value;
			}
		}
		#endregion
		#region private void SetReversedFlag(CADPolylineBase entity, Boolean tip)
		/// <summary>
		/// Save information about tip position of edge in Flags property. 
		/// </summary>
		/// <param name="entity">A polyline entity.</param>
		/// <param name="tip">Tip orintation.</param>
		private void SetReversedFlag(CADPolylineBase entity, Boolean tip) {
			// Masking with 247 clears bit 3 (value 8) and keeps the other bits, and bit 3 is then
			// set from this.reversed. For example, Flags 15 stays 15 when reversed is true and
			// becomes 7 when it is false.
			entity.Flags = (Byte)(entity.Flags & 247 | (Convert.ToByte(this.reversed) << 3));
		}
		#endregion
		#region private Double ParseDouble(String text, Int32 defaultValue)
		/// <summary>
		/// Return a value of text string or default value.
		/// </summary>
		private Double ParseDouble(String text, Int32 defaultValue) {
			try {
				// Any parse failure, including null text, returns defaultValue.
				return Double.Parse(text, CADConst.bno);
			} catch {
				return defaultValue;
			}
		}
		#endregion
		#region private Int32 FindChar(Char ch, String text, Int32 start)
		/// <summary>
		/// Return index of character in text string or zero.
		/// </summary>
		/// <param name="ch">A character for serach.</param>
		/// <param name="text">A text string.</param>
		/// <param name="start">A search position.</param>
		/// <returns>
		/// Position of character in text or zero when it does not exists
		/// </returns>
		private Int32 FindChar(Char ch, String text, Int32 start) {
			// The result is the zero-based index plus one, so 0 means not found. A start past the
			// end of the text also gives 0.
			Int32 z = -1;
			if (text.Length < start) {
				return 0;
			}
			z = text.IndexOf(ch, start);
			if (z != -1) {
				return z + 1;
			}
			return 0;
		}
		#endregion
		#region private String NextWord(String text, Int32 start, ref Int32 used)
		/// <summary>
		/// Get next word from text characters string.
		/// </summary>
		private String NextWord(String text, Int32 start, ref Int32 used) {
			// FindChar returns a one-based position, so subtracting start and one gives the word
			// length. For "12\x7F34" with start 0 the separator is found at 3, the word is "12",
			// and used becomes 3, which is the step past the separator. When no separator is left,
			// used ends as -start, and the caller's position goes back to 0.
			used = FindChar(CADACISEntity.Separator, text, start) - start - 1;
			String word = String.Empty;
			if ((used > 0) && ((text.Length - start) >= used)) {
				word = text.Substring(start, used);
			}
			used = used + 1;
			return word;
		}
		#endregion
		#region private Boolean ReadDouble(String text, ref Int32 pos, ref Double value)
		/// <summary>
		/// Get number from text string.
		/// </summary>
		/// <param name="text">A text string.</param>
		/// <param name="pos">A length of text that has been used in conversion.</param>
		/// <param name="value">A number.</param>
		private Boolean ReadDouble(String text, ref Int32 pos, ref Double value) {
			String p1 = String.Empty;
			Int32 p2 = 0;
			p1 = NextWord(text, pos, ref p2);
			pos = pos + p2;
			if (IsDouble(p1)) {
				value = Double.Parse(p1, CADConst.bno);
				return true;
			}
			return false;
		}
		#endregion
		#region private Boolean IsDouble(String text)
		/// <summary>
		/// Return information about either text string conatins double number or does not.
		/// </summary>
		/// <param name="text">A text string.</param>
		/// <returns>
		/// True when text string contains double number, false when it does not.
		/// </returns>
		private Boolean IsDouble(String text) {
			if ((text == null) || (text == String.Empty) || (text.Length < 0)) {
				return false;
			}
			// Only the character set is checked: digits, '.', '-', 'e' and 'E'. '+' is rejected,
			// and a string such as "-" passes, which leaves the outcome to Double.Parse.
			for (Int32 i = 0; i < text.Length; i++) {
				if ((!Char.IsNumber(text[i])) && (text[i] != '.') && (text[i] != '-') && 
				    (text[i] != 'e') && (text[i] != 'E')) {
					return false;
				}
			}
			return true;
		}
		#endregion
		#region private Boolean ReadInt(String text, ref Int32 pos, ref Int32 value)
		/// <summary>
		/// Get an integer number from text string.
		/// </summary>
		/// <param name="text">A text string.</param>
		/// <param name="pos">A length of text that has been used in conversion.</param>
		/// <param name="value">An integer number.</param>
		/// <returns>
		/// True when integer number has been convered, false when it does not.
		/// </returns>
		private Boolean ReadInt(String text, ref Int32 pos, ref Int32 value) {
			String p1;
			Int32 p2 = 0;
			p1 = NextWord(text, pos, ref p2);
			pos = pos + p2;
			if (IsInteger(p1)) {
				value = Convert.ToInt32(p1);
				return true;
			}
			return false;
		}
		#endregion
		#region private Boolean IsInteger(String text)
		/// <summary>
		/// Return information about either text string contains an integer number or does not.
		/// </summary>
		/// <param name="text">A test string.</param>
		/// <returns>
		/// True when text string contains integer number , false when it does not.
		/// </returns>
		private Boolean IsInteger(String text) {
			if ((text == null) || (text == String.Empty)) {
				return false;
			}
			for (Int32 i = 0; i < text.Length; i++) {
				// Only digits are accepted, so a negative number is rejected and ReadInt returns
				// false.
				if (!Char.IsNumber(text[i])) {
					return false;
				}
			}
			return true;
		}
		#endregion
		#region private void DecodeRawData()
		/// <summary>
		/// Convert a value of entity property and copy it to stream property.
		/// </summary>
		private void DecodeRawData() {
			Byte code;
			Char ch;
			Int32 index;
			StringBuilder result = new StringBuilder(length);
			buffer = String.Empty + RecordMark + Separator + "\r\n";
			for (index = 0; index < length; index++) {
				// Convert.ToByte throws for characters above 255. Each record mark becomes "#",
				// separator, CR, LF, so SplitRecords yields one record per line. CR, LF and NUL in
				// the decoded stream are dropped so they cannot split a record.
				code = (Byte)(Convert.ToByte(RawData[index]) ^ 95);
				ch = Convert.ToChar(code);
				switch (ch) {
					case '#':
						result.Append(this.buffer);
						break;
					case (Char)0:
					case '\n':
					case '\r':
						continue;
					default:
						result.Append(ch);
						break;
				}
			}
			decoded = result;
		}
		#endregion
		#region private DPoint ReadPoint()
		/// <summary>
		/// Return vector of a point at entities string.
		/// </summary>
		private DPoint ReadPoint() {
			Double X = 0, Y = 0, Z = 0;
			// Words are skipped until one passes IsDouble. Y and Z are the next two words and stay
			// 0 if they are not numbers.
			do {
			} while (!ReadDouble(buffer, ref position, ref X));
			ReadDouble(buffer, ref position, ref Y);
			ReadDouble(buffer, ref position, ref Z);
			return new DPoint(X, Y, Z);
		}
		#endregion
		#region private void AddLine(CADConverter converter)
		/// <summary>
		/// Add a line entity to collection.
		/// </summary>
		/// <param name="converter">A converter.</param>
		private void AddLine(CADConverter converter) {
			CADLine line = new CADLine();
			converter.OnCreate(line);
			line.LineTypeScale = LineTypeScale;
			line.Color = PenLine.Color;
			line.LineType = PenLine.LineType;
			line.Layer = Layer;
			// edgePoints[0] is the start vertex and [1] the end vertex. A reversed coedge swaps
			// them, so Point gets the end vertex.
			line.Point = edgePoints[Convert.ToInt32(this.reversed)];
			line.Point1 = edgePoints[Convert.ToInt32(!this.reversed)];
			converter.Loads(line);
			aik.Add(line);
		}
		#endregion
		#region private Double GetAngle(Double y, Double x)
		/// <summary>
		/// Calculate the angle between beginning of coordinates and point by x and y coordinates.
		/// </summary>
		/// <param name="y">A y-coordinate.</param>
		/// <param name="x">A x-coordinate.</param>
		private Double GetAngle(Double y, Double x) {
			// The result is in degrees from 0 up to 360. The first-quadrant angle from
			// atan(|y|/|x|) is mirrored by quadrant, where case = 2·(x<0) + (y<0). For x = -1, y =
			// 1 the angle is 45, then 180 − 45 = 135. For x = 1, y = -1 it is 360 − 45 = 315. When
			// |x| is under 1E-6 the result is 90, or 270 if y is negative.
			Double Angle = Math.Abs(x), Dist = Math.Abs(y), Result;
			Point quadrant = new Point(Convert.ToInt32(x < 0), Convert.ToInt32(y < 0));
			if (Angle < 1E-6) {
				Result = 90 + quadrant.Y * 180;
			} else {
				Result = 360 / (2 * Math.PI) * Math.Atan(Dist / Angle);
				switch ((quadrant.X << 1) + quadrant.Y) {
					case 1:
						Result = 360 - Result;
						break;
					case 2:
						Result = 180 - Result;
						break;
					case 3:
						Result = 180 + Result;
						break;
				}
			}
			return Result;
		}
		#endregion
		#region private Double GetEllipseAngle(CADEllipse cs, DPoint ps)
		/// <summary>
		/// Return the angle between two lines.
		/// </summary>
		/// <param name="cs">A line form beginning of coordinates to major axis of ellipse.</param>
		/// <param name="ps">A normal line from line by cs to specify point.</param>
		private Double GetEllipseAngle(CADEllipse cs, DPoint ps) {
			Double RC = (Double)Math.Sqrt(cs.MajorAxis.X * cs.MajorAxis.X + cs.MajorAxis.Y * cs.MajorAxis.Y), Cosin, Sin, X, Y;
			if (Math.Abs(RC) > 1E-10) {
				Sin = cs.MajorAxis.Y / RC;
				Cosin = cs.MajorAxis.X / RC;
			} else {
				return 90;
			}
			X = ps.X - cs.Point.X;
			Y = ps.Y - cs.Point.Y;
			// The point is turned into the frame of the major axis, and its minor coordinate is
			// divided by Ratio. This maps the ellipse onto a circle and gives the parameter angle
			// in degrees. The common factor 1024 cancels in the ratio and only shrinks the
			// near-zero test in GetAngle. Example: centre at the origin, major axis (2, 0), Ratio
			// 0.5 and point (0, 1) give (0, 1024) and so 90. Only X and Y are used, and a major
			// axis with no XY length returns 90.
			return GetAngle(1024 * (Y * Cosin - X * Sin) / (RC * cs.Ratio), 1024 * (X * Cosin + Y * Sin) / RC);
		}
		#endregion
		#region private void AddEllipse(Int32 index, CADConverter converter)
		/// <summary>
		/// Add an ellipse entity to converter.
		/// </summary>
		/// <param name="index">An index of text entity that contains information about ellipse entity.</param>
		/// <param name="converter">A converter.</param>
		private void AddEllipse(Int32 index, CADConverter converter) {
			this.record = this.records[index];
			CADEllipse ellipse = new CADEllipse();
			converter.OnCreate(ellipse);
			this.startPoint = this.rotation.PtXMat(this.edgePoints[0]);
			this.endPoint = this.rotation.PtXMat(this.edgePoints[1]);
			this.length = this.record.Length;
			Int32 count = 0;
			// The loop leaves position just after separator number fieldIndexes[1], counting from
			// index 1. That is the 2nd separator in the narrow layout and the 4th in the wide one.
			// ReadPoint then skips non-numeric words up to the first number.
			this.position = this.FindChar('\x7F', this.record, 1);
			while (this.position > 0 && count < this.fieldIndexes[1] - 1) {
				count++;
				this.position = this.FindChar('\x7F', this.record, this.position + 1);
			}
			index = this.position;
			this.buffer = this.record.Substring(index, this.length - index);
			this.position = 0;
			// The record gives the centre, normal and major axis, and the next number is the
			// ratio. The centre takes the full transform, while the two vectors take only the
			// rotation. This rewrites the shared buffer, position and length fields.
			ellipse.Point = this.transform.PtXMat(this.ReadPoint());
			ellipse.Extrusion = this.rotation.PtXMat(this.ReadPoint());
			ellipse.MajorAxis = this.rotation.PtXMat(this.ReadPoint());
			do {
			} while (!this.ReadDouble(this.buffer, ref this.position, ref this.numberValue));
			ellipse.Ratio = this.numberValue;
			if (DPoint.Extruded(ellipse.Extrusion)) {
				// When Extruded holds for the normal, the vectors and both edge points are
				// pre-extruded here so the angles are measured in the ellipse plane.
				// needsPreExtrusion is then cleared.
				CADExtrusion.DoPreExtrusion(ref ellipse.MajorAxis, ellipse.Extrusion);
				CADExtrusion.DoPreExtrusion(ref ellipse.avg, ellipse.Extrusion);
				CADExtrusion.DoPreExtrusion(ref this.startPoint, ellipse.Extrusion);
				CADExtrusion.DoPreExtrusion(ref this.endPoint, ellipse.Extrusion);
			}
			ellipse.StartParamValue = this.GetEllipseAngle(ellipse, this.startPoint);
			ellipse.EndParamValue = this.GetEllipseAngle(ellipse, this.endPoint);
			ellipse.LineTypeScale = LineTypeScale;
			ellipse.Color = this.PenLine.Color;
			ellipse.LineType = this.PenLine.LineType;
			ellipse.Layer = Layer;
			ellipse.needsPreExtrusion = false;
			converter.Loads(ellipse);
			this.SetReversedFlag(ellipse, this.reversed);
			aik.Add(ellipse);
		}
		#endregion
		#region private Int32 NextNumber(ref Double value)
		/// <summary>
		/// Get the next number from text string.
		/// </summary>
		/// <param name="value">A number.</param>
		private Int32 NextNumber(ref Double value) {
			do {
				// Empty tokens from adjacent separators are skipped while text remains. When no
				// separator follows, FindChar gives 0 and the negative length makes Substring
				// throw; AddCurve catches that. A token that is not a number returns 1 with value
				// 0, and success returns 0.
				this.separatorPos = this.FindChar('\x7F', this.buffer, this.position) - 1;
				this.token = this.buffer.Substring(this.position, this.separatorPos - this.position);
				this.position = this.separatorPos + 1;
			} while ((this.token.Length == 0) && (this.position < this.buffer.Length));
			if (!Double.TryParse(this.token, NumberStyles.Float | NumberStyles.AllowThousands, CADConst.bno, out value)) {
				value = 0;
				return 1;
			}
			return 0;
		}
		#endregion
		#region private void AddSpline(Int32 index, CADConverter converter)
		/// <summary>
		/// Add a spline entity to converter.
		/// </summary>
		/// <param name="index">An index of text entity that contains information about spline entity.</param>
		/// <param name="converter">A converter.</param>
		private void AddSpline(Int32 index, CADConverter converter) {
			Int32 multiplicity = 0, count = 0;
			this.record = this.records[index];
			// A "bldcur" followed directly by "open" or "periodic" sets markerPos to -2, and then
			// this curve is not built at all.
			this.markerPos = this.record.IndexOf(BuildCurveToken);
			Double value;
			Boolean hasBuildCurve = this.markerPos != -1;
			if (hasBuildCurve) {
				NextWord(this.record, this.markerPos, ref this.wordLength);
				this.markerPos = this.markerPos + this.wordLength;
				this.buffer = NextWord(this.record, this.markerPos, ref this.lastLength);
				if (this.buffer != OpenToken && this.buffer != PeriodicToken) {
					this.markerPos = this.markerPos + this.wordLength;
				} else {
					this.markerPos = -2;
				}
			}
			this.buffer = this.record;
			// The knot data begins at the first "open", "periodic" or "closed" in the record. If
			// none of them is present, nothing is added.
			this.position = this.buffer.IndexOf(OpenToken);
			if (this.position == -1) {
				this.position = this.buffer.IndexOf(PeriodicToken);
			}
			if (this.position == -1) {
				this.position = this.buffer.IndexOf(ClosedToken);
			}
			if ((this.position != -1) && (this.markerPos != -2)) {
				CADSpline spline = new CADSpline();
				converter.OnCreate(spline);
				this.length = 0;
				this.lastLength = this.position;
				// The first integer after that word is the number of distinct knot values.
				do {
				} while (!this.ReadInt(this.buffer, ref this.position, ref count));
				index = count + 2;
				// Each knot is a value followed by its multiplicity. agk is called multiplicity
				// times, plus once more when the multiplicity exceeds 1, and length counts only
				// the multiplicity calls. Value 0 with multiplicity 3 gives four calls and length
				// 3. The loop ends only after count values have been read.
				while (true) {
					if (this.ReadDouble(this.buffer, ref this.position, ref this.numberValue)) {
						this.ReadInt(this.buffer, ref this.position, ref multiplicity);
						if (multiplicity > 1) {
							spline.agk((Single)this.numberValue);
						}
						for (; multiplicity > 0; multiplicity--) {
							spline.agk((Single)this.numberValue);
							this.length++;
						}
						count--;
						if (count <= 0) {
							break;
						}
					}
				}
				// multiplicity and markerPos are reused here as flags for "parcur" and
				// "surfintcur". exactCurve is set for "exactcur" only when "periodic" is absent.
				multiplicity = Convert.ToInt32(this.buffer.IndexOf(ParCurveToken) != -1);
				this.exactCurve = Convert.ToInt32((this.buffer.IndexOf(ExactCurveToken) != -1) && (this.buffer.IndexOf(PeriodicToken) == -1));
				this.markerPos = Convert.ToInt32(this.buffer.IndexOf(SurfIntCurveToken) != -1);
				Boolean withWeights = this.buffer.IndexOf(NurbsToken) > -1;
				// At least two knots are needed, or three when "bldcur" is present; otherwise no
				// spline is added.
				if ((spline.Knots != null) && (spline.Knots.Count >= 2 + Convert.ToInt32(hasBuildCurve))) {
					count = index;
					if ((this.length == count) && (this.exactCurve != 0)) {
						count--;
					}
					if (this.markerPos != 0) {
						count = this.length - 2;
					}
					withWeights = withWeights || (((this.exactCurve != 0) || (multiplicity != 0)) && this.PreserveKnots);
					do {
						count = 0;
						this.controlPoint = new DPoint();
						// A control point needs three numbers in a row, and the first failure ends
						// the list. Points take the full transform.
						for (value = 0; (count < 3) && (0 == this.NextNumber(ref value)); count++) {
							this.controlPoint[count] = value;
						}
						if (count < 3) {
							break;
						}
						spline.Controls.Add(this.transform.PtXMat(this.controlPoint));
						// With weights, each control point is followed by one more number, which
						// is read but not stored.
						if (withWeights) {
							this.ReadDouble(this.buffer, ref this.position, ref this.numberValue);
						}
					} while (this.position < this.buffer.Length);
					// A spline with fewer than two control points is dropped.
					if (spline.ControlCount < 2) {
						spline = null;
					}
				} else {
					spline = null;
				}
				if (spline != null) {
					spline.LineTypeScale = LineTypeScale;
					spline.Color = this.PenLine.Color;
					spline.LineType = this.PenLine.LineType;
					spline.Layer = Layer;
					converter.Loads(spline);
					this.SetReversedFlag(spline, this.reversed);
					aik.Add(spline);
				}
			}
		}
		#endregion
		#region private String GetField(String text, Int32 fieldIndex)
		/// <summary>
		/// Return a quoted parameter from text string.
		/// </summary>
		private String GetField(String text, Int32 fieldIndex) {
			Int32 found, next, start = 0;
			String result = " ";
			next = 0;
			found = -1;
			// Field 0 is the text before the first separator found from index 1. Field n lies
			// between separator n and separator n+1, so for "edge\x7F$5\x7F$7\x7F" field 1 is
			// "$5". Each search begins one character into the field. An index past the last field
			// returns a single space.
			do {
				start = next + 1;
				next = FindChar('\x7F', text, start);
				found++;
				if (found == fieldIndex) {
					result = text.Substring(start - 1, next - start);
					break;
				}
			} while (next != 0);
			return result;
		}
		#endregion
		#region private Int32 CountFields(String text)
		/// <summary>
		/// Calculate the vertices count.
		/// </summary>
		/// <param name="text">A text string.</param>
		private Int32 CountFields(String text) {
			Int32 count = 0;
			for (Int32 i = FindChar('\x7F', text, 1); i > 0; i = FindChar('\x7F', text, i + 1)) {
				count++;
			}
			// Each of "rotate", "reflect" and "shear" found in the record lowers the count by one,
			// which moves ReadMatrix's first field back by one.
			count -= Convert.ToInt32(text.Contains("rotate"));
			count -= Convert.ToInt32(text.Contains("reflect"));
			count -= Convert.ToInt32(text.Contains("shear"));
			return count;
		}
		#endregion
		#region private Int32 GetLink(Int32 recordIndex, Int32 fieldIndex)
		/// <summary>
		/// Get the next entity's index.
		/// </summary>
		/// <param name="recordIndex">A text string of entity.</param>
		/// <param name="fieldIndex">A parameter position.</param>
		private Int32 GetLink(Int32 recordIndex, Int32 fieldIndex) {
			// Reference fields are written as "$" plus a number (tag 12 in DecodeToken), so the
			// first character is dropped before conversion. For example, "$-1" gives -1, which
			// ends the traversal loops because they continue only on links above 0. A field that
			// is not a number throws.
			String p = GetField(this.records[recordIndex], fieldIndex).Remove(0, 1);
			Int32 result = Convert.ToInt32(p);
			return result;
		}
		#endregion
		#region private CADMatrix ReadMatrix(Int32 recordIndex)
		/// <summary>
		/// Get the array of matrices' vertices and order.
		/// </summary>
		/// <param name="recordIndex">A matrices' index.</param>
		private CADMatrix ReadMatrix(Int32 recordIndex) {
			String text = this.records[recordIndex], field;
			// The twelve matrix numbers come from consecutive fields starting 14 before the field
			// count, so the last one is at count minus 3. Rows 0 to 2 take the first nine numbers
			// and row 3 takes the last three. An unparsable field becomes 0.
			Int32 fieldIndex = this.CountFields(text) - 14;
			CADMatrix matrix = new CADMatrix();
			for (Int32 row = 0; row < 4; row++) {
				for (Int32 col = 0; col < 3; col++) {
					field = GetField(text, fieldIndex);
					matrix[row, col] = this.ParseDouble(field, 0);
					// Only the last cell (3, 2) satisfies this, so the test just ends the final
					// row.
					if (row + col == 5) {
						break;
					}
					fieldIndex++;
				}
			}
			return matrix;
		}
		#endregion
		#region private DPoint ReadPointRecord(Int32 recordIndex)
		/// <summary>
		/// Get a vector of a point in matrices.
		/// </summary>
		/// <param name="recordIndex">A matrix's text string.</param>
		private DPoint ReadPointRecord(Int32 recordIndex) {
			String text, field;
			DPoint point = new DPoint();
			Int32 defaultValue = 0;
			text = this.records[recordIndex];
			field = GetField(text, this.fieldIndexes[1]);
			point.X = ParseDouble(field, defaultValue);
			field = GetField(text, this.fieldIndexes[2]);
			point.Y = this.ParseDouble(field, defaultValue);
			field = GetField(text, this.fieldIndexes[3]);
			point.Z = this.ParseDouble(field, defaultValue);
			return this.transform.PtXMat(point);
		}
		#endregion
		#region private Boolean IsVisited(Int32 recordIndex, List<Int32> links)
		/// <summary>
		/// Return whether index exists in collection or not.
		/// </summary>
		/// <param name="recordIndex">An entity's text string.</param>
		/// <param name="links">A list which contains links.</param>
		private Boolean IsVisited(Int32 recordIndex, List<Int32> links) {
			return links != null && links.IndexOf(recordIndex) > -1;
		}
		#endregion
		#region private DPoint GetVertex(Int32 recordIndex, List<Int32> links)
		/// <summary>
		/// Return the vertex coordinates from entity's text string.
		/// </summary>
		/// <param name="recordIndex">Index of entity's text string.</param>
		/// <param name="links">A currently used links list.</param>
		private DPoint GetVertex(Int32 recordIndex, List<Int32> links) {
			DPoint result = DPoint.Empty;
			if (this.Running) {
				Int32 link, fieldCount;
				String text = this.records[recordIndex];
				// Without CADConst.Y in the record, the link is the number just before the record
				// mark, and a result of 0 stops the whole traversal. Otherwise the link is the
				// field three before the end.
				if (text.IndexOf(CADConst.Y) == -1) {
					link = this.GetRecordIndex(recordIndex);
					this.Running = (link != 0);
				} else {
					fieldCount = this.CountFields(text);
					link = this.GetLink(recordIndex, fieldCount - 3);
				}
				// A record whose type field contains "point" ends the chain, and anything else is
				// followed recursively. The links list holds every index passed, so meeting one
				// again means a cycle. Running is then cleared and the exception reaches Loaded,
				// which drops every child built so far.
				if (this.GetField(this.records[link], this.fieldIndexes[0]).IndexOf(PointToken) != -1) {
					result = this.ReadPointRecord(link);
				} else if (!this.IsVisited(link, links)) {
					if (links == null) {
						links = new List<Int32>(64);
					}
					links.Add(link);
					result = this.GetVertex(link, links);
				} else {
					this.Running = false;
					throw new Exception("Is Equal input and output vertexes");
				}
			}
			return result;
		}
		#endregion
		#region private Int32 GetRecordIndex(Int32 recordIndex)
		/// <summary>
		/// Get a basic parameter of vertex enitity.
		/// </summary>
		/// <param name="recordIndex">Index of entity's text string.</param>
		private Int32 GetRecordIndex(Int32 recordIndex) {
			String text = this.ExtractNumber(this.records[recordIndex]);
			try {
				return Convert.ToInt32(text);
			} catch {
				return 0;
			}
		}
		#endregion
		#region private String ExtractNumber(String text)
		/// <summary>
		/// Delete unneccessaries characters at processing text.
		/// </summary>
		/// <param name="text">Source text.</param>
		private String ExtractNumber(String text) {
			ArrayList Numbers = new ArrayList(new Char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', ',', '.', '-' });
			// Records end with a separator followed by "#", so end is the separator's index. The
			// scan walks back from the character before it over digits, ',', '.' and '-'. For
			// "...\x7F$2\x7F17\x7F#" the result is "17". A record with no '#', or a run that
			// reaches index 0, gives "0".
			Int32 pos = text.IndexOf('#');
			Int32 end;
			if (pos > -1) {
				end = pos - 1;
			} else {
				end = 0;
			}
			pos = end - 1;
			while ((pos > 0) && (Numbers.IndexOf(text[pos]) != -1)) {
				pos--;
			}
			String Result;
			if (pos > 0) {
				pos++;
				Result = text.Substring(pos, end - pos);
			} else {
				Result = "0";
			}
			return Result;
		}
		#endregion
		#region private void AddCurve(Int32 recordIndex, CADConverter converter)
		/// <summary>
		/// Create the entity depend on vertex type.
		/// </summary>
		/// <param name="recordIndex">Index of entity's text string.</param>
		/// <param name="converter">Converter.</param>
		private void AddCurve(Int32 recordIndex, CADConverter converter) {
			String[] curveTypes = new String[] { EllipseCurveToken, IntCurveToken, StraightCurveToken };
			// The curve type is the record's field fieldIndexes[0]. Each builder adds its entity
			// to aik only as its last step, so an exception swallowed here leaves no partial
			// entity in the group.
			String typeName = this.GetField(this.records[recordIndex], this.fieldIndexes[0]);
			Int32 kind = 0;
			if (-1 != typeName.IndexOf(curveTypes[0])) {
				kind = 0;
			} else if (-1 != typeName.IndexOf(curveTypes[1])) {
				kind = 1;
			} else if (-1 != typeName.IndexOf(curveTypes[2])) {
				kind = 2;
			}
			switch (kind) {
				case 0:
					try {
						this.AddEllipse(recordIndex, converter);
					} catch (Exception) {
					}
					break;
				case 1:
					try {
						this.AddSpline(recordIndex, converter);
					} catch (Exception) {
					}
					break;
				case 2:
					try {
						this.AddLine(converter);
					} catch (Exception) {
					}
					break;
			}
		}
		#endregion
		#region private void ProcessEdge(Int32 recordIndex, CADConverter converter)
		/// <summary>
		/// Get links to new entites and add a basic to converter.
		/// </summary>
		/// <param name="recordIndex">Index of entity's text string.</param>
		/// <param name="converter">Converter.</param>
		private void ProcessEdge(Int32 recordIndex, CADConverter converter) {
			if (this.visited == null) {
				this.visited = new List<Int32>(64);
			}
			Int32 curveIndex, vertexIndex;
			// shift is 1 in the wide field layout that Loaded chooses (fieldIndexes[1] == 4). The
			// start vertex comes from fieldIndexes[1], the end vertex from fieldIndexes[2] +
			// shift, and the curve from fieldIndexes[4] + 2·shift. That is fields 2, 3 and 5 in
			// the narrow layout and fields 4, 6 and 9 in the wide one.
			Int32 shift = Convert.ToInt32(this.fieldIndexes[1] != 2);
			vertexIndex = this.GetLink(recordIndex, this.fieldIndexes[1]);
			this.edgePoints[0] = this.GetVertex(vertexIndex, this.visited);
			// Clearing after each vertex limits cycle detection to one chain, so a vertex reached
			// from both ends of an edge is not treated as a cycle.
			this.visited.Clear();
			vertexIndex = this.GetLink(recordIndex, this.fieldIndexes[2] + shift);
			this.edgePoints[1] = this.GetVertex(vertexIndex, this.visited);
			this.visited.Clear();
			curveIndex = this.GetLink(recordIndex, this.fieldIndexes[4] + (shift << 1));
			// edgePoints and reversed must already be set here, because AddLine, AddEllipse and
			// SetReversedFlag read them.
			if ((curveIndex > 0) && this.Running) {
				this.AddCurve(curveIndex, converter);
			}
		}
		#endregion
		#region private Int32 ProcessCoedge(Int32 recordIndex, CADConverter converter)
		/// <summary>
		/// Iterate the sibling of entity type.
		/// </summary>
		/// <param name="recordIndex">Index of entity's text string.</param>
		/// <param name="converter">Converter.</param>
		private Int32 ProcessCoedge(Int32 recordIndex, CADConverter converter) {
			Int32 edgeIndex = this.GetLink(recordIndex, this.fieldIndexes[4]);
			// The flag comes from "reversed" anywhere in the record and must be set before
			// ProcessEdge builds the curve. The return value is the next coedge link.
			this.reversed = (this.records[recordIndex].IndexOf(ReversedToken) != -1);
			this.ProcessEdge(edgeIndex, converter);
			return this.GetLink(recordIndex, this.fieldIndexes[1]);
		}
		#endregion
		#region private Int32 ProcessLoop(Int32 recordIndex, CADConverter converter)
		/// <summary>
		/// Iterate the entity's childs.
		/// </summary>
		/// <param name="recordIndex">Index of entity's text string.</param>
		/// <param name="converter">Converter.</param>
		private Int32 ProcessLoop(Int32 recordIndex, CADConverter converter) {
			Int32 lIndex = this.GetLink(recordIndex, this.fieldIndexes[2]), curr;
			curr = lIndex;
			// Coedges form a ring. The walk starts at the loop's first coedge and ends when the
			// next link comes back to it, or when Running is cleared.
			do {
				if (!this.Running) {
					break;
				}
				curr = this.ProcessCoedge(curr, converter);
			} while (curr != lIndex);
			return this.GetLink(recordIndex, this.fieldIndexes[1]);
		}
		#endregion
		#region private Int32 ProcessFace(Int32 recordIndex, CADConverter converter)
		/// <summary>
		/// Process surface sub-entity.
		/// </summary>
		/// <param name="recordIndex">Index of entity's text string.</param>
		/// <param name="converter">Converter.</param>
		private Int32 ProcessFace(Int32 recordIndex, CADConverter converter) {
			Int32 lIndex = this.GetLink(recordIndex, this.fieldIndexes[2]);
			if (lIndex > 0) {
				// If the child record is itself a face, that face is processed recursively.
				// Otherwise the child is the first loop, and the loop chain is followed until a
				// link of 0 or less.
				if (this.GetField(this.records[lIndex], this.fieldIndexes[0]).IndexOf(CADACISEntity.FaceToken) == -1) {
					for (; lIndex > 0 && this.Running; lIndex = this.ProcessLoop(lIndex, converter))
						;
				} else {
					this.ProcessFace(lIndex, converter);
				}
			}
			return this.GetLink(recordIndex, this.fieldIndexes[1]);
		}
		#endregion
		#region private Int32 ProcessShell(Int32 recordIndex, CADConverter converter)
		/// <summary>
		/// Process body sub-entity.
		/// </summary>
		/// <param name="recordIndex">Index of entity's text string.</param>
		/// <param name="converter">Converter.</param>
		private Int32 ProcessShell(Int32 recordIndex, CADConverter converter) {
			for (Int32 lIndex = this.GetLink(recordIndex, this.fieldIndexes[3]); lIndex > 0 && this.Running; lIndex = this.ProcessFace(lIndex, converter))
				;
			return this.GetLink(recordIndex, this.fieldIndexes[1]);
		}
		#endregion
		#region private Int32 ProcessLump(Int32 recordIndex, CADConverter converter)
		/// <summary>
		/// Process basic entities of ACIS.
		/// </summary>
		/// <param name="recordIndex">Index of entity's text string.</param>
		/// <param name="converter">Converter.</param>
		private Int32 ProcessLump(Int32 recordIndex, CADConverter converter) {
			for (Int32 lIndex = this.GetLink(recordIndex, this.fieldIndexes[2]); lIndex > 0; lIndex = this.ProcessShell(lIndex, converter))
				;
			return this.GetLink(recordIndex, this.fieldIndexes[1]);
		}
		#endregion
		#region private List<String> SplitRecords(StringBuilder text)
		/// <summary>
		/// Convert text bytes string to vector of fields that has strings.
		/// </summary>
		private List<String> SplitRecords(StringBuilder text) {
			Char[] archr = new Char[] { '\n' };
			return new List<String>(text.ToString().Split(archr));
		}
		#endregion
		#region public override void Loaded(CADConverter AConverter)
		/// <summary>
		/// Loaded is called when the loading of the entity is done.
		/// </summary>
		/// <param name="AConverter">The converter object.</param>
		/// <seealso cref="CADEntity.Loaded" />
		public override void Loaded(CADConverter AConverter) {
			aik.Clear();
			aia = AConverter;
			this.box = DRect.BadRect;
			if (this.layer == null) {
				this.layer = PenLine.Layer;
			}
			if (this.layer == null) {
				this.layer = AConverter.LayerByName("0");
			}
			// DecodeRawData reads this.length, so it must be set first. Empty raw data yields an
			// entity with no children.
			this.length = this.RawData.Length;
			if (this.length <= 0) {
				base.Loaded(AConverter);
				return;
			}
			// The default layout has the type in field 0 and links in fields 2 to 5. A lump record
			// with other than six fields switches to links in fields 4 to 7, and that choice holds
			// for every record read afterwards.
			this.fieldIndexes[0] = 0;
			this.fieldIndexes[1] = 2;
			this.fieldIndexes[2] = 3;
			this.fieldIndexes[3] = 4;
			this.fieldIndexes[4] = 5;
			this.DecodeRawData();
			try {
				Int32 i = 0;
				this.records = SplitRecords(decoded);
				while (i < this.records.Count && this.records[i].IndexOf(TransformToken) == -1) {
					i++;
				}
				if (i < this.records.Count) {
					// Points use the full transform. rotation is a copy with its offset cleared,
					// so that direction vectors such as the ellipse normal and major axis are not
					// translated.
					this.transform = ReadMatrix(i);
					this.rotation = (CADMatrix)this.transform.Clone();
					CADMatrix.MatOffset(this.rotation, DPoint.Empty);
				}
				i = 0;
				while (i < this.records.Count && this.records[i].IndexOf(LumpToken) == -1) {
					i++;
				}
				if (i < this.records.Count) {
					if (this.CountFields(this.records[i]) - 6 != 0) {
						this.fieldIndexes[1] = 4;
						this.fieldIndexes[2] = 5;
						this.fieldIndexes[3] = 6;
						this.fieldIndexes[4] = 7;
					}
					while((i = this.ProcessLump(i, AConverter)) > 0) {
                    }
				}
			} catch {
				// Any failure drops all children built so far, so a partly traversed solid is
				// never shown.
				this.aik.Clear();
			} finally {
				if (this.visited != null) {
					this.visited = null;
				}
				this.records.Clear();
			}
			base.Loaded(AConverter);
		}
		#endregion
		#region internal override void Iterate(CADConverter converter, CADEntityProc proc, CADEntityProc finishProc)
		internal override void Iterate(CADConverter converter, CADEntityProc proc,
			CADEntityProc finishProc) {
			if (converter.sortedFlag) {
				return;
			}
			if (this.aif) {
				base.Iterate(converter, proc, finishProc);
			}
		}
		#endregion
		#region internal void LoadBytes(Byte[] data)
		/// <summary>
		/// Convert byte's array to text string.
		/// </summary>
		internal void LoadBytes(Byte[] data) {
			// The shared CADConst.bno uses '.' as decimal separator while FormatDouble runs, and
			// the old separator is restored afterwards. Bytes below 33 are tags: DecodeToken
			// consumes them and advances i past their payload.
			RawData = new StringBuilder();
			String decimalSeparator = CADConst.bno.NumberDecimalSeparator;
			CADConst.bno.NumberDecimalSeparator = ".";
			Boolean isIntCurve = false;
			for (Int32 i = 0; i < data.Length; i++) {
				if (data[i] < 33) {
					RawData.Append(DecodeToken(data, ref i, ref isIntCurve));
				} else if (data[i] < 127) {
					RawData.Append(EncodeChar(data[i]));
				} else {
					RawData.Append(data[i]);
				}
			}
			CADConst.bno.NumberDecimalSeparator = decimalSeparator;
		}
		#endregion
		#region internal String DecodeToken(Byte[] data, ref Int32 index, ref Boolean isIntCurve)
		/// <summary>
		/// Convert byte to text.
		/// </summary>
		internal String DecodeToken(Byte[] data, ref Int32 index, ref Boolean isIntCurve) {
			StringBuilder result = new StringBuilder();
			Int32 intValue;
			Int32 subType;
			Double x, y, z;
			String text = String.Empty;
			Byte tag = data[index];
			Int32 count;
			// Every case leaves index on the last byte it consumed, so the caller's i++ moves on
			// to the next tag. Multi-byte numbers go through BitConverter and so follow the
			// machine byte order. Tags not listed add nothing and consume only the tag byte.
			switch (tag) {
				case 4:
					Byte[] intBytes = new Byte[4];
					intBytes[0] = data[++index];
					intBytes[1] = data[++index];
					intBytes[2] = data[++index];
					intBytes[3] = data[++index];
					intValue = BitConverter.ToInt32(intBytes, 0);
					result.Append(Separator + intValue.ToString());
					break;
				case 6:
					Byte[] doubleBytes = new Byte[8];
					doubleBytes[0] = data[++index];
					doubleBytes[1] = data[++index];
					doubleBytes[2] = data[++index];
					doubleBytes[3] = data[++index];
					doubleBytes[4] = data[++index];
					doubleBytes[5] = data[++index];
					doubleBytes[6] = data[++index];
					doubleBytes[7] = data[++index];
					x = BitConverter.ToDouble(doubleBytes, 0);
					result.Append(Separator + FormatDouble(x));
					break;
				case 7:
					count = data[++index];
					ReadString(data, ref text, count, ++index);
					// ReadString starts at the byte after the count, so adding count − 1 leaves
					// index on the string's last byte. When count is 0, index stays on the count
					// byte.
					index = index + (count - 1);
					result.Append(Separator + text.Length.ToString() + Separator + text);
					break;
				case 12:
					Byte[] refBytes = new byte[4];
					refBytes[0] = data[++index];
					refBytes[1] = data[++index];
					refBytes[2] = data[++index];
					refBytes[3] = data[++index];
					intValue = BitConverter.ToInt32(refBytes, 0);
					result.Append(Separator + DollarToken + intValue.ToString());
					break;
				case 13:
					count = data[++index];
					ReadString(data, ref text, count, ++index);
					index = index + (count - 1);
					// Tag 13 adds no separator, so its text joins the word before it. Tag 14
					// appends "-" so that the next identifier joins on: "ellipse" followed by
					// "curve" becomes "ellipse-curve".
					result.Append(text);
					break;
				case 14:
					count = data[++index];
					ReadString(data, ref text, count, ++index);
					index = index + (count - 1);
					// The "intcurve" flag makes the next tag 21 with subtype 0 write "full"
					// instead of "open". Tag 21 always clears the flag.
					isIntCurve = (text == "intcurve");
					text = text + "-";
					result.Append(text);
					break;
				case 15:
					result.Append(Separator + "{");
					break;
				case 16:
					result.Append(Separator + "}");
					break;
				case 17:
					result.Append(Separator + "#");
					break;
				case 19:
				case 20:
					Byte[] xBytes = new Byte[8];
					Byte[] yBytes = new Byte[8];
					xBytes[0] = data[++index];
					xBytes[1] = data[++index];
					xBytes[2] = data[++index];
					xBytes[3] = data[++index];
					xBytes[4] = data[++index];
					xBytes[5] = data[++index];
					xBytes[6] = data[++index];
					xBytes[7] = data[++index];
					x = BitConverter.ToDouble(xBytes, 0);
					yBytes[0] = data[++index];
					yBytes[1] = data[++index];
					yBytes[2] = data[++index];
					yBytes[3] = data[++index];
					yBytes[4] = data[++index];
					yBytes[5] = data[++index];
					yBytes[6] = data[++index];
					yBytes[7] = data[++index];
					y = BitConverter.ToDouble(yBytes, 0);
					Byte[] zBytes = new Byte[8];
					zBytes[0] = data[++index];
					zBytes[1] = data[++index];
					zBytes[2] = data[++index];
					zBytes[3] = data[++index];
					zBytes[4] = data[++index];
					zBytes[5] = data[++index];
					zBytes[6] = data[++index];
					zBytes[7] = data[++index];
					z = BitConverter.ToDouble(zBytes, 0);
					result.Append(Separator + FormatDouble(x) + Separator + FormatDouble(y) + Separator + FormatDouble(z));
					break;
				case 21:
					subType = data[++index];
					switch (subType) {
						case 0:
							result.Append(Separator + (isIntCurve ? "full" : "open"));
							break;
						case 2:
							result.Append(Separator + "periodic");
							break;
					}
					isIntCurve = false;
					break;
				case 32:
					result.Append(data[index]);
					break;
			}
			// The whole token, separators included, goes through EncodeChar so it matches the form
			// of the printable bytes; separator 127 becomes 32.
			for (Int32 k = 0; k < result.Length; k++) {
				result[k] = EncodeChar((Byte)result[k]);
			}
			return result.ToString();
		}
		#endregion
		#region private String FormatDouble(Double value)
		/// <summary>
		/// Convert double number to text.
		/// </summary>
		private String FormatDouble(Double value) {
			// Exponent digits after the sign lose their leading zeros, so "1E-05" becomes "1e-5".
			// The character right after 'e' is copied unchanged as the sign.
			String text = string.Format(CADConst.bno, "{0}", value);
			text = text.Replace('E', 'e');
			Int32 i;
			Int32 u = text.IndexOf('e');
			if (u != -1) {
				i = u + 2;
				StringBuilder result = new StringBuilder(text.Substring(0, i));
				for (; i < text.Length; i++) {
					if (text[i] != '0') {
						result.Append(text[i]);
						i++;
						break;
					}
				}
				while (i < text.Length) {
					result.Append(text[i]);
					i++;
				}
				return result.ToString();
			}
			return text;
		}
		#endregion
		#region private Char EncodeChar(Byte value)
		/// <summary>
		/// Convert byte to character.
		/// </summary>
		private Char EncodeChar(Byte value) {
			// 159 − value maps 33 to 126 onto itself in reverse order, and applying it twice
			// returns the input. For example, 'A' (65) becomes 94.
			return (Char)(159 - value);
		}
		#endregion
		#region private void ReadString(Byte[] data, ref String text, Int32 count, Int32 start)
		/// <summary>
		/// Append a string of the given length read from the byte array; missing bytes become spaces.
		/// </summary>
		private void ReadString(Byte[] data, ref String text, Int32 count, Int32 start) {
			for (Int32 k = 0; k < count; k++) {
				if ((start + k) < data.Length) {
					// Characters are appended to text. Bytes past the end of the array become
					// spaces, so a truncated string keeps its declared length.
					text = text + ((Char)data[start + k]);
				} else {
					text = text + " ";
				}
			}
		}
		#endregion
	}
	#endregion
}
