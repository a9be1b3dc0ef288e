using System;

namespace CADImport
{
    /// <summary>
    /// Отрезок, заданный двумя точками
    /// </summary>
    [Serializable]
    public class PointPair
    {
        public DPoint point1;
        public DPoint point2;
    }
}
