using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Метрики и параметры разметки части текста MTEXT
    /// </summary>
    [Serializable]
    public class FontMetricsHolder : ICloneable, IDisposable
    {
        public FontParams fontParams;
        public ParagraphParams paragraphParams;
        /// <summary>Роль части в дроби или индексе</summary>
        public CADTextPos textPos;
        /// <summary>Смещение части (Y - перенос строк)</summary>
        public CAD2DPoint offset;
        /// <summary>Перед частью стоит разделитель ячеек (допуск)</summary>
        public bool hasLine;

        public FontMetricsHolder()
        {
            paragraphParams.Initial();
        }

        public object Clone()
        {
            FontMetricsHolder res = (FontMetricsHolder)MemberwiseClone();
            if (paragraphParams.tabs != null)
                res.paragraphParams.tabs = (float[])paragraphParams.tabs.Clone();
            return res;
        }

        public void Dispose()
        {
            paragraphParams.tabs = null;
        }
    }
}
