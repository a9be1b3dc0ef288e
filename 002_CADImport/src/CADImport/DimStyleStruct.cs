/*
 * A value type holding dimension settings. Assigning it copies every field, so a header and a
 * style never share changes through one instance. The string fields copy only references, which is
 * harmless because strings are immutable.
 */
using System;
using System.Drawing;

namespace CADImport
{
    /// <summary>
    /// Размерные переменные (DIM*) заголовка и размерного стиля
    /// </summary>
    [Serializable]
    public struct DimStyleStruct
    {
        public bool Alt;
        public double AltF;
        public string APost;
        public string Post;
        public double Asz;
        public double Exe;
        public double Exo;
        public double Gap;
        public double LFac;
        public double Scale;
        public double Txt;
        public double Cen;
        public Color ClrD;
        public Color ClrE;
        public Color ClrT;
        public int Dec;
        public int Tad;
        public int Tix;
        public bool Tih;
        public bool Toh;
        public byte Blk;
        public byte Blk1;
        public byte Blk2;
        public byte LrBlk;
        public bool SD1;
        public bool SD2;
        public bool SE1;
        public bool SE2;
        public double LwD;
        public double LwE;
    }
}
