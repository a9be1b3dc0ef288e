/*
 * Value type holding a segment's integer endpoints (x1, y1) and (x2, y2).
 */
namespace CADImport.Export.SimpleCADtoDXF
{
    public struct Line
    {
        public int x1;
        public int y1;
        public int x2;
        public int y2;

        public Line(int ax1, int ay1, int ax2, int ay2)
        {
            x1 = ax1;
            y1 = ay1;
            x2 = ax2;
            y2 = ay2;
        }
    }
}
