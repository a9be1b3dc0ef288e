using System;
using System.Drawing;

namespace CADImport
{
    /// <summary>
    /// Перевод точек чертежа в точки экрана и обратно по матрице отрисовки
    /// </summary>
    public class CAD2DPainter
    {
        private readonly CADImage image;
        private CADMatrix drawMatrix = CADMatrix.Identity;

        public CAD2DPainter(CADImage image)
        {
            this.image = image;
        }

        public CADImage Image
        {
            get { return image; }
        }

        /// <summary>
        /// Матрица отрисовки: точка чертежа * DrawMatrix = точка экрана
        /// </summary>
        public CADMatrix DrawMatrix
        {
            get { return drawMatrix; }
            set { drawMatrix = value; }
        }

        public Point GetPoint(DPoint point)
        {
            DPoint p = drawMatrix.AffinePtXMat(point);
            return new Point((int)Math.Round(p.X), (int)Math.Round(p.Y));
        }

        /// <summary>
        /// Точка чертежа на плоскости Z = 0 для точки экрана (x, y)
        /// </summary>
        public DPoint GetCADPoint(double x, double y)
        {
            double[] m = drawMatrix.Data;
            double det = m[0] * m[5] - m[1] * m[4];
            if (det == 0.0)
                return DPoint.Empty;
            double dx = x - m[12], dy = y - m[13];
            return new DPoint((dx * m[5] - dy * m[4]) / det, (dy * m[0] - dx * m[1]) / det, 0.0);
        }
    }
}
