/*
 * Models a block reference: the referenced block's entities are drawn through one insertion
 * matrix, and the reference also carries a list of attribute entities. Loaded must run before
 * ProcessEntity, because ProcessEntity uses m_mat. Loaded first makes sure the block is loaded,
 * builds m_mat and the bounding box from it. ProcessEntity temporarily swaps the matrix and
 * current insert in the converter's shared CADIterate (converter.Params), walks the block entities
 * through ExplodeArray and _ForMatrix, restores the previous values, and only then walks the
 * attributes. Many internal and public members are second names for the same few fields.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Вставка блока: объекты блока, перенесенные базовой точкой блока в точку вставки
    /// с масштабом, поворотом и выдавливанием
    /// </summary>
    [Serializable]
    public class CADInsert : CADCustomVertex
    {
        /// <summary>
        /// Callback that _ForMatrix runs once after every block entity has been walked, if one is
        /// supplied.
        /// </summary>
        internal delegate void LoopComplete(CADConverter converter);

        /// <summary>
        /// Referenced block; null means nothing from a block is drawn and the bounding box is
        /// BadRect.
        /// </summary>
        internal CADBlock aqe;
        /// <summary>
        /// Per-axis scale, starting at one on every axis.
        /// </summary>
        internal DPoint aqf = DPoint.One;
        /// <summary>
        /// Rotation about Z that Loaded puts into the matrix.
        /// </summary>
        internal float aqg;
        /// <summary>
        /// Only copied by AssignEntity in this class.
        /// </summary>
        internal string aqm;
        internal float m_lineWidth;
        internal bool m_bChild;
        /// <summary>
        /// Матрица вставки (из системы координат блока в систему владельца), вычисляется в Loaded
        /// </summary>
        internal CADMatrix m_mat;
        /// <summary>
        /// Holds only CADAttrib entities, because AddEntity turns every other type away.
        /// </summary>
        private CADEntityCollection attribs = new CADEntityCollection();

        #region aliases of the same storage
        /// <summary>
        /// These are ref returns, so assigning through any of them writes the underlying field
        /// directly.
        /// </summary>
        internal ref CADBlock block => ref aqe;
        internal ref DPoint point => ref ajw;
        internal ref DPoint scaleFactor => ref aqf;
        internal ref float rotationAngle => ref aqg;
        internal ref CADConverter converter => ref aia;
        internal CADConverter aqp
        {
            get { return aia; }
            set { aia = value; }
        }
        internal double aqr
        {
            get { return m_lineWidth; }
            // The double is cast down to float on store.
            set { m_lineWidth = (float)value; }
        }
        internal DRect aqk
        {
            get { return box; }
        }
        #endregion

        public override EntityType EntType
        {
            get { return EntityType.Insert; }
        }

        public CADBlock Block
        {
            get { return aqe; }
            set { aqe = value; }
        }

        public DPoint Position
        {
            get { return Point; }
            set { Point = value; }
        }

        public DPoint First_point
        {
            get { return Point; }
            set { Point = value; }
        }

        public DPoint Scale
        {
            get { return aqf; }
            set { aqf = value; }
        }

        public DPoint ScaleFactor
        {
            get { return aqf; }
            set { aqf = value; }
        }

        /// <summary>
        /// Угол поворота в градусах
        /// </summary>
        public float Angle
        {
            get { return aqg; }
            set { aqg = value; }
        }

        public float Rotation
        {
            get { return aqg; }
            set { aqg = value; }
        }

        internal void aqy(float angle)
        {
            aqg = angle;
        }

        internal void Of_angle(float angle)
        {
            aqg = angle;
        }

        public DPoint RotationAxis
        {
            get { return extrusion; }
        }

        /// <summary>
        /// Матрица перехода из системы координат блока в систему владельца вставки
        /// </summary>
        public CADMatrix HostTransformCache
        {
            get { return m_mat; }
        }

        /// <summary>
        /// Атрибуты вставки (CADAttrib)
        /// </summary>
        public CADEntityCollection Attribs
        {
            get { return attribs; }
        }

        public override CADEntityCollection Entities
        {
            get { return attribs; }
        }

        public override bool AddEntity(CADEntity entity)
        {
            // A non-attribute is refused with false, and the collection stays as it was.
            if (!(entity is CADAttrib))
                return false;
            attribs.Add(entity);
            return true;
        }

        /// <summary>
        /// Вложенные записи MTEXT (колонки), если есть
        /// </summary>
        internal DxfRecordList ahr
        {
            get { return embeddedRecords; }
        }

        internal bool UseRecords
        {
            // False for both a null and an empty record list.
            get { return embeddedRecords != null && embeddedRecords.Count > 0; }
        }

        public CADBlock FindBlock(CADConverter converter, string name)
        {
            return converter.BlockByName(name);
        }

        internal CADBlock aqz(CADConverter converter, string name)
        {
            return FindBlock(converter, name);
        }

        protected virtual DPoint GetBlockOffset()
        {
            // Subclasses can supply another origin; Loaded subtracts this offset first, so the
            // block's base point lands on the insertion point.
            return aqe == null ? DPoint.Empty : aqe.Offset;
        }

        internal virtual bool IsDimension
        {
            get { return false; }
        }

        internal virtual bool Child
        {
            get { return m_bChild; }
            set { m_bChild = value; }
        }

        internal virtual bool HasMoreCells(int count)
        {
            return false;
        }

        internal virtual bool IsSmallCell(System.Drawing.Rectangle viewRect, System.Drawing.Rectangle procRect)
        {
            return false;
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADInsert insert = source as CADInsert;
            if (insert == null)
                return;
            // An insert that already has a block keeps it; the source's block is adopted only when
            // this one has none.
            if (aqe == null)
                aqe = insert.aqe;
            aqf = insert.aqf;
            aqg = insert.aqg;
            aqm = insert.aqm;
            m_lineWidth = insert.m_lineWidth;
            // A new collection is built from the source's, so later adds or clears on one insert
            // do not change the other's list.
            attribs = new CADEntityCollection(insert.attribs);
        }

        /// <summary>
        /// Вычисляет матрицу вставки и границы: границы блока через матрицу вставки вместе с атрибутами
        /// </summary>
        public override void Loaded(CADConverter converter)
        {
            base.Loaded(converter);
            // The block is loaded first, so aqe.Box is ready for the bounding box below; m_fDone
            // keeps a block that is already loaded from being loaded again.
            if (aqe != null && !aqe.m_fDone)
                converter.Loads(aqe);
            // Factors in order: shift by the block offset, scale by aqf, rotate about Z by aqg,
            // move to the insertion point ajw, then the extrusion matrix. ProcessEntity puts m_mat
            // on the left of the outer matrix in the same way, so nested inserts compose.
            m_mat = new CADMatrix(DPoint.One, CADExtrusion.Reverse(GetBlockOffset())) * new CADMatrix(aqf, DPoint.Empty)
                * new CADMatrix(Axes.Z, aqg) * new CADMatrix(DPoint.One, ajw) * CADExtrusion.MatFromExtr(extrusion, 0f);
            // The block's box is run through m_mat. Visible attributes are then merged in from
            // their own boxes, without m_mat.
            box = aqe == null ? DRect.BadRect : DRect.GetRealBox(aqe.Box, m_mat);
            foreach (CADEntity attrib in attribs)
                if (attrib.Visibility)
                    box.Union(attrib.Box);
        }

        internal virtual void LoadFrom(CADConverter converter)
        {
            Loaded(converter);
        }

        internal override void IterateEntity(CADConverter conv, CADEntityProc proc, CADEntityProc finishProc)
        {
            // A set sortedFlag stops the walk; the same flag ends the loop in _ForMatrix early.
            if (conv.sortedFlag)
                return;
            if (ahv(conv))
                ProcessEntity(conv, proc, finishProc);
        }

        /// <summary>
        /// Обходит объекты блока с матрицей вставки, умноженной на текущую матрицу conv.Params,
        /// затем атрибуты; finishProc вызывается для самой вставки
        /// </summary>
        internal new virtual object ProcessEntity(CADConverter converter, CADEntityProc proc, CADEntityProc finishProc)
        {
            // p is the converter's shared CADIterate object. Every change made to it here is
            // undone in the finally block, so the caller finds its matrix and insert as they were,
            // even if a child throws.
            CADIterate p = converter.Params;
            CADMatrix matrix = p.matrix;
            CADInsert insert = p.insert;
            if (aqe != null)
            {
                // Block entities see this insert's matrix composed with the outer one, and see
                // this object as the enclosing insert.
                p.matrix = m_mat * matrix;
                p.insert = this;
                try
                {
                    ExplodeArray(converter, proc, finishProc, null);
                }
                finally
                {
                    p.matrix = matrix;
                    p.insert = insert;
                }
            }
            // Attributes are walked after the restore, so they use the outer matrix and the outer
            // insert, not the block's.
            foreach (CADEntity attrib in attribs)
                attrib.IterateEntity(converter, proc, finishProc);
            // finishProc gets the insert itself after all its children have been walked.
            if (finishProc != null)
                finishProc(this);
            return null;
        }

        internal object agk(CADConverter converter, CADEntityProc proc, CADEntityProc finishProc)
        {
            return ProcessEntity(converter, proc, finishProc);
        }

        /// <summary>
        /// Обход объектов вставки; MINSERT повторяет обход для каждой ячейки массива
        /// </summary>
        internal virtual object ExplodeArray(CADConverter converter, CADEntityProc proc, CADEntityProc finishProc, LoopComplete internalDo)
        {
            // Base implementation: a single pass. Overrides can walk the block more than once.
            _ForMatrix(converter, proc, finishProc, internalDo);
            return null;
        }

        /// <summary>
        /// Обходит объекты блока с текущей матрицей converter.Params.matrix
        /// </summary>
        internal void _ForMatrix(CADConverter converter, CADEntityProc proc, CADEntityProc finishProc, LoopComplete internalDo)
        {
            // Expects aqe to be non-null; ProcessEntity only calls here when a block is set.
            CADEntityCollection list = aqe.aik;
            for (int i = 0; i < list.Count && !converter.sortedFlag; i++)
                list[i].IterateEntity(converter, proc, finishProc);
            if (internalDo != null)
                internalDo(converter);
        }

        public override void Dispose()
        {
            // Only the reference to the block is dropped; the block itself is not disposed here.
            attribs.Clear();
            aqe = null;
            base.Dispose();
        }
    }
}
