/*
 * Output is written in a fixed order: line types, layers and styles first, then every named block
 * through BlockName, then each layout. Entities are handed to export.Add as delegates, and those
 * carrying sub-entities (vertices, attributes) go through export.Owned under their parent's handle
 * and end with SEQEND. blockNames is the shared state. It maps each block to the name it was
 * written under, which keeps names unique and stops a block from being written twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CADImport.Export.SimpleCADtoDXF;

namespace CADImport.Export.DirectCADtoDXF
{
    /// <summary>
    /// Writes a loaded drawing as DXF through DXFExport: line types, layers, text styles, blocks and the entities of every
    /// layout (the first in the model space, the second in the paper space with group 67, the others in their blocks, each
    /// with its LAYOUT object): lines, rays, points, circles, arcs, ellipses, polylines (LWPOLYLINE, POLYLINE) with bulges and
    /// widths, splines, text, attributes, mtext, solids, traces, 3D faces, shapes, viewports, hatches by their flattened
    /// boundaries; everything drawn through a block (inserts, dimensions, tables...) as the INSERT of its block with its
    /// attributes; other kinds as polylines of the points they are drawn with
    /// </summary>
    public class CADtoDXF
    {
        private readonly CADImage image;
        /// <summary>
        /// A new DXFExport is created on every SaveToFile call.
        /// </summary>
        private DXFExport export;
        /// <summary>
        /// Keys are blocks and values are their written names, compared case-insensitively when a
        /// new name is chosen.
        /// </summary>
        private readonly Dictionary<CADBlock, string> blockNames = new Dictionary<CADBlock, string>();

        public CADtoDXF(CADImage image)
        {
            this.image = image;
        }

        public void SaveToFile(string fileName)
        {
            CADConverter conv = image.Converter;
            // TileMode is 1 only when the current layout is the first, which is the model.
            export = new DXFExport { TileMode = image.CurrentLayoutIndex == 0 ? 1 : 0 };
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
            // The paper space blocks of all layouts are collected so that the loop below does not
            // write them as ordinary blocks.
            List<CADBlock> spaces = new List<CADBlock>();
            for (int i = 0; i < conv.LayoutsCount; i++)
                spaces.Add(conv.Layouts[i].PaperSpaceBlock);
            foreach (CADEntity e in conv.Blocks)
            {
                CADBlock b = e as CADBlock;
                // Blocks named like the model or paper space, in any case, are also skipped here.
                if (b == null || spaces.Contains(b) || b.Name.StartsWith("*Model_Space", StringComparison.OrdinalIgnoreCase) ||
                    b.Name.StartsWith("*Paper_Space", StringComparison.OrdinalIgnoreCase))
                    continue;
                // The block keeps its own name unless that name is empty or already taken.
                BlockName(b, b.Name);
            }
            for (int i = 0; i < conv.LayoutsCount; i++)
            {
                CADLayout layout = conv.Layouts[i];
                // Layouts from index 2 on are written as blocks. For example, i = 2 becomes
                // *Paper_Space0 unless that name is taken, and its entities go into that block
                // rather than the entity section.
                if (i > 1)
                {
                    export.AddLayout(layout.Name, BlockName(layout.PaperSpaceBlock, "*Paper_Space" + (i - 2)));
                    continue;
                }
                // Only the first two layouts reach this point, and PaperSpace is switched before
                // their entities are added.
                export.AddLayout(layout.Name, i == 0 ? "*Model_Space" : "*Paper_Space");
                export.PaperSpace(i == 1);
                foreach (CADEntity e in layout.Entities)
                    Add(e);
            }
            export.SaveToFile(fileName);
        }

        /// <summary>
        /// The name the block is written under (name, or a new one when it is empty or taken); a block not written yet is
        /// written now, after the blocks it inserts
        /// </summary>
        private string BlockName(CADBlock b, string name)
        {
            string res;
            // A block already written returns its name and is not written again.
            if (blockNames.TryGetValue(b, out res))
                return res;
            // Numbering starts at the current count and goes up until a free *U name is found. For
            // example, with 3 blocks named and the name taken, *U3 is tried first, then *U4.
            for (int i = blockNames.Count; string.IsNullOrEmpty(name) || blockNames.Values.Any(n => string.Equals(n, name,
                StringComparison.OrdinalIgnoreCase)); i++)
                name = "*U" + i;
            // The name is registered before the block's children are added, so a child insert that
            // reaches this block again returns here at once instead of recursing.
            blockNames.Add(b, name);
            // The block's Offset is written as its base point.
            export.BeginBlock(name, b.Offset.X, b.Offset.Y, b.Offset.Z);
            foreach (CADEntity child in b.Entities)
                Add(child);
            export.EndBlock();
            return name;
        }

        private int Head(string type, string subclass, CADEntity e)
        {
            // The colour index is computed once and passed to TrueColor as well, together with the
            // colour itself.
            int color = DXFExport.ColorToDXF(e.Color);
            // A null layer is written as layer "0", and a null line type is passed on as null.
            int h = export.Entity(type, e.Layer == null ? "0" : e.Layer.Name, color, e.LineType == null ? null : e.LineType.Name);
            export.TrueColor(e.Color, color);
            export.G(100, subclass);
            // The entity handle is returned so that callers can use it with Owned for vertices or
            // attributes.
            return h;
        }

        private void Add(CADEntity e)
        {
            switch (e.EntType)
            {
                case EntityType.Line:
                    CADLine line = (CADLine)e;
                    // Rays and xlines arrive under EntityType.Line, so the type is told apart
                    // here.
                    CADRay ray = e as CADRay;
                    export.Add(() =>
                    {
                        if (ray != null)
                        {
                            // A CADXLine becomes an XLINE, and any other ray becomes a RAY, with
                            // its start at 10 and its direction vector at 11.
                            Head(ray is CADXLine ? "XLINE" : "RAY", ray is CADXLine ? "AcDbXline" : "AcDbRay", ray);
                            export.P(10, ray.StartPoint);
                            export.V(11, ray.Direction.X, ray.Direction.Y, ray.Direction.Z);
                            return;
                        }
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
                        // Circles and arcs share AcDbCircle, and only arcs add the AcDbArc marker
                        // and the 50/51 angles.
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
                        // The ellipse parameters are converted from degrees to radians, so 90 is
                        // written as π/2.
                        export.G(41, ellipse.StartParam * Math.PI / 180);
                        export.G(42, ellipse.EndParam * Math.PI / 180);
                    });
                    break;
                case EntityType.Polyline:
                    CADPolyLine heavy = (CADPolyLine)e;
                    bool is3d = heavy.Is3dPolyLine;
                    export.Add(() =>
                    {
                        // The POLYLINE header has 66 = 1 to announce the following vertices and a
                        // zero point at 10.
                        int h = Head("POLYLINE", is3d ? "AcDb3dPolyline" : "AcDb2dPolyline", heavy);
                        export.G(66, 1);
                        export.P(10, 0, 0, 0);
                        // The flags are 1 for closed and 8 for 3D, so a closed 3D polyline gives
                        // 9.
                        export.G(70, (heavy.Closed ? 1 : 0) | (is3d ? 8 : 0));
                        // The default widths are written only when at least one of them is
                        // nonzero.
                        if (heavy.defaultStartWidth != 0 || heavy.defaultEndWidth != 0)
                        {
                            export.L(40, heavy.defaultStartWidth);
                            export.L(41, heavy.defaultEndWidth);
                        }
                        // The vertices and the SEQEND are written as owned by the polyline's
                        // handle h.
                        export.Owned(h, () =>
                        {
                            foreach (CADEntity v in heavy.Vertexes)
                            {
                                CADVertex vertex = (CADVertex)v;
                                // Head is given the polyline, so each vertex takes the polyline's
                                // layer, colour and line type.
                                Head("VERTEX", "AcDbVertex", heavy);
                                export.G(100, is3d ? "AcDb3dPolylineVertex" : "AcDb2dVertex");
                                export.P(10, vertex.Point);
                                Widths(vertex);
                                if (vertex.Bulge != 0)
                                    export.G(42, vertex.Bulge);
                                // Flag 32 marks a vertex of a 3D polyline.
                                export.G(70, is3d ? 32 : 0);
                            }
                            // The SEQEND uses colour 256 and no line type.
                            export.Entity("SEQEND", heavy.Layer == null ? "0" : heavy.Layer.Name, 256, null);
                        });
                    });
                    break;
                case EntityType.LWPolyline:
                    CADPolyLine poly = (CADPolyLine)e;
                    export.Add(() =>
                    {
                        Head("LWPOLYLINE", "AcDbPolyline", poly);
                        // The 90 count is written before the vertices, so it must equal the number
                        // of 10 groups that follow.
                        export.G(90, poly.Vertexes.Count);
                        export.G(70, poly.Closed ? 1 : 0);
                        if (poly.GlobalWidth != 0)
                            export.L(43, poly.GlobalWidth);
                        foreach (CADEntity v in poly.Vertexes)
                        {
                            CADVertex vertex = (CADVertex)v;
                            // Each vertex is written in X and Y only.
                            export.P2(10, vertex.Point.X, vertex.Point.Y);
                            Widths(vertex);
                            if (vertex.Bulge != 0)
                                export.G(42, vertex.Bulge);
                        }
                    });
                    break;
                case EntityType.Spline:
                case EntityType.Helix:
                    CADSpline spline = (CADSpline)e;
                    export.Add(() =>
                    {
                        Head("SPLINE", "AcDbSpline", spline);
                        // Weights count only when there is one per control point. Otherwise the
                        // spline is written as non-rational, with no 41 groups.
                        bool rational = spline.Weights.Count == spline.Controls.Count && spline.Weights.Count > 0;
                        // The flags are 8 always, plus 1 for closed and 4 for rational, so a
                        // closed rational spline gives 13.
                        export.G(70, 8 | (spline.Closed ? 1 : 0) | (rational ? 4 : 0));
                        export.G(71, spline.Degree);
                        // The counts come before the lists and must match the numbers of 40, 10
                        // and 11 groups that follow.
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
                    export.Add(() => Text((CADText)e));
                    break;
                case EntityType.Shape:
                    CADShape shape = (CADShape)e;
                    export.Add(() =>
                    {
                        Head("SHAPE", "AcDbShape", shape);
                        export.P(10, shape.Point);
                        export.L(40, shape.Height);
                        export.G(2, shape.ShapeName);
                        export.G(50, shape.Rotation);
                        export.G(41, shape.Scale);
                        export.G(51, shape.ObliqueAngle);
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
                        // The attachment at group 71 is the numeric value of Align.
                        export.G(71, (int)mtext.Align);
                        export.MText(mtext.Text);
                        if (mtext.Style != null)
                            export.G(7, mtext.Style.Name);
                        // The direction at 11 is written only when Point1 is not the origin.
                        if (mtext.Point1 != DPoint.Empty)
                            export.V(11, mtext.Point1.X, mtext.Point1.Y, mtext.Point1.Z);
                    });
                    break;
                case EntityType.Solid:
                case EntityType.Trace:
                case EntityType._3DFace:
                    CADSolid solid = (CADSolid)e;
                    export.Add(() =>
                    {
                        bool face = e.EntType == EntityType._3DFace;
                        // A 3DFACE uses AcDbFace, while SOLID and TRACE both use AcDbTrace.
                        Head(face ? "3DFACE" : e.EntType == EntityType.Trace ? "TRACE" : "SOLID", face ? "AcDbFace" : "AcDbTrace", solid);
                        export.P(10, solid.Point);
                        export.P(11, solid.Point1);
                        export.P(12, solid.Point2);
                        export.P(13, solid.Point3);
                        // Only a 3D face writes group 70, taken from the low four bits of flags,
                        // so flags 0x13 give 3.
                        if (face)
                            export.G(70, e.flags & 15);
                    });
                    break;
                case EntityType.Hatch:
                case EntityType.MPolygon:
                case EntityType.CurvePolygon:
                case EntityType.GradientPolygon:
                case EntityType.PolyPolygon:
                    CADPolyPolygon hatch = (CADPolyPolygon)e;
                    CADHatch pattern = e as CADHatch;
                    // lines stays null for solid fills, for polygon kinds that are not hatches,
                    // and for empty pattern data, and each of these is written as SOLID.
                    double[][] lines = null;
                    if (pattern != null && pattern.HatchStyle != CADHatchStyle.SolidFill && pattern.HatchPatternData.Count > 0)
                        lines = pattern.HatchPatternData.ConvertAll(d =>
                        {
                            // Each pattern line becomes its angle, base point, offset and then its
                            // dashes. For example, angle 45, base (0,0) and offset (0,3.175) with
                            // no dashes give [45, 0, 0, 0, 3.175].
                            List<double> l = new List<double> { d.lineAngle, d.baseP.X, d.baseP.Y, d.offset.X, d.offset.Y };
                            if (d.lines != null)
                                l.AddRange(d.lines);
                            return l.ToArray();
                        }).ToArray();
                    // Each boundary loop is flattened into x, y pairs, so (1,2),(3,4) becomes [1,
                    // 2, 3, 4].
                    Hatch(e, lines == null ? "SOLID" : pattern.HatchName,
                        hatch.Boundaries.Select(loop => loop.SelectMany(p => new[] { p.X, p.Y }).ToList()).ToList(), lines);
                    break;
                default:
                    // Inserts and the other kinds drawn through blocks go to Insert, groups and
                    // proxies are unfolded into their children, and anything not matched falls to
                    // Outline.
                    if (e is CADInsert)
                        Insert((CADInsert)e);
                    else if (e is CADGroup || e is CADProxy)
                        foreach (CADEntity child in e.Entities)
                            Add(child);
                    else if (e is CADViewPort)
                        ViewPort((CADViewPort)e);
                    else if (e is FlatEntity)
                        Flat((FlatEntity)e);
                    else
                        Outline(e);
                    break;
            }
        }

        private void Widths(CADVertex vertex)
        {
            // When both widths are zero no width groups are written.
            if (vertex.StartWidth == 0 && vertex.EndWidth == 0)
                return;
            export.L(40, vertex.StartWidth);
            export.L(41, vertex.EndWidth);
        }

        /// <summary>
        /// TEXT, ATTDEF (with its tag and flags) or ATTRIB
        /// </summary>
        private void Text(CADText text)
        {
            CADAttdef attdef = text as CADAttdef;
            // CADAttrib is tested through CADAttdef, so an attribute is the ATTRIB kind of
            // attribute definition.
            Head(attdef == null ? "TEXT" : attdef is CADAttrib ? "ATTRIB" : "ATTDEF", "AcDbText", text);
            export.P(10, text.Point);
            export.L(40, text.Height);
            export.G(1, text.Text ?? string.Empty);
            export.G(50, text.Rotation);
            // The width factor at 41 is written only when it is neither 0 nor 1.
            if (text.XScale != 0 && text.XScale != 1)
                export.G(41, text.XScale);
            if (text.Style != null)
                export.G(7, text.Style.Name);
            // The alignment point at 11 is written only when some alignment is set.
            if (text.HAlign != 0 || text.VAlign != 0)
            {
                export.G(72, (int)text.HAlign);
                export.P(11, text.Point1);
            }
            // The subclass marker follows the common text groups and comes before the attribute
            // groups.
            export.G(100, attdef == null ? "AcDbText" : attdef is CADAttrib ? "AcDbAttribute" : "AcDbAttributeDefinition");
            if (attdef != null)
            {
                // Only an ATTDEF writes a prompt at 3, and it is always empty.
                if (!(attdef is CADAttrib))
                    export.G(3, string.Empty);
                export.G(2, attdef.Tag);
                export.G(70, attdef.Flags);
            }
            if (text.VAlign != 0)
                export.G(attdef == null ? 73 : 74, (int)text.VAlign);
        }

        /// <summary>
        /// An insert, or anything else drawn through a block (dimension, table, tolerance, multiline), as the INSERT of its
        /// block with its attributes; the others are placed by the matrix they are drawn with
        /// </summary>
        private void Insert(CADInsert insert)
        {
            // An insert without a block writes nothing.
            if (insert.Block == null)
                return;
            // The block is named, and written if it is new, before the INSERT that refers to it is
            // added.
            string name = BlockName(insert.Block, insert.Block.Name);
            CADMInsert array = insert as CADMInsert;
            DPoint point = insert.Point, scale = insert.Scale;
            double angle = insert.Angle;
            // Kinds other than plain inserts and arrays take their placement from
            // HostTransformCache rather than from Point, Scale and Angle.
            if (insert.EntType != EntityType.Insert && array == null)
            {
                double[] m = insert.HostTransformCache.Data;
                // The insertion point is the block's Offset mapped through the matrix.
                point = insert.HostTransformCache.PtXMat(insert.Block.Offset);
                // A negative determinant of the XY part means the matrix mirrors. That turns the Y
                // scale negative, while a zero determinant counts as positive.
                double det = m[0] * m[5] - m[1] * m[4];
                // Each scale is the length of a row of the matrix. For example, a uniform scale of
                // 2 gives 2 on each axis whatever the rotation.
                scale = new DPoint(Math.Sqrt(m[0] * m[0] + m[1] * m[1] + m[2] * m[2]), Math.Sign(det == 0 ? 1 : det) *
                    Math.Sqrt(m[4] * m[4] + m[5] * m[5] + m[6] * m[6]), Math.Sqrt(m[8] * m[8] + m[9] * m[9] + m[10] * m[10]));
                // The angle comes from the first row. For example, m[0] = 0 and m[1] = 1 give 90.
                angle = Math.Atan2(m[1], m[0]) * 180 / Math.PI;
            }
            export.Add(() =>
            {
                int h = Head("INSERT", "AcDbBlockReference", insert);
                // 66 = 1 announces attributes and is written only when there are some.
                if (insert.Attribs.Count > 0)
                    export.G(66, 1);
                export.G(2, name);
                export.P(10, point);
                export.G(41, scale.X);
                export.G(42, scale.Y);
                export.G(43, scale.Z);
                export.G(50, angle);
                if (array != null)
                {
                    // The column and row counts and their spacings are written only for
                    // multi-inserts.
                    export.G(70, (int)array.NumCols);
                    export.G(71, (int)array.NumRows);
                    export.L(44, array.ColSpacing);
                    export.L(45, array.RowSpacing);
                }
                // The attributes are written as owned by the INSERT's handle and are followed by
                // their own SEQEND.
                if (insert.Attribs.Count > 0)
                    export.Owned(h, () =>
                    {
                        foreach (CADEntity a in insert.Attribs)
                            Text((CADText)a);
                        export.Entity("SEQEND", insert.Layer == null ? "0" : insert.Layer.Name, 256, null);
                    });
            });
        }

        private void ViewPort(CADViewPort vp)
        {
            export.Add(() =>
            {
                Head("VIEWPORT", "AcDbViewport", vp);
                export.P(10, vp.PSpaceCenter);
                export.L(40, vp.PSpaceWidth);
                export.L(41, vp.PSpaceHeight);
                export.G(68, vp.awg);
                export.G(69, vp.awh);
                // The model-space centre is written with Z = 0.
                export.V(12, vp.MSpaceCenter.X, vp.MSpaceCenter.Y, 0);
                export.V(16, vp.ViewDirection.X, vp.ViewDirection.Y, vp.ViewDirection.Z);
                export.V(17, vp.ViewTarget.X, vp.ViewTarget.Y, vp.ViewTarget.Z);
                export.L(45, vp.MSpaceHeight);
                export.G(51, vp.ViewTwistAngle);
                export.G(90, vp.Flags);
            });
        }

        /// <summary>
        /// Flat entities (plotter files): filled ones as a hatch of their loops, the others as a polyline per figure
        /// </summary>
        private void Flat(FlatEntity flat)
        {
            // The loops are computed once, and a filled flat entity becomes a single hatch over
            // all of them.
            List<CADCollection<DPoint>> loops = flat.Loops();
            if (flat.IsFilled())
                Hatch(flat, "SOLID", loops.Select(loop => loop.SelectMany(p => new[] { p.X, p.Y }).ToList()).ToList(), null);
            else
                foreach (CADCollection<DPoint> loop in loops)
                    Polyline(flat, loop, false);
        }

        /// <summary>
        /// HATCH in e's colour on e's layer: the pattern (null lines: solid) over the boundary loops of x, y pairs
        /// </summary>
        private void Hatch(CADEntity e, string pattern, List<List<double>> loops, double[][] lines)
        {
            export.Add(() =>
            {
                int color = DXFExport.ColorToDXF(e.Color);
                export.Entity("HATCH", e.Layer == null ? "0" : e.Layer.Name, color, null);
                export.TrueColor(e.Color, color);
                // The loop count is passed first, then export.PolyLoop is called on each loop in
                // order.
                export.Hatch(pattern, loops.Count, () => loops.ForEach(export.PolyLoop), lines);
            });
        }

        /// <summary>
        /// Any other visible kind as a polyline of the points it is drawn with
        /// </summary>
        private void Outline(CADEntity e)
        {
            // Hidden entities of these other kinds are dropped.
            if (!e.Visibility)
                return;
            if (e is CADPolylineBase)
                Polyline(e, ((CADPolylineBase)e).PolyPoints, false);
            else if (e is CADWipeout)
                Polyline(e, ((CADWipeout)e).BoundaryPoints(), true);
            else if (e is CADOLE2Frame)
            {
                DPoint a = ((CADOLE2Frame)e).Point, c = ((CADOLE2Frame)e).Point1;
                // The frame is a rectangle between two corners at the Z of the first. For example,
                // a = (0,0) and c = (4,3) give (0,0), (4,0), (4,3), (0,3).
                Polyline(e, new[] { a, new DPoint(c.X, a.Y, a.Z), c, new DPoint(a.X, c.Y, a.Z) }, true);
            }
        }

        private void Polyline(CADEntity e, IList<DPoint> points, bool closed)
        {
            // Fewer than two points cannot make a polyline, so nothing is written.
            if (points.Count < 2)
                return;
            export.Add(() =>
            {
                Head("LWPOLYLINE", "AcDbPolyline", e);
                export.G(90, points.Count);
                export.G(70, closed ? 1 : 0);
                // The elevation at 38 is the first point's Z, and the vertices are written in X
                // and Y only.
                export.L(38, points[0].Z);
                foreach (DPoint p in points)
                    export.P2(10, p.X, p.Y);
            });
        }
    }
}
