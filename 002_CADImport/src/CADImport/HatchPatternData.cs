using System;

namespace CADImport
{
    /// <summary>
    /// Семейство линий шаблона штриховки
    /// </summary>
    [Serializable]
    public class HatchPatternData
    {
        /// <summary>Базовая точка линии</summary>
        public DPoint baseP;
        /// <summary>Смещение между соседними линиями</summary>
        public DPoint offset;
        /// <summary>Угол линий в градусах</summary>
        public float lineAngle;
        /// <summary>Линии штриховые (lines - длины штрихов и пробелов)</summary>
        public bool isDash;
        public int dashNum;
        public CADCollection<double> lines;
    }
}
