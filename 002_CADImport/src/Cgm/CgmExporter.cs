using System;
using System.Drawing;
using System.IO;

using CADImport;
using CADImport.Export;

namespace Cgm
{
	/// <summary>
	/// Summary description for CADtoCGMExport
	/// </summary>
	internal class CgmExporter : ExportRenderBase<Point, CGMExportSettings>
	{
		/// <summary>
		/// Internal current cgm beam
		/// </summary>
		private CgmByteStream cgmStream;

		/// <summary>
		/// Internal CGM version
		/// </summary>
		private String version;

		/// <summary>
		/// cgm lines attribute
		/// </summary>
		private bool linesVisible;

		/// <summary>
		/// cgm fill attibute
		/// </summary>
		private bool fillVisible;

		/// <summary>
		/// cgm lines color attribute
		/// </summary>
		private int lineColor;

		/// <summary>
		/// cgm fill color attribute
		/// </summary>
		private int fillColor;

		/// <summary>
		/// cgm background color
		/// </summary>
		private ushort backgroundColor;

		/// <summary>
		/// DirectionalAxis
		/// </summary>
		protected override DPoint DirectionalAxis
		{
			get { return new DPoint(1, -1, 1); }
		}

		/// <summary>
		/// make point
		/// </summary>
		/// <param name="point">DPoint point</param>
		/// <param name="matrix">matrix</param>
		/// <returns></returns>
		protected override Point CalcPoint(DPoint point, CADMatrix matrix)
		{
			double x = 0,
				y = 0;

			CADMath.TransformPoint(point, matrix, ref x, ref y);

			return new Point((int)x, (int)y);
		}

		/// <summary>
		/// Add fill data
		/// </summary>
		private void WriteFillAttributes()
		{
			cgmStream.AddWord(0x52E3);

			cgmStream.AddLongWord(ToLongWord(fillColor));

			cgmStream.AddWord(0x52C2);

			cgmStream.AddWord(Convert.ToUInt16(fillVisible));

			cgmStream.AddWord(0x53C2);

			cgmStream.AddWord(Convert.ToUInt16(linesVisible));

			cgmStream.AddWord(0x53A3);

			cgmStream.AddLongWord(ToLongWord(lineColor));

			// The closing word carries no parameter. WritePoints writes the length word and
			// coordinates right after it, so it must stay last.
			cgmStream.AddWord(0x40FF);
		}


		/// <summary>
		/// transform int to long word
		/// </summary>
		private App.Registration.LongWord ToLongWord(int color)
		{
			// Multiplying by 256 moves the ARGB value up one byte. In the default unchecked
			// context the alpha byte overflows away. Example: 0xFF112233 becomes 0x11223300.
			return new App.Registration.LongWord(BitConverter.ToInt32(BitConverter.GetBytes(color), 0) * 256);
		}

		/// <summary>
		/// Add line data
		/// </summary>
		private void WriteLineAttributes()
		{
			cgmStream.AddWord(0x5042);

			cgmStream.AddWord(1);

			cgmStream.AddWord(0x5083);

			cgmStream.AddLongWord(ToLongWord(lineColor));

			cgmStream.AddWord(0x403F);
		}

		/// <summary>
		/// Add point
		/// </summary>
		private void WritePointList(Point[] points, int start, int count, int extra)
		{
			// Each point takes two 16-bit coordinates (4 bytes), or 8 bytes with 32-bit
			// coordinates. The largest chunk is 8177 * 4 = 32708 or 4089 * 8 = 32712, which fits
			// the ushort.
			var length = (ushort)((count + extra) * 4);

			if (Settings.CurvePrecision > 0)
			{
				length *= 2;
			}

			cgmStream.AddWord(length);

			for (var i = start; count > 0 && points.Length > i; i++, count--)
			{
				var point = points[i];

				Q(point.X);

				Q(point.Y);
			}
		}

		/// <summary>
		/// Add a VDC coordinate: 16-bit, or 32-bit when CurvePrecision is set (VDC INTEGER PRECISION 32)
		/// </summary>
		private void Q(int coord)
		{
			if (Settings.CurvePrecision > 0)
			{
				cgmStream.AddLongWord(new App.Registration.LongWord(coord));
			}
			else
			{
				// Only the low 16 bits are kept; negative values wrap to their two's complement.
				cgmStream.AddWord((ushort)coord);
			}
		}

