using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Запись таблицы BLOCK_RECORD
    /// </summary>
    [Serializable]
    public class CADBlockRecord : CADEntity
    {
        internal string name = string.Empty;
        internal string recordName;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Имя блока, связанного с записью (по умолчанию - имя записи)
        /// </summary>
        public string RecordName
        {
            get { return recordName ?? name; }
            set { recordName = value; }
        }

        /// <summary>
        /// Анонимный блок (*U, *D, *X...), кроме блоков пространств модели и листа
        /// </summary>
        public bool TreatedAsAnonymous
        {
            get
            {
                string upper = name.ToUpper();
                return upper.StartsWith("*") && !upper.StartsWith(CADConst.StrSPACE) && !upper.StartsWith(CADConst.StrPSPACE);
            }
        }

        internal override string KeyName
        {
            get { return name; }
        }
    }
}
