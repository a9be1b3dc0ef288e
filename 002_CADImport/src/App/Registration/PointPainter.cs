/*
 * Pairs PointElement with Point in PainterBase, passing the painter to the base.
 */
using b;
using CADImport;
using System.Drawing;
namespace App.Registration
{
	internal class PointPainter : PainterBase<PointElement, Point>
	{
		public PointPainter(CADPainter<Point> painter) : base(painter)
		{
		}
	}
}
