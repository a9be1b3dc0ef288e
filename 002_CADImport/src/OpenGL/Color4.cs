using System.Drawing;

namespace OpenGL
{
    /// <summary>
    /// An RGBA colour with components from 0 to 1, as glColor4f and glClearColor take it
    /// </summary>
    public struct Color4
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public Color4(Color color)
        {
            R = color.R / 255f;
            G = color.G / 255f;
            B = color.B / 255f;
            A = color.A / 255f;
        }

        public static explicit operator Color4(Color color)
        {
            return new Color4(color);
        }
    }
}
