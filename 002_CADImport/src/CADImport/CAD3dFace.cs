using System;
using System.Collections.Generic;

namespace CADImport
{
    [Serializable]
    public class CAD3dFace : CADSolid
    {
    }
}
