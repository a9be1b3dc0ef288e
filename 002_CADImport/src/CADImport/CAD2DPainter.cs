using System;
using System.Drawing;

namespace CADImport
{
    /// <summary>
    /// Рисовальщик на плоском устройстве с целочисленными точками (экран, изображение, принтер):
    /// перевод точек чертежа в точки устройства по матрице отрисовки
    /// </summary>
    public abstract class CAD2DPainter : CADPainter<Point>
    {
        protected override Point CalcPoint(DPoint point, CADMatrix matrix)
        {
            return ConvertTo_T(matrix.AffinePtXMat(point));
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
