/*
 * A value type holding a box with two Z limits. It is built from six-part invariant text or from
 * two corner points, and Expand can only grow it. The corner properties and GetMinMax hand the box
 * out in point or array form. Because Top is the greater Y, the minimum corner is (Left, Bottom)
 * and not (Left, Top).
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;

namespace WebCAD.Engines
{
    /// <summary>
    /// A 3-D box in CAD orientation (Top is the greatest Y); the field order is the engines' layout
    /// and the order of the XML "Box"/"BoxCad" attributes
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct FRect
    {
        public double Left;
        public double Top;
        public double Z1;
        public double Right;
        public double Bottom;
        public double Z2;

        /// <summary>
        /// From the text "left,top,z1,right,bottom,z2"
        /// </summary>
        public FRect(string text)
        {
            // Every one of the six parts is required. Fewer than six parts throws
            // IndexOutOfRangeException.
            string[] parts = text.Split(',');
            Left = double.Parse(parts[0], CultureInfo.InvariantCulture);
            Top = double.Parse(parts[1], CultureInfo.InvariantCulture);
            Z1 = double.Parse(parts[2], CultureInfo.InvariantCulture);
            Right = double.Parse(parts[3], CultureInfo.InvariantCulture);
            Bottom = double.Parse(parts[4], CultureInfo.InvariantCulture);
            Z2 = double.Parse(parts[5], CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// The box holding both points
        /// </summary>
        public FRect(FPoint a, FPoint b)
        {
            // The corners can come in any order. For example, a=(0,5,0) and b=(3,1,2) give Left 0,
            // Right 3, Top 5, Bottom 1, Z1 0, Z2 2.
            Left = Math.Min(a.X, b.X);
            Right = Math.Max(a.X, b.X);
            Top = Math.Max(a.Y, b.Y);
            Bottom = Math.Min(a.Y, b.Y);
            Z1 = Math.Min(a.Z, b.Z);
            Z2 = Math.Max(a.Z, b.Z);
        }
        /// <summary>
        /// Each edge moves outward only, never inward. Expanding a default FRect therefore always
        /// keeps the origin inside the box.
        /// </summary>
        public void Expand(FPoint p)
        {
            Left = Math.Min(Left, p.X);
            Right = Math.Max(Right, p.X);
            Top = Math.Max(Top, p.Y);
            Bottom = Math.Min(Bottom, p.Y);
            Z1 = Math.Min(Z1, p.Z);
            Z2 = Math.Max(Z2, p.Z);
        }
        /// <summary>
        /// ScriptIgnore keeps these derived corners out of JavaScriptSerializer output, so only the
        /// six fields are serialized.
        /// </summary>
        [ScriptIgnore]
        public FPoint TopLeft
        {
            get { return new FPoint(Left, Top, Z1); }
        }
        [ScriptIgnore]
        public FPoint BottomRight
        {
            get { return new FPoint(Right, Bottom, Z2); }
        }
        /// <summary>
        /// min takes Bottom and max takes Top, because Top holds the greatest Y.
        /// </summary>
        public void GetMinMax(out double[] min, out double[] max)
        {
            min = new double[] { Left, Bottom, Z1 };
            max = new double[] { Right, Top, Z2 };
        }
    }
}
