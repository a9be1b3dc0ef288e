/*
 * Exposes a circle entity to a property grid and keeps a rounded copy of its center, whose
 * ChangeValue event writes edits back to the entity. Radius, area and circumference are three
 * views of the same stored radius; each setter updates that radius and calls ApplyChanges.
 */
using System;
using System.Windows.Forms;
using CADImport;

namespace App.Registration
{
    internal class CircleProperties : EntityProperties
    {
        private Point3D centerPoint;

        internal CircleProperties(CADCircle circle)
            : base(circle)
        {
        }

        /// <summary>
        /// The center is rounded before the handler is attached, so rounding does not rewrite the
        /// entity.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            centerPoint = new Point3D(((CADCircle)entity).Point);
            centerPoint.RoundCoordinates();
            centerPoint.ChangeValue += new PointValueChange(OnCenterPointChanged);
        }

        private void OnCenterPointChanged(Point3D point)
        {
            ((CADCircle)entity).Point = new DPoint(point.X, point.Y, point.Z);
            ApplyChanges();
        }

        [System.ComponentModel.Description("Gets or sets a central point of the circle.")]
        [System.ComponentModel.Category("Geometry")]
        public Point3D Center_point
        {
            get
            {
                return centerPoint;
            }
            set
            {
                // Each assignment raises ChangeValue, so the entity is updated once per coordinate
                // before the final call.
                centerPoint.X = value.X;
                centerPoint.Y = value.Y;
                centerPoint.Z = value.Z;
                OnCenterPointChanged(value);
            }
        }

        [System.ComponentModel.Description("Gets or sets a radius of the Circle.")]
        [System.ComponentModel.Category("Geometry")]
        public double Radius
        {
            get
            {
                return RoundDouble(((CADCircle)entity).Radius);
            }
            set
            {
                ((CADCircle)entity).Radius = value;
                ApplyChanges();
            }
        }

        [System.ComponentModel.Description("Gets or set a square of the Circle.")]
        [System.ComponentModel.Category("Geometry")]
        public double Area
        {
            // Derived from the radius on each read; radius 2 gives 4π, about 12.566 before
            // rounding.
            get
            {
                var circle = (CADCircle)entity;
                return RoundDouble(Math.PI * circle.Radius * circle.Radius);
            }
            set
            {
                var circle = (CADCircle)entity;
                // Negative areas are ignored. Otherwise radius = sqrt(area / π), so an area of π
                // gives radius 1 and an area of 0 gives radius 0.
                if (value >= 0)
                {
                    circle.Radius = Math.Sqrt(value / Math.PI);
                    ApplyChanges();
                }
            }
        }

        [System.ComponentModel.Description("Gets or set a circumference of the Circle.")]
        [System.ComponentModel.Category("Geometry")]
        public double Circumference
        {
            get
            {
                var circle = (CADCircle)entity;
                return RoundDouble(Math.PI * 2 * circle.Radius);
            }
            set
            {
                var circle = (CADCircle)entity;
                // Negative values are ignored. Otherwise radius = C / (2π), so a circumference of
                // 2π gives radius 1.
                if (value >= 0)
                {
                    circle.Radius = value / (2 * Math.PI);
                    ApplyChanges();
                }
            }
        }

        [System.ComponentModel.Description("Gets or sets a line thickness measured along the axis Z for this entity.")]
        [System.ComponentModel.Category("Common")]
        public float Thickness
        {
            get
            {
                return RoundFloat(((CADCircle)entity).ZThick);
            }
            set
            {
                // A negative thickness is ignored without error; 0 is accepted.
                if (value >= 0)
                {
                    ((CADCircle)entity).ZThick = value;
                    ApplyChanges();
                }
            }
        }
    }
}
