using System;
using System.Collections.Generic;

namespace CADImport
{
    [Serializable]
    public class CADWipeout : CADPlotEntity
    {
        internal virtual bool IsLinear
        {
            get { return true; }
        }
    }
}
