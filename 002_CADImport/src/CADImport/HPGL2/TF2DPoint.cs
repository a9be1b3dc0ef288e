/*
 * Mutable pair of double coordinates, X and Y, each exposed through a property that reads and
 * writes its own backing field.
 */
using CADImport.HpglInternal;

namespace CADImport.HPGL2
{
    internal struct TF2DPoint
    {
        private double x;
        private double y;

        public double X
        {
            get { return x; }
            set { x = value; }
        }
        public double Y
        {
            get { return y; }
            set { y = value; }
        }
    }
}
