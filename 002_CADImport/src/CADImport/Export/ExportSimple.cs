using System.Drawing;
using System.IO;
using Cgm;

namespace CADImport.Export
{
    /// <summary>
    /// Front end of a vector exporter: holds the image and the settings; CreatePresenter creates the exporter,
    /// which Export runs over the image into a stream
    /// </summary>
    public abstract class ExportSimple<TSettings> where TSettings : ExportSettings, new()
    {
        private readonly CADImage image;
        private readonly TSettings settings = new TSettings();
        /// <summary>The exporter CreatePresenter creates</summary>
        internal IExportRender presenter;

        protected ExportSimple(CADImage image)
        {
            this.image = image;
        }

        public TSettings Settings
        {
            get { return settings; }
        }

        protected abstract void CreatePresenter();

        /// <summary>
        /// Writes the current interface of the image to stream
        /// </summary>
        public void Export(Stream stream)
        {
            CreatePresenter();
            try
            {
                presenter.CADExportSettings.Assign(settings);
                presenter.BeforeExport(stream, image);
                presenter.Draw(null, RectangleF.Empty, null);
                presenter.AfterExport();
            }
            finally
            {
                presenter.Dispose();
                presenter = null;
            }
        }

        public void SaveToFile(string fileName)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                Export(stream);
        }
    }
}
