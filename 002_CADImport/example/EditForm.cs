using System;
using System.Drawing;
using System.Windows.Forms;
using CADImport;
using CADImport.FaceModule;
using CADImport.Professional;

namespace Example
{
    /// <summary>
    /// example &lt;drawing&gt; edit: a click selects an entity (or its grip), dragging a grip moves it, the tool bar draws a
    /// line, a circle or a text, trims with the selected entity as the cutting edge, undoes and redoes, and switches the
    /// picture to the OpenGL painter; snap marks follow the mouse and the property grid shows the selected entity
    /// </summary>
    internal class EditForm : Form
    {
        private readonly CADImage image;
        private readonly CADPictureBox box = new CADPictureBox { Dock = DockStyle.Fill };
        private readonly CADPropertyGrid grid = new CADPropertyGrid { Dock = DockStyle.Right, Width = 280 };
        private readonly EntitiesCreator creator;
        private readonly TrimTool trim;
        private Point down;
        private DPoint downPoint;

        internal static int Run(CADImage image)
        {
            Application.EnableVisualStyles();
            Application.Run(new EditForm(image));
            return 0;
        }

        private EditForm(CADImage image)
        {
            this.image = image;
            Text = "CADImport edit";
            ClientSize = new Size(1000, 700);
            image.SelectionMode = SelectionEntityMode.Enabled;
            image.EnableSnap = true;
            ObjEntity.cadImage = image;
            box.Image = image;
            box.MouseDown += BoxMouseDown;
            box.MouseMove += (s, e) => image.DrawSnapTrace(e.X, e.Y);
            box.MouseUp += BoxMouseUp;
            creator = new EntitiesCreator(box, Color.Red) { Image = image };
            creator.GetRealPointEvent += (x, y, snap) => image.GetCADCoords(x, y);
            trim = new TrimTool(image, box);
            ToolsSettings.SingleTrim = true;
            grid.PropertyValueChanged += (s, e) =>
            {
                // the grips follow the edited entity
                image.ClearMarkers();
                image.Selector.DoSelectEntities(image.SelectedEntities);
                box.Invalidate();
            };
            ToolStrip tools = new ToolStrip();
            tools.Items.Add("Line", null, (s, e) => creator.EnableCreator(CreatorType.Line));
            tools.Items.Add("Circle", null, (s, e) => creator.EnableCreator(CreatorType.Circle));
            tools.Items.Add("Text", null, (s, e) => creator.EnableCreator(CreatorType.Text));
            tools.Items.Add("Trim", null, (s, e) => { if (!trim.ActivateTool()) MessageBox.Show(this, "Select the cutting edge first."); });
            tools.Items.Add("Undo", null, (s, e) => Changed(image.Undo));
            tools.Items.Add("Redo", null, (s, e) => Changed(image.Redo));
            tools.Items.Add("OpenGL", null, (s, e) =>
            {
                ((ToolStripItem)s).Enabled = false;
                image.Painter = new CADGraphicsOpenGL(box);
                box.FitToWindow();
            });
            Controls.Add(box);
            Controls.Add(grid);
            Controls.Add(tools);
        }

        private void Changed(Action action)
        {
            action();
            image.RefreshCurrentLayout();
            CADImportFace.SelectObject(image.SelectEntitiesCount == 1 ? image.SelectedEntities[0] : null);
            box.Invalidate();
        }

        private void BoxMouseDown(object sender, MouseEventArgs e)
        {
            down = e.Location;
            downPoint = image.SnapRealPoint;
            if (e.Button == MouseButtons.Left && !creator.Enabled)
                image.Select(e.X, e.Y);
            box.Invalidate();
        }

        /// <summary>
        /// A drag that started on a grip moves the grip; a click may have changed the selection or trimmed
        /// </summary>
        private void BoxMouseUp(object sender, MouseEventArgs e)
        {
            bool drag = e.Button == MouseButtons.Left && !creator.Enabled && (Math.Abs(e.X - down.X) > 2 || Math.Abs(e.Y - down.Y) > 2);
            DPoint to = image.SnapRealPoint;
            Changed(() => { if (drag) image.MoveMarker(to.X - downPoint.X, to.Y - downPoint.Y, 0.0); });
        }
    }
}
