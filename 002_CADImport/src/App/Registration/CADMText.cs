/*
 * Exposes a multiline text entity to a property grid as editable properties, and supplies the
 * drop-down of single-line text alignments. MTextProperties copies the entity's location into a
 * Point3D during Initialize and subscribes to its ChangeValue event, so edits to that point flow
 * back through OnLocationChanged into the entity, followed by ApplyChanges. The other properties
 * read from and write to the cast entity directly, and each setter ends with ApplyChanges. Line
 * spacing choices come from a shared static table keyed by formatted strings, and alignments map
 * to 1-based codes through MTextAlignConverter.AlignsConst.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using CADImport;

namespace App.Registration
{
    internal class MTextProperties : EntityProperties
    {
        /// <summary>
        /// Rounded copy of the entity's Point; its ChangeValue handler writes edits back to the
        /// entity.
        /// </summary>
        internal Point3D locationPoint;

        internal MTextProperties(CADMText mText)
            : base(mText)
        {
        }

        /// <summary>
        /// Runs base.Initialize and bpv before reading the point. Rounding happens before the
        /// handler is attached, so the rounding setters raise no OnLocationChanged and the entity
        /// keeps its unrounded point until the user edits it.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            bpv();
            locationPoint = new Point3D(((CADMText)entity).Point);
            locationPoint.RoundCoordinates();
            locationPoint.ChangeValue += new PointValueChange(OnLocationChanged);
        }

        /// <summary>
        /// Builds 16 entries in steps of 0.25, from 0.25 to 4.0. Keys come from float.ToString
        /// under the current culture, so 0.5 may be keyed as "0.5" or "0,5".
        /// </summary>
        private static Dictionary<string, float> CreateLineSpacingTable()
        {
            var val = new Dictionary<string, float>(16);
            float val1 = 0.25F;
            string lat;
            for (int i = 0; i < 16; i++)
            {
                lat = val1.ToString();
                val.Add(lat, val1);
                // Adding 0.25 is exact in binary floating point, so the sixteenth value is exactly
                // 4 and no key shows rounding noise.
                val1 += 0.25F;
            }
            return val;
        }

        /// <summary>
        /// Key strings offered as line-spacing choices; this is a live view of the shared table.
        /// </summary>
        internal static Dictionary<string, float>.KeyCollection Line_spacing
        {
            get
            {
                return lineSpacingTable.Keys;
            }
        }

        /// <summary>
        /// Handler for locationPoint.ChangeValue and for the Location setter; copies all three
        /// coordinates into a new DPoint on the entity and applies the change.
        /// </summary>
        private void OnLocationChanged(Point3D point)
        {
            ((CADMText)entity).Point = new DPoint(point.X, point.Y, point.Z);
            ApplyChanges();
        }

        [Description("Gets or sets a color of the specified entity.")]
        [Category("Common")]
        public override Color Color
        {
            // Resolves inherited colors in a fixed order. By-layer takes the layer color, then a
            // by-block result (including one inherited from the layer) takes aqe's color, then
            // none falls back to the painter's default color. Example: an entity set by-layer on a
            // by-block layer ends with aqe's color.
            get
            {
                Color color = entity.Color;
                if (color == CADConst.clByLayer)
                {
                    color = entity.Layer.Color;
                }
                if (color == CADConst.clByBlock)
                {
                    color = ((CADMText)entity).aqe.Color;
                }
                if (color == CADConst.clNone)
                {
                    color = Color.FromArgb(cadImage.Painter.Settings.DefaultColor);
                }
                return color;
            }
            set
            {
                base.Color = value;
            }
        }

        [Description("Gets text contents for this object.")]
        [Category("Text")]
        public ArrayList Contents
        {
            // Collects the Text of each CADText among aqe.Entities and skips entities of other
            // types; the list is empty when there are none.
            get
            {
                var val = (CADMText)entity;
                var val1 = new ArrayList();
                for (int i = 0; i < val.aqe.Entities.Count; i++)
                {
                    if (val.aqe.Entities[i] is CADText)
                    {
                        val1.Add(((CADText)val.aqe.Entities[i]).Text);
                    }
                }
                return val1;
            }
        }

        [Description("line spacing")]
        [Category("Text")]
        [TypeConverter(typeof(MTextLineSpacingConverter))]
        public string Line_Spacing
        {
            get
            {
                return ((CADMText)entity).LineSpacingFactor.ToString();
            }
            // A string that is not a table key sets the factor to 0.25. For example, "1.5" gives
            // 1.5 and "abc" gives 0.25.
            set
            {
                float ls = 1.0f;
                try
                {
                    if (!lineSpacingTable.TryGetValue(value, out ls))
                    {
                        ls = 0.25f;
                    }
                    ((CADMText)entity).LineSpacingFactor = ls;
                }
                catch
                { }
                ls = Convert.ToSingle(value, CADConst.bno);
                ApplyChanges();
            }
        }

        [Description("Style")]
        [Category("Text")]
        [TypeConverter(typeof(TextStyleConverter))]
        public string TxtStyle
        {
            get
            {
                var text = (CADMText)entity;
                if (entity == null)
                {
                    return string.Empty;
                }
                return text.Style.Name;
            }
            set
            {
                // The style is looked up by name and assigned only when bpw accepts the value;
                // otherwise the setter changes nothing.
                if (bpw(value))
                {
                    var style = cadImage.abo.StyleByName(value);
                    ((CADMText)entity).Style = style;
                    ApplyChanges();
                }
            }
        }

        [Description("Font")]
        [Category("Text")]
        public string font
        {
            get
            {
                var text = (CADMText)entity;
                if (entity == null)
                {
                    return string.Empty;
                }
                return text.Style.arl;
            }
            // Writes arl on the entity's Style object rather than on the text entity itself.
            set
            {
                ((CADMText)entity).Style.arl = value;
                ApplyChanges();
            }
        }

        [Description("BiGFont")]
        [Category("Text")]
        public string bigFont
        {
            get
            {
                var text = (CADMText)entity;
                if (entity == null)
                {
                    return string.Empty;
                }
                return text.Style.BigFont.ToString();
            }
        }

        [Description("Gets or sets a rotation angle of the multiline text.")]
        [Category("Geometry")]
        public float Rotation
        {
            get
            {
                // The getter rounds through RoundFloat, while the setter stores the value as
                // given.
                return RoundFloat(((CADMText)entity).aqg);
            }
            set
            {
                ((CADMText)entity).aqg = value;
                ApplyChanges();
            }
        }

        [Description("Gets or sets a location point of the MText.")]
        [Category("Geometry")]
        public Point3D Location
        {
            get
            {
                return locationPoint;
            }
            // Each coordinate assignment raises ChangeValue, which already writes the point into
            // the entity and applies it; the final call then writes the passed value once more.
            set
            {
                locationPoint.X = value.X;
                locationPoint.Y = value.Y;
                locationPoint.Z = value.Z;
                OnLocationChanged(value);
            }
        }

        [Description("Gets or sets user defined height for text in MText.")]
        [Category("Specific")]
        public double User_height
        {
            get
            {
                return ((CADMText)entity).Height;
            }
            // Setting a height also clears isReversed on the entity.
            set
            {
                ((CADMText)entity).Height = value;
                ((CADMText)entity).isReversed = false;
                ApplyChanges();
            }
        }

        [Description("Gets width for MText.")]
        [Category("Specific")]
        public float User_width
        {
            get
            {
                return ((CADMText)entity).RectWidth;
            }
        }

        [Description("Gets backgroundflags for MText.")]
        [Category("Specific")]
        public int BackgroundFlags
        {
            get
            {
                return ((CADMText)entity).BackgroundFlags;
            }
        }

        [Description("Gets backgroundcolor for MText.")]
        [Category("Specific")]
        public Color Backgroundcolor
        {
            get
            {
                return ((CADMText)entity).BackgroundColor.ToArgb();
            }
        }

        [Description("Gets or sets the current alignment of the multiline text.")]
        [Category("Specific")]
        [System.ComponentModel.TypeConverter(typeof(MTextAlignConverter))]
        public string Align
        {
            // Align codes are 1-based indexes into AlignsConst; code 0 is shown as the first
            // entry, the same as code 1.
            get
            {
                byte i = ((CADMText)entity).Align;
                if (i == 0)
                {
                    return (string)MTextAlignConverter.AlignsConst[0];
                }
                return (string)MTextAlignConverter.AlignsConst[i - 1];
            }
            set
            {
                // IndexOf gives -1 for a string not in the list, so the stored code becomes 0,
                // which the getter shows as the first entry. Example: the third entry gives code
                // 3.
                var i = (byte)(MTextAlignConverter.AlignsConst.IndexOf(value) + 1);
                ((CADMText)entity).Align = i;
                ApplyChanges();
                cadImage.Selector.bvn.ClearMarkers();
                cadImage.Selector.bvn.b(entity);
            }
        }

        /// <summary>
        /// Created once by CreateLineSpacingTable when the class is first used and shared by every
        /// instance; the Line_Spacing setter looks values up in it.
        /// </summary>
        private static Dictionary<string, float> lineSpacingTable = CreateLineSpacingTable();
    }

    /// <summary>
    /// Supplies the twelve alignment names offered for single-line text. An entry's index equals
    /// the vertical code times 3 plus the horizontal code, as TextProperties.Align computes.
    /// </summary>
    internal class TextAlignConverter : StringConverter
    {
        /// <summary>
        /// Determines whether [supports standard values] [the specified context].
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns><c>true</c> if supports; otherwise, <c>false</c>.</returns>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // Returning true makes a property grid offer AlignConst as a drop-down list.
            return true;
        }

        /// <summary>
        /// Gets the standard values.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>StandardValuesCollection.</returns>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(AlignConst);
        }

        /// <summary>
        /// Order matters: index 7, "Middle-center", decodes to horizontal 7 % 3 = 1 and vertical 7
        /// / 3 = 2.
        /// </summary>
        public static readonly ArrayList AlignConst = new ArrayList(new string[12]{
                //0
                "Left",
                //1
                "Center",
                //2
                "Right",
                //3
                "Bottom-left",
                //4
                "Bottom-center",
                //5
                "Bottom-right",
                //6
                "Middle-Left",
                //7
                "Middle-center",
                //8
                "Middle-right",
                //9
                "Top-left",
                //10
                "Top-center",
                //11
                "Top-right"
            });
    }
}
