/*
 * Holds a dictionary object as a list of name-to-handle items on top of the handled-object base,
 * and marks its object type as Dictionary when constructed.
 */
using System;
using System.Collections.Generic;
using CADImport;

namespace App.Registration
{
    /// <summary>
    /// Словарь (DICTIONARY): записи "имя - дескриптор объекта"
    /// </summary>
    [Serializable]
    public class EntityRecord : HandledObject
    {
        internal List<HandleTextItem> ahb = new List<HandleTextItem>();
        /// <summary>Флаг клонирования записей</summary>
        internal byte ahc;
        internal ulong XDictionaryHandle;

        public EntityRecord()
        {
            ObjectType = SpecialType.Dictionary;
        }

        /// <summary>
        /// Returns the ahb list itself, so changes made through Items alter the record directly.
        /// </summary>
        public List<HandleTextItem> Items
        {
            get { return ahb; }
        }
    }
}
