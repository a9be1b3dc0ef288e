/*
 * Pairs a name with a 64-bit handle, kept in the internal fields name and adj; the Name and Handle
 * properties read and write them directly, with no checks.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Запись словаря: имя и дескриптор объекта
    /// </summary>
    [Serializable]
    public class HandleTextItem
    {
        internal string name;
        internal ulong adj;

        /// <summary>
        /// Both values are stored as given; a null name stays null.
        /// </summary>
        public HandleTextItem(string name, ulong handle)
        {
            this.name = name;
            adj = handle;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public ulong Handle
        {
            get { return adj; }
            set { adj = value; }
        }
    }
}
