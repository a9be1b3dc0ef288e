using System;

namespace CADImport.GBR
{
    /// <summary>
    /// Отрезок, проведенный апертурой (D01)
    /// </summary>
    [Serializable]
    public class LineEntity : CADLine
    {
        /// <summary>
        /// Имя апертуры (например, "D10")
        /// </summary>
        public string nameAperture;
    }
}
