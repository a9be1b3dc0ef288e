using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using CADImport;
using CADImport.Export;
using CADImport.Export.Xaml;
using Xunit;
using static Helpers;

/// <summary>
/// CGM, HP-GL/2, G-code, XAML and DWG export: each writes a drawing that is read back (or parsed), then their rules
/// </summary>
public class ExportTests
{
    private static CADImage Drawing(params CADEntity[] entities)
    {
        CADImage image = new CADImage();
        CADConverter conv = image.Converter;
        foreach (CADEntity e in entities)
            Add(conv, conv.ModelLayout, e, "0");
        image.GetExtents();
        return image;
    }

    private static string[] Kinds(CADImage image)
    {
        return image.CurrentLayout.Entities.Cast<CADEntity>().Select(e => (e.EntType == EntityType.LWPolyline ? EntityType.Polyline : e.EntType)
            + "@" + e.Layer.Name).OrderBy(s => s).ToArray();
    }

    [Fact]
    public void CgmIsReadBackWithTheDrawingsShape()
    {
        string file = Temp(".cgm");
        new CADtoCGM(Load(SampleDxf)).SaveToFile(file);
        CADImage cgm = Load(file);
        Assert.Equal(new double[] { 0, 0, 32767, 19660 }, Box(cgm.Extents));
        Assert.True(cgm.CurrentLayout.Entities.Count > 10);
    }

    [Fact]
    public void CgmKeepsABlockEdgeLyingOnTheDrawingsBorder()
    {
        CADImage image = Load(".dxf", Dxf(Encoding.ASCII, 0, "SECTION", 2, "BLOCKS", 0, "BLOCK", 8, "0", 2, "SQ", 10, 0, 20, 0,
            0, "LINE", 8, "0", 10, 0, 20, 0, 11, 7.3, 21, 0, 0, "LINE", 8, "0", 10, 7.3, 20, 0, 11, 7.3, 21, 7.3,
            0, "LINE", 8, "0", 10, 7.3, 20, 7.3, 11, 0, 21, 7.3, 0, "LINE", 8, "0", 10, 0, 20, 7.3, 11, 0, 21, 0, 0, "ENDBLK", 0, "ENDSEC",
            0, "SECTION", 2, "ENTITIES", 0, "LINE", 8, "0", 10, 0.1, 20, 0.3, 11, 10.7, 21, 3.1,
            0, "INSERT", 8, "0", 2, "SQ", 10, 13.1, 20, 1.7, 41, 2, 42, 2, 43, 1, 0, "ENDSEC", 0, "EOF"));
        string file = Temp(".cgm");
        new CADtoCGM(image).SaveToFile(file);
        CADImage cgm = Load(file);
        Assert.Equal(5, cgm.CurrentLayout.Entities.Count);
        Assert.Contains(cgm.CurrentLayout.Entities.Cast<CADEntity>(), e => Math.Round(e.Box.left) == 32767 && Math.Round(e.Box.right) == 32767);
    }

    [Fact]
    public void HpglIsReadBackAtTheDrawingsSize()
    {
        string file = Temp(".plt");
        new CADtoHPGL(Load(SampleDxf)).SaveToFile(file);
        string text = File.ReadAllText(file);
        Assert.StartsWith("\u001B%-12345X@PJL", text);
        Assert.EndsWith("PU;SP0;\n\u001B%-12345X\n", text.Replace("\r", ""));
        DRect box = Load(file).Extents;
        Assert.Equal(0.0, box.left, 3);
        Assert.Equal(200.0, box.right, 3);
    }

    [Fact]
    public void GCodeHasTheMovesOfItsEntities()
    {
        CADLWPolyLine poly = new CADLWPolyLine();
        poly.AddEntity(new CADVertex { Point = new DPoint(0, 0, 0) });
        poly.AddEntity(new CADVertex { Point = new DPoint(10, 0, 0), Bulge = 1 });
        poly.AddEntity(new CADVertex { Point = new DPoint(10, 10, 0) });
        CADImage image = Drawing(poly, new CADLine { Point = new DPoint(10, 10, 0), Point1 = new DPoint(20, 10, 0) },
            new CADCircle { Point = new DPoint(40, 10, 0), Radius = 5 });
        CADtoGCode gcode = new CADtoGCode(image) { Precision = 3, UseIJNotationForArcs = true, DepthOnZ = -1, DepartureOnZ = 5 };
        gcode.CreateCode();
        string[] lines = gcode.Code.ToString().Replace("\r", "").Split('\n');
        Assert.Equal("(Trial version CAD.NET - www.vendor.example)", lines[0]);
        Assert.Contains("G0 X0 Y0", lines);
        Assert.Contains("G1 X10 ", lines);
        Assert.Contains("G3 X10 Y10 I0 J5", lines);
        Assert.Contains("G1 X20 ", lines);
        Assert.Contains("G0 X45 Y10", lines);
        Assert.Contains("G3 X45 Y10 I-5 J0", lines);
        Assert.Equal("G0 Z5", lines.Last(l => l.Length > 0));
    }

