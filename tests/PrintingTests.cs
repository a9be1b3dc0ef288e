/*
 * Drives the printing form, tree view and list view on the loaded sample drawing. Print output
 * goes through a preview controller, so pages come back as images. The tree is polled with
 * DoEvents while it fills, and list cell hits are checked by coordinates.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using CADImport;
using CADImport.FaceModule;
using CADImport.Printing;
using Xunit;
using static Helpers;

/// <summary>
/// Print dialog with preview, tree view, list view. The print tests need a printer (CUPS with a queue,
/// e.g. cups-pdf), as PrintDocument does on any system.
/// </summary>
public class PrintingTests
{
    /// <summary>
    /// Each call takes a new PrintDocument from the form and renders it through
    /// PreviewPrintController, so page images come back instead of printer output.
    /// </summary>
    private static PreviewPageInfo[] Preview(PrintingForm form)
    {
        PrintDocument pd = form.Print(false);
        PreviewPrintController preview = new PreviewPrintController();
        pd.PrintController = preview;
        pd.Print();
        return preview.GetPreviewPageInfo();
    }

    [Fact]
    public void PrintDocumentRendersTheDrawing()
    {
        PreviewPageInfo[] pages = Preview(new PrintingForm { Image = Load(SampleDxf) });
        Assert.Single(pages);
        Bitmap page = (Bitmap)pages[0].Image;
        int cyan = 0;   // the circle of sample.dxf (colour 4)
        // Samples every second pixel both ways and counts those with low red and high green and
        // blue as cyan.
        for (int y = 0; y < page.Height; y += 2)
            for (int x = 0; x < page.Width; x += 2)
            {
                Color c = page.GetPixel(x, y);
                if (c.R < 100 && c.G > 200 && c.B > 200)
                    cyan++;
            }
        Assert.True(cyan > 20, "circle pixels: " + cyan);
    }

    [Fact]
    public void LargeScaleSplitsIntoPagesAndDeselectedPagesAreLeftOut()
    {
        PrintingForm form = new PrintingForm { Image = Load(SampleDxf) };
        ((ComboBox)form.Controls.Find("cbImageSize", true)[0]).SelectedIndex = 3;   // 4:1
        int all = Preview(form).Length;
        Assert.True(all > 1, "pages: " + all);
        // One page is expected for each cell of the preview's column × row grid.
        Assert.Equal(form.PreviewControl.Columns * form.PreviewControl.Rows, all);
        // The same form is printed again with page 0 deselected, which must give one page fewer.
        form.PreviewControl.DeselectedPages.Add(0);
        Assert.Equal(all - 1, Preview(form).Length);
    }

    [Fact]
    public void TreeListsBlocksAndEntitiesAndHidesUnchecked()
    {
        CADImage image = Load(SampleDxf);
        using (CADTreeView form = new CADTreeView { Image = image })
        {
            form.Show();
            TreeView tree = Find<TreeView>(form);
            TreeNode root = tree.Nodes[0];
            for (int i = 0, done = 0; i < 1000 && done < 50; i++)   // loads on its own thread; then a little longer for its end
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
                // Counts polls where the tree matches, without resetting the count. It waits for
                // 50 such polls, about half a second, or gives up after 1000.
                if (root.Nodes.Count == 2 && root.Nodes[1].Nodes.Count == image.Converter.Entities.Count)
                    done++;
            }
            Assert.Equal(new[] { "Blocks", "Entities" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(image.Converter.Blocks.Cast<CADBlock>().Select(b => b.Name), root.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(image.Converter.Entities.Count, root.Nodes[1].Nodes.Count);
            // Unchecking the Entities node must clear every child node and hide every entity.
            root.Nodes[1].Checked = false;
            Assert.All(image.Converter.Entities.Cast<CADEntity>(), e => Assert.False(e.Visibility));
            Assert.All(root.Nodes[1].Nodes.Cast<TreeNode>(), n => Assert.False(n.Checked));
            form.Close();
        }
    }

    /// <summary>
    /// Searches depth first and returns the first match, or null when none is found.
    /// </summary>
    private static T Find<T>(Control parent) where T : Control
    {
        foreach (Control c in parent.Controls)
        {
            T found = c as T ?? Find<T>(c);
            if (found != null)
                return found;
        }
        return null;
    }

    [Fact]
    public void ListViewSelectsTheCellUnderThePoint()
    {
        CADListView list = new CADListView();
        list.Columns.Add(new ListHeader("name", "Name", 60));
        list.Columns.Add(new ListHeader("value", "Value", 60));
        for (int i = 0; i < 4; i++)
            list.Items.Add(new ListItem { Text = "cell " + i });
        ListItem selected = null;
        int index = -1;
        list.SelectCellEvent += (item, e) => { selected = item; index = e.ItemIndex; };
        // x = 70 is past the first 60-pixel column, and y is 5 pixels into the second row. With
        // two columns, the index is 1 × 2 + 1 = 3.
        list.SelectCells(70, list.HeaderHeight + list.CellHeight + 5, false);   // 2nd column, 2nd row
        Assert.Same(list.Items[3], selected);
        Assert.Equal(3, index);
        Assert.True(selected.Selected);
        Assert.Equal(new ArrayList { selected }, list.SelectedCells);
    }
}
