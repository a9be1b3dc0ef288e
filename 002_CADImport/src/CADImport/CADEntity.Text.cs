using System;
using System.Drawing;

namespace CADImport
{
    public partial class CADEntity
    {
        /// <summary>
        /// Поле признака выбора (свойство Selected)
        /// </summary>
        internal ref bool ahj => ref selected;

        /// <summary>
        /// Поле цвета объекта (свойство Color)
        /// </summary>
        internal ref Color ajx => ref color;

        /// <summary>
        /// Видимость объекта без учета условий наследников (поле свойства Visibility)
        /// </summary>
        public bool Visible
        {
            get { return aif; }
            set { aif = value; }
        }

        /// <summary>
        /// Связывает объект с конвертером перед вычислением (часть Loaded без пересчета геометрии)
        /// </summary>
        internal void ChangeHandle(CADConverter converter)
        {
            aia = converter;
        }
    }
}
