using System;

namespace CADImport.GBR
{
    /// <summary>
    /// Засветка апертурой (D03)
    /// </summary>
    [Serializable]
    public class PointEntity : CADPoint
    {
        /// <summary>
        /// Имя апертуры (например, "D10")
        /// </summary>
        public string nameAperture;
    }
}