		/// <summary>
		/// Pad the command to an even length (every command starts on a word boundary)
		/// </summary>
		private void fex()
		{
			if (!cgmStream.IsEven)
			{
				cgmStream.Add(0);
			}
		}

		/// <summary>
		/// Add point
		/// </summary>
		private void WritePoints(Point[] points, int start, int count, bool closed, WriteAction writeAttributes)
		{
			// A start index past the end of the array writes nothing.
			if (points.Length < start + 1)
			{
				return;
			}

			var first = points[start];

			// 8176 points at 16 bits or 4088 at 32 bits: every chunk has the same byte size.
			var chunkSize = 8176 / (1 + Convert.ToInt32(Settings.CurvePrecision != 0));

			// A count of 0 gives no chunks, so no attributes or element are written. Example:
			// 10000 points at 16 bits give chunks of 8176 and 1824.
			var chunks = (int)Math.Ceiling((double)count / chunkSize);

			for (var i = 1; i <= chunks; i++)
			{
				// Each chunk is its own element, so the attributes are repeated before every
				// chunk.
				writeAttributes();

				// Only the last chunk of a closed path reserves one extra point, for the closing
				// point written after the loop.
				WritePointList(points, start, Math.Min(count, chunkSize), Convert.ToInt32(closed && i == chunks));

				fex();

				start += chunkSize;

				count -= chunkSize;
			}

			// Repeats the first point to close the path. It is written here so it follows the last
			// chunk's coordinates.
			if (closed && chunks > 0)
			{
				Q(first.X);
				Q(first.Y);
			}
		}

		/// <summary>
		/// Add point
		/// </summary>
		private void WriteRectangle(Rect2D rect)
		{
			WriteFillAttributes();

			cgmStream.AddWord(0x4168);

			cgmStream.AddWord((ushort)rect.left);

			cgmStream.AddWord((ushort)rect.top);

			cgmStream.AddWord((ushort)rect.right);

			cgmStream.AddWord((ushort)rect.bottom);

			fex();
		}

		/// <summary>
		/// 	 Begin picture and picture body
		/// </summary>
		internal void WriteMetafileHeader(int background)
		{
			cgmStream.AddWord(0x0021);

			cgmStream.AddWord(0x0000);

			cgmStream.AddWord(0x1022);

			cgmStream.AddWord(0x0001);

			cgmStream.AddWord(0x105F);

			cgmStream.AddWord((ushort)CgmConstants.DescriptionLen);

			cgmStream.AddString("CADtoCGM");

			cgmStream.AddWord(0x1062);

			cgmStream.AddWord(0x0000);

			cgmStream.AddWord(0x0060);

			// The backgroundColor field starts at 0, so the first call always writes.
			WriteBackgroundColor(1);

			cgmStream.AddWord(CgmConstants.Background);

			cgmStream.AddLongWord(ToLongWord(background));

			cgmStream.AddWord(0x0080);

			// Must match Q and WritePointList, which switch to 32-bit coordinates under the same
			// condition.
			if (Settings.CurvePrecision > 0)
			{
				cgmStream.AddWord(0x3022);

				cgmStream.AddWord(32);
			}

			fex();
		}

		/// <summary>
		/// 	BACKGROUND COLOUR
		/// </summary>
		private void WriteBackgroundColor(ushort color)
		{
			// Skips writing when the value is unchanged.
			if (backgroundColor != color)
			{
				// The mask yields 0 or 0x8000, so only values with the top bit clear are written.
				if ((color & 0x8000) < 2)
				{
					cgmStream.AddWord(0x2042);

					cgmStream.AddWord(color);

					backgroundColor = color;
				}
			}
		}

		/// <summary>
		/// Add end pic
		/// </summary>
		private void WriteEndPicture()
		{
			cgmStream.AddWord(0x00A0);

			cgmStream.AddWord(0x0040);

			fex();
		}

		/// <summary>
		/// Add end file delimiter
		/// </summary>
		private void WriteEndFile()
		{
			cgmStream.AddWord(0xFFC0);

			cgmStream.AddWord(0x0000);

			cgmStream.AddWord(0xFFC0);

			cgmStream.AddWord(0x0000);

			cgmStream.AddWord(0x7FC0);

			cgmStream.AddWord(0x0000);

			cgmStream.AddWord(0x7FC0);

			cgmStream.AddWord(0x0000);
		}

