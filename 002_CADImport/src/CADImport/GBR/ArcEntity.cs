using System;

namespace CADImport.GBR
{
    /// <summary>
    /// Дуга, проведенная апертурой (D01 с G02/G03)
    /// </summary>
    [Serializable]
    public class ArcEntity : CADArc
    {
        /// <summary>
        /// Имя апертуры (например, "D10")
        /// </summary>
        public string nameAperture;
    }
}
