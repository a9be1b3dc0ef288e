using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using CADImport;
using CADImport.Export.DirectCADtoDXF;
using CADImport.Export.MetaExport;
using CADImport.Export.SimpleCADtoDXF;
using CADImport.FaceModule;
using Xunit;
using static Helpers;

public class ExportDxfTests
{
    /// <summary>
    /// Sorted type@layer pairs, so the checks ignore the order in which entities come back. An
    /// entity with no layer counts as layer 0.
    /// </summary>
    private static string[] Kinds(CADImage img)
    {
        return img.Converter.ModelLayout.Entities.Cast<CADEntity>()
            .Select(e => e.EntType + "@" + (e.Layer == null ? "0" : e.Layer.Name)).OrderBy(s => s).ToArray();
    }

    [Fact]
    public void DrawingGoesOutAsDxfAndLoadsBack()
    {
        CADImage img = new CADImage();
        CADConverter conv = img.Converter;
        conv.LayerByName("Walls").Color = Color.FromArgb(200, 10, 10);
        CADLayout model = conv.ModelLayout;
        Add(conv, model, new CADLine { Point = new DPoint(0, 0, 0), Point1 = new DPoint(10, 0, 0) }, "Walls");
        Add(conv, model, new CADCircle { Point = new DPoint(20, 0, 0), Radius = 5 }, "0");
        Add(conv, model, new CADArc { Point = new DPoint(0, 20, 0), Radius = 2, StartParam = 0, EndParam = 90 }, "Walls");
        Add(conv, model, new CADEllipse { Point = new DPoint(40, 0, 0), RadPt = new DPoint(4, 0, 0), Ratio = 0.5, EndParam = 360 }, "0");
        Add(conv, model, new CADPoint { Point = new DPoint(1, 1, 0) }, "Notes");
        Add(conv, model, new CADSolid { Point = new DPoint(0, 0, 0), Point1 = new DPoint(1, 0, 0), Point2 = new DPoint(0, 1, 0), Point3 = new DPoint(1, 1, 0) }, "0");
        CADLWPolyLine bulged = new CADLWPolyLine();
        // Bulge 1 makes a half circle, here of radius 2 centred at (32, 0), which the round trip
        // must keep.
        bulged.AddEntity(new CADVertex { Point = new DPoint(30, 0, 0), Bulge = 1 });
        bulged.AddEntity(new CADVertex { Point = new DPoint(34, 0, 0) });
        Add(conv, model, bulged, "Walls");
        CADSpline spline = new CADSpline { Degree = 3 };
        spline.Controls.AddRange(new[] { new DPoint(0, 0, 0), new DPoint(1, 2, 0), new DPoint(3, 2, 0), new DPoint(4, 0, 0) });
        // Clamped cubic: 4 control points + degree 3 + 1 = 8 knots.
        spline.Knots.AddRange(new double[] { 0, 0, 0, 0, 1, 1, 1, 1 });
        Add(conv, model, spline, "0");
        Add(conv, model, new CADText { Text = "Hello", Height = 2.5, Point = new DPoint(0, 30, 0) }, "Notes");
        // \P is an MText paragraph break.
        Add(conv, model, new CADMText { Text = "Two\\Plines", Height = 2, Point = new DPoint(0, 40, 0) }, "Notes");
        CADHatch hatch = new CADHatch { HatchName = "ANSI31" };
        CAD2DPolyline outline = new CAD2DPolyline();
        foreach (CAD2DPoint p in new[] { new CAD2DPoint(0, 50), new CAD2DPoint(5, 50), new CAD2DPoint(5, 55) })
            outline.AddVertex(p);
        hatch.BoundaryData.Add(new CAD2DBoundaryList { outline });
        hatch.HatchPatternData.Add(new HatchPatternData { lineAngle = 45, offset = new DPoint(-0.5, 0.5, 0) });
        Add(conv, model, hatch, "Walls");
        CADPolyLine heavy = new CADPolyLine();
        heavy.AddEntity(new CADVertex { Point = new DPoint(0, 60, 0) });
        heavy.AddEntity(new CADVertex { Point = new DPoint(5, 60, 0), Bulge = -0.5 });
        heavy.AddEntity(new CADVertex { Point = new DPoint(5, 65, 0) });
        Add(conv, model, heavy, "0");
        CADBlock block = new CADBlock { Name = "Door" };
        Add(conv, block, new CADLine { Point = new DPoint(0, 0, 0), Point1 = new DPoint(1, 0, 0) }, "0");
        // The block goes into the Blocks section and is loaded before an insert refers to it.
        conv.GetSection(ConvSection.Blocks).AddEntity(block);
        conv.Loads(block);
        Add(conv, model, new CADInsert { Block = block, Point = new DPoint(50, 0, 0), Scale = new DPoint(2, 2, 1) }, "Walls");
        // Extents are computed before export so the right edge can be compared with the reloaded
        // drawing.
        img.GetExtents();

        string file = Temp(".dxf");
        new CADtoDXF(img).SaveToFile(file);
        CADImage back = Load(file);

        Assert.Equal(Kinds(img), Kinds(back));
        Func<CADImage, string[]> layers = i => i.Converter.Layers.Cast<CADLayer>().Select(l => l.Name).OrderBy(n => n).ToArray();
        Assert.Equal(new[] { "0", "Notes", "Walls" }, layers(img));
        Assert.Equal(layers(img), layers(back));
        Assert.Equal(Color.FromArgb(200, 10, 10).ToArgb(), back.Converter.LayerByName("Walls").Color.ToArgb());
        Assert.Equal(1, back.Converter.BlockByName("Door").Count);
        CADLWPolyLine poly = back.Converter.ModelLayout.Entities.OfType<CADLWPolyLine>().Single();
        Assert.Equal(1, ((CADVertex)poly.Vertexes[0]).Bulge, 9);
        Assert.Equal(img.Extents.right, back.Extents.right, 6);
    }

