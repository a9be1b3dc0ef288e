/*
 * Runs the web handler's commands against the CADView engine. The constructor switches the static
 * DrawingManager.EngineType to CADView and Dispose restores the previous value, so every test in
 * the class sees the same engine. The "DrawingManager" collection keeps xUnit from running these
 * tests in parallel with others that change that shared static.
 */
using System;
using System.IO;
using WebCAD;
using WebCAD.Engines;
using Xunit;

/// <summary>
/// The CADView engine over the cadview.dll stand-in (stubs/cadview), through the handler's commands
/// </summary>
[Collection("DrawingManager")]
public class CADViewTests : IDisposable
{
    private readonly Type engine = DrawingManager.EngineType;

    public CADViewTests()
    {
        DrawingManager.EngineType = typeof(CADView);
    }
    public void Dispose()
    {
        DrawingManager.EngineType = engine;
    }
    private static string Open(string file, out string body)
    {
        int status;
        body = WebCADHandlerTests.Run("jsapiopen", "file=" + file, out status);
        // The reply has the form {"id":"X",...}, and splitting on quotes gives "{", "id", ":",
        // "X", so index 3 is the new drawing's id.
        return body.Split('"')[3];
    }

    [Fact]
    public void OpensADrawingAndAnswersItsLayersInArgb()
    {
        string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dxf");
        // A minimal DXF: one empty HEADER section followed by EOF.
        File.WriteAllText(file, "0\nSECTION\n2\nHEADER\n0\nENDSEC\n0\nEOF\n");
        string body, id = Open(file, out body);
        Assert.Equal("{\"id\":\"" + id + "\",\"layout\":0,\"name\":\"" + Path.GetFileName(file) + "\"}", body);
        int status;
        Assert.Equal("true", WebCADHandlerTests.Run("layerc", "id=" + id + "&handle=0&color=%23ff8000", out status));
        // "%23" is the URL form of '#', and #ff8000 comes back as ARGB 0xFFFF8000, which as a
        // signed int is -32768.
        Assert.Equal("[{\"Name\":\"0\",\"Handle\":0,\"Color\":-32768,\"Visible\":true}]", WebCADHandlerTests.Run("layers", "id=" + id, out status));
    }

    [Fact]
    public void AnUnreadableFileGivesTheEnginesFileNotFound()
    {
        // The random file name is never created, so the engine cannot read it and records its own
        // file-not-found error.
        string body, id = Open(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dxf"), out body);
        CADEngineError error = Assert.IsType<CADEngineError>(DrawingManager.Get(id).Drawing.Error);
        Assert.Equal(CADEngineError.ERROR_CAD_FILE_NOT_FOUND, error.ErrorCode);
    }

    [Fact]
    public void RegistrationThroughTheEngineIsRefused()
    {
        Assert.Equal(0, CADControl.Register("user", "user@example.com", "0000-0000-0000"));
    }
}
