/*
 * Exposes a helix entity to a property grid; radius, turns, turn height and direction are
 * read-only views of the entity. The start point is copied and rounded into a Point3D whose
 * ChangeValue handler writes any coordinate change back to the entity's Start and applies it.
 */
using CADImport;

namespace App.Registration
{
    internal class HelixProperties : EntityProperties
    {
        private Point3D startPoint;

        internal HelixProperties(CADHelix helix)
            : base(helix)
        {
        }

        /// <summary>
        /// Rounding comes before the subscription, so it does not write back to the entity.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            startPoint = new Point3D(((CADHelix)entity).Start);
            startPoint.RoundCoordinates();
            startPoint.ChangeValue += new PointValueChange(OnStartPointChanged);
        }

        private void OnStartPointChanged(Point3D point)
        {
            ((CADHelix)entity).Start = new DPoint(point.X, point.Y, point.Z);
            ApplyChanges();
        }

        [System.ComponentModel.Description("Gets a radius of the Helix.")]
        [System.ComponentModel.Category("Geometry")]
        public double Radius
        {
            get
            {
                // Unlike the circle's radius, these values are returned without rounding.
                return ((CADHelix)entity).Radius;
            }
        }

        [System.ComponentModel.Description("Gets a turns of the Helix.")]
        [System.ComponentModel.Category("Geometry")]
        public double Turns
        {
            get
            {
                return ((CADHelix)entity).Turns;
            }
        }

        [System.ComponentModel.Description("Gets a heiht of a turn of the Helix.")]
        [System.ComponentModel.Category("Geometry")]
        public double TurnHeight
        {
            get
            {
                return ((CADHelix)entity).TurnHeight;
            }
        }

        /// <summary>
        /// There is no setter, but changing X, Y or Z on the returned point still updates the helix
        /// through OnStartPointChanged.
        /// </summary>
        [System.ComponentModel.Description("Gets a start of the Helix.")]
        [System.ComponentModel.Category("Geometry")]
        public Point3D Start
        {
            get
            {
                return startPoint;
            }
        }

        [System.ComponentModel.Description("Gets a clockweise of the Helix.")]
        [System.ComponentModel.Category("Geometry")]
        public bool ClockWeise
        {
            get
            {
                return ((CADHelix)entity).Clockweise;
            }
        }
    }
}
