using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Список интерфейсов чертежа: 0 - модель, 1 - лист, далее остальные листы
    /// </summary>
    [Serializable]
    public class CADLayoutCollection : CADGroup
    {
        public CADLayout this[int index]
        {
            get { return (CADLayout)aik[index]; }
            set { aik[index] = value; }
        }
    }
}
