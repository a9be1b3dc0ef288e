/*
 * Holds a block definition: a named group of entities with a base point and optional
 * external-reference data. AddEntity clears m_fDone and Loaded sets it again after the base pass,
 * so the flag is true only if no entity was added since the last Loaded. AssignEntity extends the
 * base copy with the base point and xref fields. AddXRefLayer copies one layer's display
 * properties into a target drawing under a prefixed name.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Определение блока: именованный набор объектов с базовой точкой
    /// </summary>
    [Serializable]
    public class CADBlock : CADGroup
    {
        internal DPoint m_offset;
        internal bool m_fDone;
        internal int m_CodePage;
        internal string xrefPath = string.Empty;
        internal CADXRef xref;
        internal int tileMode;
        internal string paperSpaceKey;
        internal int BlockIndex;
        internal int BlockRecordIndex;
        internal int ObjSetFlag;
        internal bool prepared;
        internal bool SpecEntity;
        internal bool SpecPaperSpace;
        internal bool HasCondensibleGeometry;
        /// <summary>
        /// Рисовальщик, которым блок выводится отдельно от чертежа (null - такого нет)
        /// </summary>
        internal CADPresenter Painter;

        #region aliases of the same storage
        /// <summary>
        /// Each ref alias returns the storage itself, so writing through m_Entities, m_box or
        /// PointP1 changes aik, box or m_offset directly.
        /// </summary>
        internal ref CADEntityCollection m_Entities => ref aik;
        internal ref DRect m_box => ref box;
        internal ref DPoint PointP1 => ref m_offset;
        #endregion

        internal override string KeyName
        {
            get { return name; }
        }

        /// <summary>
        /// Флаги блока (1 - анонимный, 4 - внешняя ссылка)
        /// </summary>
        public int Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        /// <summary>
        /// Базовая точка блока
        /// </summary>
        public DPoint Offset
        {
            get { return m_offset; }
            set { m_offset = value; }
        }

        /// <summary>
        /// Путь к файлу внешней ссылки
        /// </summary>
        public string XrefPath
        {
            get { return xrefPath; }
            set { xrefPath = value; }
        }

        public CADXRef XRef
        {
            get { return xref; }
            set { xref = value; }
        }

        public override bool AddEntity(CADEntity entity)
        {
            // Cleared first, so a block that gains an entity after loading counts as not processed
            // until Loaded runs again.
            m_fDone = false;
            return base.AddEntity(entity);
        }

        public override void Loaded(CADConverter converter)
        {
            base.Loaded(converter);
            m_fDone = true;
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADBlock block = source as CADBlock;
            // A source that is not a block gets only the common properties copied by the base.
            if (block == null)
                return;
            m_offset = block.m_offset;
            xrefPath = block.xrefPath;
            xref = block.xref;
        }

        /// <summary>
        /// Переносит слой внешней ссылки в чертеж target под именем prefix + имя слоя
        /// </summary>
        internal void AddXRefLayer(CADConverter target, CADLayer layer, string prefix, CADConverter source)
        {
            // A null layer is skipped, and nothing is added to target.
            if (layer == null)
                return;
            // Example: prefix "X|" and layer "Walls" give the target layer "X|Walls".
            CADLayer xrefLayer = target.LayerByName(prefix + layer.Name);
            xrefLayer.Color = layer.Color;
            xrefLayer.Visible = layer.Visible;
            xrefLayer.Flags = layer.Flags;
            xrefLayer.LineType = layer.LineType;
            xrefLayer.LineWeight = layer.LineWeight;
            // Loads runs only after every property is copied, so target handles the finished
            // layer.
            target.Loads(xrefLayer);
        }
    }
}
