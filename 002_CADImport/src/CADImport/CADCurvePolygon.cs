using System;
using System.Collections.Generic;
using System.Drawing;

namespace CADImport
{
	[Serializable()]
	/// «<summary>»
	/// Класс: CADCurvePolygon
	/// «</summary>»
	public class CADCurvePolygon : CADGradientPolygon
{
	private CADCollection<CAD2DBoundaryList> boundaryData = new CADCollection<CAD2DBoundaryList>();
	private DPoint elevation;
	private DPoint extrusion;
	private CADMatrix extrusionMatrix;
	internal bool FlipFlag;
	/// <summary>
	/// FindNearestCurve accepts a curve end as connected only if it is strictly closer than this.
	/// Any larger gap ends the chain.
	/// </summary>
	private const double MinDistance = 0.0005;
	private int lastCurveIndex;
	private int nearestEndIndex;
	private int nextIndex;
	protected int LastSegmentIndex;
	protected CAD2DCurve CurrentCurve;
	protected CADCollection<CAD2DPoint> CurrentPoints;
	private double minDistance;
	private CAD2DBoundaryList currentBoundary;
	private CAD2DPoint currentEndPoint;
	private bool useEndPoint;
	/// <summary>
	/// Scratch values reused by several methods. Index 0 is the distance to a curve's start point
	/// and index 1 the distance to its end point.
	/// </summary>
	private double[] distances = new double[2];


	/// «<summary>»
	/// Очищает все ресурсы, использованные сущностью.
	/// «</summary>»
	public override void Dispose()
	{
		CADConst.DisposeObject( this.boundaryData );
		this.boundaryData = null;
		base.Dispose();
	}

	/// «<summary>»
	/// AssignEntity
	///  Метод AssignEntity копирует параметры CADCurvePolygon.
	/// «</summary>»
	/// «<param name="source">»
	/// CADEntity - сущьность.
	/// «</param>»
	public override void AssignEntity(CADEntity source)
	{
		base.AssignEntity(source);
		if (source is CADCurvePolygon)
		{
			CADCurvePolygon g = (CADCurvePolygon) source;
			// The collection is cloned because MakeBorderPolylines reorders, splits and inserts
			// into boundaryData.
			this.boundaryData = ( CADCollection<CAD2DBoundaryList> ) g.BoundaryData.Clone();
			this.elevation = g.elevation;
			this.extrusion = g.extrusion;
			this.extrusionMatrix = g.extrusionMatrix;
			this.FlipFlag = g.FlipFlag;
		}
	}

	/// «<summary>»
	/// Тип сущности.
	/// «</summary>»
	public override  EntityType EntType
	{
		get
		{
			return EntityType.CurvePolygon;
		}
	}

	/// «<summary>»
	/// Границы состоящие из сегментов, являющихся объектами различного типа.
	/// «</summary>»
	public CADCollection<CAD2DBoundaryList> BoundaryData
	{
		get { return this.boundaryData; }
	}

	/// «<summary>»
	/// Elevation.
	/// «</summary>»
	public DPoint Elevation
	{
		get { return this.elevation; }
		set { this.elevation = value; }
	}

	/// «<summary>»
	/// Расширение выдавливания объекта.
	/// «</summary>»
	public DPoint Extrusion
	{
		get { return this.extrusion; }
		set { this.extrusion = value; }
	}

	/// «<summary>»
	/// Конструктор. 
	/// «</summary>»
	public CADCurvePolygon()
	{
		this.boundaryData = new CADCollection<CAD2DBoundaryList>();
		this.extrusion = new DPoint(0, 0, 1);

		// The identity matrix stays in use until CalcFMatrix replaces it for an extruded or
		// elevated polygon.
		this.extrusionMatrix = new CADMatrix();

		this.extrusionMatrix.IdentityMat();
		this.GradientTint = System.Drawing.Color.Empty;
		this.FlipFlag = false;
	}

