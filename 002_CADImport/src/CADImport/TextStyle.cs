using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Стиль текста для SHX шрифтов: файлы шрифтов и их индексы в SHXFontList
    /// </summary>
    [Serializable]
    public class TextStyle
    {
        public string name;
        public bool vertical;
        public bool upSideDown;
        public bool backwards;
        /// <summary>Угол наклона, радианы</summary>
        public double obliqueAngle;
        public double width;
        /// <summary>Файл шрифта найден в путях поиска</summary>
        public bool fontExists;
        public string fontPath;
        public string bigFontPath;
        public int fontIndex;
        public int bigFontIndex;
        /// <summary>Основной шрифт - обычный (не большой и не юникодный) SHX</summary>
        internal bool bxq;
    }
}
