using System;
using System.Collections.Generic;
using CADImport;
using System.Windows.Forms;
using CADImport.FaceModule;
using System.Drawing;
using App.Trimming;

namespace CADImport.Professional
{
    /// <summary>
    /// Настройки для инструментов.
    /// </summary>
    public static class ToolsSettings
    {
        public static byte Precision
        {
            get { return precision; }
            set
            {
                // Values above 15 are stored as 15.
                if (value < 0)
                    precision = 0;
                else if (value > 15)
                    precision = 15;
                else
                    precision = value;
            }
        }
        /// <summary>
        /// Get/Set для свойства SingleTrim.
        /// </summary>
        public static bool SingleTrim { get { return singleTrim; } set { singleTrim = value; } }

        /// <summary>
        /// Get/Set для свойства ShowJoinErrorMessage.
        /// </summary>
        public static bool ShowJoinErrorMessage { get { return showJoinErrorMessage; } set { showJoinErrorMessage = value; } }

        /// <summary>
        /// Если true, инструмент обрезки завершает работу после одной обрезки
        /// </summary>
        static bool singleTrim = false;

        /// <summary>
        /// точность для окружности, дуги, плоскости
        /// </summary>
        static byte precision = 1;


        /// <summary>
        /// Выдает ошибку при невозможности объединить два обьекта
        /// </summary>
        static bool showJoinErrorMessage = false;
    }

    /// <summary>
    /// Абстрактный класс, реализующий базовые методы и свойства для для всех инструментов
    /// </summary>
    public abstract class Tool
    {
        /// <summary>
        /// Объект, с которым предполагается работать
        /// </summary>
        protected CADImage cadImage;
        /// <summary>
        /// Флаг инициализации инструмента
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Объект, отображающий инструмент
        /// </summary>
        protected Control DrawingControl;

        /// <summary>
        /// Запускает инструмент
        /// </summary>
        public abstract bool ActivateTool();

        /// <summary>
        /// Состояние вызова методов завершения работы в родительском объекте
        /// </summary>
        public delegate void deactivated();
        /// <summary>
        /// Событие вызова methodов завершения работы в родительском context
        /// </summary>
        public event Tool.deactivated Deactivated;

        /// <summary>
        /// Конструктор по умолчанию, выделен в отдельный метод для того, чтобы каждый наследник Tool
        /// был вынужден реализовывать собственный конструктор
        /// </summary>
        /// <param name="image">Объект, с которым предполагается работать</param>
        public Tool(CADImage image, Control drawingControl)
        {
            Image = image;
            DrawingControl = drawingControl;
        }
        /// <summary>
        /// Объект, с которым предполагается работать
        /// </summary>
        public CADImage Image
        {
            get { return cadImage; }
            set
            {
                cadImage = value;
                if (cadImage == null)
                    initialized = false;
            }
        }
        /// <summary>
        /// Определяет, необходимо ли подписаться на событие или отписаться от него
        /// </summary>
        /// <param name="subscribe">Указывает, следует подписаться на событие или отписаться от него</param>
        protected virtual void SetHandlerSubscribe(bool subscribe)
        {
            if (DrawingControl == null)
                return;
            // Removing a new delegate instance works because delegates with the same target and
            // method compare equal.
            if (subscribe)
                DrawingControl.MouseDown += new MouseEventHandler(Control_MouseDown);
            else
                DrawingControl.MouseDown -= new MouseEventHandler(Control_MouseDown);
        }
        /// <summary>
        /// Обработчик вешаемый на событие MouseDown на заранее известном объекте
        /// </summary>
        protected virtual void Control_MouseDown(object sender, MouseEventArgs e) { }

