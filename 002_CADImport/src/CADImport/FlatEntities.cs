/*
 * Holds flattened 2D geometry in compact form: a float list of X,Y pairs plus a counts list that
 * says how the pairs split into figures. FlatPoly appends polylines and point lists with one count
 * per figure. FlatHatch appends polygons as a loop count, one count per loop and a total. Loops
 * reads either layout back into point lists, and Accepts limits how much one object may gather.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

using DN = CADImport.FaceModule;

namespace CADImport
{
	///<summary>Flat Entity base class</summary>
	[Serializable]
	public class FlatEntity : CADPenEntity
	{
		/// <summary>
		/// Starts as DRect.BadRect and is widened by each added figure; Box returns it.
		/// </summary>
		internal DRect                  Extents;
		CADCollection<float>            points  = new CADCollection<float>();
		CADCollection<int>              counts  = new CADCollection<int>();
		double lwpRes;
		///<summary>Dispose</summary>
		public override void Dispose()
		{
			CADConst.DisposeObject(points);
			CADConst.DisposeObject(counts);
			points = null;
			counts = null;
			base.Dispose();
		}

		///<summary>Copy specified entity to current one</summary>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			if (source is FlatEntity)
			{
				FlatEntity E = source as FlatEntity;
				counts = (CADCollection<int>) E.counts.Clone();
				points = (CADCollection<float>) E.points.Clone();
				this.handle = E.handle;
				Extents = E.Extents;
			}
		}

		///<summary>Constructor</summary>
		public FlatEntity()
		{
			Extents = DRect.BadRect;
		}

		///<summary>Get point's coordinates</summary>
		public DPoint GetXY(int index)
		{
			DPoint res;
			res = new DPoint();
			// Point index n maps to floats 2n and 2n+1, so point 3 reads floats 6 and 7. Z is
			// always 0.
			index += index;
			res.X = points[index];
			res.Y = points[index + 1];
			res.Z = 0;
			return res;
		}

		///<summary>Poly's line width (>0) </summary>
		public override double LineWeight
		{
			get {return lwpRes;}
			set {lwpRes = value;}
		}

		///<summary>Set point's coordinates</summary>
		public void SetXY(int index, DPoint val)
		{
			index += index;
			points[index] = (float) val.X;
			points[index + 1] = (float) val.Y;
		}

		///<summary>Get entity's bounds (in 3D)</summary>
		public override DRect Box { get { return Extents; } }
		///<summary>Get poits count</summary>
		public int PCount() { return points.Count >> 1; }
		///<summary>Get/Set poits</summary>
		public CADCollection<float> Points { get { return points; } }
		///<summary>Get/Set indban</summary>
		public CADCollection<int> Counts { get { return counts; } }
		///<summary>ENTITY TYPE: Flat Object</summary>
		public override EntityType EntType {get {return     EntityType.FlatEntity;}}
		///<summary>Set Handle</summary>
		protected override void SetHandle(ulong handle)
		{
		}
		/// <summary>
		/// Returns false for this base; FlatHatch returns its Filled flag.
		/// </summary>
		internal virtual bool IsFilled()
		{
			return false;
		}
		///<summary>Figures as point lists (a hatch's counts: loops number, a skipped value, then each loop's count)</summary>
		internal List<CADCollection<DPoint>> Loops()
		{
			List<CADCollection<DPoint>> loops = new List<CADCollection<DPoint>>();
			int k = 0;
			for (int i = 0; i < counts.Count; i++)
			{
				int n = counts[i];
				// A hatch polygon with loops of 4 and 3 points is stored as counts 2, 4, 3, 7.
				// Loops reads the 2 and builds loops from points 0-3 and 4-6. It then jumps i to
				// the total, and the loop's increment moves past it.
				if (this is FlatHatch)
				{
					for (int j = 0; j < n; j++)
						loops.Add(LoopPoints(ref k, counts[i + 1 + j]));
					i += n + 1;
				}
				else
					loops.Add(LoopPoints(ref k, n));
			}
			return loops;
		}
		private CADCollection<DPoint> LoopPoints(ref int start, int count)
		{
			CADCollection<DPoint> res = new CADCollection<DPoint>(count);
			for (int j = 0; j < count; j++)
				res.Add(GetXY(start++));
			return res;
		}
	}

	///<summary>Flat Polygon Object</summary>
	[Serializable]
	public class FlatPoly : FlatEntity
	{
		///<summary>Check if object can either be accepted</summary>
		public bool Accepts(CADPolylineBase p)
		{
			// Accepts while the combined point count stays below 16384. Once points exist, color
			// and line weight must also match the first polyline.
			bool res = (PCount() + p.DottedSingPoints.Count) < 16384;
			if (res && Points.Count > 0)
				res = (Color == p.Color) && (LineWeight == p.LineWeight);
			return res;
		}

		///<summary>Add partition PolyLine to this entity</summary>
		public void Add(CADPolylineBase p)
		{
			if (Points.Count == 0)
			{
				Color = p.Color;
				LineWeight = p.LineWeight;
				Layer = p.Layer;
			}
			Extents.Union(p.box);
			int count = p.DottedSingPoints.Count;
			for (int k = 0; k < count; k++)
			{
				Points.Add((float) p.DottedSingPoints[k].X);
				Points.Add((float) p.DottedSingPoints[k].Y);
			}
			// A closed polyline repeats its first point, so a closed triangle stores 4 points and
			// a count of 4.
			if (p.Closed)
			{
				Points.Add((float) p.DottedSingPoints[0].X);
				Points.Add((float) p.DottedSingPoints[0].Y);
				count++;
			}
			Counts.Add(count);
		}

		///<summary>Add partition PolyLine to this entity</summary>
		public void AddPoints2D(List<CAD2DPoint> points, bool Closed)
		{
			DRect Box = DRect.BadRect;
			int count = points.Count;
			for (int k = 0; k < count; k++)
			{
				CAD2DPoint pt2 = points[k];
				Box.Expand((DPoint) pt2);
				Points.Add((float) pt2.X);
				Points.Add((float) pt2.Y);
			}
			// Only a nonempty closed list gets the repeated first point.
			if ((Closed) && (count > 0))
			{
				Points.Add((float) points[0].X);
				Points.Add((float) points[0].Y);
				count++;
			}
			Counts.Add(count);
			Extents.Union(Box);
		}

		internal DRect ComputeBounds()
		{
			DRect Box = DRect.BadRect;
			DPoint pt = DPoint.Empty;
			for (int k = 0; k < Points.Count; k++)
			{
				pt.X = Points[k];
				// Reads two floats per step, X and then Y, by advancing k inside the loop.
				pt.Y = Points[++k];
				Box.Expand(pt);
			}
			return Box;
		}

		///<summary>ENTITY TYPE: Flat Polygon Object</summary>
		public override EntityType EntType { get {return EntityType.FlatPoly;} }
	}

	///<summary>Flat Hatch Object</summary>
	[Serializable]
	public class FlatHatch : FlatEntity
	{
		internal bool filledFlag;

		///<summary>Constructor</summary>
		public FlatHatch() : base()
		{
			// The fill default comes from CADConst.FillHatchesDefault.
			filledFlag = CADConst.FillHatchesDefault;
		}

		///<summary>Check if object can either be accepted</summary>
		public bool Accepts(CADPolyPolygon p)
		{
			// The same color is required, and the counts list plus the new loops may not exceed
			// 4096 (64 × 64) entries.
			return (Color == p.Color) && (Counts.Count + p.BoundaryLoops.Count <= 64 * 64);
		}

		///<summary>Copy specified entity to current one</summary>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			if (source is FlatHatch)
			{
				FlatHatch E = source as FlatHatch;
				this.filledFlag = E.filledFlag;
			}
		}

		///<summary>Add partition PolyLine to this entity</summary>
		public void Add(CADPolyPolygon p)
		{
			int count = 0;
			// Writes the number of nonempty loops, then the size of each nonempty loop with its
			// points, then the total number of points added. Empty loops are skipped in every
			// part, so the counts match what Loops expects.
			if (Counts.Count == 0)
			{
				Color = p.Color;
			}
			for (int i = 0; i < p.BoundaryLoops.Count; i++)
			{
				CADCollection<CAD2DPoint> loop = p.BoundaryLoops[i];
				if (loop.Count > 0)
					count ++;
			}
			Counts.Add(count);
			count = 0;
			Extents.Union(p.CurrentBox);
			for (int i = 0; i < p.BoundaryLoops.Count; i++)
			{
				CADCollection<CAD2DPoint> loop = p.BoundaryLoops[i];
				if (loop.Count != 0)
				{
					Counts.Add(loop.Count);
					for (int k = 0; k < loop.Count; k++)
					{
						CAD2DPoint pt2 = loop[k];
						Points.Add((float) pt2.X);
						Points.Add((float) pt2.Y);
						count ++;
					}
				}
			}
			Counts.Add(count);
		}

		///<summary>ENTITY TYPE: Flat Hatch Object</summary>
		public override EntityType EntType {get {return     EntityType.FlatHatch;}}
		///<summary>Get/Set filling flag</summary>
		public bool Filled
		{
			get {return filledFlag;}
			set {filledFlag = value;}
		}
		internal override bool IsFilled()
		{
			return this.Filled;
		}
	}
}
