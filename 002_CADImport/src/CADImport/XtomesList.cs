/*
 * Keeps an object's extended data as an ordered list of per-application Xtome groups. AddTome and
 * bpl both append at the end, so Last is the most recent group. FindTome returns the first group
 * whose name matches ignoring case, or null; RemoveTome removes every such group.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Расширенные данные объекта: список приложений
    /// </summary>
    [Serializable]
    public class XtomesList : List<Xtome>
    {
        /// <summary>
        /// Последнее добавленное приложение (null, если список пуст)
        /// </summary>
        public Xtome Last
        {
            get { return Count == 0 ? null : this[Count - 1]; }
        }

        public void AddTome(Xtome tome)
        {
            Add(tome);
        }

        internal void bpl(Xtome tome)
        {
            AddTome(tome);
        }

        public Xtome FindTome(string appName)
        {
            return Find(t => string.Equals(t.Name, appName, StringComparison.OrdinalIgnoreCase));
        }

        public void RemoveTome(string appName)
        {
            RemoveAll(t => string.Equals(t.Name, appName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
