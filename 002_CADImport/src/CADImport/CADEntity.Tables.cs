using System;

namespace CADImport
{
    public partial class CADEntity
    {
        /// <summary>
        /// Имя, под которым таблица или секция хранит объект в HandlesMap (null - объект хранится без имени)
        /// </summary>
        internal virtual string KeyName
        {
            get { return null; }
        }
    }
}
