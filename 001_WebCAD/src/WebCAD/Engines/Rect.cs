/*
 * A Win32 RECT-layout value built from a Rectangle or a RectangleF, and shifted in place by
 * Offset.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace WebCAD.Engines
{
    /// <summary>
    /// A rectangle of ints (the Win32 RECT layout)
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Rect(Rectangle r)
        {
            Left = r.Left;
            Top = r.Top;
            Right = r.Right;
            Bottom = r.Bottom;
        }
        /// <summary>
        /// Rectangle.Round rounds the position and the size separately. For example, X 0.6 and
        /// Width 1.6 become 1 and 2, so Right is 3.
        /// </summary>
        public Rect(RectangleF r) : this(Rectangle.Round(r)) { }

        /// <summary>
        /// Both edges on each axis move by the same amount, so the width and height stay the same.
        /// </summary>
        public void Offset(Point p)
        {
            Left += p.X;
            Right += p.X;
            Top += p.Y;
            Bottom += p.Y;
        }
    }
}
