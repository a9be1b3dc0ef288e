using System;
using System.Collections.Generic;
using CADImport;

namespace App.Registration
{
    /// <summary>
    /// Форма (символ) SHX шрифта: номер, байты описания и построенный контур
    /// </summary>
    [Serializable]
    public class ShapeRecord : ICloneable
    {
        public ushort shapeNumber;
        public ushort defBytes;
        /// <summary>Позиция описания в файле</summary>
        public uint bytesPos;
        /// <summary>Байты описания как символы (читаются при первом обращении)</summary>
        public string shapeBytes;
        public string shapeName;
        /// <summary>Начало кодов после имени формы</summary>
        public int start;
        internal CADCollection<SHXVertex> shapePoly;
        internal CADCollection<SHXVertex> shapePolyVert;
        public double scaleoff = 1.0;
        public double xoff;
        public double yoff;
        public double top;
        public double bottom;
        public double firstDown;
        public double lastDown;

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
