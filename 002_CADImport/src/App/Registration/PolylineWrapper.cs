/*
 * Exposes a polyline's closed flag, Z thickness and vertices for property editing. Initialize
 * builds one Vertex3D per polyline vertex, stamps each with its index, and subscribes to the point
 * and vertex change events. The handlers use that index to write edits back to the matching
 * CADVertex and then call ApplyChanges.
 */
namespace App.Registration
{
	using CADImport;
	using System.ComponentModel;
	using System.Drawing;

	internal class PolylineWrapper : EntityProperties
	{
		[Description("Gets or sets a value indicating if a polyline is closed"), Category("Geometry")]
		public bool Closed
		{
			get { return (entity as CADPolyLine).Closed; }
			set { (entity as CADPolyLine).Closed = value; ApplyChanges(); }
		}

		[Description("Gets or sets a line thickness measured along the axis Z for this entity."), Category("Common")]
		public float Thickness
		{
			get { return (entity as CADPolyLine).ZThick; }
			set
			{
				// A negative thickness is dropped without effect; zero is accepted.
				if (value >= 0)
				{
					(entity as CADPolyLine).ZThick = value;
					ApplyChanges();
				}
			}
		}

		private Vertex3D[] vertexes;

		[Description("Gets a list of vertexes"), Category("Geometry")]
		public Vertex3D[] Vertexes
		{
			get { return vertexes; }
		}

		internal PolylineWrapper(CADPolyLine entity)
			: base(entity)
		{

		}

		protected override void Initialize()
		{
			base.Initialize();

			CADPolyLine pl = entity as CADPolyLine;
			if (pl == null) return;

			vertexes = new Vertex3D[pl.Vertexes.Count];
			for (int i = 0; i < vertexes.Length; i++)
			{
				vertexes[i] = new Vertex3D((CADVertex)pl.Vertexes[i]);
				// The index is stored in both flags so that each handler can find its source
				// vertex, e.g. an edit to vertexes[2].Point updates pl.Vertexes[2].
				vertexes[i].Point.valueFlags = i;
				vertexes[i].vertexFlags = i;
				vertexes[i].Point.ChangeValue += new PointValueChange(Point_ChangeValue);
				vertexes[i].ChangeValue += new VertexValueChange(v_ChangeValue);
			}
		}

		private void Point_ChangeValue(Point3D p)
		{
			((CADVertex)(entity as CADPolyLine).Vertexes[p.valueFlags]).Point = new DPoint(p.X, p.Y, p.Z);
			vertexes[p.valueFlags].Point = (Point3DExt)p;
			ApplyChanges();
		}

		private void v_ChangeValue(Vertex3D v)
		{
			// Copies the point, the bulge and both widths in one step, with StartWidth going into
			// the vertex's Width.
			CADVertex ver = (CADVertex)(entity as CADPolyLine).Vertexes[v.vertexFlags];
			ver.Point = new DPoint(v.Point.X, v.Point.Y, v.Point.Z);
			ver.Bulge = v.Bulge;
			ver.Width = v.StartWidth;
			ver.EndWidth = v.EndWidth;

			ApplyChanges();
		}

	}
}
