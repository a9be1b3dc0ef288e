/*
 * Exposes the four corner points of a solid entity to a property grid as rounded Point3D copies.
 * Each copy's ChangeValue handler records its corner in currentVertex and calls OnVertexChanged,
 * which writes that corner back to the entity and applies the change. The Vertex_n setters set
 * currentVertex themselves before assigning coordinates. The vertex index and the array slot must
 * stay in step, as the comment above the array shows.
 */
using System.ComponentModel;
using CADImport;

namespace App.Registration
{
    internal class SolidProperties : EntityProperties
    {
        /// <summary>
        /// Corner that OnVertexChanged writes next, 0 to 3. It must be set before each call,
        /// because the handler reads it rather than working it out from the point.
        /// </summary>
        private short currentVertex = 0;

        // [0] - Point
        // [1] - Point1
        // [2] - Point2
        // [3] - Point3
        private Point3D[] vertices;

        /// <summary>
        /// Gets or sets the vertex_1.
        /// </summary>
        /// <value>The vertex_1.</value>
        [Description("Gets or sets a first vertex of the solid.")]
        [Category("Geometry")]
        public Point3D Vertex_1
        {
            get
            {
                return vertices[0];
            }
            set
            {
                // Set first so the change events raised by the three assignments below target the
                // first corner.
                currentVertex = 0;
                vertices[0].X = value.X;
                vertices[0].Y = value.Y;
                vertices[0].Z = value.Z;
                OnVertexChanged(value);
            }
        }

        internal SolidProperties(CADSolid solid)
            : base(solid)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Every corner is rounded before any handler is attached, so initialization writes
            // nothing back.
            vertices = new Point3D[4];
            vertices[0] = new Point3D(((CADSolid)entity).Point);
            vertices[0].RoundCoordinates();
            vertices[1] = new Point3D(((CADSolid)entity).Point1);
            vertices[1].RoundCoordinates();
            vertices[2] = new Point3D(((CADSolid)entity).Point2);
            vertices[2].RoundCoordinates();
            vertices[3] = new Point3D(((CADSolid)entity).Point3);
            vertices[3].RoundCoordinates();
            for (int i = 0; i < 4; i++)
            {
                // A per-iteration copy is needed because a C# for loop shares one i across
                // iterations; capturing i would leave every handler seeing 4 after the loop.
                short index = (short)i;
                vertices[i].ChangeValue += new PointValueChange(delegate(Point3D p) { currentVertex = index; OnVertexChanged(p); });
            }
        }

        private void OnVertexChanged(Point3D point)
        {
            CADSolid val = (CADSolid)entity;
            DPoint val1 = new DPoint(point.X, point.Y, point.Z);
            // A value outside 0 to 3 updates no corner but still calls ApplyChanges.
            switch (currentVertex)
            {
                case 0: val.Point = val1; break;
                case 1: val.Point1 = val1; break;
                case 2: val.Point2 = val1; break;
                case 3: val.Point3 = val1; break;
            }
            ApplyChanges();
        }

        /// <summary>
        /// Gets or sets the vertex_2.
        /// </summary>
        /// <value>The vertex_2.</value>
        [Description("Gets or sets a second vertex of the solid.")]
        [Category("Geometry")]
        public Point3D Vertex_2
        {
            get
            {
                return vertices[1];
            }
            set
            {
                currentVertex = 1;
                vertices[1].X = value.X;
                vertices[1].Y = value.Y;
                vertices[1].Z = value.Z;
                OnVertexChanged(value);
            }
        }

        /// <summary>
        /// Gets or sets the vertex_3.
        /// </summary>
        /// <value>The vertex_3.</value>
        [Description("Gets or sets a third vertex of the solid.")]
        [Category("Geometry")]
        public Point3D Vertex_3
        {
            get
            {
                return vertices[2];
            }
            set
            {
                currentVertex = 2;
                vertices[2].X = value.X;
                vertices[2].Y = value.Y;
                vertices[2].Z = value.Z;
                OnVertexChanged(value);
            }
        }

        /// <summary>
        /// Gets or sets the vertex_4.
        /// </summary>
        /// <value>The vertex_4.</value>
        [Description("Gets or sets a fourth vertex of the solid.")]
        [Category("Geometry")]
        public Point3D Vertex_4
        {
            get
            {
                return vertices[3];
            }
            set
            {
                // Same pattern as Vertex_1, with corner 3 (Point3).
                currentVertex = 3;
                vertices[3].X = value.X;
                vertices[3].Y = value.Y;
                vertices[3].Z = value.Z;
                OnVertexChanged(value);
            }
        }
    }
}
