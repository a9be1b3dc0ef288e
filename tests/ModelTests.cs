using System;
using System.Drawing;
using CADImport;
using CADImport.FaceModule;
using Xunit;

public class ModelTests
{
    private static T Add<T>(CADConverter conv, T e) where T : CADEntity
    {
        conv.Loads(e);
        conv.SetHandle(e);
        conv.Layouts[0].AddEntity(e);
        return e;
    }

    private static void OnCircle(DPoint p, DPoint c, double r)
    {
        Assert.Equal(r, DPoint.Distance(p, c), 6);
    }

    [Fact]
    public void DrawingBuiltInCode()
    {
        CADConverter conv = new CADConverter();
        CADLayer walls = conv.LayerByName("Walls");
        walls.Color = Color.Red;

        CADLine line = new CADLine();
        line.Point = new DPoint(0, 0, 0);
        line.Point1 = new DPoint(10, 0, 0);
        line.Layer = walls;
        Add(conv, line);

        CADCircle circle = new CADCircle();
        circle.Point = new DPoint(20, 0, 0);
        circle.Radius = 5;
        Add(conv, circle);

        CADArc arc = new CADArc();
        arc.Point = new DPoint(0, 20, 0);
        arc.Radius = 2;
        arc.StartParam = 0;
        arc.EndParam = 90;
        Add(conv, arc);

        CADLWPolyLine poly = new CADLWPolyLine();
        poly.AddEntity(new CADVertex { Point = new DPoint(30, 0, 0), Bulge = 1 });
        poly.AddEntity(new CADVertex { Point = new DPoint(34, 0, 0) });
        Add(conv, poly);

        CADBlock block = new CADBlock();
        block.Name = "Door";
        CADLine leaf = new CADLine();
        leaf.Point = new DPoint(0, 0, 0);
        leaf.Point1 = new DPoint(1, 0, 0);
        conv.Loads(leaf);
        block.AddEntity(leaf);
        conv.GetSection(ConvSection.Blocks).AddEntity(block);
        conv.Loads(block);
        CADInsert insert = new CADInsert();
        insert.Block = conv.BlockByName("DOOR");
        insert.Point = new DPoint(40, 0, 0);
        insert.Scale = new DPoint(3, 3, 1);
        Add(conv, insert);

        CADText text = new CADText();
        text.Text = "Hello";
        text.Height = 2.5;
        text.Point = new DPoint(0, 30, 0);
        Add(conv, text);

        conv.DoExtents();
        DRect box = conv.Layouts[0].Box;
        Assert.Equal(0, box.left, 6);
        Assert.Equal(43, box.right, 6);
        Assert.Equal(-5, box.bottom, 6);
        Assert.True(box.top > 32);

        Assert.Equal("Walls", ((CADLayer)conv.Layers[0]).Name);
        Assert.Same(block, conv.BlockByName("door"));
        Assert.Same(arc, conv.Entities[arc.Handle]);
        Assert.Equal(new DPoint(2, 20, 0), arc.StartPoint);
        OnCircle(arc.EndPoint, new DPoint(0, 20, 0), 2);
        foreach (DPoint p in poly.PolyPoints)
            OnCircle(p, new DPoint(32, 0, 0), 2);
    }

    [Fact]
    public void InsertBoxGoesThroughItsMatrix()
    {
        CADConverter conv = new CADConverter();
        CADBlock block = new CADBlock();
        block.Name = "B";
        block.Offset = new DPoint(1, 0, 0);
        CADLine l = new CADLine();
        l.Point = new DPoint(1, 0, 0);
        l.Point1 = new DPoint(3, 0, 0);
        conv.Loads(l);
        block.AddEntity(l);
        conv.GetSection(ConvSection.Blocks).AddEntity(block);
        conv.Loads(block);
        CADInsert ins = new CADInsert();
        ins.Block = block;
        ins.Point = new DPoint(10, 10, 0);
        ins.Scale = new DPoint(2, 2, 1);
        ins.Angle = 90;
        conv.Loads(ins);
        // base point (1,0) goes to (10,10); the line runs 4 units up after scale 2 and rotation 90
        Assert.Equal(10, ins.Box.left, 6);
        Assert.Equal(10, ins.Box.right, 6);
        Assert.Equal(10, ins.Box.bottom, 6);
        Assert.Equal(14, ins.Box.top, 6);
    }

    [Fact]
    public void MatrixAppliesLeftFactorFirst()
    {
        CADMatrix m = new CADMatrix(Axes.Z, 90f) * new CADMatrix(new DPoint(2, 2, 1), new DPoint(5, 0, 0));
        DPoint p = m.AffinePtXMat(new DPoint(1, 0, 0));
        Assert.Equal(5, p.X, 9);
        Assert.Equal(2, p.Y, 9);
        CADMatrix.MatOffset(m, DPoint.Empty);
        Assert.Equal(new DPoint(0, 0, 0), m.AffinePtXMat(DPoint.Empty));
        Assert.True(new CADMatrix().IsZero() && !CADMatrix.Identity.IsZero());
        DRect screen = (DRect)new System.Drawing.RectangleF(0, 0, 10, 5);
        Assert.False(DRect.IsBadRect(screen));
        Assert.Equal(5, screen.Height);
    }

    [Fact]
    public void NegativeBulgeTurnsClockwise()
    {
        CADConverter conv = new CADConverter();
        CADLWPolyLine poly = new CADLWPolyLine();
        poly.AddEntity(new CADVertex { Point = new DPoint(0, 0, 0), Bulge = -1 });
        poly.AddEntity(new CADVertex { Point = new DPoint(2, 0, 0) });
        conv.Loads(poly);
        foreach (DPoint p in poly.PolyPoints)
        {
            OnCircle(p, new DPoint(1, 0, 0), 1);
            Assert.True(p.Y >= -1e-9);
        }
    }
}