	/// «<summary>»
	/// Метод ChangeEntityExt изменяет размер точек сущности - относительные координаты преобразуются в абсолютные.
	/// «</summary>»
	/// «<param name="dx">»Float - координата X.«</param>»
	/// «<param name="dy">»Float - координата Y.«</param>»
	/// «<param name="dz">»
	/// Float - координата Z.
	/// «</param>»
	/// «<param name="conv">»
	/// CADConverter - конвертер.
	/// «</param>»
	/// «<returns>»
	/// Boolean.
	/// «</returns>»
	protected override bool ChangeEntityExt( Double dx, Double dy, Double dz, CADConverter conv )
	{
		CAD2DBoundaryList boundary;
		int bounds;



		for (int i = 0; i < BoundaryData.Count; i++)
		{
			boundary = BoundaryData[i];

			bounds = boundary.Count;

			for (int j = 0; j < bounds; j++)
			{
				// Only X and Y are shifted. Each point is read, moved and stored back through its
				// property or list slot.
				if (boundary[j] is CAD2DLine)
				{
					CAD2DLine aNode = (CAD2DLine) boundary[j];
					CAD2DPoint tmpPoint = aNode.StartPoint;
					tmpPoint.X += dx;
					tmpPoint.Y += dy;
					aNode.StartPoint = tmpPoint;

					tmpPoint = aNode.EndPoint;
					tmpPoint.X += dx;
					tmpPoint.Y += dy;
					aNode.EndPoint = tmpPoint;
				}
				else if (boundary[j] is CAD2DPolyline)
				{
					CAD2DPolyline aNode = (CAD2DPolyline) boundary[j];
					for (int k = 0; k < aNode.vertexList.Count; k++)
					{
						CAD2DPoint tmpPoint;
						tmpPoint = aNode.vertexList[ k ];
						tmpPoint.X += dx;
						tmpPoint.Y += dy;
						aNode.vertexList[ k ] = tmpPoint;
					}
				}
				else if (boundary[j] is CAD2DArc)
				{
					// An arc moves by its centre alone; a translation leaves the rest of the arc
					// unchanged.
					CAD2DArc aNode = (CAD2DArc) boundary[j];
					CAD2DPoint tmpPoint = aNode.CenterPoint;
					tmpPoint.X += dx;
					tmpPoint.Y += dy;
					aNode.CenterPoint = tmpPoint;
				}
			}
		}
		conv.Loads(this);

		return true;
	}

	/// «<summary>»
	/// Virtual destructor
	///  This method is virtual and can be overriden to handle all custom destructors
	/// «</summary>»
	public override void Destroy()
	{
		// Destroy resources in the class
		this.ClearBoundaryData();
	}

	/// «<summary>»
	/// Метод CalcFMatrix 
	///  Метод вычисляет матрицу преобразования FMatrix.
	/// «</summary>»
	protected override void  CalcFMatrix()
	{
		// The matrix moves by elevation and then applies the extrusion frame. Without extrusion or
		// elevation, the identity from the constructor is kept.
		if ((DPoint.Extruded(this.extrusion) || CADConst.bnx(this.elevation)))
		{
			this.extrusionMatrix = new CADMatrix(DPoint.One, this.elevation) * CADExtrusion.MatFromExtr(Extrusion, 0);
		}
	}

	/// «<summary>»
	/// Метод ClearBoundaryData 
	///  Очищает данные границ BoundaryData.
	/// «</summary>»
	protected override void ClearBoundaryData()
	{
		if ((this.boundaryData == null) || (this.boundaryData.Count == 0))
			return;

		this.boundaryData.Clear();
	}

	/// «<summary>»
	/// Метод BoxTransformation 
	///  Метод BoxTransformation перемещает точки находящиеся на углах описанного прямоугольника в соответствии с 'matrix.
	/// «</summary>»
	protected override void BoxTransformation( CADConverter converter )
	{
		if ((DPoint.Extruded(this.extrusion) || CADConst.bnx(this.elevation)))
		{
			this.CurrentBox.TransRectCorners( extrusionMatrix );
		}
	}

	internal override void IterateEntity( CADConverter converter, CADEntityProc CONVERTPROC, CADEntityProc SHOWPROC )
	{
		if (converter.sortedFlag)
			return;

		if ((DPoint.Extruded(this.extrusion) || CADConst.bnx(this.elevation)))
		{
			// The parameters are cloned before the matrix and scales are changed. The clone goes
			// to CADConst.bnx after the base call.
			CADIterate Fmatr = (CADIterate)converter.Params.Clone();

			// The extrusion matrix is multiplied on the left, so it applies before the converter's
			// current matrix.
			converter.Params.matrix = extrusionMatrix * converter.Params.matrix;
			converter.Params.matrix.F();
			converter.Params.xScale = 0;
			converter.Params.yScale = 0;

			base.IterateEntity( converter, CONVERTPROC, SHOWPROC );

			CADConst.bnx( converter,  Fmatr);
		}
		else
		{
			base.IterateEntity( converter, CONVERTPROC, SHOWPROC );
		}
	}

