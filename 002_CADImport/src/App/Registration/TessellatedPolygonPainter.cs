/*
 * Declares a painter for TessellatedPolygon elements with Vector3d vertices, passing the given
 * CADPainter straight to the base class.
 */
namespace App.Registration
{
	using CADImport;


	using OpenGL.Math;
	using OpenGL.Tesselator;
	using CADImport.FaceModule;

	internal class TessellatedPolygonPainter : global::b.PainterBase<TessellatedPolygon, Vector3d>
	{
		public TessellatedPolygonPainter(CADPainter<Vector3d> painter)
			: base(painter)
		{

		}
	}
}