        /// <summary>
        /// Завершение работы с инструментом и вызов соответсвующего события
        /// </summary>
        public virtual void DeactivateTool()
        {
            // Handlers are detached before Deactivated fires.
            SetHandlerSubscribe(false);
            if (Deactivated != null)
                Deactivated();
        }
        /// <summary>
        /// Метод преобразования сплайна в полилинию.
        /// Используется только в расширенном режиме вычисления границ
        /// </summary>
        /// <param name="s">Сплайн, который преобразуется в полилинию</param>
        /// <returns>Полилиния</returns>
        public static CADPolyLine ConvertSplineToPoly(CADSpline s)
        {
            CADPolyLine result = new CADPolyLine();
            result.AssignEntity(s);
            for (int i = 0; i < s.PolyPoints.Count; i++)
            {
                CADVertex v = new CADVertex();
                // Vertices come from PolyPoints with no bulge; the polyline's other properties
                // come from AssignEntity.
                v.Point = s.PolyPoints[i];
                result.Vertexes.Add(v);
            }
            return result;
        }
    }


    public class TrimTool : TwoEntitiesTool
    {
        public TrimTool(CADImage image, Control control)
            : base(image, control)
        { }

        protected override void Control_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {

            // Acts only when exactly one entity is selected; it is trimmed at the snapped point.
            if (cadImage.SelectedEntities.Count == 1)
            {
                this.Trim(cadImage.SelectedEntities[0], cadImage.SnapRealPoint);
                cadImage.ClearMarkers();
                cadImage.ClearSelection();
                // With SingleTrim the tool ends after one trim; otherwise it stays active and the
                // layout is redrawn.
                if (ToolsSettings.SingleTrim)
                    DeactivateTool();
                else
                {
                    diu.Selected = true;
                    (cadImage as CADImage).RefreshCurrentLayout();
                }
            }
        }
        /// <summary>
        /// Функция для обрезки кривой, объектом diu
        /// </summary>
        /// <param name="entityToTrim">Сущность, которая будет обрезаться</param>
        /// <param name="mousePoint">Точка, указывающая на "ненужную", в которую поместили курсор</param>
        /// <returns>Признак удачного выполнения дейтсвия</returns>
        public bool Trim(CADEntity entityToTrim, DPoint mousePoint)
        {
            // Trimming is refused for the edge itself, for entities on locked layers, and for
            // entities whose box does not meet the edge's box.
            if (cadImage == null || diu == null || diu.Handle == entityToTrim.Handle || entityToTrim.Layer.Locked)
                return false;
            if (diu.Box.Intersect(entityToTrim.Box) < 0)
                return false;
            // The undo record is taken before the trim changes the entity. If the trim fails, that
            // last record is removed again, so a failed trim leaves no undo entry.
            cadImage.Selector.bvn.RecordEntityChange(entityToTrim, Operation.Change);
            Trimmer t = Trimmer.GetTrimmer(cadImage, diu);
            if (t == null)
                return false;
            bool result = t.Trim(entityToTrim, mousePoint);
            if (!result)
                cadImage.Selector.bvn.UndoCollection.RemoveAt(cadImage.Selector.bvn.UndoCollection.Count - 1);
            return result;
        }
    }

    /// <summary>
    /// Обрезка объекта режущей кромкой: объект делится точками пересечения с кромкой (в плоскости XY),
    /// часть, на которую указывает точка, удаляется. Обрезаются отрезки, окружности, дуги, полилинии и сплайны
    /// (сплайн становится полилинией); кромкой может быть и эллипс или другая кривая с точками (PolyPoints)
    /// </summary>
    public class Trimmer
    {
        /// <summary>
        /// Tolerance for crossing positions and degenerate geometry.
        /// </summary>
        private const double eps = 1E-9;
        private readonly CADImage image;
        private readonly List<Piece> edge;

        private Trimmer(CADImage image, List<Piece> edge)
        {
            this.image = image;
            this.edge = edge;
        }

        /// <summary>
        /// Обрезка кромкой edge (null, если кромка такого вида не поддерживается)
        /// </summary>
        public static Trimmer GetTrimmer(CADImage image, CADEntity edge)
        {
            bool closed;
            List<Piece> pieces = Pieces(edge, true, out closed);
            // Unsupported edge kinds give null.
            return pieces == null || pieces.Count == 0 ? null : new Trimmer(image, pieces);
        }

