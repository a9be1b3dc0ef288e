/* Replacement for the gdi32 raster-operation calls of ReversibleDrawing.ReversibleGraphics (CreatePen, CreateSolidBrush,
 * GetStockObject, SelectObject, SetROP2, SetBkColor, MoveToEx, LineTo, Polyline, Rectangle, Ellipse, PatBlt,
 * DeleteObject), which have no Mono equivalent. The "device context" is the window handle of a WinForms control; the
 * selected pen and brush are kept per handle, and every figure is drawn inverted on the screen with ControlPaint's
 * reversible drawing (Mono: X11 XOR on the screen), so that drawing it twice erases it, as R2_XORPEN, R2_NOTXORPEN and
 * R2_NOT do. Compiled into CADImport.dll (002_CADImport/CADImport.csproj).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ReversibleDrawing
{
    internal static class NativeMethods
    {
        private class Pen
        {
            internal int style;
            internal Color color;
        }

        private class State
        {
            internal object pen, brush;
            internal Point at;
            internal int rop = 13, bk;
        }

        private const int NullBrush = 5, PsDot = 2;
        private static readonly Dictionary<IntPtr, object> objects = new Dictionary<IntPtr, object>();
        private static readonly Dictionary<IntPtr, State> states = new Dictionary<IntPtr, State>();
        private static int next = 0x100;

        private static IntPtr Add(object obj)
        {
            IntPtr h = new IntPtr(next++);
            objects[h] = obj;
            return h;
        }

        private static State Dc(HandleRef dc)
        {
            State s;
            if (!states.TryGetValue(dc.Handle, out s))
                states[dc.Handle] = s = new State();
            return s;
        }

        private static Control Window(HandleRef dc)
        {
            return Control.FromHandle(dc.Handle);
        }

        private static Color PenColor(State s)
        {
            Pen pen = s.pen as Pen;
            return pen == null ? Color.Black : pen.color;
        }

        /// <summary>
        /// The width argument is ignored, unlike gdi32's CreatePen, which uses it for the stroke.
        /// </summary>
        internal static IntPtr CreatePen(int style, int width, int colorref)
        {
            return Add(new Pen { style = style, color = ColorTranslator.FromWin32(colorref) });
        }

        internal static IntPtr CreateSolidBrush(int colorref)
        {
            return Add(ColorTranslator.FromWin32(colorref));
        }

        internal static IntPtr GetStockObject(int index)
        {
            // Returns the index itself as the handle, unlike gdi32, which returns a handle to the
            // stock object.
            return new IntPtr(index);
        }

        internal static bool DeleteObject(HandleRef obj)
        {
            return objects.Remove(obj.Handle);
        }

        internal static IntPtr SelectObject(HandleRef dc, HandleRef obj)
        {
            State s = Dc(dc);
            object o;
            objects.TryGetValue(obj.Handle, out o);
            IntPtr old = IntPtr.Zero;
            if (o is Pen)
            {
                old = Find(s.pen);
                s.pen = o;
            }
            else
            {
                old = Find(s.brush);
                s.brush = obj.Handle == new IntPtr(NullBrush) ? null : o;
            }
            return old;
        }

        private static IntPtr Find(object obj)
        {
            foreach (KeyValuePair<IntPtr, object> p in objects)
                if (p.Value == obj)
                    return p.Key;
            return new IntPtr(NullBrush);
        }

        /// <summary>
        /// Only records the mode, unlike gdi32; every figure is drawn inverted whatever mode is
        /// set.
        /// </summary>
        internal static int SetROP2(HandleRef dc, int mode)
        {
            State s = Dc(dc);
            int old = s.rop;
            s.rop = mode;
            return old;
        }

        internal static int SetBkColor(HandleRef dc, int colorref)
        {
            State s = Dc(dc);
            int old = s.bk;
            s.bk = colorref;
            return old;
        }

        /// <summary>
        /// The previous argument is ignored, whereas gdi32 writes the old position into it when it
        /// is given.
        /// </summary>
        internal static bool MoveToEx(HandleRef dc, int x, int y, object previous)
        {
            Dc(dc).at = new Point(x, y);
            return true;
        }

        internal static bool LineTo(HandleRef dc, int x, int y)
        {
            State s = Dc(dc);
            Control c = Window(dc);
            if (c != null)
                ControlPaint.DrawReversibleLine(c.PointToScreen(s.at), c.PointToScreen(new Point(x, y)), PenColor(s));
            s.at = new Point(x, y);
            return true;
        }

        internal static bool Polyline(HandleRef dc, Point[] points, int count)
        {
            MoveToEx(dc, points[0].X, points[0].Y, null);
            for (int i = 1; i < count; i++)
                LineTo(dc, points[i].X, points[i].Y);
            return true;
        }

        /// <summary>
        /// Drawn as a 36-segment outline with no brush fill, unlike gdi32's filled ellipse.
        /// </summary>
        internal static bool Ellipse(HandleRef dc, int left, int top, int right, int bottom)
        {
            Point[] points = new Point[37];
            for (int i = 0; i < points.Length; i++)
            {
                double a = 2.0 * Math.PI * i / (points.Length - 1);
                points[i] = new Point((int)Math.Round((left + right) / 2.0 + (right - left) / 2.0 * Math.Cos(a)),
                    (int)Math.Round((top + bottom) / 2.0 + (bottom - top) / 2.0 * Math.Sin(a)));
            }
            return Polyline(dc, points, points.Length);
        }

        internal static bool Rectangle(HandleRef dc, int left, int top, int right, int bottom)
        {
            State s = Dc(dc);
            Control c = Window(dc);
            if (c == null)
                return false;
            System.Drawing.Rectangle r = c.RectangleToScreen(System.Drawing.Rectangle.FromLTRB(left, top, right, bottom));
            // With a colour brush only the fill is inverted and the pen outline is skipped, unlike
            // gdi32.
            if (s.brush is Color)
                ControlPaint.FillReversibleRectangle(r, (Color)s.brush);
            else
                ControlPaint.DrawReversibleFrame(r, PenColor(s), ((Pen)s.pen ?? new Pen()).style == PsDot ? FrameStyle.Dashed : FrameStyle.Thick);
            return true;
        }

        /// <summary>
        /// The rop argument is ignored, unlike gdi32's PatBlt.
        /// </summary>
        internal static bool PatBlt(HandleRef dc, int x, int y, int width, int height, int rop)
        {
            Control c = Window(dc);
            if (c == null)
                return false;
            State s = Dc(dc);
            ControlPaint.FillReversibleRectangle(c.RectangleToScreen(new System.Drawing.Rectangle(x, y, width, height)), s.brush is Color ? (Color)s.brush : Color.Black);
            return true;
        }
    }
}