		/// <summary>
		/// Point position calculation with extension
		/// </summary>
		/// <param name="point">Point value</param>
		/// <returns>Calculated point value</returns>
		protected override Point GetAdditionalPoint(Point point)
		{
			return point;
		}

		/// <summary>
		/// Release memory
		/// </summary>
		public override void Dispose()
		{
			version = null;
			if (cgmStream != null)
			{
				cgmStream.Clear();
				cgmStream = null;
			}
			base.Dispose();
		}

		/// <summary>
		/// Procedure before document export
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="image">Image object</param>
		public override void BeforeExport(Stream stream, CADImage image)
		{
			base.BeforeExport(stream, image);

			// Each export starts with an empty buffer, and the header is written first.
			cgmStream = new CgmByteStream();

			WriteMetafileHeader(Settings.BackgroundColor);
		}

		/// <summary>
		/// Procedure after document export
		/// </summary>
		public override void AfterExport()
		{
			WriteEndPicture();

			// All output is held in memory and written to Stream only here, after the end of the
			// picture.
			cgmStream.SaveToStream(Stream);

			base.AfterExport();
		}

		/// <summary>
		/// CGM version
		/// </summary>
		public string Version
		{
			get { return version; }
			set { version = value; }
		}

		#region Converter implementation

		/// <summary>
		/// Draw bitmap - image does not supported
		/// </summary>
		/// <param name="image">image</param>
		/// <param name="points">points</param>
		/// <param name="transparent">transparent</param>
		/// <param name="transparentColor">transparentColor</param>
		public override void DrawImage(Image image, Point[] points, bool transparent,
			Color transparentColor)
		{

		}

		/// <summary>
		/// Draw polynes
		/// </summary>
		/// <param name="intPoints">intPoints</param>
		/// <param name="counts">counts</param>
		/// <param name="allClosed">allClosed</param>
		public override void DrawPolyPolyLine(Point[] intPoints, int[] counts,
			bool allClosed)
		{
			// Only model drawing is written; otherwise the call returns without output.
			if (!IsModel)
			{
				return;
			}

			linesVisible = true;

			fillVisible = false;

			lineColor = CurrentDrawingColor.ToArgb();

			fillColor = lineColor;

			int offset = 0;

			for (var i = 0; i < counts.Length; i++)
			{
				// counts is consumed in order; each entry takes the next run of points from
				// intPoints.
				WritePoints(intPoints, offset, counts[i], allClosed, WriteLineAttributes);

				offset += counts[i];
			}
		}

		/// <summary>
		/// Draw polyline
		/// </summary>
		/// <param name="p1">Line start point</param>
		/// <param name="p2">Line end point</param>
		public override void DrawLine(Point p1, Point p2)
		{
			var points = new[] { p1, p2 };

			DrawPolyline(points, false);
		}

		/// <summary>
		/// Draw points
		/// </summary>
		internal override void DrawPoints(CADCollection<DPoint> points, CADPresenter.PointMark mode)
		{
		}

		/// <summary>
		///  Draw background image part
		/// </summary>
		/// <param name="backColor">Background Color</param>
		/// <param name="rect">Rectangle</param>
		protected override void DrawBackground(int backColor, DRect rect)
		{
		}

		/// <summary>
		/// DrawEdgeAndFill
		/// </summary>
		/// <param name="bounds">bounds</param>
		/// <param name="counts">counts</param>
		/// <param name="triangles">triangles</param>
		internal virtual void DrawEdgeAndFillPolyPolyLine(
			DynamicArray<Point> bounds, DynamicArray<int> counts,
			DynamicArray<Point> triangles)
		{
			Point[] apoints = bounds.GetBuffer();
			int[] acounts = counts.GetBuffer();

			DrawPolyPolyLine(apoints, acounts, true);
		}

		/// <summary>
		/// CalcDistance3d
		/// </summary>
		/// <param name="first">DPoint value</param>
		/// <param name="second">DPoint value</param>
		/// <returns></returns>
		protected double Distance3D(DPoint first, DPoint second)
		{
			return Math.Sqrt(Math.Pow(second.X - first.X, 2) + Math.Pow(second.Y - first.Y, 2) +
				Math.Pow(second.Z - first.Z, 2));
		}

