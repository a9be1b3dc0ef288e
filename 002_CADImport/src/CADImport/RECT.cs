using System.Runtime.InteropServices;

namespace CADImport
{
    /// <summary>
    /// Прямоугольник Win32 (RECT)
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public static RECT FromXYWH(int x, int y, int width, int height)
        {
            RECT r;
            r.Left = x;
            r.Top = y;
            r.Right = x + width;
            r.Bottom = y + height;
            return r;
        }
    }
}
