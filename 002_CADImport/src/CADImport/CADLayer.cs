/*
 * A drawing layer with a name, flag bits, a plotting switch and a usage mark. Frozen and Locked
 * each read or change a single bit of flags. Visibility combines the on state held in aif with the
 * frozen bit. AssignEntity copies the layer's own fields on top of what the base class copies.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Слой чертежа
    /// </summary>
    [Serializable]
    public class CADLayer : CADEntity
    {
        internal string name = string.Empty;
        internal bool used;
        internal bool isPlotting = true;

        public CADLayer()
        {
            color = CADConst.IntToArgb(7);
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The layer's key is its name.
        /// </summary>
        internal override string KeyName
        {
            get { return name; }
        }

        /// <summary>
        /// Флаги слоя (1 - заморожен, 4 - заблокирован)
        /// </summary>
        public int Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        public bool Frozen
        {
            get { return (flags & 1) != 0; }
            // Only bit 1 changes and the other bits are kept. For example, flags 5 with Frozen set
            // to false becomes 4.
            set { flags = value ? flags | 1 : flags & ~1; }
        }

        public bool Locked
        {
            get { return (flags & 4) != 0; }
            // Works the same way as Frozen, but on bit 4.
            set { flags = value ? flags | 4 : flags & ~4; }
        }

        /// <summary>
        /// Слой выводится: включен и не заморожен
        /// </summary>
        public override bool Visibility
        {
            // The setter stores only aif, so a frozen layer still reads as invisible after being
            // set to true, until it is thawed.
            get { return aif && !Frozen; }
            set { aif = value; }
        }

        /// <summary>
        /// На слое есть объекты
        /// </summary>
        public bool Used
        {
            get { return used; }
            set { used = value; }
        }

        public bool IsPlotting
        {
            get { return isPlotting; }
            set { isPlotting = value; }
        }

        public string LineTypeName
        {
            get { return lineType == null ? string.Empty : lineType.Name; }
        }

        internal CADLineType arh
        {
            get { return lineType; }
            set { lineType = value; }
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADLayer layer = source as CADLayer;
            // When the source is not a layer, only the fields handled by the base class are
            // copied.
            if (layer == null)
                return;
            name = layer.name;
            used = layer.used;
            isPlotting = layer.isPlotting;
        }
    }
}
