/*
 * A value type laid out like the engine's point. It can be built from three coordinates, from
 * invariant "x,y,z" text, or from a JsonPoint or CADPoint. toSGXMLString writes it back as the
 * same text, so the two forms round-trip.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace WebCAD.Engines
{
    /// <summary>
    /// A 3-D point of doubles (the engines' TFPoint layout)
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct FPoint
    {
        public double X;
        public double Y;
        public double Z;

        public static readonly FPoint Zero = new FPoint(0, 0, 0);

        public FPoint(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
        /// <summary>
        /// From the text "x,y,z" ('.' as decimal separator)
        /// </summary>
        public FPoint(string text)
        {
            // Z is optional: "1.5,2" gives X 1.5, Y 2, Z 0. Text with fewer than two parts throws
            // IndexOutOfRangeException. A part that is not a number throws FormatException.
            string[] parts = text.Split(',');
            X = double.Parse(parts[0], CultureInfo.InvariantCulture);
            Y = double.Parse(parts[1], CultureInfo.InvariantCulture);
            Z = parts.Length > 2 ? double.Parse(parts[2], CultureInfo.InvariantCulture) : 0;
        }
        public FPoint(JsonPoint p) : this(p.x, p.y, p.z) { }
        public FPoint(CADPoint p) : this(p.X, p.Y, p.Z) { }

        public string toSGXMLString()
        {
            // For example, (1.5, 2, 0) becomes "1.5,2,0" whatever the current culture is, so the
            // FPoint(string) constructor can read it back.
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
        }
    }
}