        /// <summary>
        /// Обрезает target: удаляет часть между соседними точками пересечения с кромкой, на которой лежит pick
        /// (ближайшая к pick точка объекта); false, если пересечений нет
        /// </summary>
        public bool Trim(CADEntity target, DPoint pick)
        {
            if (target is CADSpline && !(target is CADHelix))
            {
                // Splines are trimmed as polylines. The polyline is put into the drawing first,
                // and the spline goes back if the trim finds nothing. Helixes are not converted.
                CADPolyLine poly = Tool.ConvertSplineToPoly((CADSpline)target);
                Replace(target, poly);
                if (Trim(poly, pick))
                    return true;
                Replace(poly, target);
                return false;
            }
            bool closed;
            List<Piece> pieces = Pieces(target, false, out closed);
            if (pieces == null || pieces.Count == 0)
                return false;
            // Positions on the target are a piece index plus a fraction of that piece, so the
            // whole object spans 0 to pieces.Count. A crossing at 40% of the second of three
            // segments is 1.4 out of a length of 3.
            double length = pieces.Count;
            List<double> cuts = new List<double>();
            for (int i = 0; i < pieces.Count; i++)
                foreach (Piece e in edge)
                    foreach (DPoint p in Cross(pieces[i], e))
                    {
                        double t = i + Math.Max(0.0, Math.Min(1.0, pieces[i].Param(p)));
                        // On an open object, crossings at its very ends would cut nothing, so they
                        // are dropped; a closed object keeps them. A crossing at a shared vertex
                        // is found on both pieces (0 + 1.0 and 1 + 0.0) and is kept once.
                        if ((closed || t > eps && t < length - eps) && !cuts.Exists(c => Math.Abs(c - t) < eps))
                            cuts.Add(t);
                    }
            cuts.Sort();
            double at = Nearest(pieces, pick), from = cuts.FindLast(c => c < at), to = cuts.Find(c => c > at);
            bool hasFrom = cuts.Exists(c => c < at), hasTo = cuts.Exists(c => c > at);
            // Nothing is removed unless there is a crossing on at least one side of the pick. A
            // closed object needs two crossings before it can be split at all.
            if (!hasFrom && !hasTo || closed && cuts.Count < 2)
                return false;
            List<CADEntity> parts = new List<CADEntity>();
            if (closed)
            {
                // On a closed object the kept part runs from the first crossing after the pick
                // round to the last crossing before it, adding length when it wraps. With cuts 0.5
                // and 2.5 on four segments, a pick at 1.2 keeps 2.5 to 4.5. A pick at 0.2 has no
                // cut below it, so 0.5 to 2.5 is kept.
                double start = hasTo ? to : cuts[0], end = hasFrom ? from : cuts[cuts.Count - 1];
                parts.Add(Part(target, pieces, start, end > start ? end : end + length, true));
            }
            else
            {
                if (hasFrom)
                    parts.Add(Part(target, pieces, 0.0, from, true));
                if (hasTo)
                    parts.Add(Part(target, pieces, to, length, !hasFrom));
            }
            // The first part takes target's place and handle. A second part goes right after it in
            // the layout and gets its own handle and undo entry.
            Replace(target, parts[0]);
            if (parts.Count > 1)
            {
                CADEntityCollection list = image.CurrentLayout.Entities;
                list.Insert(list.IndexOf(parts[0]) + 1, parts[1]);
                image.Converter.SetHandle(parts[1]);
                image.Converter.Loads(parts[1]);
                image.AddToUndoList(parts[1]);
            }
            return true;
        }

        /// <summary>
        /// Ставит в чертеже part на место target (с его дескриптором и свойствами)
        /// </summary>
        private void Replace(CADEntity target, CADEntity part)
        {
            if (part != target)
            {
                CADEntityCollection list = image.CurrentLayout.Entities;
                // The part inherits target's handle, so entries keyed by that handle now refer to
                // it. When part is target, it is only reloaded.
                part.Handle = target.Handle;
                list[list.IndexOf(target)] = part;
                list.SetModified();
            }
            image.Converter.Loads(part);
        }

