/*
 * Base wrapper that turns a CAD entity into property-grid fields shared by all entity kinds: name,
 * color and color type, bounding box, handle, layer, linetype, scale and weight. It keeps a
 * snapshot copy of the entity, taken in Initialize. Every edit goes through ApplyChanges, which
 * either reloads the edited entity through the converter or, on a locked layer, restores it from
 * the snapshot. It then re-runs Initialize and refreshes the grid and drawing. The drawing and
 * grid are static fields shared by every wrapper and must be set before any edit.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using CADImport;
using CADImport.FaceModule;

namespace CADImport
{
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.TypeConverter))]
    public class ObjEntity
    {
        [System.ComponentModel.Description("CodePage")]
        [System.ComponentModel.Category("Common")]
        public int CodePage
        {
            get { return cadImage.Converter.HeadStruct.CodePage; }
        }


        internal CADEntity entity;
        /// <summary>
        /// Indexed by position: 0 is a concrete color, 1 ByLayer, 2 ByBlock and 3 none. Color_type
        /// relies on this order.
        /// </summary>
        internal static string[] colorTypeNames = new string[] { "ByValue", "ByLayer", "ByBlock", "Default" };

        /// <summary>
        /// The first three entries stand for the stored weights -1, -2 and -3; the rest are display
        /// choices.
        /// </summary>
        internal static string[] lineWeightNames = new string[] { 
			"ByLayer", 
			"ByBlock", 
			"Default", 
			"0", 
			"0.05",
			"0.09", 
			"0.13",
			"0.15",
			"0.18",
			"0.2",
			"0.25",
			"0.3",
			"0.35",
			"0.4",
			"0.5",
			"0.53",
			"0.6",
			"0.7",
			"0.8",
			"0.9",
			"1.0",
			"1.06",
			"1.2",
			"1.4",
			"1.58",
			"2.0",
			"2.11"};

        internal static string[] lineTypeNames;

        /// <summary>
        /// Shared by all wrappers; ApplyChanges and several getters use it without a null check.
        /// </summary>
        public static CADImage cadImage;
        public static CADImport.FaceModule.CADPropertyGrid propGrid;

        [System.ComponentModel.Description("Gets a name of the entity.")]
        [System.ComponentModel.Category("Common")]
        public virtual string Name
        {
            get { return CADImportFace.SetName(entity); }
        }

        [System.ComponentModel.Description("Gets or sets a color of the entity.")]
        [System.ComponentModel.Category("Common")]
        public virtual Color Color
        {
            // ByLayer resolves to the layer's color, then none resolves to the painter's default.
            // A layer whose color is none therefore also falls through to the default.
            get
            {
                Color col = entity.Color;
                if (col == CADConst.clByLayer) col = entity.Layer.Color;
                if (col == CADConst.clNone) col = Color.FromArgb(cadImage.Painter.Settings.DefaultColor);
                return col;
            }
            set
            {
                entity.Color = value;
                ApplyChanges();
            }
        }

        [System.ComponentModel.Description("Gets or sets a color type for the entity.")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.TypeConverterAttribute(typeof(ColorTypeConverter))]
        public virtual string Color_type
        {
            get
            {
                Color col = entity.Color;
                if (col == CADConst.clByLayer) return colorTypeNames[1];
                if (col == CADConst.clByBlock) return colorTypeNames[2];
                if (col == CADConst.clNone) return colorTypeNames[3];
                return colorTypeNames[0];
            }
            set
            {

                // ByValue stores the resolved color from the getter, so a ByLayer entity on a red
                // layer becomes plain red. An unknown name changes nothing but still triggers
                // ApplyChanges.
                if (value == colorTypeNames[1]) entity.Color = CADConst.clByLayer;
                if (value == colorTypeNames[2]) entity.Color = CADConst.clByBlock;
                if (value == colorTypeNames[3]) entity.Color = CADConst.clNone;
                if (value == colorTypeNames[0]) entity.Color = this.Color;
                ApplyChanges();
            }
        }

        [System.ComponentModel.Description("Gets the X coordinate of the entity's left-most point.")]
        [System.ComponentModel.Category("Box")]
        public virtual double Left
        {
            get { return RoundDouble(entity.Box.TopLeft.X); }
        }

        [System.ComponentModel.Description("Gets the Y coordinate of the entity's highest point.")]
        [System.ComponentModel.Category("Box")]
        public virtual double Top
        {
            get { return RoundDouble(entity.Box.TopLeft.Y); }
        }
        [System.ComponentModel.Description("Gets the X coordinate of the entity's right-most point.")]
        [System.ComponentModel.Category("Box")]
        public virtual double Right
        {
            get { return RoundDouble(entity.Box.BottomRight.X); }
        }
        [System.ComponentModel.Description("Gets the Y coordinate of the entity's lowest point.")]
        [System.ComponentModel.Category("Box")]
        public virtual double Bottom
        {
            get { return RoundDouble(entity.Box.BottomRight.Y); }
        }
        [System.ComponentModel.Browsable(false)]
        public virtual double Z1
        {
            get { return 0.0; }
            set { }

        }
        [System.ComponentModel.Browsable(false)]
        public virtual double Z2
        {
            get { return 0.0; }
            set { }
        }
        [System.ComponentModel.Description("Gets a number that uniquely identifies the entity.")]
        [System.ComponentModel.Category("Common")]
        public ulong Handle
        {
            get { return entity.Handle; }
        }

        [System.ComponentModel.Description("Gets or sets a name of a layer containing this entity.")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.TypeConverterAttribute(typeof(LayerConverter))]
        public virtual string Layer
        {
            // Returns the layer name if it appears in LayersList, otherwise the first name in that
            // list.
            get
            {
                if (entity.Layer == null) return string.Empty;
                string lay = entity.Layer.Name;
                if (Array.IndexOf<string>(LayersList, lay) != -1) return lay;
                else return layerNames[0];
            }
            set
            {
                // Unknown names, and entities on a locked layer, are ignored.
                CADLayer cl = cadImage.abo.LayerByName(value);
                if (cl == null || entity.LockedLayer) return;
                entity.Layer = cl;
                // Marks this change so that ApplyChanges loads it instead of restoring the
                // snapshot, even if the entity now reports a locked layer.
                m_ctrl_by_converter = true;
                ApplyChanges();
            }
        }


        [System.ComponentModel.Description("Gets a name of the linetype for this entity.")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.TypeConverterAttribute(typeof(LineTypeConverter))]
        public virtual string Line_type
        {
            get
            {
                if (entity.LineType == null) return "ByLayer";
                return entity.LineType.Name;
            }
            set
            {
                // Only names collected by LoadLineTypeNames are accepted.
                if (IsLTExist(value))
                {
                    CADLineType clt = cadImage.abo.LTypeByName(value);
                    entity.LineType = clt;
                    ApplyChanges();
                }
            }
        }

        [System.ComponentModel.Description("Gets or sets a scale of linetype used for drawing this entity.")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.TypeConverterAttribute(typeof(LineTypeScaleConverter))]
        public virtual string LineType_scale
        {
            get { return entity.LineTypeScale.ToString(); }
            set
            {
                // Commas become dots, so "1,5" parses as 1.5 under CADConst.Format. Text that
                // fails to parse sets the scale to 1.
                value = value.Replace(',', '.');
                float lts = 1.0f;
                try { lts = Convert.ToSingle(value, CADConst.Format); }
                catch { }
                entity.LineTypeScale = lts;
                ApplyChanges();
            }

        }

        [System.ComponentModel.Description("Gets or sets a thickness of lines used for drawing this entity.")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.TypeConverterAttribute(typeof(LineWeightConverter))]
        public virtual string Line_weight
        {
            get
            {
                double lw = entity.LineWeight;
                if (lw == -1) return lineWeightNames[0];
                if (lw == -2) return lineWeightNames[1];
                if (lw == -3) return lineWeightNames[2];
                return lw.ToString();
            }
            set
            {
                // The names map to -1, -2 and -3, and numbers are parsed after the comma swap.
                // Text that fails to parse leaves -3, the Default value. Example: "0,25" stores
                // 0.25.
                value = value.Replace(',', '.');
                double lw = -3;
                try
                {
                    if (value == lineWeightNames[0]) lw = -1;
                    else
                        if (value == lineWeightNames[1]) lw = -2;
                        else
                            if (value == lineWeightNames[2]) lw = -3;
                            else lw = Convert.ToDouble(value, CADConst.Format);
                }
                catch { }
                entity.LineWeight = lw;

                ApplyChanges();
            }

        }
        /// <summary>
        /// Built once from the converter's layers on first read and then cached. The cache is
        /// replaced only through the setter.
        /// </summary>
        public static string[] LayersList
        {
            get
            {
                if (cadImage != null && layerNames == null)
                {
                    layerNames = new string[cadImage.Converter.Layers.Count];
                    string lay;
                    for (int i = 0; i < cadImage.Converter.Layers.Count; i++)
                    {
                        lay = (cadImage.Converter.Layers[i] as CADLayer).Name;
                        // Writing through LayersList re-enters the getter, which now sees
                        // layerNames set and returns it.
                        LayersList[i] = lay;
                    }
                }
                return layerNames;
            }
            set { layerNames = value; }
        }
        public static string[] Line_types_list
        {
            get { return lineTypeNames; }
            set { lineTypeNames = value; }
        }

        internal static string[] layerNames;
        internal static List<string> lineTypeNameList = new List<string>();
        internal static string[] plotLineWeights = new string[] { "ByLayer",
															"ByBlock",
															"Default",
															"1",
															"1.5",
															"2",
															"3",
															"9",
															"10"};

        /// <summary>
        /// Seeds ByBlock and ByLayer, then adds each distinct entry name from the LTypes section.
        /// With no drawing set, the list stays empty after Clear_LT.
        /// </summary>
        internal void LoadLineTypeNames()
        {
            if (cadImage == null) return;

            lineTypeNameList.Add("ByBlock");
            lineTypeNameList.Add("ByLayer");
            foreach (CADEntity clt in cadImage.abo.GetSection(CADImport.FaceModule.ConvSection.LTypes).List)
            {
                if (!lineTypeNameList.Contains(clt.EntName)) lineTypeNameList.Add(clt.EntName);
            }
        }
        private bool IsLTExist(string ltname)
        {
            return lineTypeNameList.Contains(ltname);
        }
        private void Clear_LT()
        {
            lineTypeNameList.Clear();
        }

        /// <summary>
        /// Wraps a fresh blank entity and takes no snapshot.
        /// </summary>
        internal ObjEntity(CADEntityCollection coll)
        {
            entity = new CADEntity();
        }

        internal ObjEntity(CADEntity ent)
        {
            entity = ent;
            Initialize();
        }

        protected internal CADEntity entityCopy;

        /// <summary>
        /// Virtual and called from the constructor, so subclass overrides run before their own
        /// constructor bodies. The snapshot is a new instance of the same runtime type filled by
        /// AssignEntity, so that type needs a public parameterless constructor.
        /// </summary>
        protected virtual void Initialize()
        {
            entityCopy = (CADEntity)Activator.CreateInstance(entity.GetType());
            // The static name list is cleared before reloading so it does not keep growing with
            // each wrapper.
            Clear_LT();
            entityCopy.AssignEntity(entity);
            LoadLineTypeNames();
        }

        internal double RoundDouble(double val)
        {
            return Math.Round(val, CADConst.Precision);
        }

        internal float RoundFloat(float val)
        {
            return (float)Math.Round(val, CADConst.Precision);
        }

        bool m_ctrl_by_converter;

        /// <summary>
        /// The locked-layer branch copies the snapshot back over the entity, undoing the edit
        /// unless the converter flag was set.
        /// </summary>
        protected void ApplyChanges()
        {
            if (entity.LockedLayer && m_ctrl_by_converter == false)
            { entity.AssignEntity(entityCopy); }
            else
            { cadImage.Converter.Loads(entity); }
            // The flag covers this one call only.
            m_ctrl_by_converter = false;


            // Re-snapshots the entity and, through the overrides, rebuilds the point wrappers, so
            // the grid refresh that follows shows fresh objects.
            Initialize();
            if (propGrid != null) propGrid.Refresh();
            cadImage.RefreshCurrentLayout();
        }

        /// <summary>
        /// Shows the runtime type name, such as CADLine, in the grid.
        /// </summary>
        public override string ToString()
        {
            return entity.GetType().Name;
        }

    }
}
