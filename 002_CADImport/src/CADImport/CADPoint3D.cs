/*
 * Defines the editable point and vertex objects that the property classes hand to a property grid.
 * Point3D holds three coordinates and raises ChangeValue with itself from each coordinate setter.
 * The DPoint constructor fills the fields directly and raises nothing, so owners create a point,
 * round it and only then subscribe to receive user edits. Point3DExt behaves the same but carries
 * its own type converter. Vertex3D wraps such a point plus bulge and widths from a CADVertex, and
 * raises its own ChangeValue when one of those scalar fields changes.
 */
using System;
using CADImport;

namespace CADImport
{
    /// <summary>
    /// A reference type, so the property class and the grid share one instance, and edits made to
    /// it reach the owner's handler.
    /// </summary>
    [System.ComponentModel.Description("Expand to see the spelling options for the application.")]
    [System.ComponentModel.TypeConverter(typeof(App.Registration.Point3DConverter))]
    public class Point3D
    {
        private double x;

        private double y;

        private double z;

        internal int valueFlags;

        public const bool locked = true;

        /// <summary>
        /// Occurs when [change value].
        /// </summary>
        public event PointValueChange ChangeValue;

        /// <summary>
        /// Raises the <see cref="E:ChangeValue" /> event.
        /// </summary>
        /// <param name="val">The val.</param>
        public void OnValueChange(Point3D val)
        {
            // Handlers run synchronously with the point as argument; with no subscribers nothing
            // happens.
            if (ChangeValue != null)
            {
                ChangeValue(val);
            }
        }

        /// <summary>
        /// Rounds the point coordinates.
        /// </summary>
        internal void RoundCoordinates()
        {
            // Goes through the property setters, so each call raises ChangeValue three times if
            // anything is subscribed. Math.Round rounds half to even by default.
            X = Math.Round(X, CADConst.bkk);
            Y = Math.Round(Y, CADConst.bkk);
            Z = Math.Round(Z, CADConst.bkk);
        }

        /// <summary>
        /// Creates an instance of the Point3D class from the specified DPoint.
        /// </summary>
        public Point3D(DPoint val)
        {
            // Fields are set directly, so construction never raises ChangeValue.
            x = val.X;
            y = val.Y;
            z = val.Z;
        }

        /// <summary>
        /// Initializes a new instance of the Point3D class.
        /// </summary>
        public Point3D()
        {
        }

        /// <summary>
        /// Gets the x-coordinate of this Point3D structure.
        /// </summary>
        /// <returns>The x-coordinate of this Point3D structure.</returns>
        [System.ComponentModel.Description("X coordinate")]
        public double X
        {
            get
            {
                return x;
            }
            set
            {
                // The event fires even when the new value equals the old one.
                x = value;
                OnValueChange(this);
            }
        }

        /// <summary>
        /// Gets  the y-coordinate of this Point3D structure.
        /// </summary>
        /// <returns>The y -coordinate of this Point3D structure.</returns>
        [System.ComponentModel.Description("Y coordinate")]
        public double Y
        {
            get
            {
                return y;
            }
            set
            {
                y = value;
                OnValueChange(this);
            }
        }

        /// <summary>
        /// Gets the z-coordinate of this Point3D structure.
        /// </summary>
        /// <returns>The z-coordinate of this Point3D structure.</returns>
        [System.ComponentModel.Description("Z coordinate")]
        public double Z
        {
            get
            {
                return z;
            }
            set
            {
                z = value;
                OnValueChange(this);
            }
        }
    }

    [System.ComponentModel.Description("Expand to see the spelling options for the application.")]
    [System.ComponentModel.TypeConverter(typeof(App.Registration.Point3DExtConverter))]
    public class Point3DExt : Point3D
    {
        public Point3DExt(DPoint val)
            : base(val)
        {
        }

    }

    [System.ComponentModel.Description("Expand to see the spelling options for the application.")]
    [System.ComponentModel.TypeConverter(typeof(App.Registration.Vertex3DConverter))]
    public class Vertex3D
    {
        /// <summary>
        /// Editable point of the vertex; its own ChangeValue event is separate from the one on this
        /// class.
        /// </summary>
        private Point3DExt point;
        private double bulge;
        private float startWidth;
        private float endWidth;
        internal int vertexFlags;

        private double RoundDouble(double i)
        {
            return Math.Round(i, CADConst.bkk);
        }

        /// <summary>
        /// Widens to double, rounds, then narrows back to float, so the result is the nearest float
        /// to the rounded decimal, not always that exact decimal.
        /// </summary>
        private float RoundFloat(float i)
        {
            return (float)Math.Round(i, CADConst.bkk);
        }

        public event VertexValueChange ChangeValue;

        public void OnValueChange(Vertex3D val)
        {
            if (ChangeValue != null)
            {
                ChangeValue(val);
            }
        }

        /// <summary>
        /// Copies and rounds every value straight into the fields, so no ChangeValue is raised
        /// while constructing.
        /// </summary>
        internal Vertex3D(CADVertex vertex)
        {
            point = new Point3DExt(vertex.Point);
            point.RoundCoordinates();
            bulge = RoundDouble(vertex.Bulge);
            startWidth = RoundFloat(vertex.StartWidth);
            endWidth = RoundFloat(vertex.EndWidth);
        }

        /// <summary>
        /// Leaves point null and all numbers 0 until they are set.
        /// </summary>
        public Vertex3D()
        {
        }

        [System.ComponentModel.Description("Point")]
        public Point3DExt Point
        {
            get
            {
                return point;
            }
            // Assigns the reference only; unlike the other setters, it does not call
            // OnValueChange.
            set
            {
                point = value;
            }
        }

        [System.ComponentModel.Description("Bulge")]
        public double Bulge
        {
            get
            {
                return bulge;
            }
            // The Bulge, StartWidth and EndWidth setters each raise ChangeValue with this vertex
            // and store the value unrounded.
            set
            {
                bulge = value;
                OnValueChange(this);
            }
        }

        [System.ComponentModel.Description("Start width")]
        public float StartWidth
        {
            get
            {
                return startWidth;
            }
            set
            {
                startWidth = value;
                OnValueChange(this);
            }
        }

        [System.ComponentModel.Description("End width")]
        public float EndWidth
        {
            get
            {
                return endWidth;
            }
            set
            {
                endWidth = value;
                OnValueChange(this);
            }
        }
    }
}
