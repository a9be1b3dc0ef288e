using System.IO;
using System.Web;
using System.Web.Hosting;
using WebCAD;
using Xunit;

public class WebCADHandlerTests
{
    /// <summary>
    /// Run builds an in-memory context for /draw/&lt;command&gt; with the given query, written
    /// without a leading question mark. The response writes into a StringWriter, so the body comes
    /// back as a string and the status code through the out parameter.
    /// </summary>
    internal static string Run(string command, string query, out int status)
    {
        StringWriter output = new StringWriter();
        HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/draw/" + command, query), new HttpResponse(output));
        new CADHandler().ProcessRequest(context);
        status = context.Response.StatusCode;
        return output.ToString();
    }

    [Fact]
    public void IsAliveAnswersTrueWithoutAnError()
    {
        int status;
        Assert.Equal("true", Run("isalive", "", out status));
        Assert.Equal(200, status);
    }

    [Fact]
    public void SourcesListsTheDrawingsFolder()
    {
        // A fresh folder named by GetRandomFileName holds only plan.dxf, so the listing must be a
        // one-entry JSON array. SourcesDir is static and stays pointed here after the test.
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "plan.dxf"), "0\nEOF\n");
        DrawingManager.SourcesDir = dir;
        int status;
        Assert.Equal("[\"plan.dxf\"]", Run("sources", "", out status));
    }

    /// <summary>
    /// Serves draw/isalive with is_cross=true and reports the given Origin header. It keeps only
    /// the Access-Control-Allow-Origin value the handler sends back.
    /// </summary>
    private class CrossOriginRequest : SimpleWorkerRequest
    {
        private readonly string origin;
        internal string AllowedOrigin;
        public CrossOriginRequest(string origin) : base("/", Path.GetTempPath(), "draw/isalive", "is_cross=true", new StringWriter())
        {
            this.origin = origin;
        }
        public override string[][] GetUnknownRequestHeaders()
        {
            return new[] { new[] { "Origin", origin } };
        }
        public override string GetUnknownRequestHeader(string name)
        {
            return name == "Origin" ? origin : null;
        }
        public override void SendUnknownResponseHeader(string name, string value)
        {
            if (name == "Access-Control-Allow-Origin")
                AllowedOrigin = value;
        }
    }

    [Fact]
    public void OnlyAllowedSitesReadCrossOrigin()
    {
        DrawingManager.CORSOrigins = new[] { "http://viewer.example" };
        foreach (string origin in new[] { "http://viewer.example", "http://other.example" })
        {
            CrossOriginRequest request = new CrossOriginRequest(origin);
            HttpContext context = new HttpContext(request);
            new CADHandler().ProcessRequest(context);
            // Headers reach SendUnknownResponseHeader only when the response is flushed. Without
            // this call, AllowedOrigin would stay null for both origins.
            context.Response.Flush();
            Assert.Equal(origin == "http://viewer.example" ? origin : null, request.AllowedOrigin);
        }
    }

    [Fact]
    public void UnknownDrawingAnswers400()
    {
        int status;
        string body = Run("layers", "id=nosuchdrawing", out status);
        Assert.Equal(400, status);
        Assert.Contains("Unknown drawing id", body);
        // The error body is checked for the message text and for a StackTrace field that holds a
        // JSON array.
        Assert.Contains("\"StackTrace\":[", body);
    }
}
