/*
 * Exposes a line's endpoints, thickness and linetype pattern to a property grid. Each endpoint is
 * a rounded Point3D, rebuilt on Initialize and subscribed, so coordinate edits write to the
 * entity's Point or Point1. ApplyChanges then reloads or reverts the line and rebuilds the
 * wrappers.
 */
using System.Windows.Forms;
using System.ComponentModel;
using CADImport.FaceModule;
using CADImport;

namespace App.Registration
{
    class LineEntity : EntityProperties // CADLine Class
    {
        /// <summary>
        /// Wraps the entity's Point; it is set when Initialize runs from the base constructor.
        /// </summary>
        internal Point3D startPoint;
        internal Point3D endPoint;

        internal LineEntity(CADLine ent)
            : base(ent)
        {
        }

        [Description("Gets or sets the start point of the line.")]
        [Category("Geometry")]
        public Point3D Start_point
        {
            get { return startPoint; }
            // Copies the coordinates into the held point, then writes them through to Point.
            set
            {
                startPoint.X = value.X;
                startPoint.Y = value.Y;
                startPoint.Z = value.Z;
                StartChange(value);
            }
        }
        [Description("Gets or sets the end point of the line.")]
        [Category("Geometry")]
        public Point3D End_point
        {
            get { return endPoint; }
            set
            {
                endPoint.X = value.X;
                endPoint.Y = value.Y;
                endPoint.Z = value.Z;
                EndChange(value);
            }
        }
        /// <summary>
        /// Hidden from the grid. Returns the elements of the line's linetype pattern, or null when
        /// the pattern is solid.
        /// </summary>
        [Description("Gets a quantity of ticks on the length of a line pattern.")]
        [Browsable(false)]
        public CADCollection<LTypeElementStruct> Ticks
        {
            get
            {
                if (!((CADLine)entity).Lines.IsSolid())
                    return ((CADLine)entity).Lines.Elements;
                else
                    return null;
            }
        }

        [Description("Gets or sets a line thickness measured along the axis Z for this entity.")]
        [Category("Common")]
        public float Thickness
        {
            get
            {
                return RoundFloat(((CADLine)entity).ZThick);
            }
            set
            {
                // A negative thickness is ignored silently.
                if (value >= 0)
                {
                    ((CADLine)entity).ZThick = value;
                    ApplyChanges();
                }
            }
        }
        /// <summary>
        /// Called by the base constructor and after every ApplyChanges. The new wrappers replace
        /// the ones the grid showed before.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            startPoint = new Point3D(((CADLine)entity).Point);

            startPoint.RoundCoordinates();
            startPoint.ChangeValue += new PointValueChange(StartChange);

            endPoint = new Point3D(((CADLine)entity).Point1);
            endPoint.RoundCoordinates();
            endPoint.ChangeValue += new PointValueChange(EndChange);

        }
        /// <summary>
        /// Start-point edits land here, from either the change event or the setter.
        /// </summary>
        private void StartChange(Point3D p)
        {
            ((CADLine)entity).Point = new DPoint(p.X, p.Y, p.Z);
            ApplyChanges();
        }
        /// <summary>
        /// End-point edits write to Point1.
        /// </summary>
        private void EndChange(Point3D p)
        {
            ((CADLine)entity).Point1 = new DPoint(p.X, p.Y, p.Z);
            ApplyChanges();
        }
    }
}
