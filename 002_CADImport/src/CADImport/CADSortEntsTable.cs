using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Таблица порядка вывода (SORTENTSTABLE) блока-владельца
    /// </summary>
    [Serializable]
    public class CADSortEntsTable : CADEntity
    {
        /// <summary>Дескрипторы объектов</summary>
        internal List<ulong> HandlesOld = new List<ulong>();
        /// <summary>Дескрипторы сортировки тех же объектов</summary>
        internal List<ulong> HandlesNew = new List<ulong>();

        /// <summary>
        /// Дескриптор блока-владельца (то же, что OwnerHandle)
        /// </summary>
        internal ulong aws
        {
            get { return ownerHandle; }
            set { ownerHandle = value; }
        }

        /// <summary>
        /// Упорядочивает объекты по дескрипторам сортировки (объекты вне таблицы - по своим дескрипторам),
        /// при равных ключах сохраняется прежний порядок
        /// </summary>
        public void ApplyTo(CADEntityCollection entities)
        {
            Dictionary<ulong, ulong> sortHandles = new Dictionary<ulong, ulong>();
            for (int i = 0; i < HandlesOld.Count && i < HandlesNew.Count; i++)
                sortHandles[HandlesOld[i]] = HandlesNew[i];
            List<KeyValuePair<ulong, int>> keys = new List<KeyValuePair<ulong, int>>(entities.Count);
            for (int i = 0; i < entities.Count; i++)
            {
                ulong key;
                if (!sortHandles.TryGetValue(entities[i].Handle, out key))
                    key = entities[i].Handle;
                keys.Add(new KeyValuePair<ulong, int>(key, i));
            }
            keys.Sort((a, b) => a.Key != b.Key ? a.Key.CompareTo(b.Key) : a.Value.CompareTo(b.Value));
            CADEntity[] sorted = new CADEntity[keys.Count];
            for (int i = 0; i < keys.Count; i++)
                sorted[i] = entities[keys[i].Value];
            entities.Clear();
            entities.AddRange(sorted);
            entities.SetModified();
        }
    }
}
