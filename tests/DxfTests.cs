/*
 * Loads the sample DXF, DXF copies of the DWG samples, a binary transcription of the sample, and
 * small drawings that Helpers.Dxf builds in memory from alternating group-code and value
 * arguments. The checks compare layer and entity name sequences, block contents, boxes and
 * extents. A file cut off in the middle must fail the load.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CADImport;
using Xunit;
using static Helpers;

public class DxfTests
{
    private static string Names(CADEntityCollection list)
    {
        // Layers print their names and other entities their class names, so one helper lists both
        // collections.
        return string.Join(" ", list.Cast<CADEntity>().Select(e => e is CADLayer ? ((CADLayer)e).Name : e.GetType().Name));
    }

    /// <summary>
    /// Writes the binary DXF sentinel, then each pair of lines as a 16-bit group code and a value
    /// typed by the code's range: 10 to 59 as a double, 60 to 79 as a 16-bit integer, and anything
    /// else as a zero-terminated ASCII string.
    /// </summary>
    private static byte[] ToBinary(string ascii)
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter w = new BinaryWriter(ms);
        w.Write(Encoding.ASCII.GetBytes("AutoCAD Binary DXF\r\n\x1A\0"));
        // Carriage returns are removed so that CRLF and LF text split the same way.
        string[] lines = ascii.Replace("\r", "").Split('\n');
        // The i + 1 bound drops a trailing unpaired line, such as the empty one after the final
        // newline.
        for (int i = 0; i + 1 < lines.Length; i += 2)
        {
            short code = short.Parse(lines[i]);
            w.Write(code);
            if (code >= 10 && code < 60)
                w.Write(double.Parse(lines[i + 1], CultureInfo.InvariantCulture));
            else if (code >= 60 && code < 80)
                w.Write(short.Parse(lines[i + 1]));
            else
                w.Write(Encoding.ASCII.GetBytes(lines[i + 1] + "\0"));
        }
        return ms.ToArray();
    }

    [Fact]
    public void LoadsDxfDrawings()
    {
        CADImage image = Load(SampleDxf);
        Assert.Equal("0 WALLS NOTES", Names(image.Converter.Layers));
        Assert.Equal("CADLine CADLine CADCircle CADArc CADText CADPolyLine CADInsert", Names(image.Layouts[0].Entities));
        // The polyline, the sixth entity, holds four child entities.
        Assert.Equal(4, image.Layouts[0].Entities[5].Count);
        Assert.Equal(3, image.Converter.BlockByName("MARK").Count);
        Assert.Equal(new double[] { 0, 0, 200, 120 }, Box(image.Extents, 4));

        image = Load(Dwg("r11_entities-2d.dxf"));
        Assert.Equal("0 DEFPOINTS", Names(image.Converter.Layers));
        Assert.Equal("CADPoint CADLine CADArc CADCircle CADText CADTrace CADInsert CADShape CADSolid CADAttdef CADInsert CADPolyLine CADDimension",
            Names(image.Layouts[0].Entities));
        Assert.Equal(new[] { 0.9293, 0, 9.1273 }, new[] { image.Extents.left, image.Extents.bottom, image.Extents.top }.Select(v => Math.Round(v, 4)));
        // The right extent is only held to a range, not compared exactly.
        Assert.InRange(image.Extents.right, 9.0, 9.4334);

        image = Load(Dwg("2007_Line.dxf"));
        Assert.Equal("0", Names(image.Converter.Layers));
        Assert.Equal("CADLine", Names(image.Layouts[0].Entities));
        Assert.Equal(new[] { 11.0307, 2.8119, 21.6078, 16.6375 }, Box(image.Extents, 4));

        image = Load(Dwg("2000_PolyLine2D.dxf"));
        Assert.Equal("0 Defpoints", Names(image.Converter.Layers));
        // This file draws nothing in model space, so the layout is empty and its extents stay a
        // bad rect. The content sits in the _DOT block and in seven paper layouts that each hold
        // one viewport.
        Assert.Empty(image.Layouts[0].Entities);
        Assert.True(DRect.IsBadRect(image.Extents));
        Assert.Equal("CADPolyLine CADLine", Names(image.Converter.BlockByName("_DOT").Entities));
        Assert.Equal(8, image.LayoutsCount);
        Assert.All(Enumerable.Range(1, 7), i => Assert.Equal("CADViewPort", Names(image.Layouts[i].Entities)));
    }

    [Fact]
    public void BinaryDxfAfterSentinel()
    {
        // The reader is picked by the ".dxf" extension and must detect the binary sentinel itself.
        // It must then give the same layers, entities and extents as the ASCII text.
        CADImage image = Load(".dxf", ToBinary(File.ReadAllText(SampleDxf)));
        Assert.Equal("0 WALLS NOTES", Names(image.Converter.Layers));
        Assert.Equal("CADLine CADLine CADCircle CADArc CADText CADPolyLine CADInsert", Names(image.Layouts[0].Entities));
        Assert.Equal(new double[] { 0, 0, 200, 120 }, Box(image.Extents, 4));
    }

    [Fact]
    public void SequencesEndAtSeqend()
    {
        // Group 66 = 1 marks an entity followed by child entities up to SEQEND. The two VERTEX
        // entities belong to the polyline and the ATTRIB to the insert, and the LINE after SEQEND
        // goes back to the layout.
        CADImage image = Load(".dxf", Dxf(Encoding.ASCII, 0, "SECTION", 2, "BLOCKS", 0, "BLOCK", 8, "0", 2, "B", 70, 2, 10, 0, 20, 0,
            0, "ATTDEF", 8, "0", 10, 0, 20, 0, 40, 1, 1, "", 2, "TAG", 70, 0,
            0, "POLYLINE", 8, "0", 66, 1, 0, "VERTEX", 8, "0", 10, 0, 20, 0, 0, "VERTEX", 8, "0", 10, 5, 20, 0, 0, "SEQEND",
            0, "ENDBLK", 0, "ENDSEC", 0, "SECTION", 2, "ENTITIES",
            0, "INSERT", 8, "0", 66, 1, 2, "B", 10, 10, 20, 0, 0, "ATTRIB", 8, "0", 10, 10, 20, 0, 40, 1, 1, "V", 2, "TAG", 70, 0, 0, "SEQEND",
            0, "LINE", 8, "0", 10, 0, 20, 0, 11, 0, 21, 1, 0, "ENDSEC", 0, "EOF"));
        Assert.Equal("CADAttdef CADPolyLine", Names(image.Converter.BlockByName("B").Entities));
        Assert.Equal(2, image.Converter.BlockByName("B").Entities[1].Count);
        Assert.Equal("CADInsert CADLine", Names(image.Layouts[0].Entities));
        Assert.Equal("V", ((CADAttrib)image.Layouts[0].Entities[0].Entities[0]).Value);
        // The insert at x = 10 places the block's polyline vertex at x = 5 out to 15, which sets
        // the right extent.
        Assert.Equal(15, image.Extents.right, 6);
    }

    [Fact]
    public void TablesArcDimensionsAndOleFramesLoad()
    {
        // The table references block *T1 at (100,100), so the block's lines (0 to 60 by -20 to 0)
        // give the table the box 100,80 to 160,100. The OLE frame's corners (20,60) and (60,30)
        // give its box. The dimension's block arc (centre -50,50, radius 35, 0° to 90°) reaches x
        // = -50 at 90°, and that sets the left extent.
        CADImage image = Load(".dxf", Dxf(Encoding.ASCII, 0, "SECTION", 2, "BLOCKS", 0, "BLOCK", 8, "0", 2, "*T1", 70, 1, 10, 0, 20, 0,
            0, "LINE", 8, "0", 10, 0, 20, 0, 11, 60, 21, 0, 0, "LINE", 8, "0", 10, 0, 20, -20, 11, 60, 21, -20,
            0, "TEXT", 8, "0", 10, 2, 20, -8, 40, 5, 1, "Cell", 0, "ENDBLK", 8, "0",
            0, "BLOCK", 8, "0", 2, "*D1", 70, 1, 10, 0, 20, 0, 0, "ARC", 8, "0", 10, -50, 20, 50, 40, 35, 50, 0, 51, 90, 0, "ENDBLK", 8, "0",
            0, "ENDSEC", 0, "SECTION", 2, "ENTITIES", 0, "LINE", 8, "0", 10, 0, 20, 0, 11, 10, 21, 10,
            0, "ACAD_TABLE", 8, "0", 100, "AcDbBlockReference", 2, "*T1", 10, 100, 20, 100, 100, "AcDbTable", 11, 1, 21, 0, 91, 2, 92, 2, 1, "Cell",
            0, "ARC_DIMENSION", 8, "0", 2, "*D1", 10, -50, 20, 50, 70, 37, 100, "AcDbArcDimension", 13, -15, 23, 50, 14, -50, 24, 85, 40, 0, 41, 1.57,
            0, "OLE2FRAME", 8, "0", 70, 2, 10, 20, 20, 60, 11, 60, 21, 30, 71, 2, 90, 4, 310, "01020304", 1, "OLE", 0, "ENDSEC", 0, "EOF"));
        Assert.Equal("CADLine CADAcadTable CADDimensionArc CADOLE2Frame", Names(image.Layouts[0].Entities));
        CADAcadTable table = (CADAcadTable)image.Layouts[0].Entities[1];
        Assert.Equal("CADLine CADLine CADText", Names(table.Block.Entities));
        Assert.Equal(new double[] { 100, 80, 160, 100 }, Box(table.Box));
        Assert.Equal(new double[] { 20, 30, 60, 60 }, Box(image.Layouts[0].Entities[3].Box));
        Assert.Equal(new double[] { -50, 0, 160, 100 }, Box(image.Extents));
    }

    [Fact]
    public void DegreeNineSplinesAndEmptyMTextCodesLoad()
    {
        // a spline of the highest degree the builder takes (9: ten control points, twenty knots); an MText width code "\W;" with no number
        object[] spline = { 0, "SPLINE", 8, "0", 70, 8, 71, 9, 72, 20, 73, 10 };
        for (int i = 0; i < 20; i++)
            spline = spline.Concat(new object[] { 40, i < 10 ? 0 : 1 }).ToArray();
        for (int i = 0; i < 10; i++)
            spline = spline.Concat(new object[] { 10, i * 10, 20, i % 2 * 10, 30, 0 }).ToArray();
        CADImage image = Load(".dxf", Dxf(Encoding.ASCII, new object[] { 0, "SECTION", 2, "ENTITIES" }.Concat(spline)
            .Concat(new object[] { 0, "MTEXT", 8, "0", 10, 0, 20, 30, 40, 2.5, 1, "\\W;Hi", 0, "ENDSEC", 0, "EOF" }).ToArray()));
        Assert.Equal("CADSpline CADMText", Names(image.Layouts[0].Entities));
        Assert.NotEmpty(((CADSpline)image.Layouts[0].Entities[0]).PolyPoints);
        Assert.Equal(90, image.Layouts[0].Entities[0].Box.right, 6);
        // The MText still loads at its insertion x of 0, even though its width code has no number.
        Assert.Equal(0, image.Layouts[0].Entities[1].Box.left, 1);
    }

    [Fact]
    public void HeaderCodePageDecodesText()
    {
        // The layer and text bytes are written in code page 1251. Only the header's $DWGCODEPAGE
        // value lets the reader decode them, and $CLAYER fills HeadStruct.layer.
        CADImage image = Load(".dxf", Dxf(Encoding.GetEncoding(1251), 0, "SECTION", 2, "HEADER", 9, "$DWGCODEPAGE", 3, "ANSI_1251", 9, "$CLAYER", 8, "СТЕНЫ",
            0, "ENDSEC", 0, "SECTION", 2, "ENTITIES", 0, "TEXT", 8, "СТЕНЫ", 10, 0, 20, 0, 40, 1, 1, "Привет", 0, "ENDSEC", 0, "EOF"));
        Assert.Equal("Привет", ((CADText)image.Layouts[0].Entities[0]).Text);
        Assert.Equal("СТЕНЫ", image.Layouts[0].Entities[0].Layer.Name);
        Assert.Equal("СТЕНЫ", image.Converter.HeadStruct.layer);
    }

    [Fact]
    public void FileBrokenOffMidSectionFails()
    {
        string text = File.ReadAllText(SampleDxf);
        // The text is cut 20 characters after "ENTITIES", inside that section and before any
        // ENDSEC or EOF. The load must throw EndOfStreamException.
        byte[] head = Encoding.ASCII.GetBytes(text.Substring(0, text.IndexOf("ENTITIES") + 20));
        Assert.Throws<EndOfStreamException>(() => Load(".dxf", head));
    }
}
