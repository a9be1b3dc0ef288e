/*
 * Renders painter.dxf into a 400x300 bitmap with CADImage.Draw and checks pixel colours at chosen
 * drawing coordinates. GetPoint maps a drawing point to a pixel through the matrix the last Draw
 * set, so every check has to follow a Draw of the same image. The tests cover entity colours,
 * fitting and reuse of the draw matrix, hidden layers and draw modes.
 */
using System.Drawing;
using CADImport;
using Xunit;
using static Helpers;

public class DrawingTests
{
    private static readonly string Dxf = Data("painter.dxf");

    private static Bitmap Draw(CADImage image, RectangleF rect)
    {
        Bitmap bmp = new Bitmap(400, 300);
        using (Graphics g = Graphics.FromImage(bmp))
            image.Draw(g, rect);
        return bmp;
    }

    private static Color At(Bitmap bmp, CADImage image, double x, double y)
    {
        // This uses the matrix left by the most recent Draw, so a point read before any draw, or
        // after a draw with a different rectangle, lands on other pixels.
        Point p = image.GetPoint(new DPoint(x, y, 0));
        return bmp.GetPixel(p.X, p.Y);
    }

    private static void Rgb(int r, int g, int b, Color c)
    {
        Assert.Equal(new[] { r, g, b }, new int[] { c.R, c.G, c.B });
    }

    [Fact]
    public void DrawsEntitiesInTheirColoursAndPlaces()
    {
        CADImage image = Load(Dxf);
        using (Bitmap bmp = Draw(image, new RectangleF(0, 0, 400, 300)))
        {
            Rgb(0, 255, 0, At(bmp, image, 85, 85));      // solid hatch, layer FILL (green)
            Rgb(255, 0, 0, At(bmp, image, 185, 12));     // SOLID, red
            Rgb(255, 0, 255, At(bmp, image, 110, 30));   // LWPOLYLINE of width 2, magenta
            Rgb(255, 255, 255, At(bmp, image, 40, 85));  // inside the circle: background
            // Drawing Y grows upward while pixel Y grows downward, so the upper-left corner
            // (10,113) gets the smaller pixel Y and the loops below run from a to b.
            Point a = image.GetPoint(new DPoint(10, 113, 0)), b = image.GetPoint(new DPoint(70, 105, 0));
            int blue = 0;
            // Text has no single solid pixel to test, so the loops count strongly blue pixels (B >
            // 200, R < 100) in the box around it.
            for (int x = a.X; x <= b.X; x++)
                for (int y = a.Y; y <= b.Y; y++)
                    if (bmp.GetPixel(x, y).B > 200 && bmp.GetPixel(x, y).R < 100)
                        blue++;
            Assert.True(blue > 100, "text 'Painter test' (blue) is drawn: " + blue);
        }
    }

    [Fact]
    public void DrawMatrixFitsTheDrawingAndIsKeptForEmptyRectangle()
    {
        CADImage image = Load(Dxf);
        Draw(image, new RectangleF(10, 20, 380, 260)).Dispose();
        // The rect's last pixel column is 10+380-1 = 389 and its last row is 20+260-1 = 279. Both
        // corners must fall inside it, and fitting must fill at least one of the two axes.
        Point tl = image.GetPoint(new DPoint(0, 120, 0)), br = image.GetPoint(new DPoint(200, -32, 0));
        Assert.True(tl.X >= 10 && br.X <= 389 && tl.Y >= 20 && br.Y <= 279);
        Assert.True(tl.X == 10 && br.X == 389 || tl.Y == 20 && br.Y == 279);
        // GetCADCoords inverts GetPoint, so the top-left pixel maps back to (0,120) to the nearest
        // unit.
        DPoint back = image.GetCADCoords(tl.X, tl.Y);
        Assert.Equal(0, back.X, 0);
        Assert.Equal(120, back.Y, 0);

        CADMatrix m = image.Painter.DrawMatrix;
        // Raising Data[12] by 50 shifts every mapped X by 50 pixels, as the assertion below
        // checks.
        m.Data[12] += 50;
        // An empty rectangle makes Draw keep the existing matrix instead of fitting again, so the
        // shift survives the redraw.
        using (Bitmap bmp = Draw(image, RectangleF.Empty))
        {
            Point p = image.GetPoint(new DPoint(85, 85, 0));
            Assert.Equal(tl.X + 50, image.GetPoint(new DPoint(0, 120, 0)).X);
            Rgb(0, 255, 0, bmp.GetPixel(p.X, p.Y));
        }
    }

    [Fact]
    public void HiddenLayerIsNotDrawn()
    {
        CADImage image = Load(Dxf);
        // With layer FILL hidden, the hatch point shows the white background.
        image.Converter.LayerByName("FILL").Visible = false;
        using (Bitmap bmp = Draw(image, new RectangleF(0, 0, 400, 300)))
            Rgb(255, 255, 255, At(bmp, image, 85, 85));
    }

    [Fact]
    public void DrawModesChangeColours()
    {
        CADImage image = Load(Dxf);
        image.DrawMode = CADDrawMode.Black;
        using (Bitmap bmp = Draw(image, new RectangleF(0, 0, 400, 300)))
        {
            Rgb(0, 0, 0, At(bmp, image, 85, 85));
            Rgb(0, 0, 0, At(bmp, image, 185, 12));
        }
        // Gray gives different grey levels to the green hatch and the red solid, so the mode keeps
        // the difference between colours rather than painting one flat grey.
        image.DrawMode = CADDrawMode.Gray;
        using (Bitmap bmp = Draw(image, new RectangleF(0, 0, 400, 300)))
        {
            Rgb(150, 150, 150, At(bmp, image, 85, 85));
            Rgb(76, 76, 76, At(bmp, image, 185, 12));
        }
    }
}
