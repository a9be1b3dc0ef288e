/*
 * Exposes a CAD arc's geometry to a property grid. Values are read from the wrapped entity and
 * rounded to the shared precision, and edits are written straight back to it. The center is held
 * as an editable Point3D whose change event writes to the arc, while the start and end points are
 * built fresh on each read. Every accepted edit ends in ApplyChanges, which reloads or reverts the
 * entity and rebuilds the wrapper state.
 */
using System.Windows.Forms;
using System.ComponentModel;
using CADImport.FaceModule;
using CADImport;

namespace App.Registration
{
	class ArcEntity : EntityProperties
	{
		/// <summary>
		/// Rounded copy of the arc's Point. Initialize rebuilds it after each ApplyChanges, so a
		/// reference taken before an edit is stale.
		/// </summary>
		private Point3D m_point;

		internal ArcEntity( CADArc ent) : base(ent)
		{
		}

		/// <summary>
		/// Runs from the base constructor and again after every ApplyChanges. Subscribing on each
		/// new Point3D is what sends edits of its coordinates into ChangePoint.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();
			m_point = new Point3D(((CADArc)entity).Point);
			m_point.RoundCoordinates();
			m_point.ChangeValue += new PointValueChange(ChangePoint);
		}
		/// <summary>
		/// Writes the edited coordinates back as a new DPoint and applies them. Both the point's
		/// change event and the Center_point setter land here.
		/// </summary>
		private void ChangePoint(Point3D p)
		{
			((CADArc)entity).Point = new DPoint(p.X,p.Y,p.Z);
			ApplyChanges();
		}

        [Description("Gets or sets a central point of the arc.")]
		[Category("Geometry")]
		public Point3D Center_point
		{
			get { return m_point; }
			// Copies the coordinates into the existing Point3D instead of replacing it, then
			// writes them through explicitly.
			set
			{
				m_point.X = value.X;
				m_point.Y = value.Y;
				m_point.Z = value.Z;
				ChangePoint(value);
			}
		}

        [Description("Gets or sets a line thickness measured along the axis Z for this entity.")]
        [Category("Common")]
        public float Thickness
        {
            get
            {
                return RoundFloat(((CADArc)entity).ZThick);
            }
            set
            {
                // A negative thickness is ignored silently and leaves the arc unchanged.
                if (value >= 0)
                {
                    ((CADArc)entity).ZThick = value;
                    ApplyChanges();
                }
            }
        }

        [Description("Gets a start point of the arc.")]
        [Category("Geometry")]
        public Point3D Start_point
        {
            // A fresh, unsubscribed point on each read, so editing its coordinates does not move
            // the arc.
            get 
            {
                Point3D p = new Point3D(((CADArc)entity).StartPoint);
                p.RoundCoordinates();
                return p; }
        }
        [Description("Gets an end point of the arc.")]
        [Category("Geometry")]
        public Point3D End_point
        {
            get 
            {
                Point3D p = new Point3D(((CADArc)entity).EndPoint);
                p.RoundCoordinates();
                return p;
            }
        }
        [Description("Gets or sets a start angle of the arc.")]
        [Category("Geometry")]
        public double Start_angle
        {
            // Start_angle reads and writes the arc's StartParam.
            get { return RoundDouble(((CADArc)entity).StartParam); }
            set
            {
                ((CADArc)entity).StartParam = value;
                ApplyChanges();
            }
        }
        [Description("Gets or sets an end angle of the arc.")]
        [Category("Geometry")]
        public double End_angle
        {
            get { return RoundDouble(((CADArc)entity).EndParam); }
            set
            {
                ((CADArc)entity).EndParam = value;
                ApplyChanges();
            }
        }

        [Description("Gets or sets a radius of the arc.")]
        [Category("Geometry")]
        public double Radius
        {
            get { return RoundDouble(((CADArc)entity).Radius); }
            set
            {
                // A negative radius is dropped without error; zero is accepted.
                if(value >= 0)
                {
                    ((CADArc)entity).Radius = value;
                    ApplyChanges();
                }
            }
        }
	}
}
