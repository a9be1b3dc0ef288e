/*
 * Splits polylines into dash pieces that follow a linetype pattern. Elements hold the unscaled
 * lengths: a positive value is a dash, a negative one a gap and zero a dot. Dash builds the scaled
 * dashes array when it is needed, then walks each segment; index and rest carry over between
 * segments, so the pattern runs on along the whole path. Each visible piece is added to dest as a
 * start point and an end point, and an optional OffsetWriter receives each end's share of the path
 * length and its segment angle.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Шаблон типа линии и разбиение линий на штрихи
    /// </summary>
    [Serializable]
    public class SGLines
    {
        private CADCollection<LTypeElementStruct> elements;
        private double scale = 1.0;
        /// <summary>
        /// This field is not serialized, so after deserialization it is null and Dash rebuilds it
        /// from elements and scale.
        /// </summary>
        [NonSerialized]
        private double[] dashes;
        private double patternLength;
        /// <summary>
        /// index is the current pattern element and rest is the length still left of it; both carry
        /// over from one segment to the next.
        /// </summary>
        private int index;
        private double rest;
        internal DPoint axis = new DPoint(0.0, 0.0, 1.0);

        public SGLines()
        {
            elements = new CADCollection<LTypeElementStruct>();
        }

        /// <summary>
        /// Шаблон source с масштабом, умноженным на factor (элементы общие)
        /// </summary>
        internal SGLines(SGLines source, double factor)
        {
            // The collection is shared, not copied, so adding to either instance changes both
            // patterns; dashes stays null, so the scaled lengths are computed on first use.
            elements = source.elements;
            scale = source.scale * factor;
        }

        public CADCollection<LTypeElementStruct> Elements
        {
            get { return elements; }
        }

        public double Scale
        {
            get { return scale; }
            set { scale = value; dashes = null; }
        }

        public void Add(LTypeElementStruct element)
        {
            elements.Add(element);
            dashes = null;
        }

        /// <summary>
        /// Задает шаблон длинами: штрих &gt; 0, пробел &lt; 0, точка 0
        /// </summary>
        public void Initialize(double[] values)
        {
            elements.Clear();
            foreach (double v in values)
            {
                LTypeElementStruct e = new LTypeElementStruct(1.0);
                e.Dash = v;
                elements.Add(e);
            }
            dashes = null;
        }

        /// <summary>
        /// Сплошная линия: нет пробелов или шаблон нулевой длины
        /// </summary>
        public bool IsSolid()
        {
            bool gap = false;
            double len = 0.0;
            foreach (LTypeElementStruct e in elements)
            {
                gap |= e.Dash < 0.0;
                len += Math.Abs(e.Dash);
            }
            // An empty pattern leaves gap false, so it counts as solid. Example: {5, -2} at scale
            // 1 has a gap and length 7, so it is dashed; at scale 1E-12 it counts as solid.
            return !gap || len * Math.Abs(scale) < 1E-10;
        }

        /// <summary>
        /// Линия из одних пробелов (ничего не рисуется)
        /// </summary>
        public bool Invisible
        {
            get
            {
                foreach (LTypeElementStruct e in elements)
                    if (e.Dash >= 0.0)
                        return false;
                // A zero-length dot counts as visible, and an empty pattern is not invisible.
                return elements.Count > 0;
            }
        }

        public static int ToInt(double value)
        {
            // Clamps the value to the int range so the cast cannot overflow.
            if (value >= int.MaxValue)
                return int.MaxValue;
            if (value <= int.MinValue)
                return int.MinValue;
            return (int)value;
        }

        /// <summary>
        /// Вычисляет длины штрихов с учетом масштаба и начинает шаблон сначала
        /// </summary>
        public void StartCalcDashedScale()
        {
            dashes = new double[elements.Count];
            patternLength = 0.0;
            for (int i = 0; i < dashes.Length; i++)
            {
                // The sign is kept so that gaps stay negative; patternLength sums the absolute
                // values.
                dashes[i] = elements[i].Dash * Math.Abs(scale);
                patternLength += Math.Abs(dashes[i]);
            }
            index = 0;
            rest = dashes.Length > 0 ? Math.Abs(dashes[0]) : 0.0;
        }

        /// <summary>
        /// Запоминает нормаль объекта для символов шаблона; истина, если линия разбивается на штрихи
        /// </summary>
        internal bool CreateSymbol(CADCollection<DPoint> points, DPoint normal)
        {
            axis = normal;
            return !IsSolid() && points != null;
        }

        /// <summary>
        /// Штрихи отрезка p1-p2 (пары точек) в dest
        /// </summary>
        public void StartePoint(DPoint p1, DPoint p2, CADCollection<DPoint> dest, DPoint axisZ, OffsetWriter writer)
        {
            axis = axisZ;
            Dash(new DPoint[] { p1, p2 }, 2, dest, writer);
        }

        /// <summary>
        /// Штрихи ломаной points (closed - с замыкающим отрезком) в dest
        /// </summary>
        public void StartePoint(CADCollection<DPoint> points, CADCollection<DPoint> dest, bool closed)
        {
            // A closing segment is added only when there are more than two points. count then
            // exceeds points.Count by one, and i % points.Count wraps the last segment back to the
            // first point: four points give segments 0-1, 1-2, 2-3 and 3-0.
            Dash(points, closed && points.Count > 2 ? points.Count + 1 : points.Count, dest, null);
        }

        public void StartePoint(CADCollection<DPoint> points, CADCollection<DPoint> dest, DPoint axisZ, OffsetWriter writer)
        {
            axis = axisZ;
            Dash(points, points.Count, dest, writer);
        }

        public void StartePoint(CADCollection<DPoint> points, CADCollection<DPoint> dest)
        {
            Dash(points, points.Count, dest, null);
        }

        private void Dash(IList<DPoint> points, int count, CADCollection<DPoint> dest, OffsetWriter writer)
        {
            // The array is also rebuilt when the shared elements have changed size since it was
            // made.
            if (dashes == null || dashes.Length != elements.Count)
                StartCalcDashedScale();
            // Every call starts at the beginning of the pattern.
            index = 0;
            rest = dashes.Length > 0 ? Math.Abs(dashes[0]) : 0.0;
            double total = 0.0;
            for (int i = 1; i < count; i++)
                total += DPoint.Distance(points[i - 1], points[i % points.Count]);
            // The path is drawn solid when the pattern has no gaps or would repeat more than
            // CADConst.MaxDashesPerLine times. When IsSolid is true the division is skipped, so a
            // zero patternLength is never divided by.
            bool solid = IsSolid() || total / patternLength > CADConst.MaxDashesPerLine;
            double done = 0.0;
            for (int i = 1; i < count; i++)
            {
                DPoint a = points[i - 1], b = points[i % points.Count];
                double len = DPoint.Distance(a, b);
                // Zero-length segments are skipped; on the solid path AddDash would otherwise
                // divide by zero.
                if (len == 0.0)
                    continue;
                double angle = Math.Atan2(b.Y - a.Y, b.X - a.X);
                if (solid)
                {
                    AddDash(a, b, 0.0, len, len, done, total, angle, dest, writer);
                    done += len;
                    continue;
                }
                double t = 0.0;
                while (t < len)
                {
                    // Example with dashes {5, -2} and a 12-unit segment: dash 0-5, gap 5-7, dash
                    // 7-12. rest is then used up, so the next segment starts with the 2-unit gap.
                    // A dot has rest 0, which gives step 0 and a pair of equal points.
                    double step = Math.Min(rest, len - t);
                    if (dashes[index] >= 0.0)
                        AddDash(a, b, t, t + step, len, done, total, angle, dest, writer);
                    t += step;
                    rest -= step;
                    // The small tolerance absorbs rounding leftovers, so no near-zero steps are
                    // taken before moving to the next element.
                    if (rest <= 1E-12)
                    {
                        index = (index + 1) % dashes.Length;
                        rest = Math.Abs(dashes[index]);
                    }
                }
                done += len;
            }
        }

        private static void AddDash(DPoint a, DPoint b, double t1, double t2, double len, double done, double total,
            double angle, CADCollection<DPoint> dest, OffsetWriter writer)
        {
            DPoint d = b - a;
            DPoint p1 = a + d * (t1 / len);
            DPoint p2 = a + d * (t2 / len);
            dest.Add(p1);
            dest.Add(p2);
            if (writer != null)
            {
                // Positions are fractions of the whole path: with total 20, done 12 and t1 0 the
                // writer gets 0.6.
                writer(p1, (done + t1) / total, angle);
                writer(p2, (done + t2) / total, angle);
            }
        }
    }
}
