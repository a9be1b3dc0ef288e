using System;
using System.Collections.Generic;
using System.Text;

namespace CADImport
{
    /// <summary>
    /// Перевод управляющих последовательностей текста (\U+XXXX, \M+nXXXX) в символы юникода
    /// </summary>
    [Serializable]
    public class EntityHolder
    {
        /// <summary>Кодовые страницы \M+n: 1 - японская, 2 - традиционная китайская, 3 - корейская (Wansung), 4 - Johab, 5 - упрощенная китайская</summary>
        private static readonly int[] multiByteCodePages = { 0, 932, 950, 949, 1361, 936 };

        /// <summary>
        /// Декодирует последовательности \U+ и \M+ текста в unicode и отмечает декодированные символы
        /// в SymbolMap текста; если последовательностей нет, unicode не меняется
        /// </summary>
        internal void age(string text, bool winFont, ref string unicode, CADText entity, bool useSHXFonts)
        {
            if (text.IndexOf("\\U+", StringComparison.OrdinalIgnoreCase) < 0 && text.IndexOf("\\M+", StringComparison.OrdinalIgnoreCase) < 0)
                return;
            StringBuilder sb = new StringBuilder();
            List<SHXSymbolType> map = entity.SymbolMap;
            map.Clear();
            int i = 0;
            while (i < text.Length)
            {
                char code = i + 2 < text.Length && text[i] == '\\' && text[i + 2] == '+' ? char.ToUpper(text[i + 1]) : '\0';
                if (code == 'U' && i + 7 <= text.Length && IsHex(text, i + 3, 4))
                {
                    sb.Append((char)CADConst.gbe(text.Substring(i + 3, 4)));
                    map.Add(SHXSymbolType.Encoded);
                    i += 7;
                }
                else if (code == 'M' && i + 8 <= text.Length && char.IsDigit(text[i + 3]) && IsHex(text, i + 4, 4))
                {
                    sb.Append(age((byte)CADConst.gbe(text.Substring(i + 4, 2)), (byte)CADConst.gbe(text.Substring(i + 6, 2)), text[i + 3] - '0', false, winFont, useSHXFonts));
                    map.Add(SHXSymbolType.Encoded);
                    i += 8;
                }
                else
                {
                    sb.Append(text[i++]);
                    map.Add(SHXSymbolType.Undefined);
                }
            }
            unicode = sb.ToString();
        }

        /// <summary>
        /// Строка с декодированными последовательностями \U+ и \M+
        /// </summary>
        internal string ParseUnicode(string text, bool winFont, bool useSHXFonts)
        {
            string unicode = text;
            if (text.IndexOf('\\') >= 0)
                age(text, winFont, ref unicode, new CADText(), useSHXFonts);
            return unicode;
        }

        private static bool IsHex(string s, int start, int count)
        {
            for (int i = start; i < start + count; i++)
                if (!Uri.IsHexDigit(s[i]))
                    return false;
            return true;
        }

        /// <summary>
        /// Символ двухбайтовой кодировки \M+n: для SHX шрифтов - код большого шрифта,
        /// для TrueType - символ юникода по кодовой странице n
        /// </summary>
        internal char age(byte hi, byte lo, int codePageIndex, bool reserved, bool winFont, bool useSHXFonts)
        {
            char raw = (char)((hi << 8) | lo);
            if ((useSHXFonts && !winFont) || codePageIndex < 1 || codePageIndex >= multiByteCodePages.Length)
                return raw;
            try
            {
                return Encoding.GetEncoding(multiByteCodePages[codePageIndex]).GetChars(new byte[] { hi, lo })[0];
            }
            catch (Exception)
            {
                return raw;
            }
        }
    }
}
