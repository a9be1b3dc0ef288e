/*
 * Converts a 3D point to and from the text "X; Y; Z" for the property grid, while the expandable
 * base shows the coordinates as sub-properties. Parsing builds its result through the virtual
 * Create, so a subclass can return its own point type.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using CADImport;

namespace App.Registration
{
    /// <summary>
    /// Точка в таблице свойств: строка "X; Y; Z", раскрывается в координаты; строку можно ввести
    /// </summary>
    public class Point3DConverter : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string s = value as string;
            if (s == null)
                return base.ConvertFrom(context, culture, value);
            string[] parts = s.Split(';');
            double[] c = new double[3];
            // Missing parts stay 0 and parts past the third are ignored, so "1; 2" gives (1, 2,
            // 0).
            for (int i = 0; i < parts.Length && i < 3; i++)
                c[i] = Convert.ToDouble(parts[i].Trim().Replace(',', '.'), CADConst.bno);
            return Create(new DPoint(c[0], c[1], c[2]));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            Point3D p = value as Point3D;
            // Non-point values and targets other than string go to the base converter.
            if (p != null && destinationType == typeof(string))
                return string.Format(CADConst.bno, "{0}; {1}; {2}", p.X, p.Y, p.Z);
            return base.ConvertTo(context, culture, value, destinationType);
        }

        protected virtual Point3D Create(DPoint point)
        {
            return new Point3D(point);
        }
    }
}
