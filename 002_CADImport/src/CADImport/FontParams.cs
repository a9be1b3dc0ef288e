using System;

namespace CADImport
{
    /// <summary>
    /// Метрики строки текста в единицах чертежа (без поворота и смещения):
    /// высота над и под базовой линией, габариты контуров, ширина с продвижением пера
    /// </summary>
    [Serializable]
    public struct FontParams
    {
        public double above;
        public double below;
        public double width;
        public double height;
        public double left;
        public double top;
        public double right;
        public double bottom;
        /// <summary>Положение пера после последнего символа</summary>
        public double after;
        /// <summary>Промежуток после правой границы контуров</summary>
        public double dx;
        /// <summary>Превышение контуров над высотой прописных букв</summary>
        public double dy;
    }
}
