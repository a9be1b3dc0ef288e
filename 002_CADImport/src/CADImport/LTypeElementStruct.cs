using System;

namespace CADImport
{
    /// <summary>
    /// Элемент типа линии: штрих (Dash &gt; 0), пробел (&lt; 0) или точка (0), возможно с формой или текстом
    /// </summary>
    [Serializable]
    public class LTypeElementStruct
    {
        public double Dash;
        public ushort ShapeNumber;
        public double XOffset;
        public double YOffset;
        public double Scale;
        /// <summary>Поворот в градусах</summary>
        public double Rotation;
        /// <summary>2 - текст, 4 - форма</summary>
        public byte ComplexType;
        public string Text;
        public ulong StyleHandle;
        public CADStyle Style;

        public LTypeElementStruct(double scale)
        {
            Scale = scale;
            Text = string.Empty;
        }
    }
}
