using System;

namespace CADImport
{
    /// <summary>
    /// Параметры абзаца MTEXT (\p...;): отступы, табуляции, интервалы
    /// </summary>
    [Serializable]
    public struct ParagraphParams
    {
        /// <summary>Отступ первой строки</summary>
        public double i;
        /// <summary>Отступ слева</summary>
        public double l;
        /// <summary>Число табуляций перед текстом</summary>
        public int t;
        public float[] tabs;
        public int tabsCount;
        /// <summary>Символ выравнивания табуляции</summary>
        public string symb;
        /// <summary>Интервал перед абзацем</summary>
        public double paragraphStepY;
        /// <summary>Множитель межстрочного интервала (NaN - по высоте строки)</summary>
        public double forcedStepY;
        /// <summary>Уменьшение ширины строк справа</summary>
        public double reduceRect;
        public bool isFirstLine;
        public bool isFirstText;

        /// <summary>Сбрасывает отступы, табуляции и интервалы</summary>
        public void Initial()
        {
            i = 0.0;
            l = 0.0;
            tabs = null;
            tabsCount = 0;
            symb = string.Empty;
            paragraphStepY = 0.0;
            forcedStepY = double.NaN;
            reduceRect = 0.0;
        }
    }
}