        /// <summary>
        /// Часть target от параметра from до to (параметр - номер части объекта плюс доля в ней): отрезок, дуга
        /// или незамкнутая полилиния; reuse - часть строится в самом target (кроме окружности, она становится дугой)
        /// </summary>
        private static CADEntity Part(CADEntity target, List<Piece> pieces, double from, double to, bool reuse)
        {
            if (target is CADLine)
            {
                CADLine line = (CADLine)Copy(target, reuse);
                line.Point = pieces[0].At(from);
                line.Point1 = pieces[0].At(to);
                return line;
            }
            if (target is CADCircle)
            {
                Piece c = pieces[0];
                CADArc arc = target is CADArc && reuse ? (CADArc)target : new CADArc();
                if (arc != target)
                    arc.AssignEntity(target);
                arc.Point = ((CADCircle)target).Point;
                arc.Radius = c.r;
                // A full circle has sweep 360. Cuts 0.25 and 0.75 with a pick at 0.5 give angles
                // 270 and 450, stored as an arc from 270 to 90.
                arc.StartParam = Angle(c.s + c.sweep * from);
                arc.EndParam = Angle(c.s + c.sweep * to);
                return arc;
            }
            CADPolyLine poly = (CADPolyLine)Copy(target, reuse);
            poly.Vertexes.Clear();
            // Runs from the piece holding from to the piece holding to; k % n wraps past the last
            // piece on a closed polyline. From 2.5 to 4.5 over four pieces this uses the second
            // half of piece 2, all of piece 3 and the first half of piece 0.
            int n = pieces.Count, first = (int)Math.Floor(from), last = Math.Max(first, (int)Math.Ceiling(to) - 1);
            for (int k = first; k <= last; k++)
            {
                Piece p = pieces[k % n];
                // Only the first and last pieces are cut to a fraction. Each vertex carries the
                // bulge of its own cut piece, and the closing end point gets 0.
                double f0 = k == first ? from - k : 0.0, f1 = k == last ? to - k : 1.0;
                AddVertex(poly, p.At(f0), p.Bulge(f0, f1));
                if (k == last)
                    AddVertex(poly, p.At(f1), 0.0);
            }
            poly.Closed = false;
            return poly;
        }

        private static void AddVertex(CADPolyLine poly, DPoint point, double bulge)
        {
            CADVertex v = new CADVertex();
            v.Point = point;
            v.Bulge = bulge;
            poly.Vertexes.Add(v);
        }

        /// <summary>
        /// Сам объект (same) или новый объект того же вида с его свойствами
        /// </summary>
        private static CADEntity Copy(CADEntity target, bool same)
        {
            if (same)
                return target;
            CADEntity res = (CADEntity)Activator.CreateInstance(target.GetType());
            res.AssignEntity(target);
            return res;
        }

        private static double Angle(double degrees)
        {
            // % keeps the sign of the dividend, so negative results are shifted up: -90 gives 270
            // and 450 gives 90.
            degrees %= 360.0;
            return degrees < 0.0 ? degrees + 360.0 : degrees;
        }

        /// <summary>
        /// Параметр ближайшей к point точки объекта
        /// </summary>
        private static double Nearest(List<Piece> pieces, DPoint point)
        {
            double best = double.MaxValue, res = 0.0;
            for (int i = 0; i < pieces.Count; i++)
                foreach (double f in new double[] { Math.Max(0.0, Math.Min(1.0, pieces[i].Param(point))), 0.0, 1.0 })
                {
                    DPoint p = pieces[i].At(f);
                    // The clamped projection and both ends of every piece are tried. Distance
                    // ignores Z.
                    double d = DPoint.Distance(p, new DPoint(point.X, point.Y, p.Z));
                    if (d < best)
                    {
                        best = d;
                        res = i + f;
                    }
                }
            return res;
        }

