using System.Drawing;
using System.IO;
using Cgm;

namespace CADImport.Export
{
    /// <summary>
    /// Экспорт чертежа в векторный PDF: текущий интерфейс (или, с LayoutsExportOption.All, все непустые интерфейсы,
    /// каждый на своей странице) выводится рисовальщиком PDF в страницу PageWidth x PageHeight мм с полями Margins.
    /// ClipRectangle ограничивает страницу текущего интерфейса; страницы других интерфейсов показывают их целиком.
    /// </summary>
    public class CADToPDF
    {
        private readonly CADImage image;

        public CADToPDF(CADImage image)
        {
            this.image = image;
            Settings = new PDFExportSettings();
        }

        public PDFExportSettings Settings { get; set; }

        public void SaveToFile(string fileName)
        {
            PdfDocument document = new PdfDocument();
            PdfPainter painter = new PdfPainter(Settings, document);
            CADPresenter old = image.Painter;
            int current = image.CurrentLayoutIndex;
            double k = PdfDocument.PointsPerMM, w = Settings.PageWidth * k, h = Settings.PageHeight * k;
            PDFMargins m = Settings.Margins;
            double mk = m.Enabled ? k : 0.0;
            RectangleF rect = new RectangleF((float)(m.Left * mk), (float)(m.Top * mk), (float)(w - m.Width * mk), (float)(h - m.Height * mk));
            image.Painter = painter;
            try
            {
                for (int i = 0; i < image.LayoutsCount; i++)
                {
                    if (i != current && Settings.LayoutsExportMode != LayoutsExportOption.All)
                        continue;
                    image.SetCurrentLayout(i);
                    DRect area = i == current && !DRect.IsBadRect(Settings.ClipRectangle) ? Settings.ClipRectangle : image.CurrentLayout.Box;
                    if (i == current || !DRect.IsBadRect(area))
                        painter.DrawPage(area, w, h, rect, Settings.Centered);
                }
            }
            finally
            {
                image.Painter = old;
                image.SetCurrentLayout(current);
            }
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                document.Save(stream);
        }
    }
}
