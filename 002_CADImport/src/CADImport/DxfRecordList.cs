using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Сырые записи (код, значение) объекта, не разобранные в свойства
    /// </summary>
    [Serializable]
    public class DxfRecordList : List<KeyValuePair<int, object>>
    {
        /// <summary>
        /// Значение первой записи, код которой удовлетворяет isCode (null, если нет)
        /// </summary>
        internal object bpj(IntPredicate isCode)
        {
            foreach (KeyValuePair<int, object> record in this)
                if (isCode(record.Key))
                    return record.Value;
            return null;
        }
    }
}
