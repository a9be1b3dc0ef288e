using System;
using System.Collections.Generic;
using CADImport;

namespace App.Registration
{
    [Serializable]
    public class ShapeRecord
    {
    }
}
