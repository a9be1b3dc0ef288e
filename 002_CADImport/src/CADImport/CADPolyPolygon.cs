using System;
using System.Collections.Generic;
using System.Drawing;

namespace CADImport
{
	[Serializable()]
	/// «<summary>»
	/// Класс: CADPolyPolygon
	/// «</summary>»
	public class CADPolyPolygon : CADPlotEntity
{
	/// <summary>
	/// NormalizedBox keeps the box taken from the loops before BoxTransformation. CurrentBox may
	/// later hold the transformed corners.
	/// </summary>
	internal DRect NormalizedBox, CurrentBox;
	internal CADCollection<CADCollection<CAD2DPoint>> BoundaryLoops;
	internal System.Collections.Generic.List<int> BoundaryIds;
	internal bool FillHatchesEnabled;
	private Color fillColor;
	protected bool HasNonCollinearPoints;

	/// «<summary>»
	/// Очищает все ресурсы, использованные сущностью.
	/// «</summary>»
	public override void Dispose()
	{
		CADConst.DisposeObject( this.BoundaryLoops );
		this.BoundaryLoops = null;
		base.Dispose();
	}

	/// «<summary>»
	/// AssignEntity
	///  Метод AssignEntity копирует параметры CADPolyPolygon.
	/// «</summary>»
	/// «<param name="source">»
	/// CADEntity - сущьность.
	/// «</param>»
	public override void AssignEntity(CADEntity source)
	{
		base.AssignEntity(source);
		if (source is CADPolyPolygon)
		{
			CADPolyPolygon polyPolygon = (CADPolyPolygon) source;
			this.CurrentBox = polyPolygon.CurrentBox;
			this.fillColor = polyPolygon.fillColor;
			this.FillHatchesEnabled = polyPolygon.FillHatchesEnabled;
			this.HasNonCollinearPoints = polyPolygon.HasNonCollinearPoints;
			if (polyPolygon.BoundaryIds != null)
				this.BoundaryIds = new System.Collections.Generic.List<int>(polyPolygon.BoundaryIds);
			if (polyPolygon.BoundaryLoops != null)
				this.BoundaryLoops = ( CADCollection<CADCollection<CAD2DPoint>> ) polyPolygon.BoundaryLoops.Clone();
			this.NormalizedBox = polyPolygon.NormalizedBox;
		}
	}

	internal override bool IsInsideViewport( CADConverter i )
	{
		bool j = true;
		if (i.ViewPortCut)
		{
			// An Intersect result of -1 is treated as no overlap, so the polygon is culled.
			if (DRect.GetRealBox(this.NormalizedBox, i.Params.matrix).Intersect(i.extentsRect) == -1)
				j = false;
		}
		return j;
	}

	/// «<summary>»
	/// Тип сущности.
	/// «</summary>»
	public override  EntityType EntType
	{
		get
		{
			return EntityType.PolyPolygon;
		}
	}

	/// «<summary>»
	/// Видимость сущности.
	/// «</summary>»
	public override  bool Visibility
	{
		get
		{
			// The polygon is visible only when it is switched on and at least one loop has points
			// off a single line.
			return aif && HasNonCollinearPoints;
		}
		set
		{
			aif = value;
		}
	}

	/// «<summary>»
	/// Конструктор. 
	/// «</summary>»
	public CADPolyPolygon()
	{
		this.FillHatchesEnabled = CADConst.FillHatchesDefault;
		this.BoundaryLoops = new CADCollection<CADCollection<CAD2DPoint>>();
		// BadRect marks "no extent yet"; Loaded compares against its bottom to detect that no
		// point was added.
		this.CurrentBox = DRect.BadRect;
		this.HasNonCollinearPoints = true;
		this.fillColor = HeadVarStruct.DefaultValue.color;
	}

	/// «<summary>»
	/// Virtual destructor
	///  This method is virtual and can be overriden to handle all custom destructors
	/// «</summary>»
	public virtual void Destroy()
	{
		// Destroy resources in the class
		this.BoundaryLoops.Clear();
	}

	/// «<summary>»
	/// Координаты всех точек входящих в сущность.
	/// «</summary>»
	public CADCollection<CADCollection<CAD2DPoint>> Boundaries
	{
		get { return this.BoundaryLoops; }
	}

	/// «<summary>»
	/// Minimal box around an entity.
	/// «</summary>»
	public override DRect Box
	{
		get
		{
			return this.CurrentBox;
		}
	}

	/// «<summary>»
	/// Цвет заливки объекта.
	/// «</summary>»
	public override System.Drawing.Color Color
	{
		get
		{
			return this.fillColor;
		}
		set { this.fillColor = value; }
	}

	/// «<summary>»
	/// Закрашен ли объект или нет.
	/// «</summary>»
	public bool Filled
	{
		get { return this.FillHatchesEnabled; }
		set { this.FillHatchesEnabled = value; }
	}

	/// «<summary>»
	/// Метод CalcFMatrix 
	///  This method is virtual.
	/// «</summary>»
	protected virtual void CalcFMatrix()
	{
	}

	/// «<summary>»
	/// Метод ClearBoundaryData 
	///  Очищает данные границ.
	/// «</summary>»
	protected virtual void ClearBoundaryData()
	{
	}

	/// «<summary>»
	/// Метод BoxTransformation 
	///  Метод BoxTransformation перемещает точки находящиеся на углах описанного прямоугольника в соответствии с 'matrix.
	/// «</summary>»
	protected virtual void BoxTransformation( CADConverter converter )
	{
	}

	/// «<summary>»
	/// Метод MakeBorderPolylines
	/// «</summary>»
	protected virtual void MakeBorderPolylines(CADConverter converter)
	{
	}

