using System;
using System.Drawing;

namespace CADImport
{
    [Serializable]
    public class CADIterate : ICloneable, IDisposable //Использование примитивов в составе блоков
    {
        public CADIterate()
        {
            // Clone calls matrix.Clone(), so matrix must stay non-null for the lifetime of the
            // object.
            matrix = new CADMatrix();
            Bounds = Rectangle.Empty;
        }
        
        /// <summary>
        /// Коэффициент масштабирования по оси X
        /// </summary>
        public float xScale;
        /// <summary>
        /// Коэффициент масштабирования по оси Y
        /// </summary>
        public float yScale;
        /// <summary>
        /// Матрица полного преоразования
        /// </summary>
        public CADMatrix matrix;
        /// <summary>
        /// Дополнительная матрица (если задана, MINSERT обрабатывается как один объект)
        /// </summary>
        public CADMatrix? matrix2;
        /// <summary>
        /// Базовая вставка при переходе в блок
        /// </summary>
        public CADInsert insert;
        /// <summary>
        /// Базовый конвертор
        /// </summary>
        [NonSerialized]
        public CADConverter convertor;
        /// <summary>
        /// Цвет примитива
        /// </summary>
        public Color color;
        /// <summary>
        /// Угол трансформации для примитива
        /// </summary>
        public float angle;
        /// <summary>
        /// Доп. свойства
        /// </summary>
        public int additional;
        /// <summary>
        /// Backing field for ViewPort. Clone copies it directly, so a clone starts with the same
        /// viewport.
        /// </summary>
        internal Rectangle Bounds;
        /// <summary>
        /// Выводимая область устройства (при выводе рисовальщиком)
        /// </summary>
        internal Rectangle ViewPort
        {
            get { return Bounds; }
            set { Bounds = value; }
        }
        /// <summary>
        /// Defaults to DPoint.One. Clone carries it over unchanged.
        /// </summary>
        internal DPoint PointScale = DPoint.One;
        #region ICloneable Members

        public object Clone()
        {
            CADIterate it = new CADIterate();
            it.xScale = this.xScale;
            it.yScale = this.yScale;
            // Only matrix gets its own copy. insert, convertor and matrix2 are assigned as they
            // stand, so the clone shares insert and convertor with this object.
            it.matrix = (CADMatrix)this.matrix.Clone();
            it.insert = this.insert;
            it.convertor = this.convertor;
            it.matrix2 = this.matrix2;
            it.color = this.color;
            it.angle = this.angle;
            it.additional = this.additional;
            it.Bounds = this.Bounds;
            it.PointScale = this.PointScale;
            return it;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Disposes insert even when a clone still refers to it, then clears the field.
            CADConst.DisposeObject(insert);
            insert = null;
        }

        #endregion
    }
}