        /// <summary>
        /// Отрезки и дуги объекта в плоскости XY; approximate - кривые без точного вида как ломаные PolyPoints
        /// </summary>
        private static List<Piece> Pieces(CADEntity e, bool approximate, out bool closed)
        {
            List<Piece> res = new List<Piece>();
            closed = false;
            if (e is CADLine && !(e is CADSolid) && !(e is CADRay))
                res.Add(new Piece(((CADLine)e).Point, ((CADLine)e).Point1, 0.0));
            else if (e is CADCircle && !(e is CADEllipse))
            {
                CADCircle c = (CADCircle)e;
                CADArc arc = e as CADArc;
                // An arc sweeps from StartParam to EndParam counterclockwise, and equal values
                // mean a full turn. Only a full circle counts as closed.
                double sweep = arc == null ? 360.0 : Angle(arc.EndParam - arc.StartParam);
                closed = arc == null;
                res.Add(new Piece(c.RealPoint, c.Radius, arc == null ? 0.0 : arc.StartParam, sweep == 0.0 ? 360.0 : sweep));
            }
            else if (e is CADPolyLine && !((CADPolyLine)e).IsPolygonMesh && !((CADPolyLine)e).IsPolyFaceMesh)
            {
                CADEntityCollection vs = ((CADPolyLine)e).Vertexes;
                closed = ((CADPolyLine)e).Closed;
                // A closed polyline also gets the segment from its last vertex back to the first.
                for (int i = 0; i < (closed ? vs.Count : vs.Count - 1); i++)
                {
                    CADVertex v = (CADVertex)vs[i], w = (CADVertex)vs[(i + 1) % vs.Count];
                    res.Add(new Piece(v.Point, w.Point, v.Bulge));
                }
            }
            else if (approximate && e is CADPolylineBase)
            {
                CADCollection<DPoint> pts = ((CADPolylineBase)e).PolyPoints;
                for (int i = 1; i < pts.Count; i++)
                    res.Add(new Piece(pts[i - 1], pts[i], 0.0));
            }
            else
                return null;
            return res;
        }

        /// <summary>
        /// Точки пересечения частей x и y
        /// </summary>
        private static List<DPoint> Cross(Piece x, Piece y)
        {
            List<DPoint> res = new List<DPoint>();
            if (!x.IsArc && !y.IsArc)
            {
                IntersectionMode mode = IntersectionMode.None;
                DPoint p = CADConst.Intersection(x.Pair, y.Pair, ref mode);
                if (mode == IntersectionMode.Point)
                    res.Add(p);
            }
            else if (x.IsArc && y.IsArc)
            {
                DPoint d = y.c - x.c;
                double dist = Math.Sqrt(d.X * d.X + d.Y * d.Y);
                // Circles with the same center, circles too far apart, and nested circles give no
                // points. A tangent point (h within eps) is added once.
                if (dist < eps || dist > x.r + y.r + eps || dist < Math.Abs(x.r - y.r) - eps)
                    return res;
                // a is the distance from x.c along the center line to the chord through both
                // crossings, and h is half that chord.
                double a = (x.r * x.r - y.r * y.r + dist * dist) / (2.0 * dist), h = Math.Sqrt(Math.Max(0.0, x.r * x.r - a * a));
                DPoint m = x.c + d * (a / dist), n = new DPoint(-d.Y / dist, d.X / dist, 0.0);
                res.Add(m + n * h);
                if (h > eps)
                    res.Add(m - n * h);
            }
            else
            {
                Piece s = x.IsArc ? y : x, c = x.IsArc ? x : y;
                DPoint d = s.b - s.a, f = s.a - c.c;
                double qa = d.X * d.X + d.Y * d.Y, qb = 2.0 * (f.X * d.X + f.Y * d.Y), qc = f.X * f.X + f.Y * f.Y - c.r * c.r;
                double disc = qb * qb - 4.0 * qa * qc;
                // Segment points are a + (b - a)·t for the roots of |f + d·t|² = r². A zero-length
                // segment or a negative discriminant gives none, and only t within 0..1 counts.
                if (qa < eps * eps || disc < 0.0)
                    return res;
                foreach (double t in new double[] { (-qb - Math.Sqrt(disc)) / (2.0 * qa), (-qb + Math.Sqrt(disc)) / (2.0 * qa) })
                    if (t >= -eps && t <= 1.0 + eps && !res.Exists(p => DPoint.Distance(p, s.At(t)) < eps))
                        res.Add(s.At(t));
            }
            // The solutions use whole lines and full circles, so points outside either piece's
            // extent are dropped here.
            res.RemoveAll(p => !x.Contains(p) || !y.Contains(p));
            return res;
        }

