/*
 * Exports drawings and a hand-built PdfDocument to PDF and parses the text back with regexes. The
 * checks cover the cross-reference table, page sizes, the conversion from millimetres to points,
 * clipping, line weights and which drawing operators appear.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using CADImport;
using CADImport.Export;
using Xunit;
using static Helpers;

public class PdfTests
{
    /// <summary>
    /// Reads the file back as ISO-8859-1 (code page 28591), which maps each byte to one char. That
    /// makes string offsets equal byte offsets, which CheckXref relies on.
    /// </summary>
    private static string Export(CADImage image, Action<PDFExportSettings> set)
    {
        string file = Temp(".pdf");
        CADToPDF pdf = new CADToPDF(image);
        set(pdf.Settings);
        pdf.SaveToFile(file);
        string res = Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(file));
        File.Delete(file);
        return res;
    }

    /// <summary>
    /// Every cross-reference entry points at "n 0 obj", startxref at "xref", /Size counts the entries
    /// </summary>
    private static void CheckXref(string pdf)
    {
        Assert.StartsWith("%PDF-1.4\n", pdf);
        Assert.EndsWith("%%EOF\n", pdf);
        int xref = int.Parse(Regex.Match(pdf, @"startxref\n(\d+)\n%%EOF").Groups[1].Value);
        Assert.StartsWith("xref\n0 ", pdf.Substring(xref));
        // Each entry has a 10-digit offset, a 5-digit generation and an n or f flag. The loop
        // below starts at 1 because entry 0 is the free-list head.
        MatchCollection entries = Regex.Matches(pdf.Substring(xref), @"(\d{10}) (\d{5}) ([nf]) \n");
        Assert.Equal("/Size " + entries.Count, Regex.Match(pdf, @"trailer <<\n(/Size \d+)").Groups[1].Value);
        for (int i = 1; i < entries.Count; i++)
            Assert.StartsWith(i + " 0 obj\n", pdf.Substring(int.Parse(entries[i].Groups[1].Value)));
    }

    [Fact]
    public void DrawingGoesToPdfPageAsWebCADAsksIt()
    {
        CADImage image = Load(SampleDxf);
        string pdf = Export(image, s =>
        {
            s.ClipRectangle = image.CurrentLayout.Box;
            s.Centered = false;
            s.PageWidth = 297;
            s.PageHeight = 210;
            s.Margins = new PDFMargins(10, 10, 10, 10, true);
            s.Quality = 0.025;
            s.LayoutsExportMode = LayoutsExportOption.All;
            s.IsShowLineWeight = true;
            s.DrawMode = CADDrawMode.Normal;
        });
        CheckXref(pdf);
        Assert.Contains("/Type /Catalog", pdf);
        Assert.Contains("/Count 1", pdf);
        // 297 × 210 mm at 72/25.4 points per millimetre gives 841.89 × 595.28.
        Assert.Contains("/MediaBox [0 0 841.89 595.28]", pdf);
        string content = Regex.Match(pdf, @"stream\n(.*?)\nendstream", RegexOptions.Singleline).Groups[1].Value;
        // The content first flips y and moves the origin to the page top. Then it clips to the
        // page less the 10 mm margins, which is 28.35 points.
        Assert.StartsWith("1 0 0 -1 0 595.28 cm", content);
        Assert.Matches(@"q 28.35 28.35 [\d.]+ [\d.]+ re W n", content);
        foreach (string op in new[] { " m\n", " l\n", "\nS\n", "\nf*\n", " RG\n", " rg\n", " w\n" })
            Assert.Contains(op, content);
        // Exporting all layouts must leave the image on layout 0.
        Assert.Equal(0, image.CurrentLayoutIndex);
    }

    [Fact]
    public void ObjectsOfSeveralPagesAndImagesAreCrossReferenced()
    {
        Cgm.PdfDocument doc = new Cgm.PdfDocument();
        using (Bitmap bmp = new Bitmap(3, 2))
        {
            int im = doc.AddImage(bmp, false, true, Color.White);
            doc.AddPage(100, 200, "0 0 m 10 10 l S", new int[0]);
            doc.AddPage(200, 100, "q 1 0 0 1 0 0 cm /Im" + im + " Do Q", new[] { im });
        }
        MemoryStream ms = new MemoryStream();
        doc.Save(ms);
        string pdf = Encoding.GetEncoding(28591).GetString(ms.ToArray());
        CheckXref(pdf);
        // With one image and two pages, the test expects the image to be object 4 and the pages to
        // be objects 6 and 8.
        Assert.Contains("/Kids\n[6 0 R 8 0 R]\n/Count 2", pdf);
        Assert.Contains("/XObject << /Im4 4 0 R >>", pdf);
        // "0 0 m 10 10 l S" is 15 characters, which matches /Length.
        Assert.Contains("/Length 15 >>\nstream\n0 0 m 10 10 l S\nendstream", pdf);
    }

    [Fact]
    public void PageMarginsAndLineWeightsGoFromMillimetresToPoints()
    {
        CADImage image = new CADImage();
        CADLine line = new CADLine { Point = new DPoint(0, 0, 0), Point1 = new DPoint(10, 5, 0), LineWeight = 1.0 };
        image.Converter.Loads(line);
        image.Converter.ModelLayout.AddEntity(line);
        image.GetExtents();
        Action<PDFExportSettings> page = s =>
        {
            s.PageWidth = 100;
            s.PageHeight = 50;
            s.Margins = new PDFMargins(10, 5, 0, 0, true);
            s.Centered = false;
            s.LineWeightScale = 2;
        };
        string pdf = Export(image, page);
        // 100 × 50 mm is 283.46 × 141.73 points, and the margins of 10 and 5 mm are 28.346 and
        // 14.173.
        Assert.Contains("/MediaBox [0 0 283.46 141.73]", pdf);
        Assert.Contains("q 28.346 14.173 ", pdf);
        // A line weight of 1 mm times LineWeightScale 2 is 2 mm, which is 5.669 points. With
        // IsShowLineWeight off, the width falls to 0.
        Assert.Contains("\n5.669 w\n", pdf);
        Assert.Contains("\n0 w\n", Export(image, s => { page(s); s.IsShowLineWeight = false; }));
    }
}
