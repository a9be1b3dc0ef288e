/*
 * Holds an entity's color, line type and visibility, and a width array that Width indexes by
 * WidthSpecificationMode.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using CADImport.CGM;

namespace CADImport.CGM
{
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
    internal struct EntProperty
    {
        public Color Color;
        public int TypeLine;
        /// <summary>
        /// Null in a default instance, so it must be set before Width is read or written.
        /// </summary>
        public double[] wdtArray;
        public SpecificationMode WidthSpecificationMode;


        public double Width
        {
            get { return this.wdtArray[(int) this.WidthSpecificationMode]; }
            set { this.wdtArray[(int) this.WidthSpecificationMode] = value; }
        }

        public short Visibility;
    }
}
