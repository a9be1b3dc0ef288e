/*
 * Drawing properties kept in the dictionary itself under fixed keys. The typed accessors return an
 * empty string when a key is absent, and custom properties live in a separate dictionary.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Свойства чертежа (DWGPROPS): имя - значение
    /// </summary>
    [Serializable]
    public class DWGProps : Dictionary<string, string>
    {
        /// <summary>
        /// The custom properties are kept apart from the base entries, so a custom name never
        /// collides with a standard key such as Title. The readonly field always refers to the same
        /// instance.
        /// </summary>
        private readonly Dictionary<string, string> other = new Dictionary<string, string>();

        /// <summary>
        /// Имя пользовательского свойства, значение которого читается следующим
        /// </summary>
        internal string CustomName = string.Empty;

        public string Title
        {
            get { return Get("Title"); }
            // The setters use the indexer, which adds the key or overwrites it.
            set { this["Title"] = value; }
        }

        public string Subject
        {
            get { return Get("Subject"); }
            set { this["Subject"] = value; }
        }

        public string Author
        {
            get { return Get("Author"); }
            set { this["Author"] = value; }
        }

        public string Keywords
        {
            get { return Get("Keywords"); }
            set { this["Keywords"] = value; }
        }

        public string HyperlinkBase
        {
            get { return Get("HyperlinkBase"); }
            set { this["HyperlinkBase"] = value; }
        }

        public string SavedBy
        {
            get { return Get("SavedBy"); }
            set { this["SavedBy"] = value; }
        }

        /// <summary>
        /// Пользовательские свойства: имя - значение
        /// </summary>
        public Dictionary<string, string> Other
        {
            get { return other; }
        }

        /// <summary>
        /// Comments has a setter but no property getter, so it is read through the dictionary
        /// indexer.
        /// </summary>
        public void SetComments(string value)
        {
            this["Comments"] = value;
        }

        private string Get(string name)
        {
            string value;
            // An absent key gives string.Empty rather than throwing KeyNotFoundException.
            return TryGetValue(name, out value) ? value : string.Empty;
        }
    }
}
