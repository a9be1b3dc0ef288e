using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Таблица чертежа (слои, стили, типы линий...); записи ищутся по имени
    /// </summary>
    [Serializable]
    public class CADTable : CADGroup
    {
        /// <summary>
        /// Имя секции/таблицы (то же, что Name)
        /// </summary>
        internal string Section
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Записи таблицы по имени
        /// </summary>
        internal NameMap aio
        {
            get { return HandlesMap; }
        }
    }
}
