using System.Drawing;
using System.Runtime.InteropServices;

namespace WebCAD.Engines
{
    /// <summary>
    /// A point of ints (the Win32 POINT layout)
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct IntPoint
    {
        public int X;
        public int Y;

        public IntPoint(Point p)
        {
            X = p.X;
            Y = p.Y;
        }
    }
}
