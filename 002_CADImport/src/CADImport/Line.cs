using System;
using System.Drawing;

namespace CADImport
{
    /// <summary>
    /// Линия
    /// </summary>
    [Serializable]
    internal struct Line
    {
        /// <summary>
        /// Координата начала
        /// </summary>
        public PointF point1;
        /// <summary>
        /// координата окончания
        /// </summary>
        public PointF point2;
        /// <summary>
        /// Создает новую линию
        /// </summary>
        /// <param name="p1">Точка начала</param>
        /// <param name="p2">Точка окончания</param>
        public Line(PointF p1, PointF p2)
        {
            // A value type: copies are independent, and default(Line) has both points at (0, 0).
            point1 = p1;
            point2 = p2;
        }
    }
}
