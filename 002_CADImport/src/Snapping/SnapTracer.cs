/*
 * Finds the drawing point the cursor should snap to and draws a marker for it on a control.
 * DrawSnapTrace erases the old marker, then GetSnapObject asks the image selector what lies under
 * the cursor; if an entity or marker is found, SetRealSnapPoint tries candidate points in a fixed
 * priority order and the winner is projected back to screen to place the marker. currentSnapMode
 * is shared state: each successful candidate test overwrites it through SetSnapMode, and its final
 * value selects the marker shape that Draw paints. The three-slot markedPolylines queue persists
 * between lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CADImport;
using System.Drawing;
using CADImport.FaceModule.SnapModule;
using CADImport.FaceModule;
using System.Windows.Forms;
using CADImport.Professional;
using App.Registration;

namespace Snapping
{
	class SnapTracer
	{
		/// <summary>
		/// Defaults: tracing enabled, object mode, a marker half-size of 8 pixels and three empty
		/// polyline slots.
		/// </summary>
		public SnapTracer()
		{
			snapSettings = new SnapOptions();
			traceRect = Rectangle.Empty;
			screenPoint = Point.Empty;
			enabled = true;
			currentSnapMode = SnapMode.Object;
			lastSnapMode = SnapMode.None;
			size = 8;
			markedPolylines = new CADPolylineBase[3];
		}

		/// <summary>
		/// Screen rectangle of the marker currently drawn; Rectangle.Empty means no marker is on
		/// screen.
		/// </summary>
		private Rectangle traceRect;
		private Point screenPoint;
		private DPoint snapPoint;
		/// <summary>
		/// Most-recent-first queue of up to three polylines: slot 0 is the newest and slot 2 is
		/// evicted next.
		/// </summary>
		private CADPolylineBase[] markedPolylines;
		private bool enabled;

		private SnapMode currentSnapMode;
		/// <summary>
		/// Mode chosen by the last GetSnapObject call, or None when nothing was under the cursor.
		/// </summary>
		internal SnapMode lastSnapMode;
		internal SnapMode snapTypeMode => lastSnapMode;
		internal SnapOptions snapSettings;
		private int size;
		private bool isObject;
		/// <summary>
		/// onMarker and markerPoint are set together by GetSnapObject and read by SetRealSnapPoint
		/// during the same lookup.
		/// </summary>
		private bool onMarker;
		private DPoint markerPoint;

		public bool IsObject
		{
			get
			{
				return isObject;
			}
		}

		/// <summary>
		/// Half-width of the marker square in pixels; zero or negative values are ignored and the
		/// old size is kept.
		/// </summary>
		public int Size
		{
			get
			{
				return size;
			}

			set
			{
				if (value > 0)
					size = value;
			}
		}

		/// <summary>
		/// SetRealSnapPoint resets this to None and then sets it from whichever candidate wins, so
		/// a value set here lasts only until the next entity lookup.
		/// </summary>
		public SnapMode SnapMode
		{
			get
			{
				return currentSnapMode;
			}

			set
			{
				currentSnapMode = value;
			}
		}

		public Rectangle BoundsRect
		{
			get
			{
				return traceRect;
			}
			set
			{
				traceRect = value;
			}
		}

		public Point ScreenPoint
		{
			get
			{
				return screenPoint;
			}
		}

		public DPoint RealPoint
		{
			get
			{
				return snapPoint;
			}
		}

		public bool Enable
		{
			get
			{
				return enabled;
			}

			set
			{
				enabled = value;
			}
		}

		/// <summary>
		/// Paints the marker at the stored rectangle again and then forgets it; when nothing is
		/// stored, Draw still receives Rectangle.Empty.
		/// </summary>
		public void ClearTrace(Control control)
		{
			Draw(traceRect, control);
			traceRect = Rectangle.Empty;
		}

		/// <summary>
		/// Forgets the stored rectangle without painting anything.
		/// </summary>
		public void RefreshTrace(Control control)
		{
			if (traceRect != Rectangle.Empty)
			{
				Rectangle rect = traceRect;
				rect.Inflate(5, 5);
				traceRect = Rectangle.Empty;
			}
		}

		/// <summary>
		/// нарисовать объект на курсоре
		/// </summary>
		/// <returns>был ли обнаружен объект под курсором или нет</returns>
		public bool DrawSnapTrace(int x, int y, Control control, CADImage img)
		{
			// A disabled tracer leaves any earlier marker untouched and reports no object.
			if (!enabled)
				return false;

			//очищаем предыдущее нарисованное
			ClearTrace(control);

			if (GetSnapObject(x, y, img) != null)
			{
				// The marker is a square centred on the snapped screen point; with size 8 and
				// screenPoint (100,50) it spans (92,42) to (108,58).
				traceRect = new Rectangle(screenPoint.X - size, screenPoint.Y - size, size * 2, size * 2);
				Draw(traceRect, control);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Converts a control pixel to drawing coordinates: first subtract the rectangle origin,
		/// then scale to 0..1. Example: rect (10,20,200,100), x=110, y=45 gives offsets (100,25)
		/// and relative (0.5,0.75).
		/// </summary>
		public DPoint GetRealPoint(int x, int y, CADImage img, RectangleF rect)
		{
			SizeF point = PointToRelative(-rect.X + x, -rect.Y + y, rect);

			return img.GetCADCoords(point.Width, point.Height);
		}

		SizeF PointToRelative(float x, float y, RectangleF relative)
		{
			SizeF point = SizeF.Empty;
			point.Width = x / relative.Width;
			// Y is inverted so that 0 is the bottom edge, because screen rows grow downward.
			point.Height = 1 - y / relative.Height;
			return point;
		}
	

		/// <summary>
		/// получить ближайший объект под курсором
		/// </summary>
		/// <param name="x">координата курсора х</param>
		/// <param name="y">координата курсора y</param>
		/// <param name="img">объект CADImage</param>
		/// <returns>найденный объект или null</returns>
		public CADEntity GetSnapObject(int x, int y, CADImage img)
		{
			if (!enabled)
				return null;

			CADEntity fint = null;
			// The selector may return a Marker, a CADEntity or something else; anything else
			// leaves fint null and takes the no-object branch.
			object obj = img.Selector.bvp.GetMatrix(x, y, true);
			if (obj is Marker)
			{
				fint = (obj as Marker).Entity;
				this.markerPoint = (obj as Marker).Point;
				onMarker = true;
			}
			else
			{
				fint = obj as CADEntity;
				onMarker = false;
			}

			if (fint != null)
			{
				isObject = true;

				// Capture square of Precision pixels around bvf; every later bounds test uses it,
				// and realPoint is the fallback result if no candidate point wins.
				int i = img.Selector.bvp.Precision ;
				Point point = img.Selector.bvp.bvf;
				Rectangle rect = new Rectangle(point.X - i, point.Y - i, i * 2, i * 2);
				DPoint realPoint = CADConst.CADUnProject(img.Selector.bvp.bvf.X, img.Selector.bvp.bvf.Y, img, true);

				snapPoint = SetRealSnapPoint(img, fint, realPoint, point, rect);

				// None here means no active snap option matched, so the unprojected raw cursor
				// replaces the fallback.
				if (currentSnapMode == SnapMode.None)
				{
					snapPoint = CADConst.CADUnProject(x, y, img, true);
				}

				screenPoint = img.CAD2DPainter.GetPoint(snapPoint);

				lastSnapMode = this.SnapMode;
			}
			else
			{
				isObject = false;
				screenPoint = new Point(x, y);

				// Grid correction changes only the drawing point; screenPoint keeps the raw cursor
				// position.
				img.CorrectByGrid(ref x, ref y);

				snapPoint = CADConst.CADUnProject(x, y, img, true);
				lastSnapMode = SnapMode.None;
			}

			return fint;
		}

		/// <summary>
		/// нарисовать привязку
		/// </summary>
		/// <param name="rect">область</param>
		/// <param name="control">элемент управления, на котором рисуется</param>
		public void Draw(Rectangle rect, Control control)
		{
			PenXorDrawing.DrawSnapMarker(SnapMode, rect, control);
		}

		/// <summary>
		/// получить реальную точку привязки
		/// </summary>
		/// <param name="ent">сущность</param>
		/// <param name="point">уже привязанная к фичре</param>
		/// <param name="box">прямоугольник в который отображается сущность</param>
		/// <returns>реальная точка</returns>
		public DPoint SetRealSnapPoint(CADEntity ent, DPoint point, DRect box)
		{
			return point;
		}

		/// <summary>
		/// Candidates are tried in order — marker point, entity points, middle points,
		/// intersections, then type-specific geometry — and the first success returns. The mode is
		/// reset first so it reflects only this call.
		/// </summary>
		public DPoint SetRealSnapPoint(CADImage img, CADEntity ent, DPoint defPoint, Point point, Rectangle box)
		{
			currentSnapMode = SnapMode.None;
			DPoint pointRes = defPoint;
			DPoint[] points;

			if (onMarker)
			{//if point on Marker
				// The marker point wins only when the Point option is active; otherwise the search
				// continues.
				SetSnapMode(SnapMode.Point);
				if (currentSnapMode != SnapMode.None)
				{
					return markerPoint;
				}
			}

			CADCollection<DPoint> pointsDPoint = new CADCollection<DPoint>();
			// One collection is reused: PaintEntityPoints clears it on failure, so aht starts from
			// an empty collection.
			ent.ahv(pointsDPoint);

			if (PaintEntityPoints(img, box, pointsDPoint, ref pointRes, SnapMode.Point))
			{
				return pointRes;
			}

			ent.aht(pointsDPoint);

			if (PaintEntityPoints(img, box, pointsDPoint, ref pointRes, SnapMode.Middle))
			{
				return pointRes;
			}

			// Intersections are searched among the entities in the capture box, not only in ent.
			if (PaintEntityIntersections(img, box, ref pointRes))
			{
				return pointRes;
			}

			// minDist and pI are shared across the segments of the FlatPoly and Solid branches, so
			// the closest segment wins.
			double minDist = double.MaxValue;
			PointPair pI = new PointPair();

			switch (ent.EntType)
			{
				//Text
				case EntityType.MText:
					// MText is read through CADInsert for its insertion point.
					if (SetSnapMode(SnapMode.Insertion))
					{
						pointRes = (ent as CADInsert).ajw;
					}
					break;
				case EntityType.Text:
				case EntityType.Shape:
					if (SetSnapMode(SnapMode.Insertion))
					{
						CADText cText = ent as CADText;
						if (cText.HAlign == 0 && cText.VAlignCode == 0)
						{//если выравнивание по левому нижнему углу, то первая точка - это insertion
							pointRes = cText.ajw;
						}
						else
						{
							pointRes = cText.Point1;
						}
					}
					break;
				case EntityType.Point:
					if (SetSnapMode(SnapMode.Point))
					{
						pointRes = (ent as CADPoint).ajw;
					}
					break;
				case EntityType.Line:
					SetSnapMode(SnapMode.Object);
					CADLine line = ent as CADLine;
					pointRes = PaintLine(img, line.Point, line.Point1, point, box);
					break;
				case EntityType.Circle:
				case EntityType.Arc:
				case EntityType.Ellipse:
					CADCircle circle = ent as CADCircle;
					// Centre beats quadrant points, which beat the nearest point on the curve.
					if (PointInBounds(img.GetPoint(circle.avg), box, SnapMode.Center))
					{
						return circle.avg;
					}
					if (PaintEntityCircle(img, circle, box, ref pointRes))
					{
						return pointRes;
					}
					// The returned pair is discarded; the result arrives through pointRes.
					PaintPolyline(img, circle, box, ref pointRes, point);
					break;
				case EntityType.Polyline:
				case EntityType.LWPolyline:
				case EntityType.Spline:				
				case EntityType.Leader:
				case EntityType.DWGPolyline:
					PaintPolyline(img, (CADPolylineBase)ent, box, ref pointRes, point);
					break;
				case EntityType.Hatch:
				case EntityType.CurvePolygon:
					CADCurvePolygon polyFig = (CADCurvePolygon)ent;
					// For hatches and curve polygons only arc centres inside boundary loops can
					// snap; any other hit keeps the fallback.
					for (int j = 0; j < polyFig.BoundaryData.Count; j++)
					{//циклы
						for (int k = 0; k < polyFig.BoundaryData[j].Count; k++)
						{//элементы цикла
							if (polyFig.BoundaryData[j][k] is CAD2DArc)
							{
								CAD2DArc arc = polyFig.BoundaryData[j][k] as CAD2DArc;
								DPoint center = new DPoint(arc.CenterPoint);
								if (PointInBounds(img.GetPoint(center), box, SnapMode.Center))
								{//если попали в дугу, то
									return center;
								}
							}
						}
					}
					break;
				case EntityType.Solid:
				case EntityType._3DFace:
				case EntityType.ImageEnt:
				case EntityType.Trace:
					ent.agk(pointsDPoint);
					points = pointsDPoint.ToArray();
					// Points are taken as consecutive pairs. When a nearer perpendicular foot is
					// found, PaintLine re-examines that segment so its endpoints or middle can
					// still win.
					if (points.Length > 1)//если массив точек фигуры больше чем 1
					{
						PaintEntityPoints(img, points, point, ref pointRes, box, pI);

						if (pI.point1 != pI.point2)
						{
							pointRes = PaintLine(img, pI.point1, pI.point2, point, box);
						}
					}
					break;
				case EntityType.Insert:
				case EntityType.MInsert:
					SetSnapMode(SnapMode.Object);
					break;
				// Part sizes are summed first; shapes of 4096 points or more keep the fallback.
				// startIndex walks the shared point list part by part. Example: Counts {3,2} gives
				// size 5, segments (0,1),(1,2) in part one and (3,4) in part two.
				case EntityType.FlatPoly:
					//размер фигуры
					int size = 0;
					FlatPoly flatPoly = ent as FlatPoly;
					int countParts = flatPoly.Counts.Count;
					for (int i = 0; i < countParts; i++)
					{
						size += flatPoly.Counts[i];
					}
					//если не превышает 4096
					if (size < 4096)
					{
						int startIndex = 0;
						for (int i = 0; i < countParts; i++)
						{
							size = flatPoly.Counts[i];
							for (int j = 0; j < size - 1; j++)
							{
								PaintEntityPoints(img, flatPoly.GetXY(startIndex + j),
									flatPoly.GetXY(startIndex + j + 1),
									point, ref pointRes, box, ref minDist, pI);
							}
							startIndex += size;
						}
						if (pI.point1 != pI.point2)
						{
							pointRes = PaintLine(img, pI.point1, pI.point2, point, box);
						}
					}
					break;
			}

			return pointRes;
		}

		/// <summary>
		/// Returns true only when the option is active; ResolveOption may store a different mode
		/// from the one requested.
		/// </summary>
		private bool SetSnapMode(SnapMode snapMode)
		{
			bool res = false;
			if (snapSettings.OptionActive(snapMode))
			{
				currentSnapMode = snapSettings.ResolveOption(snapMode);
				res = true;
			}
			return res;
		}

		/// <summary>
		/// Returns false when Det is zero or when either parameter falls outside -1..1; otherwise
		/// dPointMid is replaced by the first direction scaled by u1.
		/// </summary>
		private bool Skew(DPoint dPoint1, DPoint dPoint2, ref DPoint dPointMid)
		{
			DPoint dPointDif = dPoint2;
			double Det = dPointDif.Y * dPoint1.X - dPointDif.X * dPoint1.Y;
			if (Det == 0)
			{
				return false;
			}

			double u1 = (dPointDif.X * dPointMid.Y - dPointDif.Y * dPointMid.X) / Det;
			double u2 = (dPoint1.X * dPointMid.Y - dPoint1.Y * dPointMid.X) / Det;
			if ((u1 < -1) || (u1 > 1) || (u2 < -1) || (u2 > 1))
			{
				return false;
			}

			dPointMid = new DPoint(u1 * dPoint1.X, u1 * dPoint1.Y, 0);

			return true;
		}

		/// <summary>
		/// The truncated point must lie in the capture box before segment tests run. distances
		/// receives six entries: three for segment1, then three for segment2.
		/// </summary>
		private bool PointInSegments(PointPair segment1, PointPair segment2, DPoint point,
			Rectangle bounds, List<double> distances)
		{
			if (!bounds.Contains((int)point.X, (int)point.Y))
			{
				return false;
			}
			bool res = PointInSegment(distances, segment1, point);
			if (res)
			{
				res = PointInSegment(distances, segment2, point);
			}
			return res;
		}

		private bool PointInSegment(List<double> distances, PointPair segment, DPoint point)
		{
			int start = distances.Count;
			distances.Add(DPoint.Distance(point, segment.point1));
			distances.Add(DPoint.Distance(point, segment.point2));
			distances.Add(DPoint.Distance(segment.point2, segment.point1));
			// Passes when both end distances are shorter than the segment length. Example: length
			// 10 with distances 4 and 7 passes; with 4 and 12 it fails.
			return distances[start] < distances[start + 2] && distances[start + 1] < distances[start + 2];
		}

		private bool PaintEntityIntersections(CADImage img, Rectangle box, ref DPoint pointRes)
		{
			if (!snapSettings.OptionActive(SnapMode.Intersection))
			{
				return false;
			}

			// Only the first two entities in the box are compared, and only while the pair count
			// stays below 1,000,000.
			CADEntityCollection entities = img.Selector.bvp.bvk(box);
			if (entities.Count > 1)
			{
				List<DPoint> points1 = PaintEntityIntersections(img, box, entities[0]);
				List<DPoint> points2 = PaintEntityIntersections(img, box, entities[1]);
				if (points1.Count * points2.Count < Math.Pow(1000, 2))
				{
					// Both lists hold flat endpoint pairs, hence the step of 2.
					for (int i = 0; i < points1.Count - 1; i += 2)
					{
						PointPair segment1 = new PointPair();
						segment1.point1 = img.CAD2DPainter.cck(points1[i]);
						segment1.point2 = img.CAD2DPainter.cck(points1[i + 1]);
						for (int j = 0; j < points2.Count - 1; j += 2)
						{
							PointPair segment2 = new PointPair();
							segment2.point1 = img.CAD2DPainter.cck(points2[j]);
							segment2.point2 = img.CAD2DPainter.cck(points2[j + 1]);
							DPoint cross = segment1.point1 - segment2.point2;
							if (Skew(segment1.point2 - segment1.point1, segment2.point2 - segment2.point1, ref cross))
							{
								cross += segment1.point1;
								List<double> distances = new List<double>();
								if (PointInSegments(segment1, segment2, cross, box, distances))
								{
									// The screen-space ratio distance-to-start over length is
									// applied to the drawing segments. If the two mapped points
									// differ by more than CADMath.accuracy, the
									// apparent-intersection mode is used instead.
									pointRes = PointMove(points1[i], points1[i + 1], distances[0], distances[2]);
									cross = PointMove(points2[j], points2[j + 1], distances[3], distances[5]);
									currentSnapMode = snapSettings.ResolveOption(SnapMode.Intersection);
									if (DPoint.Distance(cross, pointRes) > CADMath.accuracy)
									{//точки на разных сегментах не совпадают - видимое пересечение
										currentSnapMode = SnapMode.Intersection_apparent;
									}
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The first point inside the box wins, not the nearest. The collection is cleared on
		/// failure so callers can refill it.
		/// </summary>
		private bool PaintEntityPoints(CADImage img, Rectangle bounds,
			CADCollection<DPoint> points, ref DPoint p, SnapMode snap)
		{
			if (!snapSettings.OptionActive(snap))
			{
				points.Clear();
				return false;
			}
			for (int i = 0; i < points.Count; i++)
			{
				if (PointInBounds(img.GetPoint(points[i]), bounds, snap))
				{
					p = points[i];
					return true;
				}
			}
			points.Clear();
			return false;
		}

		private bool PointInBounds(DPoint point, Rectangle bounds, SnapMode snap)
		{
			// Casting truncates toward zero before the box test.
			Point pointGeo = new Point((int)point.X, (int)point.Y);
			return PointInBounds(pointGeo, bounds, snap);
		}

		private bool PointInBounds(Point pointGeo, Rectangle bounds, SnapMode snap)
		{
			bool res = false;
			if (bounds.Contains(pointGeo))
			{
				res = SetSnapMode(snap);
			}
			return res;
		}

		private bool PaintEntityCircle(CADImage img, CADCircle circ,
			Rectangle bounds, ref DPoint p)
		{
			// Element 0 of the array is never tested; the first point in the box wins.
			DPoint[] points = circ.agk();
			for (int i = 1; i < points.Length; i++)
			{
				if (PointInBounds(img.GetPoint(points[i]), bounds, SnapMode.Quadrant))
				{
					p = points[i];
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Polylines with points yield the segment list from PaintEntityPoints; lines and images
		/// use agk; any other type gives an empty list and so no intersection.
		/// </summary>
		private System.Collections.Generic.List<DPoint> PaintEntityIntersections(CADImage img, Rectangle box, CADEntity ent)
		{
			List<DPoint> allpoints = new List<DPoint>();
			CADPolylineBase cadpb = ent as CADPolylineBase;
			if (cadpb != null && cadpb.aiq.Count > 0)
			{
				DPoint p = DPoint.Empty;

				allpoints = PaintEntityPoints(img, cadpb, box, ref p, false);
				return allpoints;
			}

			if (ent is CADLine || ent.EntType == EntityType.ImageEnt)
			{
				ent.agk(allpoints);
			}
			return allpoints;
		}

		/// <summary>
		/// Returns a flat list of endpoint pairs, empty when there are fewer than 2 or more than
		/// 4096 points.
		/// </summary>
		private List<DPoint> PaintEntityPoints(CADImage img, CADPolylineBase poly,
			Rectangle bounds, ref DPoint dpoint, bool intersection)
		{
			List<DPoint> allpoints = new List<DPoint>();

			if (poly.IsPolygonMesh || poly.IsPolyFaceMesh || poly.ClosedThickNonpolygon)
			{
				DynamicArray<int> mesh = new DynamicArray<int>();
				
				//получаем границы элементов 3D фигуры
				poly.aix(mesh);

				if (intersection)
				{
					//середины рёбер сетки
					CADCollection<DPoint> pIntersections = new CADCollection<DPoint>();
					for (int i = 0; i < mesh.Length; i++)
					{
						// Each consecutive pair of indices in mesh gives one edge, whose midpoint
						// becomes a candidate.
						pIntersections.Add(DPoint.Middle(poly.aiq[(int)mesh[i]], poly.aiq[(int)mesh[++i]]));
					}

					//добавляем точки
					if (PaintEntityPoints(img, bounds, pIntersections, ref dpoint, SnapMode.Middle))
					{
						// A midpoint hit has already set dpoint and the mode, so an empty list is
						// returned.
						return allpoints;
					}
				}

				for (int i = 0; i < mesh.Length; i++)
				{
					allpoints.Add(poly.aiq[(int)mesh[i]]);
				}
			}
			else
			{
				// marker1 is true when poly is not among the three most recently marked polylines.
				bool marker1 = Array.IndexOf(this.markedPolylines, poly) == -1;

				//для получения точек
				int countPointsInArc = img.abo.NumberOfPartsInCircle;
				int countPointsInCurve = img.abo.NumberOfPartsInSpline;

				if (marker1 || poly.LineType != null && poly.LineType.Name == CADConst.t)
				{//если нужно добавить маркер, то по количетсву как на экране, иначе мелкие
					img.abo.aga(poly, 479, 240);
					if (marker1)
					{//если маркер не был добавлен, добавляем
						//удаляем последний маркер
						img.abo.aga(this.markedPolylines[2], countPointsInArc, countPointsInCurve);
						this.markedPolylines[2] = this.markedPolylines[1];
						this.markedPolylines[1] = this.markedPolylines[0];
						this.markedPolylines[0] = poly;
					}
					else
					{
						//удаляем последний маркер
						img.abo.aga(null, countPointsInArc, countPointsInCurve);
					}
				}

				int end = poly.PolyPoints.Count;
				for (int i = 0; i < end; i++)
				{
					if (bounds.Contains(img.GetPoint(poly.aiq[i])))
					{
						// Stepping back one index lets the helper add the preceding point as the
						// start of the first segment.
						i--;
						PaintEntityPoints(img, bounds, poly.aiq, allpoints, ref i);
					}
				}

				// Fallback: the whole polyline as pairs, plus the closing segment when the
				// polyline is closed.
				if (allpoints.Count < 2 || allpoints.Count > 4096)
				{//нет смысла продолжать если количество точек больше 4096 или меньше 2
					allpoints.Clear();
					int step = poly.PolyPoints.Count - 1;
					for (int i = 0; i < step; i++)
					{
						allpoints.Add(poly.aiq[i]);
						allpoints.Add(poly.aiq[i + 1]);
					}
					if (poly.Closed)
					{
						allpoints.Add(poly.aiq[poly.aiq.Last]);
						allpoints.Add(poly.aiq[0]);
					}
				}

				// A thick polyline resets the mode to None here, so a later Object test has to set
				// it again.
				if (poly.IsPolyZThickness)
				{//если полилиния имеет объемный элемент
					//то выключаем привязки кроме привязки объект
					currentSnapMode = SnapMode.None;
				}

				// The fallback itself may still be too small or too large; an empty list means
				// there are no segments to test.
				if (allpoints.Count < 2 || allpoints.Count > 4096)
				{//нет смысла продолжать если количество точек больше 4096 или меньше 2
					allpoints.Clear();
				}
			}

			return allpoints;
		}

		/// <summary>
		/// Adds the preceding point, each inside point twice as the end of one segment and the
		/// start of the next, then the following point, wrapping to point 0 at the end. Example: P2
		/// and P3 inside, called with i=1, adds P1,P2,P2,P3,P3,P4, which forms segments
		/// (P1,P2),(P2,P3),(P3,P4).
		/// </summary>
		private void PaintEntityPoints(CADImage img, Rectangle bounds,
			CADCollection<DPoint> points, List<DPoint> allpoints, ref int i)
		{
			if (i == -1)
			{
				allpoints.Add(points[points.Last]);
				i++;
			}
			else
			{
				allpoints.Add(points[i++]);
			}

			while (i < points.Count && bounds.Contains(img.GetPoint(points[i])))
			{
				allpoints.Add(points[i]);
				allpoints.Add(points[i++]);
			}
			if (i == points.Count)
			{
				allpoints.Add(points[0]);
			}
			else
			{
				allpoints.Add(points[i]);
			}
		}

		/// <summary>
		/// Returns the segment that holds the nearest point, or an empty pair when no segment
		/// qualifies.
		/// </summary>
		private PointPair PaintPolyline(CADImage img, CADPolylineBase poly,
			Rectangle bounds, ref DPoint dpoint, Point p)
		{//нет точек, попавших в прямоугольник захвата, но есть маркер
			//находим минимальный сегмент и расчитываем ближайший объект на нем
			PointPair pI = new PointPair();
			if (poly.aiq.Count > 0)
			{
				//находим все отрезки, входящие в поле захвата
				DPoint[] points = PaintEntityPoints(img, poly, bounds, ref dpoint, true).ToArray();
				if (points.Length == 0)
				{
					return pI;
				}

				PaintEntityPoints(img, points, p, ref dpoint, bounds, pI);
			}
			return pI;
		}

		private void PaintEntityPoints(CADImage img, DPoint[] points, Point p,
			ref DPoint dPoint, Rectangle bounds, PointPair pI)
		{
			double minDist = double.MaxValue;
			// The inner ++i makes each iteration consume one pair; minDist carries over between
			// pairs.
			for (int i = 0; i < points.Length - 1; i++)
			{
				//для каждого отрезка находим точку, к которой нужно привязываться
				PaintEntityPoints(img, points[i], points[++i], p, ref dPoint, bounds, ref minDist, pI);
			}
		}

		private void PaintEntityPoints(CADImage img, DPoint point1_3DLine, DPoint point2,
			Point p, ref DPoint pointMid, Rectangle bounds, ref double minDist,
			PointPair pI)
		{//для каждого отрезка находим точку, к которой нужно привязываться
			//текущие значения
			double minDistLcl = double.MaxValue;
			DPoint point1geo = img.Painter.cck(point1_3DLine);
			DPoint point2geo = img.Painter.cck(point2);
			// a and b are screen distances from the cursor to each end, and c is the segment
			// length.
			double a = Math.Sqrt(CADMath.Sqr(p.X - point1geo.X) + CADMath.Sqr(p.Y - point1geo.Y));
			double b = Math.Sqrt(CADMath.Sqr(p.X - point2geo.X) + CADMath.Sqr(p.Y - point2geo.Y));
			double c = Math.Sqrt(CADMath.Sqr(point2geo.X - point1geo.X) + CADMath.Sqr(point2geo.Y - point1geo.Y));

			// An endpoint inside the box counts only if it is nearer than the best so far, and it
			// ends this segment's test either way.
			if (PointInBounds(point1geo, bounds, SnapMode.Object))
			{
				if (a < minDist)
				{//если это наиближайшая точка, то
					minDist = a;
					pointMid = point1_3DLine;
				}

				return;
			}
			if (PointInBounds(point2geo, bounds, SnapMode.Object))
			{
				if (b < minDist)
				{//если это наиближайшая точка, то
					minDist = b;
					pointMid = point2;
				}
				return;
			}

			// Segments shorter than either cursor distance are skipped.
			if (c < a || c < b)
			{//отрезок не должен быть меньше катетов
				return;
			}

			// расчет минимального расстояния от точки до отрезка
			if (c > CADMath.accuracy)
			{
				// Heron's formula gives the triangle area, so the height 2*area/c is the cursor's
				// distance to the line. Example: a=5, b=5, c=6 gives p0=8, x=144, height 4.
				double p0 = (a + b + c) / 2;
				double x = p0 * (p0 - a) * (p0 - b) * (p0 - c);
				if (x > 0)
				{
					minDistLcl = 2 * Math.Sqrt(x) / c;
				}
			}

			if (minDistLcl < minDist)
			{//минимальное расстояние для переменнной мин расстояния должно быть меньше
				// The cursor's projection lies this far from point1; in the example sqrt(25-16)=3,
				// so PointMove at 3/6 returns the midpoint.
				a = Math.Sqrt(CADMath.Sqr(a) - CADMath.Sqr(minDistLcl));// расстояние от точки до отрезка
				DPoint dPointLcl = PointMove(point1_3DLine, point2, a, c);
				//находим точку взаимной связи (отрезок минимального расстояния перпендикулярен отрезку)
				if (PointInBounds(img.GetPoint(dPointLcl), bounds, SnapMode.Object))
				{
					minDist = minDistLcl;
					pI.point1 = point1_3DLine;
					pI.point2 = point2;
					pointMid = dPointLcl;
				}
			}
		}

		/// <summary>
		/// Tries endpoints, then the midpoint, otherwise returns the point at fraction a/b along
		/// the segment. Example: a=30, b=120 gives a quarter of the way from point1.
		/// </summary>
		private DPoint PaintLine(CADImage img, DPoint point1, DPoint point2,
			Point p, Rectangle bounds)
		{
			Point point1geo = img.GetPoint(point1);
			Point point2geo = img.GetPoint(point2);
			double a = Math.Sqrt(CADMath.Sqr(p.X - point1geo.X) + CADMath.Sqr(p.Y - point1geo.Y));
			double b = Math.Sqrt(CADMath.Sqr(point2geo.X - point1geo.X) + CADMath.Sqr(point2geo.Y - point1geo.Y));

			if (PointInBounds(point1geo, bounds, SnapMode.Point))
			{
				return point1;
			}
			if (PointInBounds(point2geo, bounds, SnapMode.Point))
			{
				return point2;
			}

			DPoint midPoint = DPoint.Middle(point1, point2);
			if (PointInBounds(img.GetPoint(midPoint), bounds, SnapMode.Middle))
			{
				return midPoint;
			}

			return PointMove(point1, point2, a, b);
		}

		/// <summary>
		/// Linear interpolation with k=a/c, Z included. A length within CADMath.accuracy returns
		/// point1 and tries Point mode.
		/// </summary>
		private DPoint PointMove(DPoint point1, DPoint point2,
			double a, double c)
		{
			DPoint pointMove = new DPoint();
			if (Math.Abs(c) > CADMath.accuracy)
			{
				double k = a / c;
				pointMove.X = point1.X + (point2.X - point1.X) * k;
				pointMove.Y = point1.Y + (point2.Y - point1.Y) * k;
				pointMove.Z = point1.Z + (point2.Z - point1.Z) * k;
			}
			else
			{
				SetSnapMode(SnapMode.Point);
				pointMove = point1;
			}
			return pointMove;
		}
	}
}
