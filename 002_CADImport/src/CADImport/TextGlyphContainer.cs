using System;
using System.Collections.Generic;
using CADImport;

namespace b
{
    [Serializable]
    public class TextGlyphContainer
    {
    }
}
