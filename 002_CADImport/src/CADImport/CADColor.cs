using System;

namespace CADImport
{
    [Serializable]
    public struct CADColor
    {
    }
}
