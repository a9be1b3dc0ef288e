/*
 * Stores one extended-data record as a group code and a boxed value; Code and Data read and write
 * the fields bpq and bpr, which loaders also use directly.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Запись расширенных данных: код группы и значение
    /// </summary>
    [Serializable]
    public class Xdata
    {
        internal int bpq;
        internal object bpr;

        public Xdata(int code, object data)
        {
            bpq = code;
            bpr = data;
        }

        public int Code
        {
            get { return bpq; }
            set { bpq = value; }
        }

        public object Data
        {
            get { return bpr; }
            set { bpr = value; }
        }
    }
}
