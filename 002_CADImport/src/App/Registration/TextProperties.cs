/*
 * Exposes a single-line text entity to a property grid. Initialize copies the alignment point
 * Point1 into a rounded Point3D and subscribes OnAlignPointChanged, which writes edits back,
 * applies them and refreshes the selector's markers. Alignment is shown as one of
 * TextAlignConverter.AlignConst's twelve names, packed as the vertical code times 3 plus the
 * horizontal code. The other properties pass straight through to the entity or its style.
 */
using System;
using System.ComponentModel;
using CADImport;

namespace App.Registration
{
    internal class TextProperties : EntityProperties
    {
        internal Point3D alignPoint;

        internal TextProperties(CADText text)
            : base(text)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            var text = (CADText)entity;
            // bpv runs after base.Initialize and before the point is read.
            bpv();
            alignPoint = new Point3D(text.Point1);
            alignPoint.RoundCoordinates();
            // When either coordinate of Point1 equals this exact value, Point1 is reset to
            // DPoint.Empty and applied. This happens before the handler is attached, so it does
            // not go through OnAlignPointChanged, and alignPoint keeps the value copied above.
            if (text.Point1.X == -9.382356058112E+13 || text.Point1.Y == -9.382356058112E+13)
            {
                text.Point1 = DPoint.Empty;
                ApplyChanges();
            }
            alignPoint.ChangeValue += new PointValueChange(OnAlignPointChanged);
        }

        private void OnAlignPointChanged(Point3D point)
        {
            ((CADText)entity).Point1 = new DPoint(point.X, point.Y, point.Z);
            ApplyChanges();
            // After applying, the bvn markers are cleared and bvn.b is called with the entity;
            // this runs on every coordinate edit as well as from the setters.
            cadImage.Selector.bvn.ClearMarkers();
            cadImage.Selector.bvn.b(entity);
        }

        [Description("Gets or sets text contents for this entity.")]
        [Category("Text")]
        public string Contents
        {
            get
            {
                return ((CADText)entity).Text;
            }
            set
            {
                ((CADText)entity).Text = value;
                ApplyChanges();
            }
        }

        [Description("Gets a style of the text.")]
        [Category("Text")]
        [TypeConverter(typeof(TextStyleConverter))]
        public string TextStyle
        {
            get
            {
                return ((CADText)entity).Style.Name;
            }
            set
            {
                // Only a name accepted by bpw is looked up with StyleByName and assigned; any
                // other value leaves the style unchanged.
                if (bpw(value))
                {
                    var style = cadImage.abo.StyleByName(value);
                    ((CADText)entity).Style = style;
                    ApplyChanges();
                }
            }
        }

        [System.ComponentModel.Description("Gets or sets location of the text alignment point.")]
        [System.ComponentModel.Category("Geometry")]
        public Point3D Align_point
        {
            get
            {
                return alignPoint;
            }
            set
            {
                // Each assignment raises ChangeValue, so OnAlignPointChanged runs once per
                // coordinate and then once more with the passed value.
                alignPoint.X = value.X;
                alignPoint.Y = value.Y;
                alignPoint.Z = value.Z;
                OnAlignPointChanged(value);
            }
        }

        [System.ComponentModel.Description("Gets or sets a rotation angle of a text.")]
        [System.ComponentModel.Category("Geometry")]
        public float Rotation
        {
            get
            {
                return RoundFloat(((CADText)entity).RotationAngle);
            }
            set
            {
                ((CADText)entity).RotationAngle = value;
                ApplyChanges();
            }
        }

        [System.ComponentModel.Description("Gets or sets the current alignment of the text.")]
        [System.ComponentModel.Category("Specific")]
        [System.ComponentModel.TypeConverter(typeof(TextAlignConverter))]
        public string Align
        {
            get
            {
                byte i = ((CADText)entity).HAlign;
                // Horizontal codes above 2 have no column in AlignConst and are shown as column 0.
                if (i > 2)
                {
                    i = 0;
                }
                // Example: HAlign 2 with VAlign 3 gives index 2 + 9 = 11, "Top-right"; HAlign 4
                // with VAlign 1 gives 0 + 3 = 3, "Bottom-left".
                i += (byte)(((CADText)entity).VAlign * 3);
                return (string)TextAlignConverter.AlignConst[i];
            }
            set
            {
                // Unpacks the list index: "Bottom-center" at index 4 gives HAlign 4 % 3 = 1 and
                // VAlign 4 / 3 = 1.
                var index = (byte)TextAlignConverter.AlignConst.IndexOf(value);
                var i = (byte)(index % 3);
                var j = (byte)(index / 3);
                ((CADText)entity).HAlign = i;
                ((CADText)entity).VAlign = j;
                // For plain "Left" (both codes 0), the insertion point Point is set to the
                // alignment point Point1.
                if (j == 0 && i == 0)
                {
                    ((CADText)entity).Point = ((CADText)entity).Point1;
                }
                ApplyChanges();
                cadImage.Selector.bvn.ClearMarkers();
                cadImage.Selector.bvn.b(entity);
            }
        }

        [System.ComponentModel.Description("Gets or sets a font name for this text.")]
        [System.ComponentModel.Category("Text")]
        public string Font_name
        {
            get
            {
                return ((CADText)entity).FontNameRaw;
            }
            set
            {
                ((CADText)entity).FontNameRaw = value;
                ApplyChanges();
            }
        }

        [System.ComponentModel.Description("Gets or sets a bigfont name for this text.")]
        [System.ComponentModel.Category("Text")]
        public string BigFont_name
        {
            get
            {
                var text = (CADText)entity;
                // A null BigFont on the style is replaced with an empty string, so reading this
                // property can modify the style.
                if (text.Style.BigFont == null)
                {
                    text.Style.BigFont = string.Empty;
                }
                return text.Style.BigFont;
            }
            set
            {
                ((CADText)entity).Style.BigFont = value;
                ApplyChanges();
            }
        }
    }
}
