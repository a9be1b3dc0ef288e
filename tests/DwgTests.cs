using System;
using System.IO;
using System.Linq;
using CADImport;
using DwgObjects;
using Xunit;
using static Helpers;

public class DwgTests
{
    private static CADImage Load(string name)
    {
        CADImage image = Helpers.Load(Dwg(name));
        Assert.IsType<CADImport.DWG.DWGImage>(image);
        return image;
    }

    private static string Types(CADImage image)
    {
        return string.Join(" ", image.CurrentLayout.Entities.Cast<CADEntity>().Select(e => e.GetType().Name));
    }

    private static string Layers(CADImage image)
    {
        return string.Join(" ", image.Converter.Layers.Cast<CADLayer>().Select(l => l.Name));
    }

    [Fact]
    public void R11FileReaderReadsTablesBlocksAndEntities()
    {
        CADImage image = Load("r11_entities-2d.dwg");
        Assert.Equal("CADPoint CADLine CADArc CADCircle CADText CADTrace CADInsert CADSolid CADAttdef CADInsert CADPolyLine CADDimension", Types(image));
        Assert.Equal("0 DEFPOINTS", Layers(image));
        CADLine line = (CADLine)image.CurrentLayout.Entities[1];
        Assert.Equal(new DPoint(2, 3, 4), line.Point);
        Assert.Equal(new DPoint(3, 4, 5), line.Point1);
        Assert.Equal("BLOCK1", ((CADInsert)image.CurrentLayout.Entities[6]).Block.Name);
        Assert.Equal(3, ((CADPolyLine)image.CurrentLayout.Entities[10]).Entities.Count);
        Assert.Equal(9.0, image.Converter.ActiveVPort.ViewHeight);
        Assert.Equal(new[] { 0.929, 0, 9.091, 9.127 }, Box(image.Extents));
        // the dimension is drawn from the block the file holds, as the same drawing's DXF draws it
        Func<CADImage, string> dimension = i => string.Join(" ", ((CADInsert)i.CurrentLayout.Entities.Cast<CADEntity>().Last()).Block.Entities
            .Cast<CADEntity>().Select(e => e.GetType().Name + Box(e.Box, 2).Sum()));
        Assert.Equal(dimension(Helpers.Load(Dwg("r11_entities-2d.dxf"))), dimension(image));
    }

    [Fact]
    public void R2000ReadsObjectsHeaderAndLayers()
    {
        CADImage image = Load("sample_2000.dwg");
        Assert.Equal("CADCircle CADText CADLWPolyLine CADLine CADLine CADLine", Types(image));
        Assert.Equal("0 Tavolo 1", Layers(image));
        CADCircle circle = (CADCircle)image.CurrentLayout.Entities[0];
        Assert.Equal("Tavolo 1", circle.Layer.Name);
        Assert.Equal(20.0, circle.Radius);
        Assert.Equal("Jen teksto simpla, cxu ne?", ((CADText)image.CurrentLayout.Entities[1]).Text);
        Assert.Equal(2.5, image.Converter.HeadStruct.DimStyleStruct.Asz);
        Assert.Equal(new[] { -50.319, -85.304, 219.681, 194.696 }, Box(image.Extents));
    }

    [Theory]
    [InlineData("2004_Line.dwg")]
    [InlineData("2010_Line.dwg")]
    [InlineData("2013_Line.dwg")]
    [InlineData("2018_Line.dwg")]
    public void R2004AndLaterReadPagedSections(string name)
    {
        CADImage image = Load(name);
        Assert.Equal("CADLine", Types(image));
        Assert.Equal("0", Layers(image));
        Assert.Equal(InsUnitsStruct.Inches, image.Converter.HeadStruct.InsUnits);
        Assert.Equal(new[] { 11.031, 2.812, 21.608, 16.638 }, Box(image.Extents));
    }

    [Fact]
    public void R2007ReadsReedSolomonPagesAndStringStreams()
    {
        CADImage image = Load("2007_circle.dwg");
        CADCircle circle = Assert.IsType<CADCircle>(image.CurrentLayout.Entities.Cast<CADEntity>().Single());
        Assert.Equal("0", circle.Layer.Name);
        Assert.Equal(13.5304, Math.Round(circle.Radius, 4));
        Assert.Equal(new[] { 9.919, -14.623, 36.98, 12.438 }, Box(image.Extents));
    }

