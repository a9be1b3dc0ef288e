/*
 * Clips one hatch line against a set of boundary loops. Each loop edge that crosses the infinite
 * line through P1-P2 gives a point, and the point is kept with its fraction f along P1-P2 only
 * when it lies on the segment. The list is then sorted by f, so consecutive points bound the
 * stretches that lie inside the area.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Общие алгоритмы
    /// </summary>
    internal static class Common
    {
        /// <summary>
        /// Геометрические алгоритмы чертежа
        /// </summary>
        internal static class cadUtils
        {
            /// <summary>
            /// Точки пересечения линии штриховки P1-P2 с контурами, упорядоченные от P1; пары соседних точек
            /// (0-1, 2-3, ...) - части линии внутри области (правило четности)
            /// </summary>
            internal static void ParseLinesHatch(CADCollection<CADCollection<CAD2DPoint>> loops, List<int> ids, LineWithBaseP line, CADCollection<CAD2DPoint_pf> result)
            {
                // len2 normalises the projection below, so that f comes out as 0 at P1 and 1 at
                // P2.
                double dx = line.P2.X - line.P1.X, dy = line.P2.Y - line.P1.Y;
                double len2 = dx * dx + dy * dy;
                // A zero-length line or a missing loop list leaves result untouched; it is not
                // cleared here either.
                if (len2 == 0.0 || loops == null)
                    return;
                for (int i = 0; i < loops.Count; i++)
                {
                    CADCollection<CAD2DPoint> loop = loops[i];
                    // A null loop or a one-point loop has no edges and is skipped.
                    if (loop == null || loop.Count < 2)
                        continue;
                    for (int j = 0; j < loop.Count; j++)
                    {
                        // The (j + 1) % Count index joins the last vertex back to the first, which
                        // closes the loop.
                        CAD2DPoint a = loop[j], b = loop[(j + 1) % loop.Count];
                        // sa and sb are cross products, and their signs tell which side of the
                        // line each end of the edge lies on.
                        double sa = (a.X - line.P1.X) * dy - (a.Y - line.P1.Y) * dx;
                        double sb = (b.X - line.P1.X) * dy - (b.Y - line.P1.Y) * dx;
                        // A vertex exactly on the line (s = 0) counts as the non-positive side.
                        // For example, sa = 0 with sb = -1 is skipped, while sa = 0 with sb = 2
                        // gives k = 0, so a touching vertex is counted once.
                        if ((sa > 0.0) == (sb > 0.0))
                            continue;
                        // The signs differ here, so sa - sb is never zero. For example, sa = 2 and
                        // sb = -6 give k = 0.25, a quarter of the way from a to b.
                        double k = sa / (sa - sb);
                        CAD2DPoint p = new CAD2DPoint(a.X + (b.X - a.X) * k, a.Y + (b.Y - a.Y) * k);
                        double f = ((p.X - line.P1.X) * dx + (p.Y - line.P1.Y) * dy) / len2;
                        // The segment ends are included, so a crossing exactly at P1 or P2 is
                        // kept.
                        if (f >= 0.0 && f <= 1.0)
                            result.Add(new CAD2DPoint_pf(p, f));
                    }
                }
                // Any points already in result are sorted together with the new ones.
                result.Sort(delegate (CAD2DPoint_pf x, CAD2DPoint_pf y) { return x.f.CompareTo(y.f); });
            }
        }
    }
}
