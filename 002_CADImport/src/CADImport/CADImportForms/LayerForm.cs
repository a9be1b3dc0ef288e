/*
 * A tool window listing the layers of Image, with each checkbox mirroring the layer's Visibility.
 * OnLoad rebuilds the list in converter order, and every click writes straight back to the layer,
 * so changes stay even if the window is closed without OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CADImport.CADImportForms
{
    /// <summary>
    /// Окно слоев: флажок включает или выключает слой чертежа Image (для печати и просмотра)
    /// </summary>
    public class LayerForm : Form
    {
        private readonly CheckedListBox lstLayers = new CheckedListBox();

        /// <summary>
        /// Чертеж, слои которого показываются
        /// </summary>
        public CADImage Image { get; set; }

        public LayerForm()
        {
            Text = "Layers";
            ClientSize = new Size(260, 320);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            lstLayers.Dock = DockStyle.Fill;
            lstLayers.CheckOnClick = true;
            // The item index is used as the layer index, which holds because OnLoad adds layers in
            // converter order. ItemCheck fires before the box changes, so the handler reads
            // e.NewValue.
            lstLayers.ItemCheck += (s, e) => ((CADLayer)Image.Converter.Layers[e.Index]).Visibility = e.NewValue == CheckState.Checked;
            Button btnOK = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            AcceptButton = btnOK;
            Controls.Add(lstLayers);
            Controls.Add(btnOK);
        }

        protected override void OnLoad(EventArgs e)
        {
            lstLayers.Items.Clear();
            // With no Image set, the list stays empty.
            for (int i = 0; Image != null && i < Image.LayersCount; i++)
            {
                CADLayer layer = (CADLayer)Image.Converter.Layers[i];
                // A frozen layer shows unchecked whatever its on flag says.
                lstLayers.Items.Add(layer.Name, layer.Visibility);
            }
            base.OnLoad(e);
        }
    }
}
