using System;
using System.Drawing;

namespace CADImport
{
    /// <summary>
    /// Рисовальщик на плоском устройстве с целочисленными точками (экран, изображение, принтер):
    /// перевод точек чертежа в точки устройства и обратно по матрице отрисовки
    /// </summary>
    public abstract class CAD2DPainter : CADPainter<Point>
    {
        protected override Point CalcPoint(DPoint point, CADMatrix matrix)
        {
            DPoint p = matrix.AffinePtXMat(point);
            return new Point(CADConst.ToInt(p.X), CADConst.ToInt(p.Y));
        }

        /// <summary>
        /// Точка чертежа на плоскости Z = 0 для точки устройства (x, y)
        /// </summary>
        public DPoint GetCADPoint(double x, double y)
        {
            double[] m = DrawMatrix.Data;
            double det = m[0] * m[5] - m[1] * m[4];
            if (det == 0.0)
                return DPoint.Empty;
            double dx = x - m[12], dy = y - m[13];
            return new DPoint((dx * m[5] - dy * m[4]) / det, (dy * m[0] - dx * m[1]) / det, 0.0);
        }

        public override Point Add_T(Point p1, Point p2)
        {
            return new Point(p1.X + p2.X, p1.Y + p2.Y);
        }

        public override Point Sub_T(Point p1, Point p2)
        {
            return new Point(p1.X - p2.X, p1.Y - p2.Y);
        }

        public override bool IsEqual_T(Point p1, Point p2)
        {
            return p1 == p2;
        }

        public override Point ConvertTo_T(DPoint p)
        {
            return new Point(CADConst.ToInt(p.X), CADConst.ToInt(p.Y));
        }
    }
}