        /// <summary>
        /// Отрезок a-b или дуга (центр c, радиус r, начальный угол s и угол дуги sweep в градусах, против часовой
        /// стрелки при sweep &gt; 0) в плоскости XY
        /// </summary>
        private class Piece
        {
            internal DPoint a, b, c;
            internal double r, s, sweep;

            /// <summary>Отрезок или дуга полилинии от a до b с выпуклостью bulge</summary>
            internal Piece(DPoint a, DPoint b, double bulge)
            {
                this.a = a;
                this.b = b;
                double chord = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
                // A zero bulge or coincident ends leave sweep at 0, so the piece is straight.
                if (bulge == 0.0 || chord < eps)
                    return;
                // theta = 4·atan(bulge) is the arc's included angle, and h is the center's offset
                // from the chord midpoint along the left normal. Bulge 1 from (0,0) to (2,0) gives
                // theta 180°, center (1,0), r 1, start 180° and sweep 180°, passing through
                // (1,-1).
                double theta = 4.0 * Math.Atan(bulge), h = chord / 2.0 / Math.Tan(theta / 2.0);
                c = DPoint.Middle(a, b) + new DPoint(-(b.Y - a.Y) / chord * h, (b.X - a.X) / chord * h, 0.0);
                c.Z = a.Z;
                r = DPoint.Distance(a, c);
                s = Math.Atan2(a.Y - c.Y, a.X - c.X) * 180.0 / Math.PI;
                sweep = theta * 180.0 / Math.PI;
            }

            /// <summary>Дуга окружности</summary>
            internal Piece(DPoint center, double radius, double start, double sweep)
            {
                c = center;
                r = radius;
                s = start;
                this.sweep = sweep;
                a = At(0.0);
                b = At(1.0);
            }

            internal bool IsArc
            {
                get { return sweep != 0.0; }
            }

            internal PointPair Pair
            {
                get { return new PointPair { point1 = a, point2 = b }; }
            }

            internal DPoint At(double f)
            {
                if (!IsArc)
                    return a + (b - a) * f;
                // Angles are in degrees, going from s by sweep·f.
                double t = (s + sweep * f) * Math.PI / 180.0;
                return new DPoint(c.X + r * Math.Cos(t), c.Y + r * Math.Sin(t), c.Z);
            }

            /// <summary>
            /// Доля части до точки p (проекция на отрезок; для дуги - доля угла от начала)
            /// </summary>
            internal double Param(DPoint p)
            {
                if (!IsArc)
                {
                    DPoint d = b - a;
                    double len = d.X * d.X + d.Y * d.Y;
                    return len < eps * eps ? 0.0 : ((p.X - a.X) * d.X + (p.Y - a.Y) * d.Y) / len;
                }
                // The angle is measured in the sweep's direction, so clockwise arcs (negative
                // sweep) also give 0 at the start and 1 at the end.
                double u = Angle((Math.Atan2(p.Y - c.Y, p.X - c.X) * 180.0 / Math.PI - s) * Math.Sign(sweep));
                // A point at the arc start that rounds to just under 360 becomes a tiny negative
                // value, so it reads as 0 instead of past the end.
                if (u > Math.Abs(sweep) + 1E-7 && 360.0 - u < 1E-7)
                    u -= 360.0;
                return u / Math.Abs(sweep);
            }

            internal bool Contains(DPoint p)
            {
                double f = Param(p);
                return f >= -1E-7 && f <= 1.0 + 1E-7;
            }

            /// <summary>Выпуклость части дуги между долями f0 и f1 (0 - отрезок)</summary>
            internal double Bulge(double f0, double f1)
            {
                // The bulge is the tangent of a quarter of the covered angle: half of a 180° arc
                // gives tan 22.5°, about 0.414.
                return IsArc ? Math.Tan(sweep * Math.PI / 180.0 * (f1 - f0) / 4.0) : 0.0;
            }
        }
    }
}
