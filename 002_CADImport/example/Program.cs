/*
 * A console entry point over the library. An .emf input with an output file is converted directly.
 * Any other input is loaded as a drawing, then opened in the edit, print or tree window when that
 * word is given. Otherwise the extents, layers, layouts and entity count are printed. An output
 * file name then sends the image to Write, which chooses an exporter by extension; .png and .bmp
 * go through Picture, which draws the drawing into a bitmap sized from its aspect ratio. The exit
 * code is 0 on success and 1 for bad usage or an unsupported input or output.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using CADImport;
using CADImport.CADImportForms;
using CADImport.Printing;
using CADImport.Export;
using CADImport.Export.DirectCADtoDXF;
using CADImport.Export.MetaExport;
using CADImport.Export.Xaml;

namespace Example
{
    /// <summary>
    /// The library's example: example &lt;drawing&gt; [&lt;output&gt;] loads a drawing, prints its extents, layers, layouts
    /// and entity count and, with an output file, writes the drawing there (format by extension).
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: example <drawing> [<output.png|.bmp|.dxf|.pdf|.cgm|.plt|.nc|.xaml|.dwg> | edit | print | tree] | example <file.emf> <output.dxf>");
                return 1;
            }
            // This case is checked before CreateImageByExtension, so the .emf file is never loaded
            // as a drawing.
            if (args.Length > 1 && Path.GetExtension(args[0]).ToLowerInvariant() == ".emf")
            {
                MetaForm.Splitting(args[0], args[1]);
                Console.WriteLine("written: " + args[1]);
                return 0;
            }
            CADImage image = CADImage.CreateImageByExtension(args[0]);
            // A null image means the input's extension is not recognised, and the program stops
            // before loading anything.
            if (image == null)
            {
                Console.WriteLine("unsupported drawing: " + args[0]);
                return 1;
            }
            image.LoadFromFile(args[0]);
            // The window modes are handled before the summary, so nothing is printed for them.
            if (args.Length > 1 && args[1] == "edit")
                return EditForm.Run(image);
            if (args.Length > 1 && (args[1] == "print" || args[1] == "tree"))
            {
                Application.Run(args[1] == "print" ? new PrintingForm { Image = image, LayerForm = new LayerForm { Image = image } } : (Form)new CADTreeView { Image = image });
                return 0;
            }
            DRect r = image.Extents;
            // The corner with the smaller coordinates, (left, bottom), is printed first, then
            // (right, top).
            Console.WriteLine("extents: ({0:0.####}, {1:0.####}) - ({2:0.####}, {3:0.####})", r.left, r.bottom, r.right, r.top);
            for (int i = 0; i < image.LayersCount; i++)
            {
                CADLayer layer = (CADLayer)image.Converter.Layers[i];
                Console.WriteLine("layer: {0}{1}", layer.Name, layer.Visibility ? "" : " (hidden)");
            }
            for (int i = 0; i < image.LayoutsCount; i++)
                Console.WriteLine("layout: {0}{1}", image.Layouts[i].Name, i == image.CurrentLayoutIndex ? " (current)" : "");
            Console.WriteLine("entities: {0}", image.CurrentLayout == null ? 0 : image.CurrentLayout.Entities.Count);
            // With no output argument, the run ends after the summary. Otherwise Write decides the
            // exit code.
            return args.Length > 1 ? Write(image, args[1]) : 0;
        }

        private static int Write(CADImage image, string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png":
                    Picture(image, file, ImageFormat.Png);
                    break;
                case ".bmp":
                    Picture(image, file, ImageFormat.Bmp);
                    break;
                case ".dxf":
                    new CADtoDXF(image).SaveToFile(file);
                    break;
                case ".pdf":
                    CADToPDF pdf = new CADToPDF(image);
                    // A drawing wider than it is tall gets a 297 × 210 landscape page. Otherwise
                    // the settings are left as they are.
                    if (image.AbsWidth > image.AbsHeight)
                    {
                        pdf.Settings.PageWidth = 297;
                        pdf.Settings.PageHeight = 210;
                    }
                    pdf.SaveToFile(file);
                    break;
                case ".cgm":
                    new CADtoCGM(image).SaveToFile(file);
                    break;
                case ".plt":
                    new CADtoHPGL(image).SaveToFile(file);
                    break;
                case ".xaml":
                    new CadToXaml(image).SaveToFile(file);
                    break;
                case ".nc":
                    // G90 G21 selects absolute coordinates in millimetres, and M30 ends the
                    // program.
                    CADtoGCode gcode = new CADtoGCode(image) { FeedOnXY = 600, FeedOnZ = 100, DepthOnZ = -1, DepartureOnZ = 5, SpindleSpeed = 12000,
                        Precision = 3, UseIJNotationForArcs = true, StartCommand = "G90 G21", EndCommand = "M30" };
                    gcode.CreateCode();
                    File.WriteAllText(file, gcode.Code.ToString());
                    break;
                case ".dwg":
                    CADtoDWG.SaveAsDWG(image, file);
                    break;
                default:
                    Console.WriteLine("unsupported output: " + file);
                    return 1;
            }
            Console.WriteLine("written: " + file);
            return 0;
        }

        private static void Picture(CADImage image, string file, ImageFormat format)
        {
            const int size = 1600, margin = 20;
            // k is the height-to-width ratio. For example, a drawing 200 wide and 100 high gives k
            // 0.5, so w 1600, h 800 and a 1640 × 840 bitmap. A drawing 100 wide and 200 high gives
            // k 2, so w 800 and h 1600. When either size is zero, k becomes 0.75, giving 1600 ×
            // 1200.
            double k = image.AbsWidth > 0 && image.AbsHeight > 0 ? image.AbsHeight / image.AbsWidth : 0.75;
            int w = k > 1 ? (int)(size / k) : size, h = k > 1 ? size : (int)(size * k);
            // The lower limit of 100 px stops a very thin drawing from producing a bitmap only a
            // few pixels wide.
            using (Bitmap bmp = new Bitmap(Math.Max(w, 100) + 2 * margin, Math.Max(h, 100) + 2 * margin))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                    image.Draw(g, new RectangleF(margin, margin, bmp.Width - 2 * margin, bmp.Height - 2 * margin));
                bmp.Save(file, format);
            }
        }
    }
}
