/*
 * Exposes a CADImageEnt's location, width and height as property-grid values in the Geometry
 * category. Initialize copies the image point into LocationPoint and subscribes to its ChangeValue
 * event. Later point edits are then written back to the entity's Point and followed by
 * ApplyChanges.
 */
namespace App.Registration
{
	using CADImport;

	using System.ComponentModel;

	internal class ImageEntityWrapper : EntityProperties
	{
		internal Point3D LocationPoint;
		private void loc_ChangeValue(Point3D p)
		{
			(entity as CADImageEnt).Point = new DPoint(p.X, p.Y, p.Z);
			ApplyChanges();
		}

		[Description("Gets or sets a location point of the ImageEnt."), Category("Geometry")]
		public Point3D Location
		{
			get { return LocationPoint; }
			set
			{
				// The coordinates are copied into the existing LocationPoint rather than replacing
				// it, so the handler subscribed in Initialize stays attached.
				LocationPoint.X = value.X; LocationPoint.Y = value.Y; LocationPoint.Z = value.Z;
				loc_ChangeValue(value);
			}
		}

		[Description("Gets or sets a width of the CADImageEnt."), Category("Geometry")]
		public double Width
		{
			get
			{
				if (entity is CADImageEnt)
					return (entity as CADImageEnt).Width;
				else
					return 0;
			}
			set
			{
				// Values of zero or below are ignored and leave the width unchanged; Height
				// applies the same rule.
				if (entity is CADImageEnt && value > 0)
					(entity as CADImageEnt).Width = value;
			}
		}

		[Description("Gets or sets a height of the CADImageEnt."), Category("Geometry")]
		public double Height
		{
			get
			{
				if (entity is CADImageEnt)
					return (entity as CADImageEnt).Height;
				else
					return 0;
			}
			set
			{
				if (entity is CADImageEnt && value > 0)
					(entity as CADImageEnt).Height = value;
			}
		}

		internal ImageEntityWrapper(CADImageEnt entity)
			: base(entity)
		{

		}

		protected override void Initialize()
		{
			base.Initialize();
			LocationPoint = new Point3D((entity as CADImageEnt).Point);
			LocationPoint.ChangeValue += new PointValueChange(loc_ChangeValue);
		}
	}
}
