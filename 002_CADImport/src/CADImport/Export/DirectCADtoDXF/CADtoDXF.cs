using System;
using System.Collections.Generic;
using System.Linq;
using CADImport.Export.SimpleCADtoDXF;

namespace CADImport.Export.DirectCADtoDXF
{
    /// <summary>
    /// Writes a loaded drawing as DXF through DXFExport: line types, layers, text styles, blocks and the model space
    /// entities (lines, points, circles, arcs, ellipses, polylines (LWPOLYLINE, POLYLINE) with bulges, splines, text, mtext,
    /// solids, hatches by their flattened boundaries, inserts)
    /// </summary>
    public class CADtoDXF
    {
        private readonly CADImage image;
        private DXFExport export;

        public CADtoDXF(CADImage image)
        {
            this.image = image;
        }

        public void SaveToFile(string fileName)
        {
            CADConverter conv = image.Converter;
            export = new DXFExport();
            foreach (CADEntity e in conv.LTypes)
            {
                CADLineType lt = e as CADLineType;
                if (lt != null && lt.Lines != null)
                    export.AddLType(lt.Name, lt.Lines.Elements.ConvertAll(el => el.Dash).ToArray());
            }
            foreach (CADEntity e in conv.Layers)
            {
                CADLayer l = e as CADLayer;
                if (l != null)
                    export.AddLayer(l.Name, l.Color, l.LineTypeName, (l.Frozen ? 1 : 0) | (l.Locked ? 4 : 0), l.aif);
            }
            foreach (CADEntity e in conv.Styles)
            {
                CADStyle s = e as CADStyle;
                if (s != null)
                    export.AddStyle(s.Name, s.PrimaryFont);
            }
            foreach (CADEntity e in conv.Blocks)
            {
                CADBlock b = e as CADBlock;
                if (b == null || b.Name.StartsWith("*Model_Space", StringComparison.OrdinalIgnoreCase) ||
                    b.Name.StartsWith("*Paper_Space", StringComparison.OrdinalIgnoreCase))
                    continue;
                export.BeginBlock(b.Name, b.Offset.X, b.Offset.Y, b.Offset.Z);
                foreach (CADEntity child in b.Entities)
                    Add(child);
                export.EndBlock();
            }
            foreach (CADEntity e in conv.ModelLayout.Entities)
                Add(e);
            export.SaveToFile(fileName);
        }

        private int Head(string type, string subclass, CADEntity e)
        {
            int color = DXFExport.ColorToDXF(e.Color);
            int h = export.Entity(type, e.Layer == null ? "0" : e.Layer.Name, color, e.LineType == null ? null : e.LineType.Name);
            export.TrueColor(e.Color, color);
            export.G(100, subclass);
            return h;
        }

