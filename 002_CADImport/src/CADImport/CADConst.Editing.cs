using System;
using System.Drawing;
using System.IO;
using System.Net;

namespace CADImport
{
    /// <summary>
    /// Функции правки чертежа мышью: точки устройства и чертежа, ортогональность, прямоугольники
    /// </summary>
    public static partial class CADConst
    {
        /// <summary>
        /// Точка чертежа для точки (x, y) устройства, на которое чертеж выведен в прямоугольник rect;
        /// до первого вывода - как если бы чертеж был вписан в rect
        /// </summary>
        public static DPoint GetRealPoint(int x, int y, CADImage image, RectangleF rect)
        {
            CADMatrix m = image.Painter.DrawMatrix;
            if (m.IsZero() && image.Painter.Fit(image.Extents, rect, ref m))
                return Unproject(m, x, y);
            return CADUnProject(x, y, image, true);
        }

        /// <summary>
        /// Точка чертежа на плоскости XY (onPlane; другой плоскости у плоского рисовальщика нет) для точки (x, y)
        /// устройства последнего вывода
        /// </summary>
        public static DPoint CADUnProject(int x, int y, CADImage image, bool onPlane)
        {
            return Unproject(image.Painter.DrawMatrix, x, y);
        }

        private static DPoint Unproject(CADMatrix m, double x, double y)
        {
            double det = m[0, 0] * m[1, 1] - m[0, 1] * m[1, 0];
            if (det == 0.0)
                return DPoint.Empty;
            double dx = x - m[3, 0], dy = y - m[3, 1];
            return new DPoint((dx * m[1, 1] - dy * m[1, 0]) / det, (dy * m[0, 0] - dx * m[0, 1]) / det, 0.0);
        }

        /// <summary>
        /// Делает отрезок start - point горизонтальным или вертикальным (что ближе)
        /// </summary>
        public static void GetBestOrtho(ref Point point, Point start)
        {
            if (Math.Abs(point.X - start.X) > Math.Abs(point.Y - start.Y))
                point.Y = start.Y;
            else
                point.X = start.X;
        }

        public static void ApplyOrtho(ref Point point, Point start)
        {
            GetBestOrtho(ref point, start);
        }

        /// <summary>
        /// Прямоугольник с противоположными углами p1, p2
        /// </summary>
        public static Rectangle SetNewRect(Point p1, Point p2)
        {
            return Rectangle.FromLTRB(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y));
        }

        /// <summary>
        /// Переводит вектор матрицей m (без смещения)
        /// </summary>
        internal static void bnx(ref DPoint vector, CADMatrix m)
        {
            vector = m.AffinePtXMat(vector) - m.AffinePtXMat(DPoint.Empty);
        }

        public static bool IsWebPath(string path)
        {
            return path != null && (path.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("https://", StringComparison.OrdinalIgnoreCase) || path.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Загружает файл по адресу url в память
        /// </summary>
        public static Stream LoadDataFromWeb(string url)
        {
            using (WebClient client = new WebClient())
                return new MemoryStream(client.DownloadData(url));
        }
    }
}
