using System;
using System.Drawing;
using System.Windows.Forms;

namespace CADImport.FaceModule
{
    /// <summary>
    /// Резиновые линии и рамки (инверсией цвета на экране; повторный вызов стирает нарисованное)
    /// </summary>
    public static class PenXorDrawing
    {
        /// <summary>
        /// Отрезок (x1, y1)-(x2, y2) в координатах элемента; clip - не рисовать, если оба конца вне элемента
        /// </summary>
        public static void DrawXORLine(int x1, int y1, int x2, int y2, Control control, bool clip)
        {
            if (clip && !control.ClientRectangle.Contains(x1, y1) && !control.ClientRectangle.Contains(x2, y2))
                return;
            ControlPaint.DrawReversibleLine(control.PointToScreen(new Point(x1, y1)), control.PointToScreen(new Point(x2, y2)), control.BackColor);
        }

        /// <summary>
        /// Окружность с центром (x1, y1) через точку (x2, y2)
        /// </summary>
        public static void DrawXORCircle(int x1, int y1, int x2, int y2, Control control, bool clip)
        {
            double r = Math.Sqrt((double)(x2 - x1) * (x2 - x1) + (double)(y2 - y1) * (y2 - y1));
            Point[] points = new Point[49];
            for (int i = 0; i < points.Length; i++)
            {
                double a = 2.0 * Math.PI * i / (points.Length - 1);
                points[i] = new Point(x1 + (int)Math.Round(r * Math.Cos(a)), y1 + (int)Math.Round(r * Math.Sin(a)));
            }
            DrawXORLines(points, control);
        }

        /// <summary>
        /// Прямоугольник с углами (x1, y1), (x2, y2): закрашенный (filled) или рамка (dashed - пунктиром);
        /// clip - только в пределах элемента
        /// </summary>
        public static void DrawXORRectangle(int x1, int y1, int x2, int y2, bool filled, bool dashed, Control control, bool clip)
        {
            Rectangle rect = Rectangle.FromLTRB(Math.Min(x1, x2), Math.Min(y1, y2), Math.Max(x1, x2), Math.Max(y1, y2));
            if (clip)
                rect.Intersect(control.ClientRectangle);
            rect = control.RectangleToScreen(rect);
            if (filled)
                ControlPaint.FillReversibleRectangle(rect, control.BackColor);
            else
                ControlPaint.DrawReversibleFrame(rect, control.BackColor, dashed ? FrameStyle.Dashed : FrameStyle.Thick);
        }

        /// <summary>
        /// Ломаная по точкам в координатах элемента
        /// </summary>
        public static void DrawXORLines(Point[] points, Control control)
        {
            for (int i = 1; i < points.Length; i++)
                ControlPaint.DrawReversibleLine(control.PointToScreen(points[i - 1]), control.PointToScreen(points[i]), control.BackColor);
        }

        /// <summary>
        /// Знак привязки вида mode в прямоугольнике rect (только целиком внутри элемента: рисунок на экране
        /// вне элемента не стирается его перерисовкой): квадрат - конечная точка, треугольник - середина,
        /// окружность - центр, ромб - квадрант, крест - пересечение (в квадрате - видимое), два квадрата - точка
        /// вставки, песочные часы - ближайшая точка
        /// </summary>
        public static void DrawSnapMarker(SnapModule.SnapMode mode, Rectangle rect, Control control)
        {
            if (control == null || rect.IsEmpty || !control.ClientRectangle.Contains(rect))
                return;
            int l = rect.Left, t = rect.Top, r = rect.Right, b = rect.Bottom, cx = (l + r) / 2, cy = (t + b) / 2;
            Point[] square = { new Point(l, t), new Point(r, t), new Point(r, b), new Point(l, b), new Point(l, t) };
            switch (mode)
            {
                case SnapModule.SnapMode.Point:
                    DrawXORLines(square, control);
                    break;
                case SnapModule.SnapMode.Middle:
                    DrawXORLines(new Point[] { new Point(l, b), new Point(cx, t), new Point(r, b), new Point(l, b) }, control);
                    break;
                case SnapModule.SnapMode.Center:
                    DrawXORCircle(cx, cy, r, cy, control, false);
                    break;
                case SnapModule.SnapMode.Quadrant:
                    DrawXORLines(new Point[] { new Point(cx, t), new Point(r, cy), new Point(cx, b), new Point(l, cy), new Point(cx, t) }, control);
                    break;
                case SnapModule.SnapMode.Intersection_apparent:
                    DrawXORLines(square, control);
                    goto case SnapModule.SnapMode.Intersection;
                case SnapModule.SnapMode.Intersection:
                    DrawXORLine(l, t, r, b, control, false);
                    DrawXORLine(l, b, r, t, control, false);
                    break;
                case SnapModule.SnapMode.Insertion:
                    DrawXORLines(square, control);
                    DrawXORLines(new Point[] { new Point(l + 3, t + 3), new Point(r - 3, t + 3), new Point(r - 3, b - 3), new Point(l + 3, b - 3), new Point(l + 3, t + 3) }, control);
                    break;
                case SnapModule.SnapMode.Object:
                    DrawXORLines(new Point[] { new Point(l, t), new Point(r, t), new Point(l, b), new Point(r, b), new Point(l, t) }, control);
                    break;
            }
        }
    }
}
