using System;
using System.ComponentModel;
using System.Globalization;
using CADImport;

namespace App.Registration
{
    /// <summary>
    /// Вершина полилинии в таблице свойств: строка с точкой и выпуклостью, раскрывается в свойства
    /// </summary>
    public class Vertex3DConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            Vertex3D v = value as Vertex3D;
            if (v != null && v.Point != null && destinationType == typeof(string))
                return string.Format(CADConst.bno, "{0}; {1}; {2} ({3})", v.Point.X, v.Point.Y, v.Point.Z, v.Bulge);
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
