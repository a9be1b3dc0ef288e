using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Атрибут вставки блока (значение атрибута)
    /// </summary>
    [Serializable]
    public class CADAttrib : CADAttdef
    {
        /// <summary>Точка вставки атрибута (Point)</summary>
        public DPoint First_point
        {
            get { return Point; }
            set { Point = value; }
        }

        /// <summary>Точка выравнивания атрибута (Point1)</summary>
        public DPoint Second_point
        {
            get { return Point1; }
            set { Point1 = value; }
        }

        /// <summary>Угол поворота атрибута (Rotation)</summary>
        public float First_angle
        {
            get { return Rotation; }
            set { Rotation = value; }
        }
    }
}
