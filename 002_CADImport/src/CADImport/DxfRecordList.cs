using System;
using System.Collections.Generic;

namespace CADImport
{
    [Serializable]
    public class DxfRecordList : List<KeyValuePair<int, object>>
    {
    }
}
