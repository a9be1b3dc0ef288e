using System.Collections;

namespace CADImport.Export.SimpleCADtoDXF
{
    /// <summary>
    /// Parameters of the next entity given to DXFExport. points holds DXFPoints or ArrayLists of DXFPoints (one per
    /// figure). For hatches selfType is 0 = polygons (points), 1 = circle, 2 = ellipse; style is the fill: 0 = solid,
    /// 2..7 = Windows hatch styles HS_HORIZONTAL..HS_DIAGCROSS. An ellipse is point (centre), point1 (major axis),
    /// radius (minor/major ratio, negative when the figure is mirrored in Y).
    /// </summary>
    public class DXFData
    {
        public DXFPoint point = new DXFPoint();
        public DXFPoint point1 = new DXFPoint();
        public ArrayList points = new ArrayList();
        public int count;
        public int color;
        public int selfType;
        public int style;
        public float thickness;
        public float height;
        public float rotation;
        public float radius;
        public float startAngle;
        public float endAngle;
        public string text = string.Empty;

        /// <summary>
        /// Resets every value; point, point1 and points stay usable (new objects)
        /// </summary>
        public void Clear()
        {
            point = new DXFPoint();
            point1 = new DXFPoint();
            points = new ArrayList();
            count = color = selfType = style = 0;
            thickness = height = rotation = radius = startAngle = endAngle = 0;
            text = string.Empty;
        }

        internal DXFData Clone()
        {
            DXFData d = (DXFData)MemberwiseClone();
            d.point = new DXFPoint(point);
            d.point1 = new DXFPoint(point1);
            d.points = new ArrayList();
            foreach (object o in points)
                d.points.Add(o is ArrayList ? (object)new ArrayList(((ArrayList)o).ToArray()) : o);
            return d;
        }
    }
}