    [Fact]
    public void DimensionsAttributesWidthsAndPaperSpaceGoOutAndLoadBack()
    {
        // Group 67 = 1 puts the last line in paper space, so Layout1 holds it and the model holds
        // the dimension, the insert and the polyline.
        CADImage img = Load(".dxf", Dxf(Encoding.ASCII, 0, "SECTION", 2, "BLOCKS",
            0, "BLOCK", 8, "0", 2, "*D1", 70, 1, 10, 0, 20, 0, 30, 0,
            0, "LINE", 8, "0", 10, 0, 20, -30, 30, 0, 11, 60, 21, -30, 31, 0, 0, "ENDBLK", 8, "0",
            0, "BLOCK", 8, "0", 2, "TAG", 70, 2, 10, 0, 20, 0, 30, 0, 0, "CIRCLE", 8, "0", 10, 0, 20, 0, 30, 0, 40, 3,
            0, "ATTDEF", 8, "0", 10, 0, 20, -5, 30, 0, 40, 1, 1, "?", 3, "Number", 2, "NUM", 70, 0, 0, "ENDBLK", 8, "0", 0, "ENDSEC",
            0, "SECTION", 2, "ENTITIES",
            0, "DIMENSION", 8, "0", 2, "*D1", 10, 60, 20, -30, 30, 0, 11, 30, 21, -29, 31, 0, 70, 33, 13, 0, 23, 0, 33, 0, 14, 60, 24, 0, 34, 0,
            0, "INSERT", 8, "0", 66, 1, 2, "TAG", 10, 100, 20, 50, 30, 0,
            0, "ATTRIB", 8, "0", 10, 100, 20, 45, 30, 0, 40, 1, 1, "42", 2, "NUM", 70, 0, 0, "SEQEND", 8, "0",
            0, "LWPOLYLINE", 8, "0", 90, 2, 70, 0, 43, 2, 10, 0, 20, 80, 10, 40, 20, 80,
            0, "LINE", 8, "0", 67, 1, 10, 0, 20, 0, 30, 0, 11, 297, 21, 210, 31, 0, 0, "ENDSEC", 0, "EOF"));
        string file = Temp(".dxf");
        new CADtoDXF(img).SaveToFile(file);
        CADImage back = Load(file);

        Assert.Equal(new[] { "Model", "Layout1" }, Enumerable.Range(0, back.LayoutsCount).Select(i => back.Layouts[i].Name));
        Assert.Equal(new[] { 3, 1 }, new[] { img.Layouts[0].Entities.Count, img.Layouts[1].Entities.Count });
        for (int i = 0; i < 2; i++)
        {
            Assert.Equal(img.Layouts[i].Entities.Count, back.Layouts[i].Entities.Count);
            Assert.Equal(Box(img.Layouts[i].Box), Box(back.Layouts[i].Box));
        }
        // The top of 81 is the polyline at y 80 plus half its global width of 2. The bottom of -30
        // is the dimension block's line.
        Assert.Equal(81, back.Layouts[0].Box.top, 6);
        Assert.Equal(-30, back.Layouts[0].Box.bottom, 6);
        CADEntityCollection model = back.Layouts[0].Entities;
        Assert.Equal(EntityType.Insert, model[0].EntType);
        Assert.Equal("42", ((CADAttrib)((CADInsert)model[1]).Attribs.Cast<CADEntity>().Single()).Value);
        Assert.Equal("NUM", back.Converter.BlockByName("TAG").Entities.OfType<CADAttdef>().Single().Tag);
        Assert.Equal(2, ((CADLWPolyLine)model[2]).GlobalWidth);
    }

