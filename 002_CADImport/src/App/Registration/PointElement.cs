/*
 * An element type that adds nothing beyond its ElementBase constructor.
 */
using b;
namespace App.Registration
{
	internal class PointElement : ElementBase
	{
		public PointElement() : base()
		{
		}
	}
}
