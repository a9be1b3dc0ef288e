using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace WebCAD
{
    /// <summary>
    /// Helpers shared by the handler, the engines and the redline model
    /// </summary>
    public static class Utils
    {
        private static HashSet<string> formats3D = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The value of a request parameter, or def when it is missing or not of type T
        /// </summary>
        public static T ValueOrDefault<T>(string value, T def)
        {
            if (string.IsNullOrEmpty(value))
                return def;
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return def;
            }
        }
        /// <summary>
        /// 4x4 identity (rows: X axis, Y axis, Z axis, offset)
        /// </summary>
        public static double[,] GetDefaultMatrix()
        {
            return new double[,] { { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 1 } };
        }
        public static double[][] MatrixToArrayArray(double[,] matrix)
        {
            double[][] res = new double[matrix.GetLength(0)][];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = new double[matrix.GetLength(1)];
                for (int j = 0; j < res[i].Length; j++)
                    res[i][j] = matrix[i, j];
            }
            return res;
        }
        /// <summary>
        /// Colour in the XML API form: "ByLayer" for no colour, else "$BBGGRR" (hexadecimal Win32/Delphi colour)
        /// </summary>
        public static string ColorCADFromColor(Color color)
        {
            if (color.IsEmpty)
                return "ByLayer";
            return "$" + ColorTranslator.ToWin32(color).ToString("X6");
        }
        /// <summary>
        /// Inverse of ColorCADFromColor; also takes HTML colours ("#rrggbb", names)
        /// </summary>
        public static Color ColorFromColorCAD(string color)
        {
            if (string.IsNullOrEmpty(color) || color == "ByLayer")
                return Color.Empty;
            if (color[0] == '$')
                return ColorTranslator.FromWin32(Convert.ToInt32(color.Substring(1), 16));
            return ColorTranslator.FromHtml(color);
        }
        /// <summary>
        /// Number format of the XML API ('.' as decimal separator)
        /// </summary>
        public static NumberFormatInfo getsgDelphiNFI()
        {
            return CultureInfo.InvariantCulture.NumberFormat;
        }
        /// <summary>
        /// Sets the file extensions (comma separated, e.g. ".ifc,.stp") that open as 3-D drawings
        /// </summary>
        public static void Init3DFormats(string extensions)
        {
            formats3D.Clear();
            if (!string.IsNullOrEmpty(extensions))
                foreach (string ext in extensions.Split(','))
                    formats3D.Add("." + ext.Trim().TrimStart('.'));
        }
        public static bool IsСADEditorXFormat(string file)
        {
            return file != null && formats3D.Contains(Path.GetExtension(file));
        }
    }
}
