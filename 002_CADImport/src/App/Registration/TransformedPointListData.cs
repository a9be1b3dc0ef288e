using System;
using System.Collections.Generic;
using CADImport;

namespace App.Registration
{
    /// <summary>
    /// Пространственный фильтр (SPATIAL_FILTER): контур отсечения вставки и матрицы блока
    /// </summary>
    [Serializable]
    public class TransformedPointListData : HandledObject
    {
        internal List<DPoint> agn;
        internal DPoint ago;
        internal DPoint agp;
        internal int agq;
        internal bool agr;
        internal double ags;
        internal bool agt;
        internal double agu;
        internal CADMatrix agv;
        internal CADMatrix agw;
    }
}