	internal override bool IsInsideViewport( CADConverter i )
	{
		bool flagValue = true;

		flagValue = base.IsInsideViewport (i);

		return flagValue;
	}

	/// «<summary>»
	/// GetBoxPoints
	///  Get the points of the box around the entity.
	/// «</summary>»
	public override bool GetBoxPoints( FPointProc Proc, bool Full )
	{
		return base.GetBoxPoints (Proc, Full);
	}

	// Build the points of all segments in boundaries

	private void BuildBoundaryPoints( int index )
	{
		// The argument is overwritten, so every boundary is processed from 0 up to the first null
		// entry.
		index = 0;
		while ((index < this.boundaryData.Count) && (this.boundaryData[ index ] != null))
		{
			this.currentBoundary = this.boundaryData[ index ];
			for (int i = this.currentBoundary.Count - 1; i >= 0; i--)
			{
				this.currentBoundary[ i ].BuildPoints();
			}
			index++;
		}
	}

	/// «<summary>»
	/// Метод CopyForward 
	///  Метод копирует точки текущего сегмента в прямом порядке
	/// «</summary>»
	/// 
	protected override void CopyForward()
	{
		// Add points to boundary in forward order;
		for (int i = 0; i <= this.LastSegmentIndex; i++)
		{
			// LastSegmentIndex is the curve's point count minus one, so every point is copied.
			this.CurrentPoints.Add(this.CurrentCurve.GetPoint(i));
		}
	}

	/// «<summary>»
	/// Метод CopyBackward 
	///  Метод копирует точки текущего сегмента в обратном порядке
	/// «</summary>»
	protected override void CopyBackward()
	{
		// Add points to boundary in backward order;
		for (int i = this.LastSegmentIndex; i >= 0; i--)
		{
			this.CurrentPoints.Add(this.CurrentCurve.GetPoint(i));
		}
	}

	private double Distance( CAD2DPoint first, CAD2DPoint second )
	{
		return Math.Sqrt(CADMath.Sqr(first.X - second.X) + CADMath.Sqr(first.Y - second.Y));
	}

	private CAD2DPoint GetCurveEnd( CAD2DCurve curve, bool endPoint )
	{
		if (endPoint)
			return curve.EndPoint;
		return curve.StartPoint;
	}

	private void FillBoundaryPoints()
	{
		this.lastCurveIndex = this.currentBoundary.Count - 1;
		int last;
		for (int i = 0; i <= this.lastCurveIndex; i++)
		{
			this.CurrentCurve = this.currentBoundary[ i ];
			this.LastSegmentIndex = this.CurrentCurve.Count - 1;
			if (i > 0)
			{
				// Continue from the end which is closer to the last added point;
				last = this.CurrentPoints.Last;
				this.distances[ 0 ] = this.Distance(this.CurrentCurve.StartPoint, this.CurrentPoints[ last ]);
				this.distances[ 1 ] = this.Distance(this.CurrentCurve.EndPoint, this.CurrentPoints[ last ]);
				if (this.distances[ 0 ] < this.distances[ 1 ])
					this.CopyForward();
				else
					this.CopyBackward();
			}
			else
			{
				this.CopyForward();
			}
			// Points are cleared after copying, so BuildBoundaryPoints must run again before
			// another fill.
			this.CurrentCurve.ClearPoints();
		}
	}

	/// <summary>
	/// Searches only curves after index. Returns the curve with the closest end under MinDistance,
	/// or -1. useEndPoint is set so the chain continues from that curve's far end.
	/// </summary>
	private int FindNearestCurve( int index )
	{
		this.minDistance = MinDistance;
		int result = -1;

		for (int i = index + 1; i <= this.lastCurveIndex; i++)
		{
			this.CurrentCurve = this.currentBoundary[ i ];

			try
			{
				this.distances[ 0 ] = this.Distance(this.currentEndPoint, this.CurrentCurve.StartPoint);
				this.distances[ 1 ] = this.Distance(this.currentEndPoint, this.CurrentCurve.EndPoint);
			}
			catch (Exception)
			{
			}

			// 0 means the start is closer, with ties counted as the start. A start match sets
			// useEndPoint true, so the chain continues from the end.
			this.nearestEndIndex = System.Convert.ToInt32(this.distances[ 0 ] > this.distances[ 1 ]);

			if (this.minDistance > this.distances[ this.nearestEndIndex ])
			{
				this.minDistance = this.distances[ this.nearestEndIndex ];
				result = i;
				this.useEndPoint = !System.Convert.ToBoolean(this.nearestEndIndex);
			}
		}
		return result;
	}

