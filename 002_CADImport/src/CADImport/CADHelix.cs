/*
 * Represents a helix entity that builds its shape as fit points spiralling around Point from
 * Start, then lets the spline base class process them. Markers 0 and 1 expose avg and start for
 * editing. Moving either marker stores the new position and calls conv.Loads(this).
 */
using System;
using CADImport.Professional;

namespace CADImport
{
	/// <summary>
	/// Represents helix.
	/// </summary>
	[Serializable]
	public class CADHelix : CADSpline
	{
		DPoint start;
		double radius;
		double turns;
		double turnHeight;
		bool clockweise;
		internal DPoint extraPoint;

		public override void Loaded(CADConverter AConverter) 
		{
			// Controls, fit points and knots are cleared so each load rebuilds them from the helix
			// parameters.
			this.Controls.Clear();

			this.Fit.Clear();

			this.Knots.Clear();

			double Angle, Ra, SinA, CosA, RStep, HStep, AStep;
			int I;

			// The start radius and angle come from Start relative to Point; Z begins at Start.Z −
			// Point.Z.
			DPoint P = this.Start - this.Point;
			Ra = Math.Sqrt(P.X * P.X + P.Y * P.Y);
			Angle = Math.Atan2(P.Y, P.X);
			I = (int)System.Math.Round(CADConst.HelixPrecision * Turns);
			RStep = (Radius - Ra) / I;
			HStep = Turns * TurnHeight / I;
			AStep = 2 * Math.PI * Turns / I;
			if (Clockweise)
				AStep = -AStep;
			do
			{
				SinA = Math.Sin(Angle);
				CosA = Math.Cos(Angle);
				P.X = Point.X + Ra * CosA;
				P.Y = Point.Y + Ra * SinA;
				Fit.Add(P);
				Angle += AStep;
				Ra += RStep;
				P.Z += HStep;
				I--;
			}
			while (I >= 0);

			base.Loaded(AConverter);
		}

		internal override void CollectMarkers(CADCollection<Marker> AList) 
		{
			if (CADImage.IsParamFast())
				return;

			AList.Add(new Marker(this, 10, 0, avg));
			AList.Add(new Marker(this, 10, 1, start));
			if (IsByAngles)
				AList.Add(new Marker(this, 10, 2, Fit[FitCount - 1]));
			else
				AList.Add(new Marker(this, 10, 2, Controls[ControlCount - 1]));
		}

		/// <summary>
		/// pts follows the marker order: pts[0] replaces avg, pts[1] replaces start, and pts[2] is
		/// not read.
		/// </summary>
		protected override bool ChangeEntityExt(DPoint[] pts, CADConverter conv)
		{
			avg = pts[0];
			start = pts[1];
			conv.Loads(this);
			return true;
		}

		protected override bool ChangeEntityExt(double dx, double dy, double dz, CADConverter conv)
		{
			start = new DPoint(start.X + dx, start.Y + dy, start.Z + dz);
			avg = new DPoint(avg.X + dx, avg.Y + dy, avg.Z + dz);
			return base.ChangeEntityExt(dx, dy, dz, conv);
		}

		#region Properties

		public DPoint Start
		{
			get { return start; }
			set { start = value; }
		}

		public double Radius
		{
			get { return radius; }
			set { radius = value; }
		}

		public double Turns
		{
			get { return turns; }
			set { turns = value; }
		}

		public double TurnHeight
		{
			get { return turnHeight; }
			set { turnHeight = value; }
		}

		public bool Clockweise
		{
			get { return clockweise; }
			set { clockweise = value; }
		}

		#endregion

		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);

			CADHelix dXF = (source as CADHelix);
			if (dXF != null)
			{
				this.Start = dXF.Start;
				this.Radius = dXF.Radius;
				this.Turns = dXF.Turns;
				this.TurnHeight = dXF.TurnHeight;
				this.Clockweise = dXF.Clockweise;
				this.extraPoint = dXF.extraPoint;
			}
		}

		public override EntityType EntType
		{
			get { return EntityType.Helix; }
		}
	}
}
