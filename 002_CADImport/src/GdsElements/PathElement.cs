/*
 * Converts a path (centreline points plus width and path type) into CAD geometry. No points gives
 * null. One point gives a circle (type 1) or a square (type 2). When Width is not positive,
 * BuildPolyline traces the centreline. Otherwise it outlines the path: BuildSide offsets each
 * segment half the width to its left and joins neighbours at their intersection, the reversed
 * points give the other side, and the two sides form one closed polyline. With GDSOptimisation
 * set, that polyline is loaded and added to a FlatPoly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CADImport.Professional;
using CADImport;
using CADImport.GDS;

namespace GdsElements
{
	[Serializable]
	class PathElement : PointElement
	{
		byte pathType;

        public PathElement(double Units)
			: base(Units)
		{
		}

		public byte PathType
		{
			get { return pathType; }
			set { pathType = value; }
		}

		CADPolyLine BuildPolyline(CADConverter conv, List<Point> pts)
		{
			CADPolyLine pline = new CADPolyLine();
			if (Width > 0.0)
			{
				pline.Vertexes.AddRange(BuildSide(pts, pathType, conv));
				// Reverses the list passed in, which is the element's own points, so each outlined
				// conversion flips their stored order; offsetting left of the reversed direction
				// yields the opposite side.
				pts.Reverse();
				pline.Vertexes.AddRange(BuildSide(pts, pathType, conv));
				pline.Closed = true;
			}
			else
			{
				for (int k = 0; k < pts.Count; ++k)
				{
                    pline.Vertexes.Add(CreateVertex(conv, GetPoint(pts[k]), 0.0));
				}
                // A centreline whose last point equals its first drops the duplicate vertex and is
                // marked closed instead.
                if (GDSImage.ImportClosedPoly && pts[0] == pts[pts.Count - 1])
				{
					pline.Vertexes.RemoveAt(pline.Vertexes.Count - 1);
					pline.Closed = true;
				}
			}
			return pline;
		}
		
		List<CADEntity> BuildSide(List<Point> pts, byte pathType, CADConverter conv)
		{
			List<CADEntity> res = new List<CADEntity>();

			DPoint f1 = new DPoint();
			DPoint f2 = new DPoint();

			// Type 1 (round) bridges non-intersecting joins with arcs and ends each side with a
			// half-circle cap.
			bool circleAdded = pathType == 1;

			OffsetSegment(GetPoint(pts[0]), GetPoint(pts[1]), ref f1, ref f2);

			if (pathType == 2)
			{
				DPoint flushedBeginPt = new DPoint();
				// Flush-extended ends (type 2): offsetting the short segment from the start point
				// to f1 moves f1 back by half the width along the path. In the OffsetSegment
				// example, (0,1) becomes (-1,1).
				OffsetSegment(GetPoint(pts[0]), f1, ref flushedBeginPt, ref f1);
			}

            res.Add(CreateVertex(conv, f1, 0.0));

			for (int i = 1; i < pts.Count - 1; ++i)
			{
				DPoint p1 = new DPoint();
				DPoint p2 = new DPoint();
				// Zero-length segments are skipped, and the previous offset segment stays current.
				if (!OffsetSegment(GetPoint(pts[i]), GetPoint(pts[i + 1]), ref p1, ref p2))
				{
					continue;
				}
				DPoint intersection = new DPoint();
				// When the previous and next offset lines intersect, that point is the join
				// vertex.
				if (Intersections.LineIntersectionPoint(f1, f2, p1, p2, ref intersection))
				{
                    res.Add(CreateVertex(conv, intersection, 0.0));
				}
				else if (!circleAdded)
				{
					KBLine l1 = new KBLine(f1, f2);
					DPoint tmp = f2;
					l1.GetIntersection(new KBLine(p1, p2), ref tmp);

                    res.Add(CreateVertex(conv, tmp, 0.0));
				}
				else
				{
					// For round paths the gap from f2 to p1 gets an arc with chord d: C = √(W² −
					// d²) and bulge = −√(1 − 2C/(W + C)). With W = 2 and d = 1.6, C = 1.2 and
					// bulge = −0.5. A chord longer than W makes C NaN, which is reset to 0 and
					// gives bulge −1.
					double d = DPoint.Distance(f2, p1);
					double C = Math.Sqrt(4 * Math.Pow(Width / 2.0, 2.0) - Math.Pow(d, 2.0));
					if (double.IsNaN(C))
						C = 0;
					double sX = -Math.Sqrt(1 - 2 * C / (Width + C));
					res.Add(CreateVertex(conv, f2, sX));
					res.Add(CreateVertex(conv, p1, 0.0));
				}
				// The segment just joined becomes the previous one for the next join.
				f1 = p1;
				f2 = p2;
			}
			if (pathType == 2)
			{
				DPoint flushedEndPt = new DPoint();
				// Same extension at the end: in the OffsetSegment example, f2 (10,1) becomes
				// (11,1).
				OffsetSegment(f2, GetPoint(pts[pts.Count - 1]), ref f2, ref flushedEndPt);
			}
            // On round paths the last vertex of each side gets bulge −1. The edge to the next
            // vertex (the other side's start, or the first vertex via Closed) then becomes a half
            // circle.
            res.Add(CreateVertex(conv, f2, circleAdded ? -1 : 0));
			return res;
		}

        /// <summary>
        /// Returns false for a zero-length segment and leaves from and to untouched.
        /// </summary>
        bool OffsetSegment(DPoint start, DPoint end, ref DPoint from, ref DPoint to)
		{
			double dist = DPoint.Distance(start, end);
			if (dist == 0)
				// no line - skip
				return false;
			double vy = (end.Y - start.Y) / dist;
			double vx = (end.X - start.X) / dist;
			// (−vy, vx) is the unit normal to the left of the direction, scaled by half the width.
			// The segment (0,0)→(10,0) with Width 2 gives from (0,1) and to (10,1); to keeps the
			// segment's length and direction.
			from.X = -(Width / 2.0) * vy + start.X;
			from.Y = (Width / 2.0) * vx + start.Y;
			to = from + (end - start);
			return true;
		}

        CADVertex CreateVertex(CADConverter conv, DPoint pt, double bulge)
		{
            CADVertex res = new CADVertex { Point = pt, Bulge = bulge };
            res.Loaded(conv);
			return res;
		}

        CADEntity CreateSinglePointEntity(CADConverter conv)
		{
			// Type 1 gives a circle of diameter Width and type 2 an axis-aligned square of side
			// Width centred on the point; any other type gives null.
			switch (pathType)
			{
				case 1:
                    CADCircle circle = new CADCircle { Point = GetPoint(points[0]), Radius = Width / 2 };
					circle.Loaded(conv);
					return circle;
				case 2:
					CADPolyLine rectangle = new CADPolyLine();

					DPoint s = GetPoint(points[0]);

					DPoint p1 = new DPoint(s.X - Width / 2, s.Y + Width / 2, 0.0);
                    rectangle.Vertexes.Add(CreateVertex(conv, p1, 0));
					DPoint p2 = new DPoint(s.X + Width / 2, s.Y + Width / 2, 0.0);
					rectangle.Vertexes.Add(CreateVertex(conv, p2, 0));
					DPoint p3 = new DPoint(s.X + Width / 2, s.Y - Width / 2, 0.0);
                    rectangle.Vertexes.Add(CreateVertex(conv, p3, 0));
					DPoint p4 = new DPoint(s.X - Width / 2, s.Y - Width / 2, 0.0);
                    rectangle.Vertexes.Add(CreateVertex(conv, p4, 0));
					rectangle.Closed = true;
					rectangle.Loaded(conv);
					return rectangle;
			}
			return null;
		}

		public override CADEntity ToCADEntity(CADConverter conv)
		{
			// A single point has no direction, so its shape depends only on the path type.
			if (points.Count == 0)
				return null;
			if (points.Count == 1)
			{
				return CreateSinglePointEntity(conv);
			}
			if (CADConst.GDSOptimisation)
			{
				FlatPoly flat = new FlatPoly();
				CADPolyLine pline = BuildPolyline(conv, points);
				conv.Loads(pline);
				flat.Add(pline);
				pline.Dispose();
				pline = null;
				return flat;
			}
			return BuildPolyline(conv, points);
		}
	}
}
