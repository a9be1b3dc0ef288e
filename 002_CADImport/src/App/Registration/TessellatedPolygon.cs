/*
 * Runs the base tessellation and then an OpenGL tesselator built on the context's Glu, keeping the
 * resulting vertex buffer in TessellatedVertices. The finally block disposes the tesselator even
 * when tessellation throws.
 */
namespace App.Registration
{
	using CADImport;
	using OpenGL.Math;
	using OpenGL.Tesselator;

	internal class TessellatedPolygon : global::b.ElementBase
	{
		internal Vector3d[] TessellatedVertices;

		public TessellatedPolygon()
		{

		}

		internal override void Tessellate(global::b.TessellationContext context)
		{
			base.Tessellate(context);

			OpenGLTesselator t = new OpenGLTesselator(context.Glu);
			try
			{
				t.Tesselate();
				this.TessellatedVertices = t.vertexTess.GetBuffer();
			}
			finally
			{
				t.Dispose();
				t = null;
			}
		}
	}
}
