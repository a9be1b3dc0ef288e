/*
 * A named table record that carries a name and a 64-bit handle. EntName and KeyName both return
 * the name. Beyond the base copy, AssignEntity copies only the name, so penTableHandle keeps its
 * own value.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Именованная запись таблицы (APPID, размерный стиль)
    /// </summary>
    [Serializable]
    public class CADPenTableItem : CADEntity
    {
        internal string name = string.Empty;
        internal ulong penTableHandle;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public override string EntName
        {
            get { return name; }
        }

        internal override string KeyName
        {
            get { return name; }
        }

        public int Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        /// <summary>
        /// Дескриптор записи
        /// </summary>
        internal ulong PenTableHandle
        {
            get { return penTableHandle; }
            set { penTableHandle = value; }
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADPenTableItem item = source as CADPenTableItem;
            // The handle is not copied, so the two records can share a name while keeping
            // different handles.
            if (item != null)
                name = item.name;
        }
    }
}
