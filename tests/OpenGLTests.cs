/*
 * Feeds contours to OpenGLTesselator under the odd winding rule and checks the triangle buffer it
 * returns. The checks cover the vertex count, the total area, triangles that must not lie in a
 * hole, a self-crossing outline, and a large input while garbage collections run.
 */
using System;
using CADImport;
using OpenGL;
using OpenGL.Math;
using OpenGL.Tesselator;
using Xunit;

public class OpenGLTests
{
    /// <summary>
    /// Turns a flat list of x, y pairs into one contour, so the list must have an even length.
    /// </summary>
    private static CADCollection<CAD2DPoint> Loop(params double[] xy)
    {
        CADCollection<CAD2DPoint> loop = new CADCollection<CAD2DPoint>();
        for (int i = 0; i < xy.Length; i += 2)
            loop.Add(new CAD2DPoint(xy[i], xy[i + 1]));
        return loop;
    }

    [Fact]
    public void TessellatesPolygonWithHoleIntoTrianglesCoveringItsArea()
    {
        CADCollection<CADCollection<CAD2DPoint>> contours = new CADCollection<CADCollection<CAD2DPoint>>();
        // A 10 × 10 square with a 4 × 4 hole from 3 to 7. Under the odd rule the hole stays empty,
        // leaving 100 − 16 = 84.
        contours.Add(Loop(0, 0, 10, 0, 10, 10, 0, 10));
        contours.Add(Loop(3, 3, 3, 7, 7, 7, 7, 3));
        OpenGLTesselator tesselator = new OpenGLTesselator(contours);
        tesselator.TessWindingRule = TessWinding.TessWindingOdd;
        tesselator.Tesselate();
        Vector3d[] v = tesselator.vertexTess.GetBuffer();
        Assert.Equal(BeginMode.Triangles, tesselator.mode);
        // Eight corners and one hole need at least 8 + 2 − 2 = 8 triangles, so at least 24
        // vertices, and the buffer holds whole triangles only.
        Assert.True(v.Length >= 24 && v.Length % 3 == 0, "vertices: " + v.Length);
        double area = 0;
        for (int i = 0; i < v.Length; i += 3)
        {
            area += Math.Abs(Vector3d.Cross(v[i + 1] - v[i], v[i + 2] - v[i]).Z) / 2;
            double cx = (v[i].X + v[i + 1].X + v[i + 2].X) / 3, cy = (v[i].Y + v[i + 1].Y + v[i + 2].Y) / 3;
            // Tests the centroid of each triangle, which is enough to catch any triangle placed
            // inside the hole.
            Assert.False(cx > 3 && cx < 7 && cy > 3 && cy < 7, "triangle inside the hole at " + cx + ", " + cy);
        }
        Assert.Equal(100 - 16, area, 6);
        tesselator.Dispose();
        // a bow tie: its edges cross at (5,5), where the combine callback makes the vertex
        contours = new CADCollection<CADCollection<CAD2DPoint>>();
        contours.Add(Loop(0, 0, 10, 10, 10, 0, 0, 10));
        tesselator = new OpenGLTesselator(contours);
        tesselator.TessWindingRule = TessWinding.TessWindingOdd;
        tesselator.Tesselate();
        v = tesselator.vertexTess.GetBuffer();
        area = 0;
        // The bound i + 2 stops the loop before a partial triple at the end of the buffer.
        for (int i = 0; i + 2 < v.Length; i += 3)
            area += Math.Abs(Vector3d.Cross(v[i + 1] - v[i], v[i + 2] - v[i]).Z) / 2;
        // The bow tie splits at (5,5) into two triangles of area 25 each.
        Assert.Equal(50, area, 6);
        tesselator.Dispose();
    }

    [Fact]
    public void LargeRingKeepsItsVerticesWhileCollectionsRun()
    {
        const int n = 20000;
        CADCollection<CADCollection<CAD2DPoint>> contours = new CADCollection<CADCollection<CAD2DPoint>>();
        // Two rings with radii 100 and 50 and 20000 points each; the inner ring is the hole under
        // the odd rule.
        for (int r = 100; r >= 50; r -= 50)
        {
            CADCollection<CAD2DPoint> loop = new CADCollection<CAD2DPoint>();
            for (int i = 0; i < n; i++)
                loop.Add(new CAD2DPoint(r * Math.Cos(2 * Math.PI * i / n), r * Math.Sin(2 * Math.PI * i / n)));
            contours.Add(loop);
        }
        OpenGLTesselator tesselator = new OpenGLTesselator(contours);
        tesselator.TessWindingRule = TessWinding.TessWindingOdd;
        int collections = GC.CollectionCount(0);
        tesselator.Tesselate();
        // The count of gen-0 collections must rise during Tesselate, so the check below runs on a
        // buffer built while collections took place.
        Assert.True(GC.CollectionCount(0) > collections, "no collection ran during the tessellation");
        foreach (Vector3d v in tesselator.vertexTess.GetBuffer())
            Assert.InRange(Math.Sqrt(v.X * v.X + v.Y * v.Y), 49.999, 100.001);
    }
}