	/// «<summary>»
	/// Метод ParseLines
	/// «</summary>»
	protected virtual void  ParseLines()
	{
	}

	/// «<summary>»
	/// Метод CopyForward 
	///  Метод копирует замкнутую полилинийю в прямом порядке
	/// «</summary>»
	/// 
	protected virtual void CopyForward()
	{
	}

	/// «<summary>»
	/// Метод CopyBackward 
	///  Метод копирует замкнутую полилинийю в обратную сторону
	/// «</summary>»
	protected virtual void CopyBackward()
	{
	}

	/// «<summary>»
	/// Метод CloseBoundary 
	///  Метод завершает границу если она получилась неполной
	/// «</summary>»
	protected virtual void CloseBoundary()
	{
		// Close a boundary if one has no end points;


		CAD2DPoint newPoint;
		for (int i = 0; i < BoundaryLoops.Count; i++)
		{
			CADCollection<CAD2DPoint> Boundry = BoundaryLoops[i];
			if ((Boundry == null) || (Boundry.Count == 0))
				continue;
			CAD2DPoint p0 = Boundry[0];
			CAD2DPoint p1 = Boundry[Boundry.Count - 1];

			//  If the first point is not equal to the last point and Boundry has only two points 
			//  - then add a third point, which is equal to the first one.
			if((  Math.Abs(p0.X - p1.X) > CADMath.accuracy)
				&&(  Math.Abs(p0.Y - p1.Y) > CADMath.accuracy)
				&& Boundry.Count == 2)
			{

				newPoint = new CAD2DPoint();
				newPoint.X = Boundry[0].X;
				newPoint.Y = Boundry[0].Y;

				Boundry.Add(newPoint);
			}
		}
	}

	/// <summary>
	/// Sets HasNonCollinearPoints when any loop of three or more points has a point off the line
	/// through its first point and the next distinct point.
	/// </summary>
	private void CheckNonCollinearPoints()
	{
		// Нужно посмотреть, все ли эл-ты из boundary лежат на одной прямой,
		// кроме первого.	Если они все лежат на одной прямой, то
		// заливка закрашиваться не будет.
		this.HasNonCollinearPoints = false;
		for (int i = 0; i < this.BoundaryLoops.Count; i++)
		{
			CADCollection<CAD2DPoint> boundary = this.BoundaryLoops[i];
			if ((boundary != null) && (boundary.Count >= 3))
			{
				CAD2DPoint firstPoint = boundary[0];
				int j = 1;
				CAD2DPoint point;
				do
				{
					point = boundary[ j ];
					j++;
				}
				while ((firstPoint == point) && (j < boundary.Count));

				double baseAngle = DPoint.GetAngle((DPoint) firstPoint, (DPoint) point);

				for (int k = j; k < boundary.Count; k++)
				{
					point = boundary[ k ];
					if (firstPoint != point)
					{
						double angle = DPoint.GetAngle((DPoint) firstPoint, (DPoint) point);
						double reverseAngle = DPoint.GetAngle((DPoint) point, (DPoint) firstPoint);
						// Both directions are tested so points on either side of firstPoint count
						// as collinear. Example: base (0,0)->(1,0); (-2,0) passes through its
						// reverse angle. Angles are compared exactly.
						if ((angle != baseAngle) && (reverseAngle != baseAngle))
						{
							this.HasNonCollinearPoints = true;
							return;
						}
					}
				}
			}
		}
	}

	/// «<summary>»
	/// GetBoxPoints
	///  Get the points of the box around the entity.
	/// «</summary>»
	public override bool GetBoxPoints(FPointProc Proc, bool Full)
	{
		DRect less_box = this.CurrentBox;
		// The base computes box points from the untransformed box; CurrentBox is restored
		// afterwards.
		this.CurrentBox = this.NormalizedBox;
		bool result = base.GetBoxPoints(Proc, Full);
		this.CurrentBox = less_box;
		return result;
	}

	/// «<summary>»
	/// Метод Loaded 
	///  Метод используетмя для загрузки заливки 
	/// «</summary>»
	public override void Loaded(CADConverter AConverter)
	{
		this.aia = AConverter;
		// The matrix is computed before base.Loaded. Loops are then built, closed and checked in
		// that order, because each step reads the previous result.
		this.CalcFMatrix();
		if (this.layer == null)
			this.layer = AConverter.LayerByName("0");

		base.Loaded(AConverter);
		// Make borders
		this.MakeBorderPolylines(AConverter);
		// Close boundary
		this.CloseBoundary();

		this.CheckNonCollinearPoints();

		this.CurrentBox = DRect.BadRect;
		if ((this.BoundaryLoops == null) || (this.BoundaryLoops.Count == 0))
		{
			return;
		}

		CADCollection<CAD2DPoint> bbz;
		for (int i = 0; i < this.BoundaryLoops.Count; i++)
		{
			if (this.BoundaryLoops[i] != null)
			{
				bbz = this.BoundaryLoops[i];
				for (int j = 0; j < bbz.Count; j++)
				{
					this.CurrentBox.Expand((DPoint) bbz[j]);
				}
			}
		}
		// No point expanded the box, so it stays bad. Returning here skips Norm and leaves
		// NormalizedBox unchanged.
		if (this.CurrentBox.bottom == DRect.BadRect.bottom)
		{
			return;
		}
		this.CurrentBox.Norm();
		// NormalizedBox is saved before BoxTransformation so it stays untransformed.
		this.NormalizedBox = this.CurrentBox;
		this.ParseLines();
		this.BoxTransformation( AConverter );
	}
}
}
