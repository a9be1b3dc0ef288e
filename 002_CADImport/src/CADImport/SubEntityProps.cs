/*
 * Holds the current layer, line type, color, scale, weight, marker, plot style and proxy type for
 * proxy-graphics sub-entities; Clone returns a shallow member-wise copy.
 */
using System;

namespace CADImport
{
    /// <summary>
    /// Текущие свойства (слой, тип линии, цвет...) подобъектов прокси-графики
    /// </summary>
    [Serializable]
    public class SubEntityProps : ICloneable
    {
        public int LayerIndex;
        public int LTypeIndex;
        public int ColorID;
        public double LtScale;
        public int LWeight;
        public int Marker;
        public int PlotStyleIndex;
        public int ProxyType;

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
