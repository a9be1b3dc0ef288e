/*
 * Each test loads the sample drawing with selection enabled and draws it once into an 800x600
 * bitmap, so pixel-to-drawing mapping and selection data exist before any pick. The tests then act
 * through pixels from GetPoint, the way a mouse would. The sample's first line runs from (0,0) to
 * (200,0), its circle is the third entity, and the polyline with a bulge arc is the sixth. Undo
 * and Redo are checked after the edits that record them.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Registration;
using CADImport;
using CADImport.FaceModule;
using CADImport.FaceModule.SnapModule;
using CADImport.Professional;
using Xunit;

/// <summary>
/// Editing: selection and hit test, grips with undo and redo, entity creation, trim, snap, property grid.
/// The drawing is Helpers.SampleDxf.
/// </summary>
public class EditingTests
{
    /// <summary>
    /// A bare Control subclass that exposes the protected OnMouseMove, so a test can feed mouse
    /// moves to the creator bound to it without showing a window.
    /// </summary>
    private class Box : Control
    {
        public void Move(int x, int y)
        {
            OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
        }
    }

    private static CADImage Load()
    {
        CADImage image = Helpers.Load(Helpers.SampleDxf);
        // Set before the first Draw, which is what fills the selection bitmap.
        image.SelectionMode = SelectionEntityMode.Enabled;
        Draw(image, new RectangleF(0, 0, 800, 600));
        return image;
    }

    /// <summary>Draws the drawing (and fills the selection bitmap) as a control's paint does</summary>
    private static void Draw(CADImage image, RectangleF rect)
    {
        using (Bitmap bmp = new Bitmap(800, 600))
        using (Graphics g = Graphics.FromImage(bmp))
            image.Draw(g, rect);
    }

    private static T Entity<T>(CADImage image, int index) where T : CADEntity
    {
        return (T)image.CurrentLayout.Entities[index];
    }

    /// <summary>
    /// Adding a line to the layout alone gives it no handle. SetHandle assigns one, and the tests
    /// use handles to look entities up and to tell trimmed pieces apart.
    /// </summary>
    private static CADLine AddLine(CADImage image, DPoint a, DPoint b)
    {
        CADLine line = new CADLine { Point = a, Point1 = b, Layer = image.CurrentLayer };
        image.CurrentLayout.Entities.Add(line);
        image.Converter.SetHandle(line);
        image.Converter.Loads(line);
        return line;
    }

    private static void Near(DPoint expected, DPoint actual)
    {
        // Points match when they are within 1E-6 drawing units.
        Assert.True(DPoint.Distance(expected, actual) < 1E-6, "expected " + expected + ", got " + actual);
    }

    [Fact]
    public void ClickSelectsTheEntityUnderIt()
    {
        CADImage image = Load();
        // (100,0) is the middle of the first line. The click selects it, and its grip list holds
        // two markers, one per end.
        Point p = image.GetPoint(new DPoint(100, 0, 0));
        Assert.True(image.Select(p.X, p.Y));
        Assert.Same(Entity<CADLine>(image, 0), image.SelectedEntities.Single());
        Assert.True(image.SelectedEntities[0].Selected);
        Assert.Equal(2, image.Selector.Markers.Values.Single().Count);
        // (120,60) is empty space, so the click returns false and leaves nothing selected.
        p = image.GetPoint(new DPoint(120, 60, 0));
        Assert.False(image.Select(p.X, p.Y));
        Assert.Equal(0, image.SelectEntitiesCount);
    }

    [Fact]
    public void DraggedGripMovesTheLineEndWithUndoAndRedo()
    {
        CADImage image = Load();
        CADLine line = Entity<CADLine>(image, 0);
        Point p = image.GetPoint(new DPoint(100, 0, 0));
        image.Select(p.X, p.Y);
        // Redraws with the kept matrix (empty rect) so that the selected line's grips are drawn
        // before one is picked.
        Draw(image, RectangleF.Empty);
        p = image.GetPoint(line.Point1);
        // A pick a few pixels off the end still takes its grip. MoveMarker then shifts it by 30 in
        // Y, from (200,0) to (200,30).
        image.Select(p.X - 2, p.Y + 1);
        image.MoveMarker(0, 30, 0);
        // The line is looked up by handle after each step, so the check follows whatever object
        // the converter holds for that handle after undo and redo.
        Near(new DPoint(200, 30, 0), ((CADLine)image.Converter.Entities[line.Handle]).Point1);
        image.Undo();
        Near(new DPoint(200, 0, 0), ((CADLine)image.Converter.Entities[line.Handle]).Point1);
        image.Redo();
        Near(new DPoint(200, 30, 0), ((CADLine)image.Converter.Entities[line.Handle]).Point1);
    }

    [Fact]
    public void CreatorDrawsALineWithTwoClicks()
    {
        CADImage image = Load();
        // Snap is off so that the clicked points are not pulled onto nearby geometry.
        image.EnableSnap = false;
        Box box = new Box { Size = new Size(800, 600) };
        EntitiesCreator creator = new EntitiesCreator(box, Color.Red) { Image = image };
        // The creator turns pixels into drawing coordinates only through this handler.
        creator.GetRealPointEvent += (x, y, snap) => image.GetCADCoords(x, y);
        creator.EnableCreator(CreatorType.Line);
        Point a = image.GetPoint(new DPoint(10, 90, 0)), b = image.GetPoint(new DPoint(100, 90, 0));
        // The first click fixes the start, the move drags the rubber line, and the second click
        // ends the line and turns the creator off.
        creator.BeginEntity(MouseButtons.Left, a.X, a.Y);
        box.Move(b.X, b.Y);
        creator.BeginEntity(MouseButtons.Left, b.X, b.Y);
        CADLine line = (CADLine)image.CurrentLayout.Entities.Last();
        Assert.Equal(8, image.CurrentLayout.Entities.Count);
        // A tolerance of 0.5 allows for rounding to whole pixels.
        Assert.True(DPoint.Distance(new DPoint(10, 90, 0), line.Point) < 0.5 && DPoint.Distance(new DPoint(100, 90, 0), line.Point1) < 0.5);
        Assert.NotEqual(0UL, line.Handle);
        Assert.False(creator.Enabled);
        image.Undo();
        Assert.Equal(7, image.CurrentLayout.Entities.Count);
    }

    [Fact]
    public void TrimCutsALineAtACircle()
    {
        CADImage image = Load();
        CADLine line = AddLine(image, new DPoint(10, 60, 0), new DPoint(100, 60, 0));
        // The circle, crossed by the new line at x = 30 and x = 70 on y = 60, is selected as the
        // cutting edge before the tool is activated.
        image.Selector.SelectEntityExt(Entity<CADCircle>(image, 2));
        TrimTool tool = new TrimTool(image, null);
        Assert.True(tool.ActivateTool());
        // The pick at (45,60.5) lies between the two cuts, so the middle is removed. The original
        // line keeps 10 to 30, and a new line with its own handle takes 70 to 100.
        Assert.True(tool.Trim(line, new DPoint(45, 60.5, 0)));
        CADLine rest = (CADLine)image.CurrentLayout.Entities.Last();
        Near(new DPoint(10, 60, 0), line.Point);
        Near(new DPoint(30, 60, 0), line.Point1);
        Near(new DPoint(70, 60, 0), rest.Point);
        Near(new DPoint(100, 60, 0), rest.Point1);
        Assert.NotEqual(line.Handle, rest.Handle);
        // The trim is undone in two steps. Together they restore the original end and remove the
        // second piece.
        image.Undo();
        image.Undo();
        Near(new DPoint(100, 60, 0), ((CADLine)image.Converter.Entities[line.Handle]).Point1);
        Assert.DoesNotContain(rest, image.CurrentLayout.Entities);
    }

    [Fact]
    public void SnapFindsEndAndMiddlePoints()
    {
        CADImage image = Load();
        Point p = image.GetPoint(new DPoint(200, 0, 0));
        // A pointer 3 px left of and 2 px below (200,0) snaps to that end point.
        image.DrawSnapTrace(p.X - 3, p.Y + 2);
        Assert.Equal(SnapMode.EndPoint, image.SnapCurrent);
        Near(new DPoint(200, 0, 0), image.SnapRealPoint);
        p = image.GetPoint(new DPoint(100, 0, 0));
        image.DrawSnapTrace(p.X + 3, p.Y);
        Assert.Equal(SnapMode.MidPoint, image.SnapCurrent);
        Near(new DPoint(100, 0, 0), image.SnapRealPoint);
        // With midpoint snapping off, the same pointer falls back to the nearest point on the
        // object. The empty spot (120,40) then gives -1, meaning no snap.
        image.SnapOptions.DisableOption(SnapMode.MidPoint);
        image.DrawSnapTrace(p.X + 3, p.Y);
        Assert.Equal(SnapMode.Object, image.SnapCurrent);
        p = image.GetPoint(new DPoint(120, 40, 0));
        image.DrawSnapTrace(p.X, p.Y);
        Assert.Equal((SnapMode)(-1), image.SnapCurrent);
    }

    [Fact]
    public void PropertyGridWrapperWritesToTheEntity()
    {
        CADImage image = Load();
        // This is the static image the wrappers work against, and it must be set before any
        // wrapper is created.
        ObjEntity.cadImage = image;
        CADLine line = Entity<CADLine>(image, 0);
        LineEntity wrapper = (LineEntity)CADImportFace.CreateObjEntity(line);
        Assert.Equal("WALLS", wrapper.Layer);
        // Setting Y on the wrapper's start point writes straight through, moving line.Point from
        // (0,0) to (0,15).
        wrapper.Start_point.Y = 15;
        Near(new DPoint(0, 15, 0), line.Point);
        wrapper.Layer = "NOTES";
        Assert.Equal("NOTES", line.Layer.Name);
        // CreateObjEntity picks the wrapper class from the entity's type.
        Assert.IsType<CircleProperties>(CADImportFace.CreateObjEntity(Entity<CADCircle>(image, 2)));
        Assert.IsType<ArcEntity>(CADImportFace.CreateObjEntity(Entity<CADArc>(image, 3)));
        Assert.IsType<InsertEntity>(CADImportFace.CreateObjEntity(Entity<CADInsert>(image, 6)));
    }

    [Fact]
    public void TrimFindsArcAndCircleIntersections()
    {
        CADImage image = Load();
        CADCircle circle = Entity<CADCircle>(image, 2);
        CADLine edge = AddLine(image, new DPoint(50, 0, 0), new DPoint(50, 100, 0));
        // a circle cut by a line through its centre becomes the half away from the pick
        Assert.True(Trimmer.GetTrimmer(image, edge).Trim(circle, new DPoint(30, 60, 0)));
        CADArc arc = (CADArc)image.CurrentLayout.Entities[2];
        Assert.Equal(circle.Handle, arc.Handle);
        Assert.Equal(new[] { 270.0, 90.0 }, new[] { Math.Round(arc.StartParam, 6), Math.Round(arc.EndParam, 6) });
        // the polyline's bulge arc (centre (80,25), radius 15) cuts a line exactly on the arc
        CADLine line = AddLine(image, new DPoint(70, 25, 0), new DPoint(120, 25, 0));
        // The line crosses the bulge arc only at x = 80 + 15 = 95. The pick at 110 lies beyond
        // that point, so the line's end is cut back to 95.
        Assert.True(Trimmer.GetTrimmer(image, Entity<CADPolyLine>(image, 5)).Trim(line, new DPoint(110, 25, 0)));
        Near(new DPoint(95, 25, 0), line.Point1);
        // no intersection: nothing to trim
        CADLine apart = AddLine(image, new DPoint(0, 130, 0), new DPoint(10, 130, 0));
        Assert.False(Trimmer.GetTrimmer(image, edge).Trim(apart, new DPoint(5, 130, 0)));
    }
}
