/*
 * Wraps a CADPolyPolygon for property editing, adding no members beyond those of EntityProperties.
 */
namespace App.Registration
{
	using CADImport;

	internal class PolyPolygonWrapper : EntityProperties
	{
		internal PolyPolygonWrapper(CADPolyPolygon entity)
			: base(entity)
		{

		}
	}
}
