using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace CADImport.Export.SimpleCADtoDXF
{
    /// <summary>
    /// DXF writer (R2000, AC1015). Entities are kept until Save, which writes HEADER, TABLES (VPORT, LTYPE, LAYER,
    /// STYLE, BLOCK_RECORD), BLOCKS, ENTITIES, OBJECTS and EOF as group code / value line pairs. Lengths are multiplied
    /// by UnitSize when written; handles are numbered from fOffset.
    /// </summary>
    public class DXFExport
    {
        /// <summary>
        /// Factor for every length, point and extent written; angles, ratios and colour values are
        /// not scaled.
        /// </summary>
        public float UnitSize = 1f;
        /// <summary>
        /// First handle that Save hands out; a value below 1 starts at 1.
        /// </summary>
        public int fOffset = 0x20;
        /// <summary>
        /// $TILEMODE: 1 - the model space is active, 0 - the paper space
        /// </summary>
        public int TileMode = 1;

        private readonly List<KeyValuePair<string, double[]>> lTypes = new List<KeyValuePair<string, double[]>>();
        private readonly List<object[]> layers = new List<object[]>();
        private readonly List<string[]> styles = new List<string[]>();
        private readonly List<object[]> blocks = new List<object[]>();
        private readonly Stack<object[]> openBlocks = new Stack<object[]>();
        private readonly List<string[]> layouts = new List<string[]>();
        /// <summary>
        /// Writers are queued in call order and run only inside Save, when the output buffer
        /// exists.
        /// </summary>
        private readonly List<Action> entities = new List<Action>();
        private List<Action> target;
        private StringBuilder sb;
        private string result;
        private int handle, owner, model, paper;
        private bool inEntities, inPaperSpace;
        private double minX, minY, maxX, maxY;
        /// <summary>
        /// RGB of colour indices 1 to 255, built on the first ColorToDXF call; index 0 stays
        /// unused.
        /// </summary>
        private static int[] palette;
        private static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        public DXFExport()
        {
            target = entities;
        }

        #region entities from DXFData
        public void AddLType(string name, float[] dashes)
        {
            AddLType(name, Array.ConvertAll(dashes, d => (double)d));
        }

        public void AddLine(DXFData data)
        {
            // The writer runs at Save, so it works on this copy taken now.
            DXFData d = data.Clone();
            Add(() =>
            {
                Start("LINE", "AcDbLine", d, true);
                P(10, d.point1);
                P(11, d.point);
            });
        }

        public void AddCircle(DXFData data)
        {
            DXFData d = data.Clone();
            Add(() =>
            {
                Start("CIRCLE", "AcDbCircle", d, true);
                P(10, d.point);
                L(40, d.radius);
            });
        }

        /// <summary>
        /// selfType 0: circular arc, angles in degrees; 1: elliptical arc, angles in radians
        /// </summary>
        public void AddArc(DXFData data)
        {
            DXFData d = data.Clone();
            if (d.selfType == 1)
            {
                // Elliptical arc angles are ellipse parameters in radians and go straight to
                // NormEllipse.
                Add(() => WriteEllipse(d, d.startAngle, d.endAngle));
                return;
            }
            Add(() =>
            {
                Start("ARC", "AcDbCircle", d, true);
                P(10, d.point);
                L(40, d.radius);
                G(100, "AcDbArc");
                G(50, d.startAngle);
                G(51, d.endAngle);
            });
        }

        public void AddEllipse(DXFData data)
        {
            DXFData d = data.Clone();
            Add(() => WriteEllipse(d, 0, 2 * Math.PI));
        }

        /// <summary>
        /// Closed polyline through the corners point and point1
        /// </summary>
        public void AddRectangle(DXFData data)
        {
            DXFData d = data.Clone();
            // Corners in drawing order: point, (point1.X, point.Y), point1, (point.X, point1.Y);
            // the two mixed corners get z 0.
            d.points = new ArrayList { new DXFPoint(d.point), new DXFPoint(d.point1.X, d.point.Y, 0),
                new DXFPoint(d.point1), new DXFPoint(d.point.X, d.point1.Y, 0) };
            Add(() => WritePolyline(d, d.points, true));
        }

        public void AddText(DXFData data)
        {
            DXFData d = data.Clone();
            Add(() =>
            {
                // Text entities pass no line type because d.text holds the string itself.
                Start("TEXT", "AcDbText", d, false);
                P(10, d.point);
                L(40, d.height);
                G(1, d.text);
                G(50, d.rotation);
                G(100, "AcDbText");
            });
        }

        public void AddMText(DXFData data)
        {
            DXFData d = data.Clone();
            Add(() =>
            {
                Start("MTEXT", "AcDbMText", d, false);
                P(10, d.point);
                L(40, d.height);
                // Attachment point 1 is the top left corner.
                G(71, 1);
                MText(d.text);
                G(50, d.rotation);
            });
        }

        public void AddPolyLine(DXFData data)
        {
            AddPolyLine(data, 0);
        }

        /// <summary>
        /// One polyline per figure of data.points from index start on (a run of DXFPoints or an ArrayList of them)
        /// </summary>
        public void AddPolyLine(DXFData data, int start)
        {
            DXFData d = data.Clone();
            Add(() =>
            {
                foreach (ArrayList figure in Figures(d.points, start))
                    WritePolyline(d, figure, false);
            });
        }

        public void AddPolyBezier(DXFData data)
        {
            AddPolyBezier(data, 0);
        }

        /// <summary>
        /// Cubic Bezier chains (start, two controls, end, two controls, end...) as degree 3 splines
        /// </summary>
        public void AddPolyBezier(DXFData data, int start)
        {
            DXFData d = data.Clone();
            Add(() =>
            {
                foreach (ArrayList figure in Figures(d.points, start))
                    WriteBezier(d, figure);
            });
        }

        public void AddHatch(DXFData data)
        {
            DXFData d = data.Clone();
            double[][] lines = null;
            // Styles 2 to 7 become user hatch lines at 0, 90, 135, 45, 0+90 and 45+135 degrees;
            // any other style is a solid fill.
            if (d.style >= 2 && d.style <= 7)
            {
                double[][] angles = { new double[] { 0 }, new double[] { 90 }, new double[] { 135 }, new double[] { 45 },
                    new double[] { 0, 90 }, new double[] { 45, 135 } };
                // Each line is angle, origin (0, 0) and an offset of length 8 perpendicular to the
                // line. For example, 90 degrees gives offset (-8, 0). Offsets are scaled by
                // UnitSize when written.
                lines = Array.ConvertAll(angles[d.style - 2], a => new double[] { a, 0, 0,
                    -8 * Math.Sin(a * Math.PI / 180), 8 * Math.Cos(a * Math.PI / 180) });
            }
            Add(() =>
            {
                Entity("HATCH", "0", d.color, null);
                // selfType 0 takes polyline loops from points; 1 is a full circle and any other
                // value a full ellipse, each as one edge loop.
                List<ArrayList> loops = d.selfType == 0 ? Figures(d.points, 0) : null;
                Hatch(lines == null ? "SOLID" : "USER", loops == null ? 1 : loops.Count, () =>
                {
                    if (loops != null)
                    {
                        foreach (ArrayList loop in loops)
                            PolyLoop(loop.Cast<DXFPoint>().SelectMany(p => new double[] { p.X, p.Y }).ToList());
                        return;
                    }
                    // External boundary with one edge; edge type 2 is a circular arc, 3 an
                    // elliptic arc.
                    G(92, 1);
                    G(93, 1);
                    G(72, d.selfType == 1 ? 2 : 3);
                    P2(10, d.point.X, d.point.Y);
                    if (d.selfType == 1)
                    {
                        L(40, d.radius);
                        G(50, 0.0);
                        G(51, 360.0);
                    }
                    else
                    {
                        // Only axis and ratio are used; the edge always runs 0 to 360.
                        double[] e = NormEllipse(d.point1.X, d.point1.Y, d.radius, 0, 2 * Math.PI);
                        L(11, e[0]);
                        L(21, e[1]);
                        G(40, e[2]);
                        G(50, 0.0);
                        G(51, 360.0);
                    }
                    // Counterclockwise flag, then no source boundary objects.
                    G(73, 1);
                    G(97, 0);
                }, lines);
            });
        }

        private void Start(string type, string subclass, DXFData d, bool lineType)
        {
            // For geometry, d.text carries the line type name; Entity writes it only when
            // registered.
            Entity(type, "0", d.color, lineType ? d.text : null);
            G(100, subclass);
        }

        private void WriteEllipse(DXFData d, double start, double end)
        {
            double[] e = NormEllipse(d.point1.X, d.point1.Y, d.radius, start, end);
            Start("ELLIPSE", "AcDbEllipse", d, true);
            P(10, d.point);
            V(11, e[0], e[1], 0);
            G(40, e[2]);
            G(41, e[3]);
            G(42, e[4]);
        }

        /// <summary>
        /// Major axis, ratio and parameters of an ellipse made valid for DXF: a negative ratio mirrors the
        /// parameters, a ratio over 1 turns the major axis by 90 degrees
        /// </summary>
        internal static double[] NormEllipse(double mx, double my, double ratio, double start, double end)
        {
            // A negative ratio mirrors the ellipse, so the parameter range is negated and swapped:
            // ratio -0.5 over 0.2..1.0 becomes 0.5 over -1.0..-0.2.
            if (ratio < 0)
            {
                ratio = -ratio;
                double s = start;
                start = -end;
                end = -s;
            }
            // The ratio may not exceed 1, so the minor axis becomes the major one and the
            // parameters shift back a quarter turn. For example, axis (2, 0) with ratio 2 becomes
            // (0, 4) with ratio 0.5.
            if (ratio > 1)
            {
                double x = mx;
                mx = -my * ratio;
                my = x * ratio;
                ratio = 1 / ratio;
                start -= Math.PI / 2;
                end -= Math.PI / 2;
            }
            return new[] { mx, my, ratio, start, end };
        }

        private void WritePolyline(DXFData d, ArrayList points, bool closed)
        {
            Start("LWPOLYLINE", "AcDbPolyline", d, true);
            G(90, points.Count);
            G(70, closed ? 1 : 0);
            // Thickness up to 1 leaves the default width 0.
            if (d.thickness > 1)
                L(43, d.thickness);
            foreach (DXFPoint p in points)
                P2(10, p.X, p.Y);
        }

        private void WriteBezier(DXFData d, ArrayList points)
        {
            // Points usable as whole cubic segments, always 3k+1: 8 points give 7, and fewer than
            // 4 give 0.
            int n = points.Count < 4 ? 0 : (points.Count - 1) / 3 * 3 + 1;
            if (n < points.Count)
            {
                // Leftover points go as an open polyline starting at the last spline point, so 8
                // points give a polyline from index 6. With n 0 the whole figure is the polyline.
                WritePolyline(d, points.GetRange(Math.Max(n - 1, 0), points.Count - Math.Max(n - 1, 0)), false);
                if (n == 0)
                    return;
            }
            Start("SPLINE", "AcDbSpline", d, true);
            // Planar flag, degree 3, n+4 knots, n control points and no fit points.
            G(70, 8);
            G(71, 3);
            G(72, n + 4);
            G(73, n);
            G(74, 0);
            // Clamped knots with each inner value three times, so the spline passes through every
            // segment end. n 4 gives 0,0,0,0,1,1,1,1 and n 7 gives 0,0,0,0,1,1,1,2,2,2,2.
            for (int k = 0; k < n + 4; k++)
                G(40, (double)Math.Min(Math.Max(k - 1, 0) / 3, (n - 1) / 3));
            for (int i = 0; i < n; i++)
                P(10, (DXFPoint)points[i]);
        }

        /// <summary>
        /// Each ArrayList element is a figure of its own and ends the current run; consecutive
        /// DXFPoints form one figure. Empty figures are dropped.
        /// </summary>
        private static List<ArrayList> Figures(ArrayList points, int start)
        {
            List<ArrayList> res = new List<ArrayList>();
            ArrayList run = null;
            for (int i = start; i < points.Count; i++)
            {
                if (points[i] is ArrayList)
                {
                    res.Add((ArrayList)points[i]);
                    run = null;
                }
                else
                {
                    if (run == null)
                        res.Add(run = new ArrayList());
                    run.Add(points[i]);
                }
            }
            res.RemoveAll(f => f.Count == 0);
            return res;
        }

        /// <summary>
        /// Nearest AutoCAD colour index; black and white are 7 (the foreground colour)
        /// </summary>
        public static int ColorToDXF(Color color)
        {
            // 256 (ByLayer) and 0 (ByBlock) are the two special indices, not palette colours.
            if (color == CADConst.clByLayer)
                return 256;
            if (color == CADConst.clByBlock)
                return 0;
            if (palette == null)
            {
                int[] p = new int[256];
                for (int i = 1; i < 256; i++)
                    p[i] = CADConst.IntToArgb(i).ToArgb() & 0xFFFFFF;
                palette = p;
            }
            int rgb = color.ToArgb() & 0xFFFFFF;
            // Pure black gets 7 directly, without the palette search.
            if (rgb == 0)
                return 7;
            int best = 7;
            long bestDist = long.MaxValue;
            // Squared RGB distance; on a tie the lower index wins.
            for (int i = 1; i < 256; i++)
            {
                long dr = (rgb >> 16) - (palette[i] >> 16), dg = ((rgb >> 8) & 255) - ((palette[i] >> 8) & 255),
                    db = (rgb & 255) - (palette[i] & 255), dist = dr * dr + dg * dg + db * db;
                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = i;
                }
            }
            return best;
        }
        #endregion

        #region tables, blocks and entities for other exporters
        internal void AddLType(string name, double[] dashes)
        {
            // A name already present in any letter case is ignored, so the first definition wins.
            if (!lTypes.Exists(t => string.Equals(t.Key, name, StringComparison.OrdinalIgnoreCase)))
                lTypes.Add(new KeyValuePair<string, double[]>(name, dashes));
        }

        internal void AddLayer(string name, Color color, string lType, int flags, bool visible)
        {
            if (!layers.Exists(l => string.Equals((string)l[0], name, StringComparison.OrdinalIgnoreCase)))
                layers.Add(new object[] { name, color, lType, flags, visible });
        }

        internal void AddStyle(string name, string font)
        {
            if (!styles.Exists(s => string.Equals(s[0], name, StringComparison.OrdinalIgnoreCase)))
                styles.Add(new[] { name, font });
        }

        /// <summary>
        /// Entities added until EndBlock go into the block; a block begun inside another is written before it
        /// </summary>
        internal void BeginBlock(string name, double x, double y, double z)
        {
            // Block entry: name, base point, entity list, and a slot for the handle that Save
            // assigns.
            openBlocks.Push(new object[] { name, new[] { x, y, z }, target = new List<Action>(), 0 });
        }

        internal void EndBlock()
        {
            // Pop throws when no block is open. An inner block ends first, so it is listed and
            // written before its outer block.
            blocks.Add(openBlocks.Pop());
            target = openBlocks.Count > 0 ? (List<Action>)openBlocks.Peek()[2] : entities;
        }

        /// <summary>
        /// Entities added after this go to the paper space (group 67 = 1) or back to the model space
        /// </summary>
        internal void PaperSpace(bool on)
        {
            // Queued so the switch falls at this point of the output; the owner handles exist only
            // during Save.
            Add(() =>
            {
                inPaperSpace = on;
                owner = on ? paper : model;
            });
        }

        /// <summary>
        /// A LAYOUT object for the block written under blockName (*Model_Space, *Paper_Space or a block added before)
        /// </summary>
        internal void AddLayout(string name, string blockName)
        {
            // blockName is matched case-sensitively against the added blocks at Save.
            layouts.Add(new[] { name, blockName });
        }

        internal void Add(Action writer)
        {
            target.Add(writer);
        }

        /// <summary>
        /// Common groups of an entity (type, handle, owner, layer, line type, colour); returns the handle
        /// </summary>
        internal int Entity(string type, string layer, int color, string lType)
        {
            int h = handle++;
            G(0, type);
            G(5, h);
            G(330, owner);
            G(100, "AcDbEntity");
            if (inPaperSpace)
                G(67, 1);
            G(8, string.IsNullOrEmpty(layer) ? "0" : layer);
            // Group 6 is written only for a line type registered through AddLType; other names are
            // left out so the entity follows its layer.
            if (!string.IsNullOrEmpty(lType) && lTypes.Exists(t => string.Equals(t.Key, lType, StringComparison.OrdinalIgnoreCase)))
                G(6, lType);
            // 256 (ByLayer) is the default and is not written.
            if (color != 256)
                G(62, color);
            return h;
        }

        /// <summary>
        /// Entities written by writer get owner as their owner handle
        /// </summary>
        internal void Owned(int owner, Action writer)
        {
            int saved = this.owner;
            this.owner = owner;
            writer();
            this.owner = saved;
        }

        /// <summary>
        /// 420 true colour when the colour index does not give the colour exactly
        /// </summary>
        internal void TrueColor(Color color, int index)
        {
            // Only indices 1 to 255 get a 420; the value is 24-bit RGB.
            if (index > 0 && index < 256 && (CADConst.IntToArgb(index).ToArgb() & 0xFFFFFF) != (color.ToArgb() & 0xFFFFFF))
                G(420, color.ToArgb() & 0xFFFFFF);
        }

        internal void Hatch(string pattern, int loopCount, Action loops, double[][] patternLines)
        {
            // Groups follow the HATCH order: elevation point, extrusion (0, 0, 1), pattern name,
            // solid flag, associativity 0, loop count, then the loops. loopCount must match the
            // loops written.
            G(100, "AcDbHatch");
            G(10, 0.0);
            G(20, 0.0);
            G(30, 0.0);
            G(210, 0.0);
            G(220, 0.0);
            G(230, 1.0);
            G(2, pattern);
            G(70, patternLines == null ? 1 : 0);
            G(71, 0);
            G(91, loopCount);
            loops();
            G(75, 0);
            // Pattern type 1 (predefined) for SOLID, 0 (user defined) for pattern lines.
            G(76, patternLines == null ? 1 : 0);
            if (patternLines != null)
            {
                G(52, 0.0);
                G(41, 1.0);
                G(77, 0);
                G(78, patternLines.Length);
                foreach (double[] l in patternLines)
                {
                    // Each pattern line is angle, base point and offset, then dash lengths from
                    // index 5 on.
                    G(53, l[0]);
                    L(43, l[1]);
                    L(44, l[2]);
                    L(45, l[3]);
                    L(46, l[4]);
                    G(79, l.Length - 5);
                    for (int i = 5; i < l.Length; i++)
                        L(49, l[i]);
                }
            }
            G(98, 0);
        }

        /// <summary>
        /// Closed polyline boundary loop from x,y pairs
        /// </summary>
        internal void PolyLoop(IList<double> xy)
        {
            // Closed polyline boundary without bulges. An odd trailing value is dropped, so 5
            // values give 2 vertices.
            G(92, 2);
            G(72, 0);
            G(73, 1);
            G(93, xy.Count / 2);
            for (int i = 0; i + 1 < xy.Count; i += 2)
                P2(10, xy[i], xy[i + 1]);
            G(97, 0);
        }

        internal void MText(string text)
        {
            // Full 250-character chunks go as group 3 and the rest as group 1: 600 characters give
            // 250 and 250, then 100.
            for (; text.Length > 250; text = text.Substring(250))
                G(3, text.Substring(0, 250));
            G(1, text);
        }

        /// <summary>
        /// A point (codes code, code+10, code+20), scaled by UnitSize
        /// </summary>
        internal void P(int code, double x, double y, double z)
        {
            // Only x and y count in the extents.
            P2(code, x, y);
            L(code + 20, z);
        }

        /// <summary>
        /// A vector (codes code, code+10, code+20), scaled by UnitSize, not counted in the extents
        /// </summary>
        internal void V(int code, double x, double y, double z)
        {
            L(code, x);
            L(code + 10, y);
            L(code + 20, z);
        }

        internal void P(int code, DPoint p)
        {
            P(code, p.X, p.Y, p.Z);
        }

        private void P(int code, DXFPoint p)
        {
            // Rounded through decimal in the same way as UnitSize in L.
            P(code, (double)(decimal)p.X, (double)(decimal)p.Y, (double)(decimal)p.Z);
        }

        internal void P2(int code, double x, double y)
        {
            L(code, x);
            L(code + 10, y);
            // The extents take only points with codes 10 to 18 written in the ENTITIES section,
            // scaled like the output; block contents are not counted.
            if (code >= 10 && code <= 18 && inEntities)
            {
                minX = Math.Min(minX, x * UnitSize);
                maxX = Math.Max(maxX, x * UnitSize);
                minY = Math.Min(minY, y * UnitSize);
                maxY = Math.Max(maxY, y * UnitSize);
            }
        }

        /// <summary>
        /// A length, scaled by UnitSize
        /// </summary>
        internal void L(int code, double value)
        {
            // UnitSize goes through decimal, so a float 0.1 multiplies as 0.1, not
            // 0.100000001490116.
            G(code, value * (double)(decimal)UnitSize);
        }

        /// <summary>
        /// Writes one group: the code line, then the value line in the type the code range gives
        /// </summary>
        internal void G(int code, object value)
        {
            // Valid only inside Save, since sb is null otherwise. The code is right-aligned to
            // three characters, and lines end in CR LF.
            sb.Append(code.ToString(inv).PadLeft(3)).Append("\r\n").Append(Format(code, value)).Append("\r\n");
        }
        #endregion

        #region group codes
        /// <summary>
        /// Value type of a group code: 's' string, 'h' hex handle, 'd' real, 'i' integer, 'b' boolean
        /// </summary>
        internal static char ValueType(int code)
        {
            // Handle codes are tested first, because 5 and 330 would otherwise fall into the
            // string and integer ranges.
            if (code == 5 || code == 105 || (code >= 310 && code <= 369) || (code >= 390 && code <= 399) || code == 480 || code == 481)
                return 'h';
            if (code < 10 || code == 100 || code == 102 || (code >= 300 && code <= 309) || (code >= 410 && code <= 419) ||
                (code >= 430 && code <= 439) || (code >= 470 && code <= 479) || code == 999 || (code >= 1000 && code <= 1009))
                return 's';
            // Codes 10 to 59 reach here only because the string test has already taken everything
            // below 10.
            if (code < 60 || (code >= 110 && code <= 149) || (code >= 210 && code <= 239) || (code >= 460 && code <= 469) ||
                (code >= 1010 && code <= 1059))
                return 'd';
            return code >= 290 && code <= 299 ? 'b' : 'i';
        }

        /// <summary>
        /// The value line of a group; a value of another type than the code's throws ArgumentException
        /// </summary>
        internal static string Format(int code, object value)
        {
            char kind = ValueType(code);
            if (value is string)
            {
                if (kind != 's' && kind != 'h')
                    throw new ArgumentException("Group " + code + " takes a number, not \"" + value + "\"");
                return Escape((string)value);
            }
            // Null is rejected for every code.
            if (kind == 's' || value == null)
                throw new ArgumentException("Group " + code + " takes a string");
            if (kind == 'h')
                return Convert.ToUInt64(value, inv).ToString("X", inv);
            if (kind == 'd')
            {
                double v = value is float ? (double)(decimal)(float)value : Convert.ToDouble(value, inv);
                // At least one decimal and at most 16: 3 becomes "3.0", and 2.5 stays "2.5".
                return v.ToString("0.0##############", inv);
            }
            // Integer codes reject any floating value, even a whole one like 2.0.
            if (value is float || value is double || value is decimal)
                throw new ArgumentException("Group " + code + " takes an integer, not " + value);
            if (kind == 'b')
                return Convert.ToBoolean(value, inv) ? "1" : "0";
            return Convert.ToInt64(value, inv).ToString(inv);
        }

        /// <summary>
        /// Characters outside ASCII as \U+XXXX
        /// </summary>
        private static string Escape(string s)
        {
            StringBuilder res = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                // Everything from 127 up is escaped one UTF-16 unit at a time, so 'é' becomes
                // \U+00E9. CR and LF are dropped, and other characters pass unchanged.
                if (c > 126)
                    res.Append("\\U+").Append(((int)c).ToString("X4", inv));
                else if (c != '\r' && c != '\n')
                    res.Append(c);
            }
            return res.ToString();
        }
        #endregion

        #region saving
        /// <summary>
        /// Builds the DXF document from the entities added so far
        /// </summary>
        public void Save()
        {
            // The body is written first and the header is built last and put in front, since
            // $HANDSEED and the extents are known only after the body.
            StringBuilder body = sb = new StringBuilder();
            handle = Math.Max(fOffset, 1);
            // Inverted so the first point sets both ends; with no point they are reset to 0 below.
            minX = minY = double.MaxValue;
            maxX = maxY = double.MinValue;
            // These handles and one per block are fixed before any table is written, since tables,
            // blocks and layouts refer to them.
            int recTable = handle++;
            model = handle++;
            paper = handle++;
            int dict = handle++, groups = handle++;
            foreach (object[] b in blocks)
                b[3] = handle++;
            WriteTables(recTable, model, paper);
            G(0, "SECTION");
            G(2, "BLOCKS");
            WriteBlock("*Model_Space", model, null, null);
            WriteBlock("*Paper_Space", paper, null, null);
            foreach (object[] b in blocks)
                WriteBlock((string)b[0], (int)b[3], (double[])b[1], (List<Action>)b[2]);
            G(0, "ENDSEC");
            G(0, "SECTION");
            G(2, "ENTITIES");
            // WriteBlock left owner at the last block record; top-level entities belong to model
            // space.
            owner = model;
            inEntities = true;
            foreach (Action a in entities)
                a();
            // Reset so that paper space set by queued writers does not carry into the next Save.
            inEntities = inPaperSpace = false;
            G(0, "ENDSEC");
            G(0, "SECTION");
            G(2, "OBJECTS");
            // Layout objects get consecutive handles after their dictionary.
            int layoutDict = handle++, layout = handle;
            handle += layouts.Count;
            G(0, "DICTIONARY");
            G(5, dict);
            G(330, 0);
            G(100, "AcDbDictionary");
            G(281, 1);
            G(3, "ACAD_GROUP");
            G(350, groups);
            G(3, "ACAD_LAYOUT");
            G(350, layoutDict);
            G(0, "DICTIONARY");
            G(5, groups);
            G(330, dict);
            G(100, "AcDbDictionary");
            G(281, 1);
            G(0, "DICTIONARY");
            G(5, layoutDict);
            G(330, dict);
            G(100, "AcDbDictionary");
            G(281, 1);
            for (int i = 0; i < layouts.Count; i++)
            {
                G(3, layouts[i][0]);
                G(350, layout + i);
            }
            for (int i = 0; i < layouts.Count; i++)
            {
                // Exact name match; when no block matches, *Model_Space maps to model space and
                // every other name to paper space.
                object[] b = blocks.Find(k => (string)k[0] == layouts[i][1]);
                G(0, "LAYOUT");
                G(5, layout + i);
                G(330, layoutDict);
                G(100, "AcDbPlotSettings");
                G(1, string.Empty);
                G(100, "AcDbLayout");
                G(1, layouts[i][0]);
                G(70, 1);
                G(71, i);
                G(330, b != null ? (int)b[3] : layouts[i][1] == "*Model_Space" ? model : paper);
            }
            G(0, "ENDSEC");
            G(0, "EOF");
            if (minX > maxX)
                minX = minY = maxX = maxY = 0;
            sb = new StringBuilder();
            G(0, "SECTION");
            G(2, "HEADER");
            G(9, "$ACADVER");
            G(1, "AC1015");
            G(9, "$DWGCODEPAGE");
            G(3, "ANSI_1252");
            G(9, "$TILEMODE");
            G(70, TileMode);
            G(9, "$HANDSEED");
            // The next free handle, greater than every handle written.
            G(5, handle);
            G(9, "$EXTMIN");
            G(10, minX);
            G(20, minY);
            G(30, 0.0);
            G(9, "$EXTMAX");
            G(10, maxX);
            G(20, maxY);
            G(30, 0.0);
            G(0, "ENDSEC");
            result = sb.Append(body).ToString();
            sb = null;
        }

        public void SaveToFile(string fileName)
        {
            Save();
            // Escape has already turned characters above 126 into \U+ sequences, so ASCII encoding
            // does not lose them.
            File.WriteAllText(fileName, result, Encoding.ASCII);
        }

        public void SaveToStream(TextWriter stream)
        {
            Save();
            stream.Write(result);
        }

        private void WriteTables(int recTable, int model, int paper)
        {
            G(0, "SECTION");
            G(2, "TABLES");
            Table("VPORT", 0, null);
            List<KeyValuePair<string, double[]>> lt = new List<KeyValuePair<string, double[]>>
            {
                new KeyValuePair<string, double[]>("ByBlock", new double[0]),
                new KeyValuePair<string, double[]>("ByLayer", new double[0]),
                new KeyValuePair<string, double[]>("Continuous", new double[0])
            };
            // The three standard line types always come first; added ones with the same name in
            // any case are skipped.
            lt.AddRange(lTypes.FindAll(t => lt.FindIndex(s => string.Equals(s.Key, t.Key, StringComparison.OrdinalIgnoreCase)) < 0));
            Table("LTYPE", lt.Count, h =>
            {
                foreach (KeyValuePair<string, double[]> t in lt)
                {
                    Record("LTYPE", h, "AcDbLinetypeTableRecord", t.Key);
                    G(70, 0);
                    G(3, string.Empty);
                    // Alignment code 65 ('A').
                    G(72, 65);
                    G(73, t.Value.Length);
                    double total = 0;
                    foreach (double d in t.Value)
                        total += Math.Abs(d);
                    // The total pattern length is the sum of the absolute dash lengths: 0.5 and
                    // -0.25 give 0.75 before scaling.
                    L(40, total);
                    foreach (double d in t.Value)
                    {
                        L(49, d);
                        G(74, 0);
                    }
                }
            });
            List<object[]> ls = new List<object[]>(layers);
            // Layer 0 is added when missing; this test is case-sensitive, unlike AddLayer.
            if (!ls.Exists(l => (string)l[0] == "0"))
                ls.Insert(0, new object[] { "0", Color.White, "Continuous", 0, true });
            Table("LAYER", ls.Count, h =>
            {
                foreach (object[] l in ls)
                {
                    Record("LAYER", h, "AcDbLayerTableRecord", (string)l[0]);
                    G(70, (int)l[3]);
                    int color = ColorToDXF((Color)l[1]);
                    // A layer cannot be ByBlock or ByLayer, so those become 7.
                    if (color == 0 || color == 256)
                        color = 7;
                    // A negative colour marks the layer off, so index 1 on a hidden layer is
                    // written as -1.
                    G(62, (bool)l[4] ? color : -color);
                    TrueColor((Color)l[1], color);
                    G(6, string.IsNullOrEmpty((string)l[2]) ? "Continuous" : (string)l[2]);
                }
            });
            List<string[]> st = new List<string[]>(styles);
            if (!st.Exists(s => string.Equals(s[0], "Standard", StringComparison.OrdinalIgnoreCase)))
                st.Insert(0, new[] { "Standard", "txt" });
            Table("STYLE", st.Count, h =>
            {
                foreach (string[] s in st)
                {
                    Record("STYLE", h, "AcDbTextStyleTableRecord", s[0]);
                    G(70, 0);
                    G(40, 0.0);
                    G(41, 1.0);
                    G(50, 0.0);
                    G(71, 0);
                    G(42, 2.5);
                    G(3, string.IsNullOrEmpty(s[1]) ? "txt" : s[1]);
                    G(4, string.Empty);
                }
            });
            G(0, "TABLE");
            G(2, "BLOCK_RECORD");
            G(5, recTable);
            G(330, 0);
            G(100, "AcDbSymbolTable");
            // The two space records plus one per block.
            G(70, blocks.Count + 2);
            BlockRecord("*Model_Space", model, recTable);
            BlockRecord("*Paper_Space", paper, recTable);
            foreach (object[] b in blocks)
                BlockRecord((string)b[0], (int)b[3], recTable);
            G(0, "ENDTAB");
            G(0, "ENDSEC");
        }

        private void Table(string name, int count, Action<int> records)
        {
            // The table handle is taken before the record handles, and the records name it as
            // owner.
            int h = handle++;
            G(0, "TABLE");
            G(2, name);
            G(5, h);
            G(330, 0);
            G(100, "AcDbSymbolTable");
            G(70, count);
            if (records != null)
                records(h);
            G(0, "ENDTAB");
        }

        private void Record(string type, int table, string subclass, string name)
        {
            G(0, type);
            G(5, handle++);
            G(330, table);
            G(100, "AcDbSymbolTableRecord");
            G(100, subclass);
            G(2, name);
        }

        private void BlockRecord(string name, int h, int table)
        {
            G(0, "BLOCK_RECORD");
            G(5, h);
            G(330, table);
            G(100, "AcDbSymbolTableRecord");
            G(100, "AcDbBlockTableRecord");
            G(2, name);
        }

        private void WriteBlock(string name, int record, double[] basePoint, List<Action> content)
        {
            // Entities in content get this block record as owner.
            owner = record;
            G(0, "BLOCK");
            G(5, handle++);
            G(330, record);
            G(100, "AcDbEntity");
            G(8, "0");
            G(100, "AcDbBlockBegin");
            G(2, name);
            // Flag 1 (anonymous) for names starting with "*", except the model and paper space
            // blocks and "*" alone.
            G(70, name.StartsWith("*") && name.Length > 1 && !name.StartsWith("*Model_Space") && !name.StartsWith("*Paper_Space") ? 1 : 0);
            if (basePoint == null)
                basePoint = new double[3];
            P(10, basePoint[0], basePoint[1], basePoint[2]);
            G(3, name);
            G(1, string.Empty);
            if (content != null)
                foreach (Action a in content)
                    a();
            G(0, "ENDBLK");
            G(5, handle++);
            G(330, record);
            G(100, "AcDbEntity");
            G(8, "0");
            G(100, "AcDbBlockEnd");
        }
        #endregion
    }
}