	/// «<summary>»
	/// Метод MakeBorderPolylines
	/// «</summary>»
	protected override void  MakeBorderPolylines(CADConverter converter)
	{
		if (this.boundaryData == null)
			return;

		// BoundaryLoops must be non-null because Add is called on it below. The CADPolyPolygon
		// constructor creates it.
		if (this.BoundaryLoops != null)
		 this.BoundaryLoops.Clear();
		// BoundaryIds runs parallel to BoundaryLoops: one flags entry per loop, in the same order.
		this.BoundaryIds = new List<int>();

		CAD2DBoundaryList newBoundary;
		bool startFromEnd;
		int j = 0;
		// Points are built before sorting so each curve's start and end points are available.
		this.BuildBoundaryPoints( j );

		j = 0;
		while ((j < this.boundaryData.Count) && (this.boundaryData[ j ] != null))
		{
			this.currentBoundary = this.boundaryData[ j ];
			// A skipped boundary produces neither a loop nor an id.
			if (this.currentBoundary.IsNotUse || this.currentBoundary.Count == 0)
			{
				j++;
				continue;
			}
			this.CurrentPoints = new CADCollection<CAD2DPoint>();
			this.BoundaryLoops.Add(this.CurrentPoints);
			this.BoundaryIds.Add(this.boundaryData[ j ].boundaryFlags);
			startFromEnd = true;
			// Each chain starts by walking from the end point of curve 0.
			this.useEndPoint = startFromEnd;

			this.lastCurveIndex = this.currentBoundary.Count - 1;

			for (int i = 0; i < this.lastCurveIndex; i++)
			{
				// Greedy chaining. The curve touching curve i's free end is swapped into slot i+1.
				// Example: for curves A, B, C where C starts at A's end, the order becomes A, C,
				// B.
				this.currentEndPoint = this.GetCurveEnd( this.currentBoundary[ i ], this.useEndPoint );

				this.nextIndex = this.FindNearestCurve( i );
				if (this.nextIndex > -1)
				{
					// Found next connected element;
					// Move element to its place;
					this.CurrentCurve = this.currentBoundary[ i + 1 ];
					this.currentBoundary[ i + 1 ] = this.currentBoundary[ this.nextIndex ];
					this.currentBoundary[ this.nextIndex ] = this.CurrentCurve;  // replace two items
				}
				else
				{
					// Повторяем проверку с точками текущей границы в обратном порядке;
					this.useEndPoint = !startFromEnd;
					do
					{
						this.currentEndPoint = this.GetCurveEnd( this.currentBoundary[ 0 ], this.useEndPoint );
						this.nextIndex = this.FindNearestCurve( i );
						if (this.nextIndex > -1)
						{
							this.CurrentCurve = this.currentBoundary[ this.nextIndex ];
							this.currentBoundary.RemoveAt( this.nextIndex );
							this.currentBoundary.Insert(0, this.CurrentCurve);
							i++;
						}
					}
					while (this.nextIndex > 0);

					// If all curves are chained, this boundary is finished. Otherwise the
					// unmatched rest moves to a new boundary at j+1 with the same flags, and the
					// outer loop handles it next.
					if (i >= this.lastCurveIndex)
					{
						break;
					}
					else
					{
						// Create a new boundary inserting a new boundary into the boundary list;

						newBoundary = new CAD2DBoundaryList();
						newBoundary.boundaryFlags = this.currentBoundary.boundaryFlags;
						this.boundaryData.Insert(j + 1, newBoundary);

						// Add all remaining elements from one boundary into another;
						for (int m = i + 1; m < this.currentBoundary.Count; m++)
						{
							newBoundary.Add(this.currentBoundary[ m ]);
						}

						// Delete duplicated elements from first boundary
						this.currentBoundary.RemoveRange( i + 1, this.currentBoundary.Count - i - 1 );

						break;
					}
				}
			}

			// This fills CurrentPoints, which is already registered in BoundaryLoops, from the
			// reordered curves.
			this.FillBoundaryPoints();
			j++;
		}
	}
}
}