    [Fact]
    public void XamlIsWellFormedAndHoldsThePaths()
    {
        MemoryStream stream = new MemoryStream();
        new CadToXaml(Load(SampleDxf)).Export(stream);
        XElement canvas = XDocument.Parse(Encoding.UTF8.GetString(stream.ToArray())).Root;
        XNamespace ns = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        Assert.Equal(ns + "Canvas", canvas.Name);
        Assert.Equal("200", (string)canvas.Attribute("Width"));
        Assert.True(canvas.Elements(ns + "Polyline").Count() >= 5);
        Assert.True(canvas.Elements(ns + "Path").Descendants(ns + "PathFigure").Count() >= 10);
    }

    [Theory]
    [InlineData("sample.dxf")]
    [InlineData("sample_2000.dwg")]
    public void DwgLoadsBackWithTheSameEntities(string name)
    {
        CADImage source = Load(name == "sample.dxf" ? SampleDxf : Dwg(name));
        MemoryStream stream = new MemoryStream();
        CADtoDWG.SaveToStream(source, stream);
        Assert.Equal("AC1009", Encoding.ASCII.GetString(stream.ToArray(), 0, 6));
        CADImage dwg = new CADImport.DWG.DWGImage();
        stream.Position = 0;
        dwg.LoadFromStream(stream);
        Assert.Equal(Kinds(source), Kinds(dwg));
        Assert.Equal(Box(source.Extents), Box(dwg.Extents));
    }

    [Theory]
    [InlineData(0.0)]
    [InlineData(0.01)]
    public void CgmCommandsAreWordAlignedWithTheirHeaders(double curvePrecision)
    {
        CADtoCGM cgm = new CADtoCGM(Load(SampleDxf));
        cgm.Settings.CurvePrecision = curvePrecision;
        MemoryStream stream = new MemoryStream();
        cgm.Export(stream);
        byte[] b = stream.ToArray();
        int pos = 0, vdcPrecision = 16;
        var commands = new System.Collections.Generic.List<int>();
        while (pos < b.Length)
        {
            Assert.Equal(0, pos % 2);
            int header = b[pos] << 8 | b[pos + 1], length = header & 31;
            pos += 2;
            if (length == 31)
            {
                length = (b[pos] << 8 | b[pos + 1]) & 0x7FFF;
                pos += 2;
            }
            if ((header & ~31) == 0x1040)
                Assert.Equal("\bCADtoCGM", Encoding.ASCII.GetString(b, pos, length));
            if ((header & ~31) == 0x3020)
                vdcPrecision = b[pos] << 8 | b[pos + 1];
            commands.Add(header & ~31);
            pos += length + (length & 1);
        }
        Assert.Equal(b.Length, pos);
        Assert.Equal(new[] { 0x0020, 0x1020, 0x1040, 0x1060, 0x0060 }, commands.Take(5));
        Assert.Equal(new[] { 0x00A0, 0x0040 }, commands.Skip(commands.Count - 2));
        Assert.Equal(curvePrecision > 0 ? 32 : 16, vdcPrecision);
    }

    [Fact]
    public void HpglIsInPlotterUnitsWithAPointInPenWidths()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            CADLine line = new CADLine { Point = new DPoint(5, 5, 0), Point1 = new DPoint(15, 5, 0) };
            CADImage image = Drawing(line);
            line.LineWeight = 0.35;
            CADtoHPGL hpgl = new CADtoHPGL(image);
            hpgl.Settings.IgnoreCmd.Add(HPGLCmd.PJL);
            MemoryStream stream = new MemoryStream();
            hpgl.Export(stream);
            string[] lines = Encoding.ASCII.GetString(stream.ToArray()).Replace("\r", "").Split('\n');
            Assert.Equal(new[] { "IN;SP1;", "PW0.35;" }, lines.Take(2));
            Assert.Contains("PU0,0;", lines);
            Assert.Contains("PD400,0;", lines);
            Assert.Equal("PU;SP0;", lines[lines.Length - 2]);
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    [Fact]
    public void GCodeArcsGiveTheCentreRelativeToTheirStart()
    {
        double a = Math.Atan2(4, 3) * 180 / Math.PI;
        CADImage image = Drawing(new CADArc { Point = new DPoint(30, 10, 0), Radius = 5, StartParam = a, EndParam = 180 - a });
        CADtoGCode gcode = new CADtoGCode(image) { Precision = 3, UseIJNotationForArcs = true };
        gcode.CreateCode();
        string[] lines = gcode.Code.ToString().Replace("\r", "").Split('\n');
        int i = Array.IndexOf(lines, "G0 X27 Y14");
        Assert.True(i > 0);
        Assert.Equal("G2 X33 Y14 I3 J-4", lines.Skip(i).First(l => l.StartsWith("G2")));
        gcode = new CADtoGCode(image) { Precision = 3 };
        gcode.CreateCode();
        Assert.Contains("G2 X33 Y14 R5", gcode.Code.ToString());
    }
}
