using System;
using System.Collections.Generic;

namespace CADImport
{
    [Serializable]
    public class CADLWPolyLine : CADPolyLine
    {
    }
}
