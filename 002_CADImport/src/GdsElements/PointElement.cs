/*
 * Base for elements defined by a list of integer points. AddPt appends each point, and conversion
 * scales the points through GetPoint. With CADConst.GDSOptimisation set, ToCADEntity fills a flat
 * entity's float coordinates, extents and counts. Otherwise it builds a CADPolyLine with one
 * vertex per point.
 */
namespace GdsElements
{
	using CADImport;
	using CADImport.GDS;
	using System;
	using System.Collections.Generic;
	using System.Drawing;

	[Serializable]
	internal abstract class PointElement : GDSObject
	{
		protected List<Point> points = new List<Point>();

		public PointElement(double Units) : base(Units)
		{
		}

		protected void AppendToFlatEntity(FlatEntity i)
		{
			DPoint point = new DPoint();
			if (i.EntType != EntityType.FlatHatch)
			{
				// Non-hatch entities store each consecutive pair as a separate two-point segment.
				// Points p0, p1, p2 give floats for p0, p1, p1, p2 (8 floats), and Counts gets 4,
				// the number of coordinate pairs.
				for (int j = 0; j < (this.points.Count - 1); j++)
				{
					point = base.GetPoint(this.points[j]);
					i.Extents.Expand(point);
					i.Points.Add((float)point.X);
					i.Points.Add((float)point.Y);
					point = base.GetPoint(this.points[j + 1]);
					i.Points.Add((float)point.X);
					i.Points.Add((float)point.Y);
				}
				// Inside the loop the extents grow by every segment start; here they also take in
				// the final point.
				i.Extents.Expand(point);
				i.Counts.Add(2 * (this.points.Count - 1));
			}
			else
			{
				// Hatch entities store each point once. Counts then gets 1 and i.Points.Count >>
				// 1, the number of coordinate pairs in i including any added earlier.
				for (int k = 0; k < this.points.Count; k++)
				{
					point = base.GetPoint(this.points[k]);
					i.Extents.Expand(point);
					i.Points.Add((float)point.X);
					i.Points.Add((float)point.Y);
				}
				i.Counts.Add(1);
				i.Counts.Add(i.Points.Count >> 1);
			}
		}

		public override CADEntity ToCADEntity(CADConverter conv)
		{
			if (CADConst.GDSOptimisation)
			{
				CADImport.FlatPoly entity = new CADImport.FlatPoly();
				this.AppendToFlatEntity(entity);
				return entity;
			}
			CADEntity entity2 = new CADImport.CADPolyLine();
			foreach (Point point in this.points)
			{
				CADVertex vertex = new CADVertex
				{
					Point = base.GetPoint(point)
				};
				((CADImport.CADPolyLine)entity2).Vertexes.Add(vertex);
			}
			return entity2;
		}

		public virtual List<Point> Points
		{
			get
			{
				return this.points;
			}
		}

		public override int AddPt(int x, int y)
		{
			this.points.Add(new Point(x, y));
			return this.points.Count - 1;
		}
	}
}
