/*
 * MPolygon entity built on the hatch. It keeps a fill color and an offset and adds that offset to
 * every boundary point it copies. Its visibility depends on the Visible flag and
 * HasNonCollinearPoints rather than on parsed hatch lines.
 */
using System;
using System.Drawing;


namespace CADImport
{
	[Serializable]
	public class CADMPolygon : CADHatch
	{
		Color fillColor;

		CAD2DPoint offset;
		
		public CADMPolygon()
		{
			FlipFlag = true;
		}

		public Color FillColor
		{
			get { return fillColor; }
			set { fillColor = value; }
		}

		public CAD2DPoint Offset
		{
			get { return offset; }
			set { offset = value; }
		}

		public override bool Visibility
		{
			get
			{
				return this.Visible && this.HasNonCollinearPoints;
			}
			set
			{
				Visible = value;
			}
		}

		public override EntityType EntType
		{
			get { return EntityType.MPolygon; }
		}

		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);

			if (source is CADMPolygon)
			{
				CADMPolygon src = source as CADMPolygon;

				fillColor = src.fillColor;
				offset    = src.offset;

				FlipFlag = true;
			}
		}

		/// <summary>
		/// Copies points 0 through LastSegmentIndex of CurrentCurve into CurrentPoints, each
		/// shifted by offset; CopyBackward does the same in reverse order.
		/// </summary>
		protected override void CopyForward()
		{
			for( int i = 0; i <= LastSegmentIndex; i++ )
			{
				CurrentPoints.Add( CurrentCurve.GetPoint(i) + this.offset );
			}
		}
		
		protected override void CopyBackward()
		{
			for( int i = this.LastSegmentIndex; i >= 0; i-- )
			{
				CurrentPoints.Add( CurrentCurve.GetPoint(i) + this.offset );
			}
		}
	}
}
