/*
 * Works out which font a CAD text entity is drawn with and measures text laid out in that font.
 * Each instance owns an SHXFontList and keeps the SHX/TTF usage flags, the SHX search path and the
 * default SHX font name, passing path and font names on to that list. The constructor creates the
 * list and then calls ApplyParams, which sets every flag, normalizes the search path through the
 * SHXSearchPaths setter and clears the cached default TrueType family so it is resolved again on
 * the next read. GetFontName chooses a name string for a CADText, GetFontFamilyByFontName turns a
 * name into a Font, and MeasureText uses that Font to fill a FontParams.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;

namespace CADImport
{
    /// <summary>
    /// Параметры шрифтов для рендеринга
    /// </summary>
    public class FontsParameters : ICloneable, IDisposable
    {
        /// <summary>
        /// Only stored here; ApplyParams sets it and SetParams reads it back when copying.
        /// </summary>
        bool searchSHXPaths;
        public static string sDefaultSHXFont = "simplex.shx"; //Рисуется как линия
        public static string sDefaultSHXBigfont = "bigfont.shx"; //Рисуется как линия
        public static string defaultTTFFont = "Arial";//Рисуется как TTF шрифт
        public static string extendedTTFFont = "Arial Unicode MS";//Рисуется как TTF шрифт
        internal static string TrialFontName = "TXT";
        internal static string ShxExtension = ".SHX";
        internal static string TtfExtension = ".ttf";

        /// <summary>
        /// Lazily resolved cache; null means the getter resolves it again on the next read, and
        /// ApplyParams resets it to null.
        /// </summary>
        FontFamily defaultSHXTTFFont;

        /// <summary>
        /// Шрифт для рендеринга TTF
        /// </summary>
        public FontFamily DefaultSHXTTFFont
        {
            // Any family that is not among the values of CADConst.bnt is ignored, so such an
            // assignment leaves the previous family in place.
            set
            {
                if (CADConst.bnt.ContainsValue(value))
                {
                    this.defaultSHXTTFFont = value;
                }
            }
            get
            {

                if (this.defaultSHXTTFFont == null)
                {
                    // Builds a table from upper-cased name to installed family; if two families
                    // share an upper-cased name, the last one wins.
                    SortedList fHash = new SortedList();
                    for (int i = 0; i < FontFamily.Families.Length; i++)
                    {
                        FontFamily f = FontFamily.Families[i];
                        fHash[f.Name.ToUpper()] = f;
                    }
                    // If bnt holds the extended font name, the installed family of that name is
                    // taken; otherwise Arial is used, and generic sans-serif if Arial is not
                    // installed.
                    if (CADConst.bnt.ContainsKey(extendedTTFFont.ToUpper()))
                    {
                        this.defaultSHXTTFFont = (FontFamily)fHash[extendedTTFFont.ToUpper()];
                    }
                    else
                    {
                        this.defaultSHXTTFFont = (FontFamily)fHash[defaultTTFFont.ToUpper()] ?? FontFamily.GenericSansSerif;
                    }
                }
                return this.defaultSHXTTFFont;
            }
        }

        internal static FontFamily TrialTTFFont
        {
            get
            {
                // Nothing is cached here, so the installed-family table is rebuilt on every read.
                SortedList fHash = new SortedList();
                for (int i = 0; i < FontFamily.Families.Length; i++)
                {
                    FontFamily f = FontFamily.Families[i];
                    fHash[f.Name.ToUpper()] = f;
                }
                FontFamily result;
                if (CADConst.bnt.ContainsKey(TrialFontName))
                {
                    // TrialFontName is already upper case, so it serves directly as the table key.
                    result = (FontFamily)fHash[TrialFontName];
                }
                else
                {
                    result = (FontFamily)fHash[defaultTTFFont.ToUpper()] ?? FontFamily.GenericSansSerif;
                }
                return result;
            }
        }

        SHXFontList shxFonts;

        /// <summary>
        /// Список подключенных шрифтов SHX
        /// </summary>
        public SHXFontList SHXFonts { get { return shxFonts; } }

        string shxSearchPaths;
        string shxDefaultFont = FontsParameters.sDefaultSHXFont;
        string shxDefaultBigFont = FontsParameters.sDefaultSHXBigfont;

        /// <summary>
        /// Искать ли SHX файлы автоматически
        /// </summary>
        public bool SearchSHXPaths
        {
            get { return searchSHXPaths; }
            set { searchSHXPaths = value; }
        }

        bool useTTFFonts = false;

        /// <summary>
        /// Использовать шрифты формата TTF для рендеринга.
        /// </summary>
        public bool UseTTFFonts
        {
            get { return useTTFFonts; }
            set { useTTFFonts = value; }
        }

        bool useSHXFonts = false;
        /// <summary>
        /// Использовать шрифты формата Autodesk SHX (векторные) для рендеринга.
        /// </summary>
        public bool UseSHXFonts
        {
            get { return useSHXFonts; }
            set { useSHXFonts = value; }
        }

        bool useMultyTTFFonts = false;
        /// <summary>
        /// Использовать замену нестандартных шрифтов несколькими TTF шрифтами.
        /// </summary>
        public bool UseMultyTTFFonts
        {
            get { return useMultyTTFFonts; }
            set { useMultyTTFFonts = value; }
        }

        /// <summary>
        /// Пути поиска шрифтов SHX, разделенные точкой с запятой
        /// </summary>
        public string SHXSearchPaths
        {
            get { return shxSearchPaths; }
            set
            {
                shxSearchPaths = value;
                // Normalization, for example ";;a;;b": each pass removes one ';' of a ";;" pair,
                // giving ";a;;b" and then ";a;b"; the leading ';' is stripped to "a;b" and a
                // trailing one is added, giving "a;b;". A value of ";" ends up empty and gets no
                // trailing ';'. The value must not be null, since IndexOf is called on it.
                int index = shxSearchPaths.IndexOf(";;");
                while (index != -1)
                {
                    shxSearchPaths = shxSearchPaths.Remove(index, 1);
                    index = shxSearchPaths.IndexOf(";;");
                }
                if (shxSearchPaths != string.Empty)
                {
                    if (shxSearchPaths[0] == ';') shxSearchPaths = shxSearchPaths.Remove(0, 1);
                    if (shxSearchPaths.Length > 0 && shxSearchPaths[shxSearchPaths.Length - 1] != ';') shxSearchPaths += ";";
                }
                // The default font and big font names are handed to the list again after every
                // path change, and these calls need shxFonts to exist.
                shxFonts.SetSearchPath(shxSearchPaths);
                shxFonts.SetDefaultFontPath(shxDefaultFont);
                shxFonts.SetBigFontPath(shxDefaultBigFont);
            }
        }

        /// <summary>
        /// Шрифт по умолчанию
        /// </summary>
        public string SHXDefaultFont
        {
            set
            {
                // The list is only updated when the name actually changes.
                if (shxDefaultFont != value)
                {
                    shxDefaultFont = value;
                    shxFonts.SetDefaultFontPath(shxDefaultFont);
                }
            }
            get
            {
                return shxDefaultFont;
            }
        }

        /// <summary>
        /// Описание SHX шрифтов и применение. 
        /// </summary>
        public FontsParameters()
        {
            // Has to come before ApplyParams, because the SHXSearchPaths setter calls into this
            // list.
            this.shxFonts = new SHXFontList();

            // Defaults, in ApplyParams order: automatic search on, empty path, SHX fonts on, TTF
            // fonts off, multi-TTF replacement off.
            this.ApplyParams(true, string.Empty, true, false, false);
        }
        /// <summary>
        /// Возвращает шрифт по имени шрифта
        /// </summary>
        /// <param name="nm"></param>
        /// <returns></returns>
        public Font GetFontFamilyByFontName(string nm)
        {
            // A null name keeps the default family with Regular style.
            FontFamily result = this.DefaultSHXTTFFont;
            FontStyle y = FontStyle.Regular;
            if (nm != null)
            {
                string upper = nm.ToUpper();
                if (upper.IndexOf(ShxExtension) != -1)
                {
                    // SHX names drop only the extension, so "ROMANS.SHX" is looked up as "ROMANS";
                    // no style letters are parsed.
                    upper = upper.Replace(ShxExtension, string.Empty);
                    if (CADConst.bnt.ContainsKey(upper))
                    {
                        result = (FontFamily)CADConst.bnt[upper];
                    }
                    else
                    {
                        result = this.DefaultSHXTTFFont;
                    }
                }
                else
                {
                    // Trailing letters give the style, for example "ARIALBI.TTF" becomes
                    // "ARIALBI": the last 'I' sets Italic and leaves "ARIALB", then the 'B' before
                    // it overrides that with Bold and leaves "ARIAL". Bold and Italic are never
                    // combined.
                    upper = upper.Replace(TtfExtension.ToUpper(), string.Empty);
                    int length = upper.Length;
                    char c = length > 0 ? upper[length - 1] : '\0';
                    char c2 = length > 1 ? upper[length - 2] : '\0';
                    if (c == 'I' || c == 'B')
                    {
                        // Names containing "UNI" skip style parsing entirely.
                        if (!upper.Contains("UNI"))
                        {
                            if (c == 'I')
                            {
                                y = FontStyle.Italic;
                            }
                            else if (c == 'B')
                            {
                                y = FontStyle.Bold;
                            }
                            string text = upper.Substring(0, length - 1);
                            if (c2 == 'I' || c2 == 'B')
                            {
                                if (c2 == 'I')
                                {
                                    y = FontStyle.Italic;
                                }
                                else if (c2 == 'B')
                                {
                                    y = FontStyle.Bold;
                                }
                                text = text.Substring(0, length - 2);
                            }
                            if (CADConst.bnt.ContainsKey(text))
                            {
                                result = (FontFamily)CADConst.bnt[text];
                            }
                        }
                    }
                    // An exact match on the whole name replaces the family from the stripped name,
                    // while the parsed style is kept.
                    if (CADConst.bnt.ContainsKey(upper))
                    {
                        result = (FontFamily)CADConst.bnt[upper];
                    }
                }
            }
            if (result.IsStyleAvailable(y))
            {
                // The font is created at size 1.
                return new Font(result, 1f, y);
            }
            // If the requested style is missing, the first available of Italic, Bold, Strikeout
            // and Underline is used; if none is available, the requested style is passed
            // unchanged.
            if (result.IsStyleAvailable(FontStyle.Italic))
            {
                y = FontStyle.Italic;
            }
            else if (result.IsStyleAvailable(FontStyle.Bold))
            {
                y = FontStyle.Bold;
            }
            else if (result.IsStyleAvailable(FontStyle.Strikeout))
            {
                y = FontStyle.Strikeout;
            }
            else if (result.IsStyleAvailable(FontStyle.Underline))
            {
                y = FontStyle.Underline;
            }
            return new Font(result, 1f, y);
        }

        /// <summary>
        /// Определяет имя шрифта для примитива
        /// </summary>
        /// <param name="text"></param>
        public void GetFontName(CADText text)
        {
            string value = string.Empty;
            // The name is only worked out for MText parts or when the style has no font name.
            if (text.isMTextPart || text.Style.FontName == string.Empty)
            {
                if (text.isMTextPart)
                {
                    value = text.FontName;
                }
                else
                {
                    value = text.AppliedStyle.arp;
                }
                if (value.Length > 0)
                {
                    // A TrueType name is resolved to a family name, and the italic or bold flag is
                    // set only when the returned font has exactly that single style.
                    if (value.ToUpper().IndexOf(TtfExtension.ToUpper()) > -1)
                    {
                        Font fontFamilyByFontName = GetFontFamilyByFontName(value);
                        value = fontFamilyByFontName.Name;
                        if (fontFamilyByFontName.Style == FontStyle.Italic)
                        {
                            text.IsItalic = true;
                        }
                        if (fontFamilyByFontName.Style == FontStyle.Bold)
                        {
                            text.IsBold = true;
                        }
                        if (value.Length > 0)
                        {
                            // For ordinary text a non-empty style font name wins over the resolved
                            // family name; otherwise the family name goes through CADConst.bny.
                            if (!text.isMTextPart && text.AppliedStyle.FontName.Length > 0)
                            {
                                text.FontName = text.AppliedStyle.FontName;
                            }
                            else
                            {
                                text.FontName = CADConst.bny(value);
                            }
                        }
                        else
                        {
                            text.FontName = text.AppliedStyle.FontName;
                        }
                    }
                    else if (!text.isMTextPart)
                    {
                        // For ordinary text, an SHX name keeps the part before ".SHX" (matched
                        // without regard to case), a ".FON" name falls back to Arial, and anything
                        // else is used as given.
                        int num = value.ToUpper().IndexOf(ShxExtension);
                        if (num > -1)
                        {
                            text.FontName = value.Substring(0, num);
                        }
                        else if (value.ToUpper().IndexOf(".FON") > -1)
                        {
                            text.FontName = FontsParameters.defaultTTFFont;
                        }
                        else
                        {
                            text.FontName = value;
                        }
                    }
                    else if (CADConst.bnt.Contains(value.ToUpper()))
                    {
                        // An MText part whose non-TTF name is known to bnt stores the raw name and
                        // returns early, skipping the extended-font switch below.
                        text.FontNameRaw = value;
                        return;
                    }
                }
                else
                {
                    // An empty name falls back to Arial.
                    text.FontName = FontsParameters.defaultTTFFont;
                }
            }
            // Also runs when the branch above was skipped: a style with a non-empty arj combined
            // with Unicode content switches the text to the extended font.
            if (text.AppliedStyle.arj != string.Empty && text.UnicodeContent != string.Empty)
            {
                text.FontName = FontsParameters.extendedTTFFont;
            }
        }
        internal SizeF MeasureText(CADText i, ref FontParams j)
        {
            FontStyle textStyle = i.TextStyle;
            // The family comes from FontNameRaw, while the metrics use the text's own TextStyle.
            FontFamily fontFamily = this.GetFontFamilyByFontName(i.FontNameRaw).FontFamily;
            // The scale maps design units to drawing units, for example Height 10 with an em
            // height of 2048, ascent 1854 and descent 434 gives a scale of about 0.00488, above
            // about 9.05, below about 2.12 and height about 11.17 before the Height/bmj term is
            // added.
            double num = (double)i.Height / (double)fontFamily.GetEmHeight(textStyle);
            j.above = (double)fontFamily.GetCellAscent(textStyle) * num;
            j.below = (double)fontFamily.GetCellDescent(textStyle) * num;
            j.height = j.above + j.below;
            j.height += i.Height / CADConst.bmj;
            System.Drawing.Drawing2D.GraphicsPath graphicsPath = new System.Drawing.Drawing2D.GraphicsPath();
            SizeF result;
            try
            {
                // The computed height is used as the em size of the path.
                graphicsPath.AddString(i.Text, fontFamily, (int)textStyle, (float)j.height, new PointF(0f, 0f), StringFormat.GenericDefault);
            }
            catch
            {
                // On failure the size is empty, while above, below and height keep their metric
                // values and width is left untouched.
                result = default(SizeF);
                return result;
            }
            SizeF size = graphicsPath.GetBounds().Size;
            graphicsPath.Dispose();
            // The path bounds replace width and height; above and below stay as computed from the
            // metrics.
            j.width = size.Width;
            j.height = size.Height;
            return size;
        }
        #region ICloneable Members
        /// <summary>
        /// Клонирует парметры фонтов
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The new instance gets constructor defaults first, and SetParams then overwrites
            // them.
            FontsParameters fp = new FontsParameters();
            fp.SetParams(this);
            return fp;
        }

        #endregion

        internal void ApplyParams(bool i, string j, bool k, bool l, bool m)
        {
            // The flags are set before the path because the SHXSearchPaths setter pushes names
            // into shxFonts.
            this.UseSHXFonts = k;
            this.UseTTFFonts = l;
            this.SearchSHXPaths = i;
            this.UseMultyTTFFonts = m;
            this.SHXSearchPaths = j;
            // Clearing the cache makes the next DefaultSHXTTFFont read resolve the family again.
            this.defaultSHXTTFFont = null;
        }
        /// <summary>
        /// Устанавливает параметры из другого объекта
        /// </summary>
        /// <param name="fontsParameters"></param>
        public void SetParams(FontsParameters fontsParameters)
        {
            // Copies the four flags and the search path; the new object keeps its own
            // SHXDefaultFont.
            this.ApplyParams(fontsParameters.SearchSHXPaths, fontsParameters.SHXSearchPaths, fontsParameters.UseSHXFonts, fontsParameters.UseTTFFonts, fontsParameters.UseMultyTTFFonts);
        }

        #region IDisposable Members
        /// <summary>
        /// Освобождает объект
        /// </summary>
        public void Dispose()
        {
            this.shxSearchPaths = null;
            CADConst.DisposeObject(this.shxFonts);
            // Families held as values in bnt are not disposed here; only other cached families
            // are.
            if (!CADConst.bnt.ContainsValue(this.defaultSHXTTFFont))
            {
                CADConst.DisposeObject(this.defaultSHXTTFFont);
            }
            // After this, shxFonts is null, and setting SHXSearchPaths or SHXDefaultFont would
            // throw.
            this.shxFonts = null;
            this.defaultSHXTTFFont = null;
        }

        #endregion
    }
}
