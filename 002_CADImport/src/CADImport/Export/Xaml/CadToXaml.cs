/*
 * Connects the generic simple exporter to XAML output by creating a XamlExporter as its presenter
 * for the given CAD image.
 */
using System.Drawing.Text;
using CADImport;
using System.Windows.Forms;
using CADImport.Export.Xaml;
using XamlExport;

namespace CADImport.Export.Xaml
{
    public class CadToXaml :  ExportSimple<XamlExportSettings>
    {
        protected override void CreatePresenter()
        {
            presenter = new XamlExporter();
        }

        public CadToXaml(CADImage cadImage)
            : base(cadImage)
        {

        }
    }
}
