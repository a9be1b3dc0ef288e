/*
 * Turns a boundary polygon into a closed shape filled according to CADConst.FillHatchesDefault.
 * With CADConst.GDSOptimisation set, the point list is closed and packed into a FlatHatch.
 * Otherwise a CADCurvePolygon gets one boundary list holding a closed CAD2DPolyline of the scaled
 * points.
 */
using System;
using CADImport;
using CADImport.GDS;

namespace GdsElements
{
	[Serializable]
	class BoundaryElement : PointElement
	{
        public BoundaryElement(double Units)
			: base(Units)
		{
		}

		public override CADEntity ToCADEntity(CADConverter conv)
        {
            if (CADConst.GDSOptimisation)
            {
                // Appends the first point when the ring isn't closed. This changes the stored
                // list, and a second conversion adds nothing because the ends then match.
                if (points.Count > 0 && points[0] != points[points.Count - 1])
                {
                    points.Add(points[0]);
                }
                FlatHatch ptype = new FlatHatch();
                ptype.Filled = CADConst.FillHatchesDefault;
                AppendToFlatEntity(ptype);
                return ptype;
            }
            CADCurvePolygon curveLoop = new CADCurvePolygon();
            curveLoop.Filled = CADConst.FillHatchesDefault;
            CAD2DBoundaryList boundaryPath = new CAD2DBoundaryList();
            boundaryPath.BoundaryType = 7;
            curveLoop.BoundaryData.Add(boundaryPath);
            CAD2DPolyline curPoly = new CAD2DPolyline();
            for (int i = 0; i < points.Count; i++)
            {
                // Scaled by units the same way as GetPoint, but as 2D points; a duplicate closing
                // point, if present, is kept even though Closed is also set.
                curPoly.AddVertex(new CAD2DPoint(points[i].X * units, points[i].Y * units));
            }
            curPoly.Closed = true;
            boundaryPath.Add(curPoly);

            return curveLoop;
        }
	}
}
