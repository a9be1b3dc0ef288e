/*
 * Text style table record holding a name, fixed height, width factor, oblique angle, generation
 * flags and font references. Properties map directly onto fields, with Backward, UpsideDown and
 * Vertical decoded from bit flags. When loaded, a style whose primary font is not a TrueType file
 * is registered with the converter's SHX font set. The resulting style object is then kept for
 * drawing text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CADImport
{
    /// <summary>
    /// Текстовый стиль
    /// </summary>
    [Serializable]
    public class CADStyle : CADEntity
    {
        /// <summary>
        /// Style name; KeyName returns it too.
        /// </summary>
        internal string arv = string.Empty;
        internal float ark;
        /// <summary>
        /// Width factor defaults to 1, meaning unscaled glyph width.
        /// </summary>
        internal float art = 1f;
        internal float aro;
        /// <summary>
        /// Generation flags read by Backward (bit 2) and UpsideDown (bit 4).
        /// </summary>
        internal byte ars;
        internal float arn;
        internal string arp = string.Empty;
        internal string arl = string.Empty;
        internal string arj = string.Empty;
        internal FontStyle fontStyle = FontStyle.Regular;
        /// <summary>
        /// Стиль SHX шрифта из SHXFonts (создается в Loaded для SHX шрифтов)
        /// </summary>
        [NonSerialized]
        internal TextStyle arq;

        public string Name
        {
            get { return arv; }
            set { arv = value; }
        }

        internal override string KeyName
        {
            get { return arv; }
        }

        /// <summary>
        /// Флаги стиля (1 - форма, 4 - вертикальный текст)
        /// </summary>
        public int Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        public float FixedHeight
        {
            get { return ark; }
            set { ark = value; }
        }

        public float WidthFactor
        {
            get { return art; }
            set { art = value; }
        }

        /// <summary>
        /// Угол наклона в градусах
        /// </summary>
        public float ObliqueAngle
        {
            get { return aro; }
            set { aro = value; }
        }

        /// <summary>
        /// Флаги генерации текста (2 - зеркально по X, 4 - перевернутый)
        /// </summary>
        public byte TextGenFlags
        {
            get { return ars; }
            set { ars = value; }
        }

        public float LastHeightUsed
        {
            get { return arn; }
            set { arn = value; }
        }

        /// <summary>
        /// Файл основного шрифта
        /// </summary>
        public string PrimaryFont
        {
            get { return arp; }
            set { arp = value; }
        }

        /// <summary>
        /// Файл большого шрифта
        /// </summary>
        public string BigFont
        {
            get { return arj; }
            set { arj = value; }
        }

        /// <summary>
        /// Имя шрифта TrueType
        /// </summary>
        public string FontName
        {
            get { return arl; }
            set { arl = value; }
        }

        public FontStyle FontStyle
        {
            get { return fontStyle; }
            set { fontStyle = value; }
        }

        public bool Backward
        {
            get { return (ars & 2) != 0; }
        }

        public bool UpsideDown
        {
            get { return (ars & 4) != 0; }
        }

        public bool Vertical
        {
            // Tests bit 4 of the general flags, not of TextGenFlags, so it is independent of
            // UpsideDown.
            get { return (flags & 4) != 0; }
        }

        public TextStyle SHXStyle
        {
            get { return arq; }
        }

        /// <summary>
        /// Для шрифта не TrueType загружает SHX шрифты стиля в SHXFonts конвертера
        /// </summary>
        public override void Loaded(CADConverter converter)
        {
            base.Loaded(converter);
            // Cleared first, so a style now naming a TrueType file or no file keeps no SHX style
            // from an earlier load. The field is also null after deserialization until this runs.
            arq = null;
            // The extension test is case-insensitive through ToUpper on both sides; an empty
            // primary font skips registration. The oblique angle is stored in degrees and
            // converted to radians for SHXFonts.
            if (arp.Length > 0 && !arp.ToUpper().EndsWith(FontsParameters.TtfExtension.ToUpper()))
                arq = converter.SHXFonts.AddStyle(arv, arp, arj, Vertical, UpsideDown, Backward, CADMath.Radian(aro), art);
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADStyle style = source as CADStyle;
            // A source of another type copies only the base data.
            if (style == null)
                return;
            arv = style.arv;
            ark = style.ark;
            art = style.art;
            aro = style.aro;
            ars = style.ars;
            arn = style.arn;
            arp = style.arp;
            arl = style.arl;
            arj = style.arj;
            fontStyle = style.fontStyle;
            // The SHX style object is shared with the source, not rebuilt.
            arq = style.arq;
        }
    }
}
