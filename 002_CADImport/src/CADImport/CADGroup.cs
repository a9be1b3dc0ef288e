/*
 * Keeps a list of child entities with a lazily built upper-case name index and computes its bounds
 * from the visible children. AddEntity updates both the list and the index; entities added to
 * Entities directly, or renamed later, reach the index only when a lookup misses and the index is
 * rebuilt from the list. Iteration visits the children in order and stops once the converter's
 * sortedFlag is set.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Объект, содержащий список подчиненных объектов (блок, таблица, секция)
    /// </summary>
    [Serializable]
    public class CADGroup : CADPlotEntity
    {
        /// <summary>
        /// Loaded and the name rebuild skip null entries but Iterate does not, so Prepare must run
        /// first whenever nulls may be present.
        /// </summary>
        internal CADEntityCollection aik = new CADEntityCollection();
        internal string name = string.Empty;
        /// <summary>
        /// Created on first access to HandlesMap and reset to null by Dispose.
        /// </summary>
        private NameMap handlesMap;

        /// <summary>
        /// Имя группы (блока, таблицы, секции)
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public override CADEntityCollection Entities
        {
            get { return aik; }
        }

        /// <summary>Подчиненные объекты (Entities)</summary>
        public CADEntityCollection List
        {
            get { return aik; }
        }

        /// <summary>
        /// Поиск подчиненных объектов по имени в верхнем регистре
        /// </summary>
        public NameMap HandlesMap
        {
            get
            {
                if (handlesMap == null)
                    handlesMap = new NameMap(this);
                return handlesMap;
            }
        }

        /// <summary>
        /// Готовит список к обращению по индексам: убирает пустые элементы
        /// </summary>
        internal void Prepare()
        {
            aik.RemoveAll(e => e == null);
        }

        public override bool AddEntity(CADEntity entity)
        {
            // Null is rejected with false; duplicates are not checked, so one entity can be listed
            // twice while the map keeps one entry per name.
            if (entity == null)
                return false;
            aik.Add(entity);
            HandlesMap.AddItem(entity);
            // Adding an entity marks its layer as used.
            if (entity.layer != null)
                entity.layer.Used = true;
            return true;
        }

        /// <summary>
        /// Границы группы - объединение границ видимых подчиненных объектов
        /// </summary>
        public override void Loaded(CADConverter converter)
        {
            base.Loaded(converter);
            // The bounds restart from BadRect and grow by the Box of each non-null visible child.
            box = DRect.BadRect;
            foreach (CADEntity e in aik)
                if (e != null && e.Visibility)
                    box.Union(e.Box);
        }

        internal override void Iterate(CADConverter conv, CADEntityProc proc, CADEntityProc finishProc)
        {
            // sortedFlag is checked again before each child, so setting it during a callback skips
            // the rest of the group.
            for (int i = 0; i < aik.Count && !conv.sortedFlag; i++)
                aik[i].IterateEntity(conv, proc, finishProc);
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADGroup group = source as CADGroup;
            if (group == null)
                return;
            name = group.name;
            // The list is replaced rather than merged; children go through AddEntity so the map
            // and layer flags update, and the child objects are shared with source.
            aik.Clear();
            foreach (CADEntity e in group.aik)
                AddEntity(e);
        }

        public override void Dispose()
        {
            aik.Clear();
            handlesMap = null;
            base.Dispose();
        }

        /// <summary>
        /// Словарь "имя в верхнем регистре - объект" подчиненных объектов группы.
        /// Объекты, добавленные прямо в Entities или переименованные после добавления,
        /// находятся перестроением словаря по списку группы.
        /// </summary>
        [Serializable]
        public class NameMap
        {
            private readonly CADGroup owner;
            private readonly Dictionary<string, CADEntity> items = new Dictionary<string, CADEntity>();

            internal NameMap(CADGroup owner)
            {
                this.owner = owner;
            }

            public int Count
            {
                get { return items.Count; }
            }

            public CADEntity this[string name]
            {
                get
                {
                    CADEntity e;
                    // The indexer upper-cases its argument, while TryGetValue and Remove use the
                    // key as given.
                    TryGetValue(name.ToUpper(), out e);
                    return e;
                }
            }

            public void AddItem(CADEntity entity)
            {
                string key = entity.KeyName;
                // Entities without a KeyName are not indexed, and a later entity with the same
                // name overwrites the earlier one.
                if (!string.IsNullOrEmpty(key))
                    items[key.ToUpper()] = entity;
            }

            public bool Remove(string name)
            {
                return items.Remove(name);
            }

            public bool TryGetValue(string name, out CADEntity entity)
            {
                // A hit counts only if the entity's KeyName still matches ignoring case, which
                // catches renamed entities.
                if (items.TryGetValue(name, out entity) && string.Equals(entity.KeyName, name, StringComparison.OrdinalIgnoreCase))
                    return true;
                // On any miss the whole map is rebuilt from the owner's list, so looking up an
                // absent name costs a full rebuild every time.
                items.Clear();
                foreach (CADEntity e in owner.aik)
                    if (e != null)
                        AddItem(e);
                return items.TryGetValue(name, out entity);
            }
        }
    }
}
