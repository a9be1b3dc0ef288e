/*
 * Builds a PDF file in memory and writes it in one pass. AddImage and AddPage turn images and page
 * content into object byte arrays, numbered from 4 in call order. Save writes the template head,
 * the page list and count, an info object, every stored object, then a cross-reference table from
 * the byte offsets it tracked while writing, and the template foot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;

namespace Cgm
{
    /// <summary>
    /// Документ PDF 1.4: каталог (1), дерево страниц (2) и сведения (3) из PdfTemplate, затем объекты страниц,
    /// их потоки содержимого и изображения в порядке добавления; таблица перекрестных ссылок и конец PdfTemplate
    /// </summary>
    internal class PdfDocument : PdfTemplate
    {
        /// <summary>Точек PDF (1/72 дюйма) в миллиметре</summary>
        internal const double PointsPerMM = 72.0 / 25.4;

        /// <summary>Объекты с номера 4</summary>
        private readonly List<byte[]> objects = new List<byte[]>();
        /// <summary>
        /// Object numbers of the page dictionaries in page order; Save lists them as the kids of
        /// the page tree.
        /// </summary>
        private readonly List<int> pages = new List<int>();

        /// <summary>
        /// Stores one object body and returns its number: the first call gives 4 (count 1 + 3), the
        /// next 5. This matches the numbers Save gives objects by list position.
        /// </summary>
        private int Add(string dictionary, byte[] stream)
        {
            MemoryStream ms = new MemoryStream();
            // With a stream, the dictionary text is wrapped as << dictionary/Length n >> ahead of
            // the stream keyword. Without one, the text is stored as is and must be a whole
            // object, as the page dictionaries are.
            byte[] head = Encoding.ASCII.GetBytes(stream == null ? dictionary
                : "<< " + dictionary + "/Length " + stream.Length + " >>\nstream\n");
            ms.Write(head, 0, head.Length);
            if (stream != null)
            {
                ms.Write(stream, 0, stream.Length);
                // The 10 bytes are exactly the line break plus endstream; /Length counts only the
                // stream bytes.
                ms.Write(Encoding.ASCII.GetBytes("\nendstream"), 0, 10);
            }
            objects.Add(ms.ToArray());
            return objects.Count + 3;
        }

        /// <summary>
        /// Добавляет изображение (отсчеты RGB или, если gray, оттенки серого, сжатые FlateDecode; прозрачный цвет -
        /// маска /Mask); возвращает номер объекта
        /// </summary>
        public int AddImage(Image image, bool gray, bool transparent, Color transparentColor)
        {
            // n is the number of bytes per pixel in samples (1 gray, 3 RGB); k is the write
            // position.
            int w = image.Width, h = image.Height, n = gray ? 1 : 3, k = 0;
            byte[] samples = new byte[w * h * n];
            using (Bitmap bmp = new Bitmap(image))
            {
                // Locking as 32bpp ARGB gives one int per pixel whatever the source format; Sample
                // then drops the alpha.
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                int[] row = new int[w];
                for (int y = 0; y < h; y++)
                {
                    // Rows are copied one at a time from Scan0 plus y times Stride, so the padding
                    // at the end of each row is never read into row.
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, w);
                    foreach (int argb in row)
                        k = Sample(Color.FromArgb(argb), gray, samples, k);
                }
                bmp.UnlockBits(data);
            }
            string mask = "";
            if (transparent)
            {
                // The key colour goes through the same Sample conversion as the pixels, so a gray
                // image gets a gray key.
                byte[] key = new byte[n];
                Sample(transparentColor, gray, key, 0);
                // Each component becomes a min-max pair with both ends equal, so only that exact
                // colour is masked: white in RGB gives /Mask [255 255 255 255 255 255 ].
                foreach (byte b in key)
                    mask += b + " " + b + " ";
                mask = "/Mask [" + mask + "] ";
            }
            return Add(string.Format("/Type /XObject /Subtype /Image /Width {0} /Height {1} /ColorSpace /Device{2} /BitsPerComponent 8 {3}/Filter /FlateDecode ",
                w, h, gray ? "Gray" : "RGB", mask), Zlib(samples));
        }

        private static int Sample(Color c, bool gray, byte[] res, int k)
        {
            // Gray is a rounded weighted sum: pure red (255, 0, 0) gives 0.299 × 255 = 76.245,
            // stored as 76.
            if (gray)
                res[k++] = (byte)Math.Round(0.299 * c.R + 0.587 * c.G + 0.114 * c.B);
            else
            {
                res[k++] = c.R;
                res[k++] = c.G;
                res[k++] = c.B;
            }
            return k;
        }

        /// <summary>
        /// Данные в формате zlib (RFC 1950), который читает фильтр FlateDecode
        /// </summary>
        private static byte[] Zlib(byte[] data)
        {
            MemoryStream ms = new MemoryStream();
            // These two bytes are the zlib header; DeflateStream writes only the raw deflate body
            // after them.
            ms.WriteByte(0x78);
            ms.WriteByte(0x9C);
            // leaveOpen keeps ms usable after the deflate stream is disposed, which flushes the
            // last block before the checksum is appended.
            using (DeflateStream deflate = new DeflateStream(ms, CompressionMode.Compress, true))
                deflate.Write(data, 0, data.Length);
            // Adler-32 of the uncompressed data, as zlib requires: both sums modulo 65521,
            // starting from a = 1 and b = 0, so empty data gives 1.
            uint a = 1, b = 0;
            foreach (byte x in data)
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }
            uint adler = b << 16 | a;
            // The checksum is written most significant byte first, with shifts of 24, 16, 8 and 0.
            for (int i = 24; i >= 0; i -= 8)
                ms.WriteByte((byte)(adler >> i));
            return ms.ToArray();
        }

        /// <summary>
        /// Добавляет страницу width x height точек с потоком содержимого content и изображениями images (номера объектов)
        /// </summary>
        public void AddPage(double width, double height, string content, IEnumerable<int> images)
        {
            // The content stream is added just before the page dictionary, so a page's number is
            // always one above its content's.
            int stream = Add("", Encoding.ASCII.GetBytes(content));
            StringBuilder xobjects = new StringBuilder();
            // Each image becomes a resource named /Im plus its object number, the name
            // PdfPainter.DrawImage uses with Do.
            foreach (int i in images)
                xobjects.AppendFormat("/Im{0} {0} 0 R ", i);
            // InvariantCulture with at most two decimals keeps the separator a point; 595.276
            // prints as 595.28.
            pages.Add(Add(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] /Resources << /XObject << {2}>> >> /Contents {3} 0 R >>",
                width, height, xobjects, stream), null));
        }

        /// <summary>
        /// Записывает документ: объекты, таблицу перекрестных ссылок (смещения строк "n 0 obj") и конец
        /// </summary>
        public void Save(Stream stream)
        {
            // Index 0 is the free entry, 1 to 3 the template objects and 4 onward the stored
            // objects.
            long[] offsets = new long[objects.Count + 4];
            long pos = 0;
            // pos counts every byte written by Save, so offsets are measured from where Save
            // starts writing, not from stream.Position.
            Action<byte[]> write = bytes =>
            {
                stream.Write(bytes, 0, bytes.Length);
                pos += bytes.Length;
            };
            Action<string> line = s =>
            {
                // Any line ending in " 0 obj", lines of PDFHead included, records pos under the
                // number in front of it.
                if (s.EndsWith(" 0 obj"))
                    offsets[int.Parse(s.Substring(0, s.Length - 6))] = pos;
                write(Encoding.ASCII.GetBytes(s + "\n"));
            };
            StringBuilder kids = new StringBuilder("[");
            foreach (int p in pages)
                kids.Append(p + " 0 R ");
            foreach (string s in PDFHead)
                line(s);
            // These lines follow PDFHead directly and end with >> and endobj, so the head must
            // leave the page tree dictionary open for the kids and /Count.
            line(kids.ToString().TrimEnd() + "]");
            line("/Count " + pages.Count);
            line(">>");
            line("endobj");
            line("3 0 obj");
            // The creation date uses local time and carries no time zone.
            line("<< /Producer (CAD Import .NET) /CreationDate (D:" + DateTime.Now.ToString("yyyyMMddHHmmss") + ") >>");
            line("endobj");
            for (int i = 0; i < objects.Count; i++)
            {
                line(i + 4 + " 0 obj");
                write(objects[i]);
                // An empty line puts a newline after the object bytes before endobj.
                line("");
                line("endobj");
            }
            // Offset of the xref keyword, later written into the foot.
            long xref = pos;
            line("xref");
            line("0 " + offsets.Length);
            // Each entry is 20 bytes counting the trailing space and newline: a ten-digit offset,
            // space, a five-digit generation, space, the keyword, space.
            line("0000000000 65535 f ");
            for (int i = 1; i < offsets.Length; i++)
                line(offsets[i].ToString("D10") + " 00000 n ");
            // The clone keeps the shared PDFFoot unchanged; items 1 and 6 become /Size and the
            // xref offset.
            string[] foot = (string[])PDFFoot.Clone();
            foot[1] = "/Size " + offsets.Length;
            foot[6] = xref.ToString();
            foreach (string s in foot)
                line(s);
        }
    }
}
