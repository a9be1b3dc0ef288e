using System;
using CADImport;

namespace App.Registration
{
    /// <summary>
    /// Масштаб аннотаций (объект SCALE): имя, единицы листа и чертежа
    /// </summary>
    [Serializable]
    public class TextValueData : HandledObject
    {
        /// <summary>
        /// Internal fields are visible only inside this assembly; [Serializable] serializes every
        /// one of them.
        /// </summary>
        internal string ahd;
        internal int ahe;
        internal bool ahf;
        internal double ahg;
        internal double ahh;
    }
}