    [Fact]
    public void EmfConvertsToDxf()
    {
        string file = Temp(".dxf");
        // Splitting returns true when the EMF has been written out as a DXF file.
        Assert.True(MetaForm.Splitting(Data("small.emf"), file));
        CADImage back = Load(file);
        List<CADEntity> ents = back.Converter.ModelLayout.Entities.Cast<CADEntity>().ToList();
        Assert.Equal(new[] { EntityType.Text, EntityType.Line, EntityType.Line, EntityType.CurvePolygon, EntityType.MText },
            ents.Select(e => e.EntType).ToArray());
        Assert.Equal("CAD Import .NET - evaluation only", ((CADText)ents[0]).Text);
        Assert.Contains("Hello", ((CADMText)ents[4]).Text);
        // the lines, the triangle and the text keep their places in the 200 x 100 picture, flipped upwards
        Assert.Equal(ents[1].Box.top - 80, ents[2].Box.bottom, 6);
        Assert.Equal(ents[1].Box.top - 20, ents[3].Box.top, 6);
        Assert.Equal(ents[1].Box.top - 34, ents[4].Box.top, 6);
        // the same picture with an identity EMR_SETWORLDTRANSFORM and an EMR_POLYDRAW line (10,50)-(190,50) before the move
        MemoryStream added = new MemoryStream();
        BinaryWriter w = new BinaryWriter(added);
        // EMR_SETWORLDTRANSFORM is type 35, and its 32 bytes are the 8-byte record head plus six
        // floats.
        w.Write(35); w.Write(32);
        foreach (float v in new[] { 1f, 0, 0, 1, 0, 0 }) w.Write(v);
        // EMR_POLYDRAW is type 56 and 48 bytes long: head 8, bounds 16, count 4, two points 16.
        // The point types 06 (move) and 02 (line) follow in one little-endian int that also pads
        // the record to 48.
        foreach (int v in new[] { 56, 48, 10, 50, 190, 50, 2, 10, 50, 190, 50, 0x0206 }) w.Write(v);
        byte[] emf = File.ReadAllBytes(Data("small.emf"));
        emf = emf.Take(156).Concat(added.ToArray()).Concat(emf.Skip(156)).ToArray();
        // The EMF header keeps the file size at byte 48 and the record count at byte 52; both must
        // cover the two added records.
        BitConverter.GetBytes(emf.Length).CopyTo(emf, 48);
        BitConverter.GetBytes(BitConverter.ToInt32(emf, 52) + 2).CopyTo(emf, 52);
        string source = Temp(".emf");
        File.WriteAllBytes(source, emf);
        Assert.True(MetaForm.Splitting(source, file));
        // Two lines from the original picture plus the POLYDRAW line.
        Assert.Equal(3, Load(file).Converter.ModelLayout.Entities.Cast<CADEntity>().Count(e => e.EntType == EntityType.Line));
    }

