/*
 * Holds characters in an ArrayList so callers can test single characters for membership. The
 * constructor and AddSymbols append every given char, duplicates included, and Contains does a
 * linear search.
 */
using System;
using System.Collections;
using CADImport;
using CADImport.HPGL2;

namespace CADImport.HpglInternal
{
    internal class SymbolSet : IDisposable
    {
        public ArrayList symbols;

        public SymbolSet(char[] signs)
        {
            symbols = new ArrayList();
            symbols.Clear();
            for (int i = 0; i < signs.Length; i++)
                symbols.Add(signs[i]);
        }

        public void AddSymbols(char[] signs)
        {
            for (int i = 0; i < signs.Length; i++)
                symbols.Add(signs[i]);
        }
        
        public bool Contains(char ch)
        {
            return symbols.Contains(ch);
        }
        
        public void Clear()
        {
            symbols.Clear();
        }

        #region IDisposable Members

        /// <summary>
        /// After Dispose, symbols is null, so any later call to AddSymbols, Contains or Clear
        /// throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            if (symbols != null)
                symbols.Clear();
            symbols = null;
        }

        #endregion
    }
}
