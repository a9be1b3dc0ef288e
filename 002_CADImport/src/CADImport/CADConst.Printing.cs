using System;
using System.Drawing;

namespace CADImport
{
    /// <summary>
    /// Константы и функции печати (PrintingForm)
    /// </summary>
    public static partial class CADConst
    {
        /// <summary>
        /// Число отрезков в окружности для вывода чертежа в область area (в точках устройства):
        /// отрезок около 8 точек на окружности во всю область, от 47 (как по умолчанию) до 720
        /// </summary>
        public static int SetNumberOfPartsInCurve(RectangleF area)
        {
            return (int)Math.Max(47.0, Math.Min(720.0, Math.PI * Math.Max(area.Width, area.Height) / 8.0));
        }
    }
}
