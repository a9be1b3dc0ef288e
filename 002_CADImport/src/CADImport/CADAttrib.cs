using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Атрибут вставки блока (значение атрибута)
    /// </summary>
    [Serializable]
    public class CADAttrib : CADAttdef
    {
    }
}