		protected override void DrawPolyLine(object sender)
		{
			var circleParts = 0;
			var splineParts = 0;

			bool changed = false;

			var polyline = sender as CADPolylineBase;
			polyline.aiv = true;

			if (((object)cbi as CGMExportSettings).CurvePrecision > 0)
			{
				// This equals the 32-bit chunk size in WritePoints, so a curve capped here fits in
				// one point-list element.
				int maxPoints = 4088;
				double maxSegment = 0d, segment = 0d;
				CADCollection<DPoint> points;

				switch ((sender as CADEntity).EntType)
				{
					case EntityType.Circle:
					case EntityType.Arc:
					case EntityType.Ellipse:
						points = polyline.aiq;

						if (points != null && points.Count > 1)
						{
							// For circles, arcs and ellipses, the first segment stands for all
							// segments. With fewer than 2 points it stays 0, and changed is reset
							// below.
							maxSegment = Distance3D(points[0], points[1]);
						}

						changed = true;

						break;
					case EntityType.Polyline:
					case EntityType.LWPolyline:
						var polyLine = sender as CADPolyLine;

						// Works on a clone, so trimming never touches the entity's own points.
						points = polyLine.aiq.Clone() as CADCollection<DPoint>;

						for (var i = 0; i < polyLine.Vertexes.Count; i++)
						{
							var vertex = polyLine.Vertexes[i] as CADVertex;

							var index = points.IndexOf(vertex.Point);

							if (index > -1)
							{
								// Drops the points before this vertex, so points[1] to points[2]
								// is measured from the vertex onward.
								points.RemoveRange(0, index);
							}

							if (vertex.Bulge != 0)
							{
								// With 2 or fewer points left, the segment length from the
								// previous vertex is reused.
								if (points.Count > 2)
								{
									segment = Distance3D(points[1], points[2]);
								}

								if (segment > maxSegment)
								{
									changed = true;

									maxSegment = segment;
								}
							}
						}

						points.Clear();

						break;

					case EntityType.Spline:
						points = polyline.aiq;

						for (var i = 1; i < points.Count; i++)
						{
							segment = Distance3D(points[i], points[i - 1]);

							if (segment > maxSegment)
							{
								changed = true;

								maxSegment = segment;
							}
						}

						break;
				}

				if (changed)
				{
					// Segments needed to keep each piece within the precision. Example: maxSegment
					// 2.5 with precision 1 gives 3.
					var parts = (int)Math.Ceiling(maxSegment / ((object)cbi as CGMExportSettings).CurvePrecision);

					// When one part is already enough, nothing is regenerated or restored.
					if (parts > 1)
					{
						// Saves the converter's current densities; they are restored after
						// drawing.
						circleParts = Image.Converter.NumberOfPartsInCircle;

						splineParts = Image.Converter.NumberOfPartsInSpline;

						int pointCount = polyline.aiq.Count;

						Image.Converter.aga(polyline, NumberOfPointsInCurve(circleParts, parts, maxPoints), NumberOfPointsInCurve(splineParts, parts, maxPoints));

						if (polyline.aiq.Count > maxPoints)
						{
							// The factor is recomputed from the point count before densifying.
							// Example: 100 points give floor(4088 / 100) = 40.
							parts = (int)Math.Floor((double)maxPoints / pointCount);
							Image.Converter.aga(polyline, circleParts * parts, splineParts * parts);
						}
					}
					else
					{
						changed = false;
					}
				}
			}

			base.DrawPolyLine(sender);

			if (changed)
			{
				// Must run after base.DrawPolyLine, so the entity goes back to its original
				// density once it has been written.
				Image.Converter.aga(polyline, circleParts, splineParts);
			}
		}

		/// <summary>
		/// NumberOfPointsInCurve
		/// </summary>
		private int NumberOfPointsInCurve(int parts, int factor, int maxPoints)
		{
			int result;
			result = parts * factor;

			if (result > maxPoints)
			{
				result = maxPoints;
			}

			return result;
		}

		/// <summary>
		/// Draw polyline
		/// </summary>
		/// <param name="points">Set of points</param>
		/// <param name="closed">Closed</param>
		public override void DrawPolyline(Point[] points, bool closed)
		{
			if (!IsModel)
			{
				return;
			}

			linesVisible = true;

			fillVisible = false;

			lineColor = CurrentDrawingColor.ToArgb();

			WritePoints(points, 0, points.Length, closed, WriteLineAttributes);
		}

