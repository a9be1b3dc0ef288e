/*
 * A drawing colour that pairs a colour kind with a value, either an ACI index or an RGB with red
 * in the low byte. ToArgb turns it into a System.Drawing colour, mapping by-layer, by-block and
 * unset colours to CADConst constants, and formatting goes through the resulting ARGB integer.
 */
using System;
using System.Drawing;

namespace CADImport
{
    /// <summary>
    /// Цвет объекта чертежа: вид цвета и значение (индекс ACI или RGB в порядке 0x00BBGGRR)
    /// </summary>
    [Serializable]
    public struct CADColor : IFormattable
    {
        public CADActiveColor Active;
        public int Value;

        public CADColor(CADActiveColor active, int value)
        {
            Active = active;
            Value = value;
        }

        public static CADColor ByLayer()
        {
            return new CADColor(CADActiveColor.acByLayer, 256);
        }

        public static CADColor Empty()
        {
            return new CADColor(CADActiveColor.acNone, 0);
        }

        public bool IsEmpty()
        {
            return Active == CADActiveColor.acNone;
        }

        /// <summary>
        /// Меняет местами красную и синюю составляющие RGB-значения (0x00RRGGBB из DXF 420/421)
        /// </summary>
        public void SwapRgb()
        {
            // Example: 0x112233 becomes 0x332211. The green byte stays, bits above the low 24 are
            // dropped, and swapping twice restores the low 24 bits.
            Value = (Value & 0x00FF00) | ((Value >> 16) & 0xFF) | ((Value & 0xFF) << 16);
        }

        public Color ToArgb()
        {
            switch (Active)
            {
                case CADActiveColor.acByLayer:
                    return CADConst.clByLayer;
                case CADActiveColor.acByBlock:
                    return CADConst.clByBlock;
                case CADActiveColor.acIndexColor:
                    return CADConst.IntToArgb(Value);
                case CADActiveColor.acRGBColor:
                    // Red comes from the low byte and blue from the third byte, so Value 0x0000FF
                    // gives pure red with alpha 255.
                    return Color.FromArgb(Value & 0xFF, (Value >> 8) & 0xFF, (Value >> 16) & 0xFF);
                default:
                    return CADConst.clNone;
            }
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Formats the 32-bit ARGB integer of the resolved colour, so by-layer and by-block
            // colours print as whatever CADConst colours they map to.
            return ToArgb().ToArgb().ToString(format, formatProvider);
        }
    }
}
