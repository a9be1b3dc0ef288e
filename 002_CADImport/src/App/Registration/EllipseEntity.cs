/*
 * Exposes an ellipse's geometry to a property grid. Two Point3D wrappers, the center and the
 * major-axis end point, are rebuilt on every Initialize and subscribed, so coordinate edits write
 * straight to the entity. The scalar properties read rounded values and write raw ones. Each write
 * ends in ApplyChanges, which reloads or reverts the entity and calls Initialize again, replacing
 * both wrappers.
 */
using System.Windows.Forms;
using System.ComponentModel;
using CADImport.FaceModule;
using CADImport;

namespace App.Registration
{
    class EllipseEntity : EntityProperties //CADEllipse Class
    {
        /// <summary>
        /// Rounded copy of the ellipse's center.
        /// </summary>
        private Point3D m_point;
        /// <summary>
        /// Rounded copy of RadPt, which the property description gives as relative to the center.
        /// It is held as a point even though the name says radius.
        /// </summary>
        private Point3D m_radius;

        internal EllipseEntity(CADEllipse ent)
            : base(ent)
        {
        }

        /// <summary>
        /// base.Initialize takes the entity snapshot first. Both wrappers are then rebuilt, and
        /// each is subscribed to its own handler.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            m_point = new Point3D(((CADEllipse)entity).Point);

            m_point.RoundCoordinates();
            m_point.ChangeValue += new PointValueChange(PointChange);

            m_radius = new Point3D(((CADEllipse)entity).RadPt);
            m_radius.RoundCoordinates();
            m_radius.ChangeValue += new PointValueChange(RadiusChange);

        }
        /// <summary>
        /// Center edits land here, from either the change event or the Center_point setter.
        /// </summary>
        private void PointChange(Point3D p)
        {
            ((CADEllipse)entity).Point = new DPoint(p.X, p.Y, p.Z);
            ApplyChanges();
        }
        /// <summary>
        /// Edits to the major-axis point land here. RadPt is written as given, with no check
        /// against the center.
        /// </summary>
        private void RadiusChange(Point3D p)
        {
            ((CADEllipse)entity).RadPt = new DPoint(p.X, p.Y, p.Z);
            ApplyChanges();
        }

        [Description("Gets or sets the central point of the ellipse.")]
        [Category("Geometry")]
        public Point3D Center_point
        {
            get { return m_point; }
            // Copies the coordinates into the held point, then writes them through.
            set
            {
                m_point.X = value.X;
                m_point.Y = value.Y;
                m_point.Z = value.Z;
                PointChange(value);
            }
        }
        [Description("Gets or sets the end point of the ellipse's major axis relativaly to the ellipse's center point.")]
        [Category("Geometry")]
        public Point3D Radial_point
        {
            get { return m_radius; }
            // Same copy-then-write pattern as Center_point, but for RadPt.
            set
            {
                m_radius.X = value.X;
                m_radius.Y = value.Y;
                m_radius.Z = value.Z;
                RadiusChange(value);
            }
        }
        /// <summary>
        /// Start_param maps to the entity's StartParam, while Start_angle below maps to its
        /// separate StartAngle property.
        /// </summary>
        [Description("Gets or sets an angle between axis X and the line connecting the central point and the start point of the ellipse.")]
        [Category("Geometry")]
        public double Start_param
        {
            get { return RoundDouble(((CADEllipse)entity).StartParam); }
            set
            {
                ((CADEllipse)entity).StartParam = value;
                ApplyChanges();
            }
        }
        [Description("Gets or sets an angle between axis X and the line connecting the central point and the end point of the ellipse.")]
        [Category("Geometry")]
        public double End_param
        {
            get { return RoundDouble(((CADEllipse)entity).EndParam); }
            set
            {
                ((CADEllipse)entity).EndParam = value;
                ApplyChanges();
            }
        }
        [Description("Gets angle between ellipse's big axis and the line connecting the central point and the start point of the ellipse.")]
        [Category("Geometry")]
        public double Start_angle
        {
            get
            {
                double r = ((CADEllipse)entity).StartAngle;
                return RoundDouble(r);
            }
            // Writes StartAngle directly and applies it.
            set
            {
                ((CADEllipse)entity).StartAngle = value;
                ApplyChanges();
            }
        }
        [Description("Gets angle between ellipse's big axis and the line connecting the central point and the end point of the ellipse.")]
        [Category("Geometry")]
        public double End_angle
        {
            get
            {
                double h = ((CADEllipse)entity).EndAngle;
                return RoundDouble(h);
            }
            set
            {
                ((CADEllipse)entity).EndAngle = value;
                ApplyChanges();
            }
        }
        [Description("Gets or sets a ratio between the minor axis and the major axis of the ellipse.")]
        [Category("Geometry")]
        public double Ratio
        {
            get { return RoundDouble(((CADEllipse)entity).Ratio); }
            // Ratio is written without a range check.
            set
            {
                ((CADEllipse)entity).Ratio = value;
                ApplyChanges();
            }
        }
        [Description("Gets a length of the ellipse's major axis.")]
        [Category("Geometry")]
        public double Radius
        {
            // Read-only; the grid cannot set this length.
            get { return RoundDouble(((CADEllipse)entity).Radius); }
        }

        [Description("Gets or sets a line thickness measured along the axis Z for this entity.")]
        [Category("Common")]
        public float Thickness
        {
            get
            {
                return RoundFloat(((CADEllipse)entity).ZThick);
            }
            set
            {
                // A negative thickness is ignored silently.
                if (value >= 0)
                {
                    ((CADEllipse)entity).ZThick = value;
                    ApplyChanges();
                }
            }
        }
    }
}
