/*
 * Keeps one shared cache of GlyphRenderer objects, filled on demand and keyed by font name and
 * style. The indexer builds a key and looks it up under a lock on the dictionary. On a miss it
 * creates and stores a renderer, so later requests for the same font and style get the same
 * instance. gcu removes the entry, so the next request builds a fresh renderer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CADImport;

namespace b
{
    /// <summary>
    /// Кэш контуров TrueType шрифтов по имени шрифта и начертанию
    /// </summary>
    [Serializable]
    public class TextGlyphContainer
    {
        internal static readonly TextGlyphContainer containerOfTextGlyphs = new TextGlyphContainer();

        private readonly Dictionary<string, GlyphRenderer> renderers = new Dictionary<string, GlyphRenderer>();

        private static string Key(string fontName, FontStyle style)
        {
            // The key ignores case in the font name and treats null as empty: ("Arial",
            // FontStyle.Bold) gives "ARIAL|1".
            return (fontName ?? string.Empty).ToUpper() + "|" + (int)style;
        }

        internal GlyphRenderer this[string fontName, FontStyle style]
        {
            get
            {
                string key = Key(fontName, style);
                lock (renderers)
                {
                    GlyphRenderer res;
                    if (!renderers.TryGetValue(key, out res))
                    {
                        res = new GlyphRenderer(fontName, style);
                        renderers.Add(key, res);
                    }
                    return res;
                }
            }
        }

        /// <summary>
        /// Удаляет шрифт из кэша (при смене кодировки)
        /// </summary>
        internal void gcu(string fontName, FontStyle style)
        {
            lock (renderers)
                renderers.Remove(Key(fontName, style));
        }
    }
}
