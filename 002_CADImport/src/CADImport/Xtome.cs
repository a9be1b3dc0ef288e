/*
 * Groups extended-data records under an application name. Records and Items return the same list
 * instance, so additions through either are seen by both; the two-argument constructor acts like
 * the one-argument one.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Расширенные данные одного приложения (имя приложения и записи)
    /// </summary>
    [Serializable]
    public class Xtome
    {
        internal string name;
        internal List<Xdata> tomeList = new List<Xdata>();

        public Xtome(string appName)
        {
            name = appName;
        }

        public Xtome(string appName, bool reserved)
            : this(appName)
        {
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public List<Xdata> Records
        {
            get { return tomeList; }
        }

        public List<Xdata> Items
        {
            get { return tomeList; }
        }
    }
}
