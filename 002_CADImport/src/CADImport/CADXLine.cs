using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Прямая через StartPoint с направлением Direction
    /// </summary>
    [Serializable]
    public class CADXLine : CADRay
    {
    }
}
