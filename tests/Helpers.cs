using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CADImport;

/// <summary>
/// What the test classes share: the repository's files (the root is found from the test assembly's folder up),
/// loading a drawing, DXF text, a box rounded for comparison and an entity added to a drawing built in code
/// </summary>
internal static class Helpers
{
    internal static readonly string Root = FindRoot();
    /// <summary>
    /// The site's drawing: LINE (0,0)-(200,0), LINE (200,0)-(200,120), CIRCLE (50,60) r 20, ARC, TEXT, POLYLINE, INSERT
    /// </summary>
    internal static readonly string SampleDxf = Site("sample.dxf");

    private static string FindRoot()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "002_CADImport")))
            dir = Path.GetDirectoryName(dir);
        return dir;
    }

    /// <summary>A drawing of the site (001_WebCAD/site/drawings)</summary>
    internal static string Site(string name)
    {
        return Path.Combine(Root, "001_WebCAD", "site", "drawings", name);
    }

    /// <summary>A file of tests/data</summary>
    internal static string Data(string name)
    {
        return Path.Combine(Root, "tests", "data", name);
    }

    /// <summary>A shared sample drawing (../shared/samples/dwg)</summary>
    internal static string Dwg(string name)
    {
        return Path.Combine(Root, "..", "shared", "samples", "dwg", name);
    }

    /// <summary>A new temporary file name with the extension ext</summary>
    internal static string Temp(string ext)
    {
        return Path.Combine(Path.GetTempPath(), "Tests_" + Guid.NewGuid().ToString("N") + ext);
    }

    internal static CADImage Load(string file)
    {
        CADImage image = CADImage.CreateImageByExtension(file);
        image.LoadFromFile(file);
        return image;
    }

    internal static CADImage Load(string extension, byte[] data)
    {
        CADImage image = CADImage.CreateImageByExtension("x" + extension);
        image.LoadFromStream(new MemoryStream(data));
        return image;
    }

    /// <summary>DXF text of code, value pairs</summary>
    internal static byte[] Dxf(Encoding encoding, params object[] pairs)
    {
        StringBuilder s = new StringBuilder();
        for (int i = 0; i < pairs.Length; i += 2)
            s.Append(pairs[i]).Append('\n').Append(Convert.ToString(pairs[i + 1], CultureInfo.InvariantCulture)).Append('\n');
        return encoding.GetBytes(s.ToString());
    }

    /// <summary>left, bottom, right, top rounded to digits</summary>
    internal static double[] Box(DRect r, int digits = 3)
    {
        return new[] { r.left, r.bottom, r.right, r.top }.Select(v => Math.Round(v, digits)).ToArray();
    }

    /// <summary>Adds e on the layer named layer to owner (a layout or a block) of conv</summary>
    internal static void Add(CADConverter conv, CADEntity owner, CADEntity e, string layer)
    {
        e.Layer = conv.LayerByName(layer);
        conv.Loads(e);
        conv.SetHandle(e);
        owner.AddEntity(e);
    }
}