        private void Add(CADEntity e)
        {
            switch (e.EntType)
            {
                case EntityType.Line:
                    CADLine line = (CADLine)e;
                    export.Add(() =>
                    {
                        Head("LINE", "AcDbLine", line);
                        export.P(10, line.Point);
                        export.P(11, line.Point1);
                    });
                    break;
                case EntityType.Point:
                    export.Add(() =>
                    {
                        Head("POINT", "AcDbPoint", e);
                        export.P(10, ((CADPoint)e).Point);
                    });
                    break;
                case EntityType.Circle:
                case EntityType.Arc:
                    CADCircle circle = (CADCircle)e;
                    export.Add(() =>
                    {
                        Head(e.EntType == EntityType.Arc ? "ARC" : "CIRCLE", "AcDbCircle", circle);
                        export.P(10, circle.Point);
                        export.L(40, circle.Radius);
                        if (e.EntType != EntityType.Arc)
                            return;
                        export.G(100, "AcDbArc");
                        export.G(50, ((CADArc)e).StartParam);
                        export.G(51, ((CADArc)e).EndParam);
                    });
                    break;
                case EntityType.Ellipse:
                    CADEllipse ellipse = (CADEllipse)e;
                    export.Add(() =>
                    {
                        Head("ELLIPSE", "AcDbEllipse", ellipse);
                        export.P(10, ellipse.Point);
                        export.V(11, ellipse.RadPt.X, ellipse.RadPt.Y, ellipse.RadPt.Z);
                        export.G(40, ellipse.Ratio);
                        export.G(41, ellipse.StartParam * Math.PI / 180);
                        export.G(42, ellipse.EndParam * Math.PI / 180);
                    });
                    break;
                case EntityType.Polyline:
                    CADPolyLine heavy = (CADPolyLine)e;
                    bool is3d = heavy.Is3dPolyLine;
                    export.Add(() =>
                    {
                        int h = Head("POLYLINE", is3d ? "AcDb3dPolyline" : "AcDb2dPolyline", heavy);
                        export.G(66, 1);
                        export.P(10, 0, 0, 0);
                        export.G(70, (heavy.Closed ? 1 : 0) | (is3d ? 8 : 0));
                        export.Owned(h, () =>
                        {
                            foreach (CADEntity v in heavy.Vertexes)
                            {
                                CADVertex vertex = (CADVertex)v;
                                Head("VERTEX", "AcDbVertex", heavy);
                                export.G(100, is3d ? "AcDb3dPolylineVertex" : "AcDb2dVertex");
                                export.P(10, vertex.Point);
                                if (vertex.Bulge != 0)
                                    export.G(42, vertex.Bulge);
                                export.G(70, is3d ? 32 : 0);
                            }
                            export.Entity("SEQEND", heavy.Layer == null ? "0" : heavy.Layer.Name, 256, null);
                        });
                    });
                    break;
                case EntityType.LWPolyline:
                    CADPolyLine poly = (CADPolyLine)e;
                    export.Add(() =>
                    {
                        Head("LWPOLYLINE", "AcDbPolyline", poly);
                        export.G(90, poly.Vertexes.Count);
                        export.G(70, poly.Closed ? 1 : 0);
                        foreach (CADEntity v in poly.Vertexes)
                        {
                            CADVertex vertex = (CADVertex)v;
                            export.P2(10, vertex.Point.X, vertex.Point.Y);
                            if (vertex.StartWidth != 0 || vertex.EndWidth != 0)
                            {
                                export.L(40, vertex.StartWidth);
                                export.L(41, vertex.EndWidth);
                            }
                            if (vertex.Bulge != 0)
                                export.G(42, vertex.Bulge);
                        }
                    });
                    break;
                case EntityType.Spline:
                    CADSpline spline = (CADSpline)e;
                    export.Add(() =>
                    {
                        Head("SPLINE", "AcDbSpline", spline);
                        bool rational = spline.Weights.Count == spline.Controls.Count && spline.Weights.Count > 0;
                        export.G(70, 8 | (spline.Closed ? 1 : 0) | (rational ? 4 : 0));
                        export.G(71, spline.Degree);
                        export.G(72, spline.Knots.Count);
                        export.G(73, spline.Controls.Count);
                        export.G(74, spline.Fit.Count);
                        foreach (double k in spline.Knots)
                            export.G(40, k);
                        if (rational)
                            foreach (float w in spline.Weights)
                                export.G(41, w);
                        foreach (DPoint p in spline.Controls)
                            export.P(10, p);
                        foreach (DPoint p in spline.Fit)
                            export.P(11, p);
                    });
                    break;
                case EntityType.Text:
                    CADText text = (CADText)e;
                    export.Add(() =>
                    {
                        Head("TEXT", "AcDbText", text);
                        export.P(10, text.Point);
                        export.L(40, text.Height);
                        export.G(1, text.Text);
                        export.G(50, text.Rotation);
                        if (text.XScale != 0 && text.XScale != 1)
                            export.G(41, text.XScale);
                        if (text.Style != null)
                            export.G(7, text.Style.Name);
                        if (text.HAlign != 0 || text.VAlign != 0)
                        {
                            export.G(72, (int)text.HAlign);
                            export.P(11, text.Point1);
                        }
                        export.G(100, "AcDbText");
                        if (text.VAlign != 0)
                            export.G(73, (int)text.VAlign);
                    });
                    break;
                case EntityType.MText:
                    CADMText mtext = (CADMText)e;
                    export.Add(() =>
                    {
                        Head("MTEXT", "AcDbMText", mtext);
                        export.P(10, mtext.Point);
                        export.L(40, mtext.Height);
                        export.L(41, mtext.RectWidth);
                        export.G(71, (int)mtext.Align);
                        export.MText(mtext.Text);
                        if (mtext.Style != null)
                            export.G(7, mtext.Style.Name);
                        if (mtext.Point1 != DPoint.Empty)
                            export.V(11, mtext.Point1.X, mtext.Point1.Y, mtext.Point1.Z);
                    });
                    break;
                case EntityType.Solid:
                    CADSolid solid = (CADSolid)e;
                    export.Add(() =>
                    {
                        Head("SOLID", "AcDbTrace", solid);
                        export.P(10, solid.Point);
                        export.P(11, solid.Point1);
                        export.P(12, solid.Point2);
                        export.P(13, solid.Point3);
                    });
                    break;
                case EntityType.Hatch:
                case EntityType.CurvePolygon:
                    CADPolyPolygon hatch = (CADPolyPolygon)e;
                    CADHatch pattern = e as CADHatch;
                    double[][] lines = null;
                    if (pattern != null && pattern.HatchStyle != CADHatchStyle.SolidFill && pattern.HatchPatternData.Count > 0)
                        lines = pattern.HatchPatternData.ConvertAll(d =>
                        {
                            List<double> l = new List<double> { d.lineAngle, d.baseP.X, d.baseP.Y, d.offset.X, d.offset.Y };
                            if (d.lines != null)
                                l.AddRange(d.lines);
                            return l.ToArray();
                        }).ToArray();
                    export.Add(() =>
                    {
                        int color = DXFExport.ColorToDXF(e.Color);
                        export.Entity("HATCH", e.Layer == null ? "0" : e.Layer.Name, color, null);
                        export.TrueColor(e.Color, color);
                        export.Hatch(lines == null ? "SOLID" : pattern.HatchName, hatch.Boundaries.Count, () =>
                        {
                            foreach (CADCollection<CAD2DPoint> loop in hatch.Boundaries)
                                export.PolyLoop(loop.SelectMany(p => new[] { p.X, p.Y }).ToList());
                        }, lines);
                    });
                    break;
                case EntityType.Insert:
                    CADInsert insert = (CADInsert)e;
                    if (insert.Block == null)
                        break;
                    export.Add(() =>
                    {
                        Head("INSERT", "AcDbBlockReference", insert);
                        export.G(2, insert.Block.Name);
                        export.P(10, insert.Point);
                        export.G(41, insert.Scale.X);
                        export.G(42, insert.Scale.Y);
                        export.G(43, insert.Scale.Z);
                        export.G(50, insert.Angle);
                    });
                    break;
            }
        }
    }
}
