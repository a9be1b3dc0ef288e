using System;
using System.Collections.Generic;
using CADImport;

namespace App.Registration
{
    /// <summary>
    /// Неграфический объект с дескриптором (словарь, XRECORD и др.): сырые записи (код, значение)
    /// </summary>
    [Serializable]
    public class HandledObject : CADEntity
    {
        private SpecialType objectType;
        internal List<ulong> agg = new List<ulong>();
        internal int agh;
        internal DxfRecordList agi = new DxfRecordList();
        internal ulong ahp;

        /// <summary>
        /// Дескриптор владельца (то же, что OwnerHandle)
        /// </summary>
        internal ulong agf
        {
            get { return ownerHandle; }
            set { ownerHandle = value; }
        }

        public SpecialType ObjectType
        {
            get { return objectType; }
            set { objectType = value; }
        }

        /// <summary>
        /// Подчиненные (реакторы) объекта
        /// </summary>
        public List<ulong> OwnedHandles
        {
            get { return agg; }
            set { agg = value; }
        }

        /// <summary>
        /// Записи объекта (код, значение)
        /// </summary>
        public DxfRecordList XData
        {
            get { return agi; }
        }

        /// <summary>
        /// Значение первой записи, код которой удовлетворяет isCode (null, если нет)
        /// </summary>
        public object GetXDataValue(IntPredicate isCode)
        {
            return agi == null ? null : agi.bpj(isCode);
        }

        internal object ItemValue(IntPredicate isCode)
        {
            return GetXDataValue(isCode);
        }

        /// <summary>
        /// Заменяет значение первой записи с кодом isCode
        /// </summary>
        internal void ItemValue(IntPredicate isCode, object value)
        {
            for (int i = 0; i < agi.Count; i++)
                if (isCode(agi[i].Key))
                {
                    agi[i] = new KeyValuePair<int, object>(agi[i].Key, value);
                    return;
                }
        }

        /// <summary>
        /// Код записи, содержащей имя (текст) объекта
        /// </summary>
        public bool IsNameCode(int code)
        {
            return code == 1;
        }

        /// <summary>
        /// Имя записи словаря itemName совпадает с name (без учета регистра)
        /// </summary>
        public bool MatchesName(string name, string itemName, int version)
        {
            return string.Equals(name, itemName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// После присвоения записей: объект с записями данных без иного типа - XRECORD
        /// </summary>
        internal void P()
        {
            if (objectType == SpecialType.None && agi != null && agi.Count > 0)
                objectType = SpecialType.Xrecord;
        }
    }
}