    [Fact]
    public void TruncatedFileFailsTheLoad()
    {
        byte[] data = File.ReadAllBytes(Dwg("2018_Line.dwg"));
        foreach (int length in new[] { 100, data.Length / 2, data.Length * 9 / 10 })
        {
            CADImage image = CADImage.CreateImageByExtension("x.dwg");
            Assert.ThrowsAny<Exception>(() => image.LoadFromStream(new MemoryStream(data, 0, length)));
        }
    }

    private static DwgReader Bits(string bits)
    {
        bits = bits.Replace(" ", "");
        byte[] data = new byte[bits.Length / 8 + 2];
        for (int i = 0; i < bits.Length; i++)
            if (bits[i] == '1')
                data[i >> 3] |= (byte)(0x80 >> (i & 7));
        DwgReader r = new DwgReader(new CADConverter());
        r.fStream = new MemoryStream(data, 0, data.Length, false, true);
        return r;
    }

    private static string Raw(double v)
    {
        return string.Concat(BitConverter.GetBytes(v).Select(b => Convert.ToString(b, 2).PadLeft(8, '0')));
    }

    [Fact]
    public void BitCodesOfShortsLongsAndDoubles()
    {
        DwgReader r = Bits("00 00000001 00000001" + "01 11111111" + "10" + "11" + "00 00000001 00000000 00000000 10000000" + "01 00000111" + "10");
        long p = 0;
        Assert.Equal(0x0101, r.ReadBS(ref p));
        Assert.Equal(255, r.ReadBS(ref p));
        Assert.Equal(0, r.ReadBS(ref p));
        Assert.Equal(256, r.ReadBS(ref p));
        Assert.Equal(unchecked((int)0x80000001), r.ReadBL(ref p));
        Assert.Equal(7, r.ReadBL(ref p));
        Assert.Equal(0, r.ReadBL(ref p));
        r = Bits("01" + "10" + "00" + Raw(-2.5) + "00" + "01 00000001 00000000 00000000 00000000");
        p = 0;
        Assert.Equal(1.0, r.ReadBD(ref p));
        Assert.Equal(0.0, r.ReadBD(ref p));
        Assert.Equal(-2.5, r.ReadBD(ref p));
        Assert.Equal(7.5, r.ReadDD(ref p, 7.5));
        Assert.Equal(BitConverter.ToDouble(new byte[] { 1, 0, 0, 0, 0, 0, 0x1E, 0x40 }, 0), r.ReadDD(ref p, 7.5));
    }

    [Fact]
    public void HandleReferencesAreAbsoluteOrRelativeToTheObject()
    {
        DwgReader r = Bits("0101 0010 00000001 00101100" + "0110 0000" + "1000 0000" + "1010 0001 00000101" + "1100 0001 00000101");
        long p = 0;
        byte code = 0;
        Assert.Equal(0x12CUL, r.ReadHandle(ref p, ref code, 0x40, null));
        Assert.Equal(5, code);
        Assert.Equal(0x41UL, r.ReadHandle(ref p, ref code, 0x40, null));
        Assert.Equal(0x3FUL, r.ReadHandle(ref p, ref code, 0x40, null));
        Assert.Equal(0x45UL, r.ReadHandle(ref p, ref code, 0x40, null));
        Assert.Equal(0x3BUL, r.ReadHandle(ref p, ref code, 0x40, null));
        Assert.Equal(0xC, code);
    }

    [Fact]
    public void LWPolylineVertexIdCountComesBeforeWidthCount()
    {
        // flags 1024|32, 1 point, 2 vertex ids, 1 width pair
        DwgReader r = Bits("00 00100000 00000100" + "01 00000001" + "01 00000010" + "01 00000001" + Raw(3) + Raw(4)
            + "10" + "10" + "00" + Raw(1.5) + "00" + Raw(2.5));
        LWPolyLineObject obj = new LWPolyLineObject { Entity = new CADLWPolyLine(), Version = DWGVersion.R2010 };
        obj.ReadEntityFields(r);
        CADVertex v = (CADVertex)((CADLWPolyLine)obj.Entity).Entities[0];
        Assert.Equal(new DPoint(3, 4, 0), v.Point);
        Assert.Equal(1.5f, v.StartWidth);
        Assert.Equal(2.5f, v.EndWidth);
    }

    [Fact]
    public void ModularCharsAndShorts()
    {
        DwgReader r = Bits("10000010 00100100" + "01000101" + "11101001 10010111 11100110 00110101" + "00110001 10000000 00000001 00000000");
        long p = 0;
        Assert.Equal(0x1202, r.ReadMC(ref p, false));
        Assert.Equal(-5, r.ReadMC(ref p, true));
        Assert.Equal(112823273, r.ReadMC(ref p, false));
        Assert.Equal(0x8031, r.ReadMS(ref p));
    }
}
