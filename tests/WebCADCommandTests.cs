using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using Xunit;
using static Helpers;

/// <summary>
/// The viewer's commands on the CADNet engine (CADImport) through CADHandler, on the site's drawings
/// </summary>
[Collection("DrawingManager")]
public class WebCADCommandTests
{
    private static string Ask(string command, string query)
    {
        int status;
        string body = WebCADHandlerTests.Run(command, query, out status);
        Assert.True(status == 200, command + ": " + body);
        return body;
    }
    private static object Json(string command, string id, string query = "")
    {
        return new JavaScriptSerializer().DeserializeObject(Ask(command, "id=" + id + "&" + query));
    }
    private static object Field(object json, string name)
    {
        return ((Dictionary<string, object>)json)[name];
    }
    /// <summary>
    /// Opens the drawing and fits it to 800x600; answers its id
    /// </summary>
    private static string Open(string name)
    {
        string id = (string)Field(Json("jsapiopen", "", "file=" + HttpUtility.UrlEncode(Site(name))), "id");
        Json("initdrawing", id, "w=800&h=600");
        return id;
    }
    private static Bitmap Image(string id)
    {
        string url = (string)Json("image", id, "w=800&h=600");
        Assert.StartsWith("data:image/png;base64,", url);
        return new Bitmap(new MemoryStream(Convert.FromBase64String(url.Substring(22))));
    }
    /// <summary>
    /// Pixels near the colour c (lines are drawn smoothed)
    /// </summary>
    private static int Count(Bitmap bmp, Color c)
    {
        int n = 0;
        for (int y = 0; y < bmp.Height; y++)
            for (int x = 0; x < bmp.Width; x++)
            {
                Color p = bmp.GetPixel(x, y);
                if (Math.Abs(p.R - c.R) < 96 && Math.Abs(p.G - c.G) < 96 && Math.Abs(p.B - c.B) < 96)
                    n++;
            }
        return n;
    }
    private static string Matrix(object m)
    {
        return string.Join(",", ((object[])m).SelectMany(r => (object[])r).Select(v => Convert.ToDouble(v).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)));
    }

    [Fact]
    public void OpensTheSampleAndDrawsIt()
    {
        string id = Open("sample.dxf");
        using (Bitmap bmp = Image(id))
        {
            Assert.Equal(new Size(800, 600), bmp.Size);
            Assert.True(Count(bmp, Color.Cyan) > 100);      // the circle (colour 4)
            Assert.True(Count(bmp, Color.Yellow) > 100);    // the arc (colour 2)
        }
        string url = (string)Json("saveto", id, "w=400&h=300&format=png");
        using (Bitmap saved = new Bitmap(Path.Combine(WebCAD.DrawingManager.TempDir, Path.GetFileName(url))))
            Assert.Equal(new Size(400, 300), saved.Size);
    }

    [Fact]
    public void ViewCommandsMoveTheDrawingMatrix()
    {
        string id = Open("sample.dxf");
        // 200 x 120 units fitted into 800 x 600 (less a margin), the y axis turned down
        string fit = Matrix(Json("fittowindow", id));
        Assert.Equal("3.995,0,0,0,0,-3.995,0,0,0,0,3.995,0,0,539.7,0,1", fit);
        Assert.Equal("true", Ask("setdrawingmatrix", "id=" + id + "&matrix=2,0,0,0,-2,0,0,0,2,100,500,0"));
        Assert.Equal("2,0,0,0,0,-2,0,0,0,0,2,0,100,500,0,1", Matrix(Json("getdrawingmatrix", id)));
        // the CAD point (100, 60) under the screen point (400, 300)
        object[] m = (object[])Json("getnewmatrix", id, "x=100&y=60&z=0&px=400&py=300&left=0&top=0&width=800&height=600");
        Func<int, double> at = c => 100 * Convert.ToDouble(((object[])m[0])[c]) + 60 * Convert.ToDouble(((object[])m[1])[c]) + Convert.ToDouble(((object[])m[3])[c]);
        Assert.InRange(at(0), 399, 401);
        Assert.InRange(at(1), 299, 301);
        Assert.Equal("{\"min\":[0,0,0],\"max\":[200,120,0]}", Ask("extents", "id=" + id));
        Assert.NotEqual(fit, Matrix(Json("view", id, "mode=1")));
        Assert.Equal("{\"aMode\":0,\"vMode\":2}", Ask("mode", "id=" + id));
    }

    [Fact]
    public void PlanViewAfterAFlatFrontViewIsFittedAgain()
    {
        string id = Open("sample.dxf");
        Json("fittowindow", id);
        Json("view", id, "mode=2");
        // the drawing (200 x 120, centre (100, 60)) at about the fitted scale and place, not a dot
        double[] m = Matrix(Json("view", id, "mode=0")).Split(',').Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        Assert.InRange(m[0], 3.9, 4.0);
        Assert.InRange(100 * m[0] + m[12], 390, 410);
        Assert.InRange(60 * m[5] + m[13], 290, 310);
    }

    [Fact]
    public void LayersAreSwitchedOffAndRecoloured()
    {
        string id = Open("sample.dxf");
        Assert.Equal("[{\"Name\":\"0\",\"Handle\":0,\"Color\":-1,\"Visible\":true},{\"Name\":\"WALLS\",\"Handle\":1,\"Color\":-65536,\"Visible\":true},"
            + "{\"Name\":\"NOTES\",\"Handle\":2,\"Color\":-16776961,\"Visible\":true}]", Ask("layers", "id=" + id));
        Ask("layer", "id=" + id + "&handle=1&visible=false");
        using (Bitmap bmp = Image(id))
            Assert.Equal(0, Count(bmp, Color.Yellow));    // the arc is on WALLS
        Ask("layerc", "id=" + id + "&handle=2&color=%23ff8000");
        Assert.Equal("-32768", Ask("getlayerc", "id=" + id + "&index=2"));
        Ask("layercr", "id=" + id);
        Assert.Equal("-16776961", Ask("getlayerc", "id=" + id + "&index=2"));
        int status;
        Assert.Contains("Index was out of range", WebCADHandlerTests.Run("layer", "id=" + id + "&handle=99&visible=false", out status));
        Assert.Equal(400, status);
    }

    [Fact]
    public void LayoutsSwitchBetweenModelAndPaper()
    {
        string id = Open("layouts.dxf");
        Assert.Equal("[{\"Name\":\"Model\",\"Handle\":0},{\"Name\":\"Layout1\",\"Handle\":1}]", Ask("layouts", "id=" + id));
        Assert.Equal("{\"min\":[0,0,0],\"max\":[297,210,0]}", Ask("box", "id=" + id));
        using (Bitmap bmp = Image(id))
            Assert.True(Count(bmp, Color.Red) > 1000);      // the sheet's frame
        Json("layout", id, "index=0");
        Assert.Equal(100.0, Convert.ToDouble(((object[])Field(Json("box", id), "max"))[0]));
        using (Bitmap bmp = Image(id))
        {
            Assert.Equal(0, Count(bmp, Color.Red));
            Assert.True(Count(bmp, Color.Lime) > 1000);     // the plan
        }
    }

    [Fact]
    public void EntitiesAreFoundByHandleAndByPixel()
    {
        string id = Open("sample.dxf");
        object[] entities = (object[])Json("entities", id);
        Assert.Equal(7, entities.Length);
        Assert.Equal(7, entities.Select(e => (string)Field(e, "handle")).Where(h => h != "0").Distinct().Count());
        string circle = (string)Field(entities[2], "handle");
        Assert.Equal("{\"result\":1,\"box\":{\"Left\":30,\"Top\":80,\"Z1\":0,\"Right\":70,\"Bottom\":40,\"Z2\":0}}", Ask("zoomentity", "id=" + id + "&handle=" + circle));
        Assert.Equal(0, Field(Json("entitybox", id, "handle=FFFF"), "result"));
        Assert.Contains("{\"Key\":\"type\",\"Value\":\"Circle\"}", Ask("selectent", "id=" + id + "&handle=" + circle));
        Assert.Contains("\"block\":\"MARK\"", Ask("inserts", "id=" + id));
        Image(id).Dispose();
        // the circle's left point (30, 60) is drawn at pixel (120, 300)
        Assert.Contains("{\"Key\":\"Radius\",\"Value\":20}", Ask("info", "id=" + id + "&x=120&y=300&unselect=false"));
        Assert.Equal("[]", Ask("info", "id=" + id + "&x=600&y=450&unselect=false"));
        Assert.Equal("true", Ask("unselect", "id=" + id));
        Assert.Equal("true", Ask("mselect", "id=" + id + "&figure=" + HttpUtility.UrlEncode("{\"PolyPoints\":[{\"x\":0,\"y\":0},{\"x\":100,\"y\":0},{\"x\":100,\"y\":90},{\"x\":0,\"y\":90}]}")));
    }

    [Fact]
    public void TextsAreFoundAndPointsSnapped()
    {
        string id = Open("sample.dxf");
        Assert.Contains("\"Text\":\"WebCAD sample\"", Ask("findtext", "id=" + id + "&text=cad&partial=true"));
        Assert.Equal("[]", Ask("findtext", "id=" + id + "&text=cad&partial=true&caseSensitive=true"));
        int status;
        Assert.Contains("Invalid is parameters count", WebCADHandlerTests.Run("findtext", "id=" + id + "&text=", out status));
        Assert.Equal(400, status);
        Image(id).Dispose();
        object snap = Json("snapdata", id, "x=122&y=303&w=800&h=600");
        Assert.True((bool)Field(snap, "isShow"));
        object p = Field(snap, "CADPoint");
        Assert.Equal(new[] { 30.0, 60.0 }, new[] { Convert.ToDouble(Field(p, "X")), Convert.ToDouble(Field(p, "Y")) });
        Assert.Equal("true", Ask("option", "id=" + id + "&name=SnapFlags&value=4"));
        Assert.Equal(4, Field(Json("options", id), "SnapFlags"));
    }

    [Fact]
    public void RedlineIsAddedToTheDrawing()
    {
        string id = Open("sample.dxf");
        string entities = "[{\"entity\":{\"color\":\"#ff0000\",\"PolyPoints\":[{\"x\":10,\"y\":10,\"z\":0},{\"x\":190,\"y\":110,\"z\":0}]}}]";
        string xml = (string)Json("rlsave", id, "entities=" + HttpUtility.UrlEncode(entities));
        Assert.Contains("<cstVertex Point=\"190,110,0\" />", xml);
        var saved = (WebCAD.SGXMLEntitiesSet)new XmlSerializer(typeof(WebCAD.SGXMLEntitiesSet)).Deserialize(new StringReader(xml));
        Assert.Contains(saved.Entities, e => e is WebCAD.SGXMLLWPolyline);
        Assert.Contains("{\"Name\":\"markup\"", Ask("layers", "id=" + id));
        Assert.Equal(8, ((object[])Json("entities", id)).Length);
        // a text turned 90 degrees, and a text object with a font but no text yet
        entities = "[{\"entity\":{\"Text\":\"Up\",\"font\":{\"height\":5,\"style\":{}},\"HAlign\":0,\"VAlign\":0,\"Rotation\":90,"
            + "\"Point\":{\"x\":100,\"y\":50,\"z\":0},\"Point1\":{\"x\":100,\"y\":50,\"z\":0}}},"
            + "{\"entity\":{\"font\":{\"height\":5,\"style\":{}},\"HAlign\":0,\"VAlign\":0,\"Rotation\":0,\"Point\":{\"x\":1,\"y\":1,\"z\":0}}}]";
        Json("rlsave", id, "entities=" + HttpUtility.UrlEncode(entities));
        object box = Field(((object[])Json("entities", id))[8], "box");
        Assert.True(Convert.ToDouble(Field(box, "Top")) - Convert.ToDouble(Field(box, "Bottom")) > Convert.ToDouble(Field(box, "Right")) - Convert.ToDouble(Field(box, "Left")));
        Assert.EndsWith(".dxf", (string)Json("saveasdxf", id));
    }
}
