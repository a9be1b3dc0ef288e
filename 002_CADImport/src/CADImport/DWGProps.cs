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
    }
}