    [Fact]
    public void GroupsAreCodeValueLinePairsTypedByCodeRange()
    {
        // UnitSize scales coordinates, so x 1.5 is written as 3.0.
        DXFExport export = new DXFExport { UnitSize = 2 };
        export.AddLine(new DXFData { point1 = new DXFPoint(0, 0, 0), point = new DXFPoint(1.5f, 1, 0), color = 1 });
        StringWriter w = new StringWriter();
        export.SaveToStream(w);
        // Every line ends with CRLF, so the split leaves one empty string at the end and an odd
        // count.
        string[] lines = w.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None);
        Assert.Equal("", lines.Last());
        Assert.Equal(1, lines.Length % 2);
        var groups = Enumerable.Range(0, lines.Length / 2).Select(i => new { Code = int.Parse(lines[2 * i].Trim()), Value = lines[2 * i + 1] }).ToList();
        Assert.Equal("EOF", groups.Last().Value);
        Assert.Equal(groups.Count(g => g.Code == 0 && g.Value == "SECTION"), groups.Count(g => g.Code == 0 && g.Value == "ENDSEC"));
        // The $HANDSEED value is the group after its name. It is left out of the handle list and
        // must exceed every handle.
        int seed = groups.FindIndex(g => g.Value == "$HANDSEED") + 1;
        var handles = groups.Where((g, i) => g.Code == 5 && i != seed).Select(g => Convert.ToInt32(g.Value, 16)).ToList();
        Assert.Equal(handles.Count, handles.Distinct().Count());
        Assert.True(handles.Max() < Convert.ToInt32(groups[seed].Value, 16));
        int line = groups.FindIndex(g => g.Code == 0 && g.Value == "LINE");
        Assert.Equal("3.0", groups.Skip(line).First(g => g.Code == 11).Value);
        Assert.Equal("1", groups.Skip(line).First(g => g.Code == 62).Value);

        // Format picks the text form by group code: 10 and 40 as reals with at least one decimal,
        // 70 as a short, 330 as a hexadecimal handle, 290 as a boolean written 1, and 1 as a
        // string with non-ASCII characters as \U+ escapes. A value of the wrong kind for its code
        // throws ArgumentException.
        Assert.Equal("1.0", DXFExport.Format(40, 1));
        Assert.Equal("0.1", DXFExport.Format(10, 0.1f));
        Assert.Equal("7", DXFExport.Format(70, (short)7));
        Assert.Equal("2A", DXFExport.Format(330, 42));
        Assert.Equal("1", DXFExport.Format(290, true));
        Assert.Equal("\\U+00E9t\\U+00E9", DXFExport.Format(1, "été"));
        Assert.Throws<ArgumentException>(() => DXFExport.Format(70, 1.5));
        Assert.Throws<ArgumentException>(() => DXFExport.Format(10, "x"));
        Assert.Throws<ArgumentException>(() => DXFExport.Format(1, 3));
    }

    [Fact]
    public void BeziersBecomeCubicSplinesAndEllipsesStayValid()
    {
        DXFExport export = new DXFExport();
        DXFData d = new DXFData();
        // Seven points form two cubic Bezier segments that share (3, 1).
        for (int i = 0; i < 7; i++)
            d.points.Add(new DXFPoint(i, i % 2, 0));
        export.AddPolyBezier(d);
        export.AddEllipse(new DXFData { point1 = new DXFPoint(2, 0, 0), radius = -3 });
        StringWriter w = new StringWriter();
        export.SaveToStream(w);
        string[] v = w.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None);
        Func<string, int, string[]> values = (type, code) =>
        {
            int at = Array.FindIndex(v, s => s == type);
            List<string> res = new List<string>();
            for (int i = at + 1; i + 1 < v.Length && v[i].Trim() != "0"; i += 2)
                if (v[i].Trim() == code.ToString())
                    res.Add(v[i + 1]);
            return res.ToArray();
        };
        // The clamped knot vector repeats each end four times and the joint three times: 7 control
        // points + degree 3 + 1 = 11 knots.
        Assert.Equal(new[] { "0.0", "0.0", "0.0", "0.0", "1.0", "1.0", "1.0", "2.0", "2.0", "2.0", "2.0" }, values("SPLINE", 40));
        Assert.Equal(new[] { "3" }, values("SPLINE", 71));
        // ratio 3 (mirrored): the major axis turns to (0, 6), the ratio becomes 1/3
        Assert.Equal(new[] { "6.0" }, values("ELLIPSE", 21));
        Assert.StartsWith("0.333333", values("ELLIPSE", 40).Single());
    }
}