		/// <summary>
		/// Fill polyline
		/// </summary>
		/// <param name="points">Set of points</param>
		public override void FillPolyline(Point[] points)
		{
			if (!IsModel) { return; }

			linesVisible = false;

			fillVisible = true;

			fillColor = CurrentDrawingColor.ToArgb();

			lineColor = fillColor;

			WritePoints(points, 0, points.Length, false, WriteFillAttributes);
		}

		/// <summary>
		/// Fill polyline
		/// </summary>
		/// <param name="intPoints">Set of points</param>
		/// <param name="counts">counts</param>
		public override void FillPolyPolyLine(Point[] intPoints, int[] counts)
		{
			if (!IsModel)
			{
				return;
			}

			linesVisible = false;

			fillVisible = true;

			lineColor = CurrentDrawingColor.ToArgb();

			fillColor = lineColor;

			int offset = 0;

			for (var i = 0; i < counts.Length; i++)
			{
				WritePoints(intPoints, offset, counts[i], false, WriteFillAttributes);

				offset += counts[i];
			}
		}

		/// <summary>
		/// Splines go through DrawPolyLine so they get the same densify-and-restore handling.
		/// </summary>
		protected override void DrawSpline(object sender)
		{
			DrawPolyLine(sender);
		}

		/// <summary>
		/// Draw text - font does not supported
		/// </summary>
		/// <param name="text">text</param>
		/// <param name="font">font</param>
		/// <param name="color">color</param>
		/// <param name="point">point</param>
		/// <param name="align">align</param>
		public override void DrawString(string text, Font font, int color,
			Point point, CADTextHorizontalAlign align)
		{
		}

		/// <summary>
		///  Draw TrueType text
		/// </summary>
		/// <param name="vSender">vSender</param>
		/// <param name="smoothing">smoothing</param>
		protected override void DrawTTFText(CADText vSender, TTFSmoothing smoothing)
		{
			if (Settings.CurvePrecision > 0)
			{
				// The value is never below 10. Example: precision 0.01 with box height 2 gives
				// 27.36, while height 10 gives 5.472, which is raised to 10.
				b.TessellationContext.ecz = Settings.CurvePrecision * 5472 / vSender.Box.Height;

				if (b.TessellationContext.ecz < 10d)
				{
					b.TessellationContext.ecz = 10d;
				}

				vSender.ReloadGlyphs(Image.Converter);

				base.DrawTTFText(vSender, smoothing);

				// Reset and reload after drawing, so later text uses the default tessellation
				// again.
				b.TessellationContext.ecz = 0d;

				vSender.ReloadGlyphs(Image.Converter);
			}
			else
			{
				base.DrawTTFText(vSender, smoothing);
			}
		}
		#endregion

		#region Cast functions

		/// <summary>
		/// Summation of points
		/// </summary>
		/// <param name="p1">Point value</param>
		/// <param name="p2">Point value</param>
		/// <returns>Result</returns>
		public override Point Add_T(Point p1, Point p2)
		{
			return new Point(p1.X + p2.X, p1.Y + p2.Y);
		}

		/// <summary>
		/// Subtracting of points
		/// </summary>
		/// <param name="p1">Point value</param>
		/// <param name="p2">Point value</param>
		/// <returns>Result</returns>
		public override Point Sub_T(Point p1, Point p2)
		{
			return new Point(p1.X - p2.X, p1.Y - p2.Y);
		}

		/// <summary>
		/// Equality of points
		/// </summary>
		/// <param name="p1">Point value</param>
		/// <param name="p2">Point value</param>
		/// <returns>Result</returns>
		public override bool IsEqual_T(Point p1, Point p2)
		{
			return p1.X == p2.X && p1.Y == p2.Y;
		}

		/// <summary>
		/// Point position calculation to pixels
		/// </summary>
		/// <param name="p">Point value</param>
		/// <returns>Calculated point</returns>
		public override Point ConvertTo_T(DPoint p)
		{
			return new Point(CADConst.ToInt(p.X), CADConst.ToInt(p.Y));
		}

		internal delegate void WriteAction();

		#endregion
	}
}
