/*
 * Turns a hatch's pattern definitions into drawable line segments clipped to its boundary.
 * ParseLines drives the work. For each pattern item, GenerateHatchLines fills gLinesIntersections
 * with parallel lines that cover CurrentBox, each carrying a base point. cadUtils.ParseLinesHatch
 * then intersects these lines with the boundary loops, and the intersections are paired into
 * inside pieces. Each piece is either kept whole or cut into dashes by Line. Results accumulate in
 * parsedLines as a flat point list. The generators share many scratch fields, so their calls must
 * follow the order set in GenerateHatchLines. A running size counter stops all generation by
 * exception once it passes a fixed cap.
 */
using System;
using System.Collections.Generic;

using CADImport.Professional;

namespace CADImport
{
    /// <summary>
    /// CAD Hatch CAD entity. 
    /// </summary>
    [Serializable()]
    public class CADHatch : CADCurvePolygon
    {
        /// <summary>
        /// Hatch pattern name
        /// </summary>
        string hatchName;

        /// <summary>
        /// Hatch pattern data.
        /// </summary>
        internal CADCollection<HatchPatternData> patternDataItems;


        /// <summary>
        /// Hatch style
        /// </summary>
        CADHatchStyle hatchStyle;

        /// <summary>
        /// Shortest offset length seen across the pattern items. It starts at CADConst.MaxDouble
        /// and is only ever lowered by ParseLines, never reset there.
        /// </summary>
        internal double minSegmentLength;


        /// <summary>
        /// Output of ParseLines: a flat point list in which items 2n and 2n+1 are the two ends of
        /// one hatch piece or dash.
        /// </summary>
        CADCollection<DPoint> parsedLines;
        /// <summary>
        /// Pattern parameters exposed through the Ptt properties and copied by AssignEntity; the
        /// line generation below reads its geometry from patternDataItems instead.
        /// </summary>
        private DPoint pttBaseP;
        private float pttLineAngle;
        private int pttNumLines;
        private DPoint pttOffset;
        private double lineWeight;
        private CADLineType FLineType;

        /// <summary>
        /// Running size counter charged by IncLinesLimit; ParseLines resets it to zero before each
        /// run.
        /// </summary>
        private int lengthSum;

        /// <summary>
        /// Lines spanning CurrentBox for the pattern item being processed. The list is allocated at
        /// the start of ParseLines and set to null in its finally block, so addPtPZ and the
        /// generators that call it only work inside ParseLines.
        /// </summary>
        private CADCollection<LineWithBaseP> gLinesIntersections;

        /// <summary>
        /// Scratch state shared by the generators: pt and p2 are the current line's endpoints and
        /// ptPZ its base point. addPtPZ snapshots all three, so they must be set before it is
        /// called.
        /// </summary>
        private DPoint pt;
        private DPoint p2;
        private DPoint ptPZ;

        private LineWithBaseP lnwbp;

        /// <summary>
        /// patternPPos is the step between the base points of neighbouring hatch lines, and stepPt
        /// holds its absolute components. startPt is where the offset line through the base point
        /// meets the hatch line through the box's top-left corner.
        /// </summary>
        private DPoint patternPPos;
        private DPoint stepPt;
        private DPoint startPt;

        /// <summary>
        /// Two candidate base points, one forward and one backward along the hatch direction,
        /// written by calcCrossPoints.
        /// </summary>
        private DPoint VerticalLinePt1;
        private DPoint VerticalLinePt2;

        /// <summary>
        /// Working values for GenerateHatchLines. rightX and leftX are the box's horizontal limits,
        /// swapped by initDiagonal for reversed stepping. tgAlpha, sinAlpha and cosAlpha come from
        /// the line angle, and yBP2 is the intercept of the hatch line through the top-left corner.
        /// mn is the step used by calcCrossPoints, and xCurPos is a whole-step count.
        /// </summary>
        private double rightX;
        private double leftX;
        private double mn;
        private double tgAlpha;
        private double yBP2;
        private double xCurPos;
        private double sinAlpha;
        private double cosAlpha;

        /// <summary>
        /// Chooses which endpoint loopLinesKraniaDiagon tests against the box limits. It is reset
        /// to false on each GenerateHatchLines call and flipped by initDiagonal when stepping is
        /// reversed.
        /// </summary>
        bool isCommonSense;

        /// <summary>
        /// Hands both collections to CADConst.DisposeObject and drops the references before the
        /// base class disposes, unlike Destroy, which only empties them.
        /// </summary>
        public override void Dispose()
        {
            hatchName = null;

            CADConst.DisposeObject(patternDataItems);
            CADConst.DisposeObject(parsedLines);
            patternDataItems = null;
            parsedLines = null;
            FLineType = null;
           
            base.Dispose();
        }

        /// <summary>
        /// Gets/Sets Linetype of entity
        /// </summary>
        public override CADLineType LineType
        {
            get { return FLineType; }
            set { FLineType = value; }
        }

        /// <summary>
        /// Hatch fields are copied only when the source is a CADHatch. The pattern items are
        /// replaced by the result of Clone on the source's collection, and parsedLines is replaced
        /// by a clone only when this instance still holds a list of its own.
        /// </summary>
        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);

            if (source is CADHatch)
            {
                CADHatch src = source as CADHatch;

                hatchName = src.hatchName;
                patternDataItems = (CADCollection<HatchPatternData>)src.patternDataItems.Clone();
                hatchStyle = src.hatchStyle;
                FLineType = src.FLineType;

                if (parsedLines != null)
                {
                    parsedLines = (CADCollection<DPoint>)src.parsedLines.Clone();
                }
          
                pttBaseP = src.pttBaseP;
                pttLineAngle = src.pttLineAngle;
                pttNumLines = src.pttNumLines;
                pttOffset = src.pttOffset;
                lineWeight = src.lineWeight;

            }

        }

        /// <summary>
        /// Adds a single marker at the centre of Box, or none when markers are hidden.
        /// </summary>
        internal override void AddMarkers(CADCollection<Marker> i)
        {
            if (CADImage.MarkersHidden())
            {
                return;
            }

            i.Add(new Marker(this, 10, 0, DPoint.Middle(Box.TopLeft, Box.BottomRight)));
        }

        public override EntityType EntType
        {
            get { return EntityType.Hatch; }
        }

        public CADHatch()
        {
            parsedLines = new CADCollection<DPoint>();

            patternDataItems = new CADCollection<HatchPatternData>();

            minSegmentLength = CADConst.MaxDouble;
        }

        public override double LineWeight
        {
            get { return lineWeight; }
            set { lineWeight = value; }
        }

        /// <summary>
        /// properties for HatchLine
        /// </summary>
        public CADCollection<HatchPatternData> HatchPatternData
        {
            get { return patternDataItems; }
        }

        public string HatchName
        {
            get { return hatchName; }
            set { hatchName = value; }
        }

        public CADHatchStyle HatchStyle
        {
            get { return hatchStyle; }
            set { hatchStyle = value; }
        }

        public SGLines Lines
        {
            get
            {
                // With no line type set, the shared CADConst.sgLinesObj is returned instead.
                if (FLineType == null) return CADConst.sgLinesObj;
                else return FLineType.Lines;
            }
        }

        public CADCollection<DPoint> ParsedLines
        {
            get { return parsedLines; }
        }

        /// <summary>
        /// PttBaseP.
        /// </summary>
        public DPoint PttBaseP
        {
            get { return pttBaseP; }
            set { pttBaseP = value; }
        }

        public int PttNumLines
        {
            get { return pttNumLines; }
            set { pttNumLines = value; }
        }

        public float PttLineAngle
        {
            get { return pttLineAngle; }
            set { pttLineAngle = value; }
        }

        public DPoint PttOffset
        {
            get { return pttOffset; }
            set { pttOffset = value; }
        }

        public override bool Visibility
        {
            get
            {
                // Visible only when the base class says so and there is something to draw: a solid
                // fill, or at least one parsed point.
                return base.Visibility && ((HatchStyle == CADHatchStyle.SolidFill) || (parsedLines.Count != 0));
            }
            set
            {
                Visible = value;
            }
        }

        /// <summary>
        /// Empties the pattern items and parsed points but keeps both collection objects.
        /// </summary>
        public override void Destroy()
        {
            if (patternDataItems != null)
            {
                patternDataItems.Clear();
            }

            if (parsedLines != null)
            {
                parsedLines.Clear();
            }

            base.Destroy();
        }

        /// <summary>
        /// Adds n to lengthSum and throws ArgumentException once the total exceeds 46137344.
        /// ParseLines catches this, which ends the generator loops and keeps the points already
        /// added.
        /// </summary>
        void IncLinesLimit(int n)
        {
            lengthSum += n;
            if (lengthSum > 46137344)
                throw new ArgumentException();
        }

        /// <summary>
        /// Stores pt, p2 and ptPZ as one line with its base point and charges 72 to the size
        /// counter; the Z values keep their defaults.
        /// </summary>
        private void addPtPZ()
        {
            lnwbp = default(LineWithBaseP);
            lnwbp.P1.X = pt.X;
            lnwbp.P1.Y = pt.Y;
            lnwbp.P2.X = p2.X;
            lnwbp.P2.Y = p2.Y;
            lnwbp.BP.X = ptPZ.X;
            lnwbp.BP.Y = ptPZ.Y;

            gLinesIntersections.Add(lnwbp);

            IncLinesLimit(72);
        }

        /// <summary>
        /// Planar distance with Z ignored; for example, (0,0) to (3,4) gives 5.
        /// </summary>
        double Norm(DPoint pt1, DPoint pt2)
        {
            return Math.Sqrt(CADMath.Sqr(pt1.X - pt2.X) + CADMath.Sqr(pt1.Y - pt2.Y));
        }

        /// <summary>
        /// Moves coordinate Vert of pt (0 = X, 1 = Y) by xCurPos times patternPPos[Vert], with the
        /// sign chosen so the move goes toward startPt. Example: with patternPPos.X = -2, xCurPos =
        /// 3, startPt.X = 10 and pt.X = 0, the product (10 - 0) * -2 is &lt;= 0, so the sign flips
        /// to 2 and pt.X becomes 6.
        /// </summary>
        void calcCD(int Vert, ref DPoint pt)
        {
            double sgn;
            sgn = (double)patternPPos[Vert];
            if ((startPt[Vert] - pt[Vert]) * sgn <= 0)
            {
                sgn = -sgn;
            }
            pt[Vert] = pt[Vert] + sgn * xCurPos;
        }

        /// <summary>
        /// Multiplies steps by mn and places VerticalLinePt1 and VerticalLinePt2 that far forward
        /// and backward from pt along the direction (cosAlpha, sinAlpha).
        /// </summary>
        void calcCrossPoints(double steps, ref DPoint pt)
        {
            steps *= mn;
            VerticalLinePt1.X = pt.X + cosAlpha * steps;
            VerticalLinePt1.Y = pt.Y + sinAlpha * steps;
            VerticalLinePt2.X = pt.X - cosAlpha * steps;
            VerticalLinePt2.Y = pt.Y - sinAlpha * steps;
        }

        /// <summary>
        /// Returns +1 when reverse is true and -1 otherwise. When reverse is true it also swaps
        /// leftX and rightX and toggles isCommonSense, so the sweeps in loopLinesKraniaDiagon test
        /// the other side. It also seeds ptPZ with the base point.
        /// </summary>
        int initDiagonal(bool reverse, DPoint basePoint)
        {
            int sgn = Convert.ToInt32(reverse) - Convert.ToInt32(!reverse);
            rightX = CurrentBox.right;
            leftX = CurrentBox.left;
            if (reverse)
            {
                CADMath.SwapDouble(ref rightX, ref leftX);
                isCommonSense = !isCommonSense;
            }
            ptPZ = basePoint;
            return sgn;
        }

        /// <summary>
        /// Builds one axis-parallel line at ptPZ[Vert]. Both ends share that coordinate and take
        /// their other coordinate from pt2 and pt1, so the line spans the range between them, with
        /// ptPZ as its base point.
        /// </summary>
        void calcLiniiSektsiiForTangensoidalnieLinii(int Vert, int horz, DPoint pt1, DPoint pt2)
        {
            pt[Vert] = ptPZ[Vert];
            pt[horz] = pt2[horz];
            p2[Vert] = ptPZ[Vert];
            p2[horz] = pt1[horz];
            addPtPZ();
        }

        /// <summary>
        /// Emits parallel lines stepped along axis Vert: 0 gives vertical lines stepped in X, 1
        /// gives horizontal lines stepped in Y. Nothing is emitted when the offset has no component
        /// along Vert.
        /// </summary>
        void calcLiniiIzmenennogoShaga(int Vert, DPoint pt1, DPoint pt2, DPoint Base)
        {
            // Vert ^ 1 picks the other axis: 0 gives 1, and 1 gives 0.
            int horz = Vert ^ 1;

            if (Math.Abs(patternPPos[Vert]) > 1e-06)
            {
                stepPt = new DPoint(Math.Abs(patternPPos.X), Math.Abs(patternPPos.Y), 0);
                double MinPointVert = Math.Min(pt1[Vert], pt2[Vert]);

                // Rounds the distance from Base to the far edge up to an even number of steps.
                // Example: Base.X = 0, step 2 and far edge X = 9 give ceil(9 / 4) * 2 = 6 steps.
                // For Vert 0 the first line is then at X = 12, and the loop walks 12, 10, 8, and
                // so on until it drops below the near edge.
                int totalsteps = (int)(Math.Ceiling((Math.Max(pt1[Vert], pt2[Vert]) - Base[Vert]) / (stepPt[Vert] * 2)) * 2);
                // sgn is -1 when the offset's X and Y have opposite signs and +1 otherwise. This
                // keeps the base point on the offset's direction while both axes step by absolute
                // amounts.
                double sgn = 1 - (Convert.ToInt32(patternPPos.X * patternPPos.Y < 0.0) << 1);
                // For Vert 1, one step fewer is applied to the starting position.
                ptPZ[Vert] = Base[Vert] + (totalsteps - Vert) * stepPt[Vert];
                ptPZ[horz] = Base[horz] + (totalsteps - Vert) * stepPt[horz] * sgn;

                while (ptPZ[Vert] >= MinPointVert)
                {
                    calcLiniiSektsiiForTangensoidalnieLinii(Vert, horz, pt1, pt2);
                    ptPZ[Vert] = ptPZ[Vert] - stepPt[Vert];
                    ptPZ[horz] = ptPZ[horz] - stepPt[horz] * sgn;
                }
            }
        }

        /// <summary>
        /// Sets pt on the horizontal y = sgn and p2 on y = sgna, both on the line through ptPZ with
        /// slope tgAlpha. tgAlpha is non-zero on this path because near-horizontal angles take the
        /// Horizontal branch.
        /// </summary>
        void calcLinesKraniaDiagon(double sgna, double sgn)
        {
            pt.Y = sgn;
            pt.X = ptPZ.X + (sgn - ptPZ.Y) / tgAlpha;
            p2.Y = sgna;
            p2.X = ptPZ.X + (sgna - ptPZ.Y) / tgAlpha;
        }

        /// <summary>
        /// Emits the diagonal lines in two sweeps. The first goes from clBasePoint forward by
        /// patternPPos until the tested endpoint passes leftX, in the sense given by sgna. The
        /// second goes from one step behind clBasePoint backward until the test passes rightX.
        /// isCommonSense picks which endpoint each test uses. Y and sgn are the two box edges.
        /// </summary>
        private void loopLinesKraniaDiagon(double sgna, double sgn, double Y, DPoint clBasePoint)
        {
            while (true)
            {
                calcLinesKraniaDiagon(Y, sgn);
                if (isCommonSense == false)
                {
                    if ((sgna * (leftX - p2.X)) <= 0) break;
                }
                else
                {
                    if ((sgna * (leftX - pt.X)) <= 0) break;
                }

                addPtPZ();
                ptPZ.X = ptPZ.X + patternPPos.X;
                ptPZ.Y = ptPZ.Y + patternPPos.Y;
            }

            // The second sweep restarts one step behind the base point, so the base line is not
            // emitted twice.
            ptPZ = clBasePoint;
            ptPZ.X = ptPZ.X - patternPPos.X;
            ptPZ.Y = ptPZ.Y - patternPPos.Y;

            while (true)
            {
                calcLinesKraniaDiagon(Y, sgn);
                if (isCommonSense == false)
                {
                    if ((sgna * (pt.X - rightX)) <= 0) break;
                }
                else
                {
                    if ((sgna * (p2.X - rightX)) <= 0) break;
                }
                addPtPZ();
                ptPZ.X = ptPZ.X - patternPPos.X;
                ptPZ.Y = ptPZ.Y - patternPPos.Y;
            }
        }

        /// <summary>
        /// Advances the pattern index cyclically; with count 4, index 3 wraps to 0.
        /// </summary>
        private void incIsReverseLines(ref int i, int count)
        {
            i = i + 1;
            if (i > count - 1) i = 0;
        }

        /// <summary>
        /// True when element idx and the element after it (element 0 after the last) do not share a
        /// strict sign. That is a change between drawn and gap elements, or a zero element on
        /// either side. Example with {2, -1}: idx 0 gives 2 * -1 &lt;= 0, so the result is true.
        /// </summary>
        private static bool IsSegmentEnd(double[] dashes, int idx, int count)
        {
            return (idx == count - 1 || !(dashes[idx] * dashes[idx + 1] > 0d))
                && (idx != count - 1 || !(dashes[idx] * dashes[0] > 0d));
        }

        /// <summary>
        /// Adds the point at distance pos from start along the segment, pos / length of the way
        /// along (dx, dy), then advances cur.
        /// </summary>
        private void addDashPoint(DPoint start, double pos, double length, double dx, double dy,
            CADCollection<DPoint> points, ref int cur, int count)
        {
            DPoint point = new DPoint();
            point.X = start.X + dx * pos / length;
            point.Y = start.Y + dy * pos / length;
            point.Z = 0d;
            points.Add(point);
            incIsReverseLines(ref cur, count);
        }

        /// <summary>
        /// Cuts the segment pt1-pt2 into dash endpoints with the dash phase anchored at basePt.
        /// Non-negative elements are drawn and negative ones are gaps. Example: dashes {2, -1}, a
        /// horizontal segment of length 5 and the base point at pt1 give points at 0, 2, 3 and 5,
        /// that is, pieces 0-2 and 3-5.
        /// </summary>
        private void Line(double[] dashes, DPoint pt1, DPoint pt2, DPoint basePt, CADCollection<DPoint> points)
        {
            int idx;
            int cur = 0;
            // Only whole pairs of elements are used: a length of 5 gives count 4, and the odd last
            // element is ignored.
            int count = dashes.Length >> 1 << 1;
            float distStart, distEnd, angle;
            double dx, dy, length;
            float acc;
            int steps;
            DPoint start = pt1;
            double patternLen = 0d;

            for (idx = 0; idx < count; idx++)
            {
                patternLen += Math.Abs(dashes[idx]);
            }

            dx = pt2.X - start.X;
            dy = pt2.Y - start.Y;
            length = Math.Sqrt(CADMath.Sqr(dx) + CADMath.Sqr(dy));

            // A segment that is too short, or would need too many pattern repeats, is added whole
            // as one pair. A zero pattern length makes the ratio infinite, so it lands here too.
            // When the length is exactly zero, the start point is added twice.
            if (Math.Abs(length) < 0.0001f || length / patternLen > CADConst.MaxDashesPerLine)
            {
                if (length == 0d)
                {
                    pt2 = start;
                }
                points.Add(start);
                points.Add(pt2);
                return;
            }

            // Direction angle in (-pi/2, pi/2]; vertical segments take pi/2.
            if (start.X != pt2.X)
                angle = (float)Math.Atan((pt2.Y - start.Y) / (pt2.X - start.X));
            else
                angle = (float)(Math.PI / 2);

            // Move the base point next to the segment by whole pattern lengths
            if (!(Math.Abs(basePt.Y - start.Y) < 1e-06) || !(Math.Abs(basePt.Y - pt2.Y) < 1e-06))
            {
                // This branch runs unless both endpoints lie on the base point's horizontal; the
                // distance is measured from the endpoint with the smaller Y.
                if (start.Y < pt2.Y)
                    distStart = (float)Norm(start, basePt);
                else
                    distStart = (float)Norm(pt2, basePt);

                bool isVertical = !(Math.Abs(angle - Math.PI / 2) > 1e-06);
                double dir;
                // A base point above either endpoint moves one more whole pattern than fits in the
                // distance, with dir -1. Otherwise it moves forward by the whole patterns that
                // fit.
                if (basePt.Y > start.Y || basePt.Y > pt2.Y)
                {
                    steps = SGLines.ToInt(distStart / patternLen) + 1;
                    dir = -1d;
                }
                else
                {
                    steps = SGLines.ToInt(distStart / patternLen);
                    dir = 1d;
                }

                if (!isVertical)
                {
                    // With a negative slope sin(angle) is negative, so dir is flipped to keep the
                    // Y movement in the sense chosen above.
                    if (Math.Tan(angle) < 0d) dir = -dir;
                    basePt.X = (float)(basePt.X + dir * patternLen * steps * Math.Cos(angle));
                    basePt.Y = (float)(basePt.Y + dir * patternLen * steps * Math.Sin(angle));
                }
                else
                {
                    basePt.Y = basePt.Y + dir * patternLen * steps;
                }
            }
            else
            {
                // For a segment on the base point's horizontal, the same shift is done along X,
                // measured from the endpoint with the smaller X.
                if (start.X < pt2.X)
                    distStart = (float)Norm(start, basePt);
                else
                    distStart = (float)Norm(pt2, basePt);

                if (basePt.X > start.X || basePt.X > pt2.X)
                {
                    steps = SGLines.ToInt(distStart / patternLen) + 1;
                    basePt.X = basePt.X - patternLen * steps;
                }
                else
                {
                    steps = SGLines.ToInt(distStart / patternLen);
                    basePt.X = basePt.X + patternLen * steps;
                }
            }

            // Start from the end nearest to the base point
            distStart = (float)Norm(start, basePt);
            distEnd = (float)Norm(pt2, basePt);
            // After the swap, dx and dy are recomputed so positions measured from the new start
            // still run toward pt2.
            if (distStart > distEnd)
            {
                distStart = distEnd;
                DPoint tmp = start;
                start = pt2;
                pt2 = tmp;
                dx = (float)(pt2.X - start.X);
                dy = (float)(pt2.Y - start.Y);
            }

            double pos = 0d;
            // Unless the base point is exactly one pattern away, this finds the element containing
            // the start: idx stops at the first element whose running total reaches distStart. If
            // the pattern is used up first, the method returns without adding points.
            if (patternLen != distStart)
            {
                idx = -1;
                acc = 0f;
                do
                {
                    idx++;
                    if (idx > count - 1) return;
                    acc += (float)Math.Abs(dashes[idx]);
                } while (acc < distStart);

                // The start lies inside a drawn element, so a piece opens at position 0.
                if (dashes[idx] >= 0d)
                    addDashPoint(start, pos, length, dx, dy, points, ref cur, count);

                // pos is what remains of element idx beyond the start; if that reaches past the
                // segment, the piece is closed at the segment end.
                pos = acc - distStart;
                if (pos >= length)
                {
                    pos = length;
                    if (dashes[idx] >= 0d)
                        addDashPoint(start, pos, length, dx, dy, points, ref cur, count);
                    return;
                }
                if (IsSegmentEnd(dashes, idx, count))
                    addDashPoint(start, pos, length, dx, dy, points, ref cur, count);

                // Finishes the current pattern cycle, adding a point at each element boundary and
                // closing at the segment end.
                for (idx++; idx <= count - 1; idx++)
                {
                    pos += Math.Abs(dashes[idx]);
                    if (pos >= length)
                    {
                        pos = length;
                        if (dashes[idx] >= 0d)
                            addDashPoint(start, pos, length, dx, dy, points, ref cur, count);
                        return;
                    }
                    if (IsSegmentEnd(dashes, idx, count))
                        addDashPoint(start, pos, length, dx, dy, points, ref cur, count);
                }
            }
            else if (dashes[0] >= 0d)
            {
                // The base point is exactly one pattern away, so the segment starts on a pattern
                // boundary and a drawn first element opens a piece at 0.
                addDashPoint(start, pos, length, dx, dy, points, ref cur, count);
            }

            // Repeat the whole pattern up to the end of the segment
            cur = 0;
            // cur walks the pattern cyclically, advanced by addDashPoint or incIsReverseLines. The
            // loop ends only when pos reaches length within 1e-06, adding a final point only if
            // the element there is drawn.
            while (true)
            {
                pos += Math.Abs(dashes[cur]);
                if (Math.Abs(pos - length) < 1e-06 || pos > length)
                {
                    pos = length;
                    if (dashes[cur] >= 0d)
                        addDashPoint(start, pos, length, dx, dy, points, ref cur, count);
                    return;
                }
                if (IsSegmentEnd(dashes, cur, count))
                    addDashPoint(start, pos, length, dx, dy, points, ref cur, count);
                else
                    incIsReverseLines(ref cur, count);
            }
        }

        /// <summary>
        /// DottedSingPts receives 2*n points which are the beginning
        /// and end of the separate dashes.
        /// </summary>
        /// <param name="aList"></param>
        /// <param name="Pt1"></param>
        /// <param name="Pt2"></param>
        /// <param name="BasePt"></param>
        /// <param name="DottedSingPts"></param>
        public void HatchLine(CADCollection<double> aList, DPoint Pt1, DPoint Pt2, DPoint BasePt, CADCollection<DPoint> DottedSingPts)
        {
            // The output list must be empty, otherwise this throws; the dash list is copied to an
            // array and passed to Line.
            if (DottedSingPts.Count > 0)
            {
                throw new Exception("sgLines.Line: DottedSingPts.Count > 0");
            }
            Line(aList.ToArray(), Pt1, Pt2, BasePt, DottedSingPts);
        }

        /// <summary>
        /// Fills gLinesIntersections with parallel lines at angle phi (radians) covering
        /// CurrentBox, with neighbouring base points spaced by Delta. BasePoint is passed by ref
        /// and moved to the starting position, so the caller's variable is updated.
        /// </summary>
        internal void GenerateHatchLines(ref DPoint BasePoint, ref DPoint Delta, double phi, CADCollection<double> List)
        {

            // Reset so each call starts with the same endpoint test; initDiagonal may flip it.
            isCommonSense = false;

            // A box with zero width or height yields no lines.
            if (CurrentBox.top == CurrentBox.bottom || CurrentBox.left == CurrentBox.right)
                return;

            patternPPos = Delta;
            tgAlpha = Math.Tan(phi);

            // No lines are made when the offset runs along the hatch direction (equal slopes) or
            // is zero, since stepping by it would not reach a new line.
            if (patternPPos.X != 0)
            {
                if (!(Math.Abs(Math.PI / 2 - phi) < 1e-06) && (Math.Abs((patternPPos.Y / patternPPos.X) - tgAlpha) < 0.00001))
                    return;
            }
            else
            {
                if ((Math.Abs((Math.PI / 2 - phi)) < 1e-06) || (patternPPos.Y == 0.0)) return;
            }

            sinAlpha = Math.Sin(phi);
            cosAlpha = Math.Cos(phi);

            if (!(Math.Abs(Math.PI / 2 - phi) < 1e-06))
            {
                // For a non-vertical angle, startPt is where y = tgAlpha * x + yBP2 through the
                // top-left corner meets the offset line through BasePoint.
                yBP2 = CurrentBox.top - tgAlpha * CurrentBox.left;
                if (patternPPos.X == 0) startPt.X = CurrentBox.left;
                else startPt.X = (BasePoint.Y - (BasePoint.X * patternPPos.Y) / patternPPos.X - yBP2) / (tgAlpha - patternPPos.Y / patternPPos.X);

                startPt.Y = tgAlpha * startPt.X + yBP2;
            }
            else
            {
                // For vertical lines, startPt is taken on the left edge on the offset line through
                // BasePoint. patternPPos.X is non-zero here, because the vertical, zero-X case
                // returned above.
                startPt.X = CurrentBox.left;
                startPt.Y = ((((patternPPos.Y * startPt.X) / patternPPos.X) + BasePoint.Y) - (BasePoint.X * patternPPos.Y) / patternPPos.X);
            }

            // Counts the whole offsets between BasePoint and startPt; calcCD then moves BasePoint
            // by that many offsets toward startPt, X first, then Y.
            xCurPos = Math.Floor(Norm(startPt, BasePoint) / Norm(patternPPos, DPoint.Empty));


            calcCD(0, ref BasePoint);
            calcCD(1, ref BasePoint);

            // mn becomes the total dash pattern length, the sum of the absolute element lengths.
            mn = 0d;

            if (List != null)
            {
                for (int i = 0; i < List.Count; i++)
                {
                    mn = mn + Math.Abs(List[i]);
                }
            }

            // Slides the base point along the hatch direction by as many whole pattern lengths as
            // fit between the top-left corner and startPt, which keeps the dash phase. With no
            // dash pattern, the step is the distance from startPt to BasePoint instead.
            if (mn != 0.0)
            {
                xCurPos = Math.Floor(Norm(CurrentBox.TopLeft, startPt) / mn);
                calcCrossPoints(xCurPos, ref BasePoint);
            }
            else
            {
                mn = Norm(startPt, BasePoint);
                calcCrossPoints(1d, ref BasePoint);
            }

            // Of the two candidates, the one nearer the top-left corner becomes the base point.
            if (Norm(CurrentBox.TopLeft, VerticalLinePt1) < Norm(CurrentBox.TopLeft, VerticalLinePt2))
            {
                BasePoint = VerticalLinePt1;
            }
            else
            {
                BasePoint = VerticalLinePt2;
            }

            // The generator is chosen by direction: |cos| < 0.001 or |sin| < 0.001 step along one
            // axis, and other angles split by slope sign. The chosen style overwrites hatchStyle,
            // so afterwards the SolidFill case in Visibility no longer applies.
            if (Math.Abs(cosAlpha) < 0.001)
            {
                hatchStyle = CADHatchStyle.Vertical;
                calcLiniiIzmenennogoShaga(0, CurrentBox.TopLeft, CurrentBox.BottomRight, BasePoint);
            }
            else if (Math.Abs(sinAlpha) < 0.001)
            {
                hatchStyle = CADHatchStyle.Horizontal;
                calcLiniiIzmenennogoShaga(1, CurrentBox.BottomRight, CurrentBox.TopLeft, BasePoint);
            }
            else if (((cosAlpha > 0) && (sinAlpha > 0)) || ((cosAlpha < 0) && (sinAlpha < 0)))
            {
                hatchStyle = CADHatchStyle.FDiagonal;
                // For rising lines, stepping is reversed when the offset points below the hatch
                // line (patternPPos.Y < patternPPos.X * tgAlpha). pt ends on the bottom edge and
                // p2 on the top edge.
                loopLinesKraniaDiagon((double)initDiagonal((patternPPos.Y < patternPPos.X * tgAlpha), BasePoint),
                    CurrentBox.bottom, CurrentBox.top, BasePoint);
            }
            else
            {
                hatchStyle = CADHatchStyle.BDiagonal;
                // For falling lines the test is mirrored and the edges are swapped, so pt lies on
                // the top edge and p2 on the bottom.
                loopLinesKraniaDiagon((double)initDiagonal((patternPPos.Y > patternPPos.X * tgAlpha), BasePoint),
                    CurrentBox.top, CurrentBox.bottom, BasePoint);
            }

        }

        /// <summary>
        /// Does nothing in this class.
        /// </summary>
        internal virtual void ApplyScale(double i)
        {
        }

        /// <summary>
        /// Rebuilds parsedLines from every pattern item. Any exception, including the cap from
        /// IncLinesLimit, is caught and discarded, which leaves the points produced up to that
        /// moment. The working lists are cleared and released in the finally block.
        /// </summary>
        protected override void ParseLines()
        {

            int i;
            int j = 0;
            int k;
            int I;
            DPoint ptBase;
            DPoint p1, p2;
            DPoint ptCenter, p;

            ptBase = new DPoint();
            p1 = new DPoint();
            p2 = new DPoint();
            ptCenter = new DPoint();
            p = new DPoint();

            if (parsedLines.Count != 0)
            {
                parsedLines.Clear();
            }

            lengthSum = 0;

            gLinesIntersections = new CADCollection<LineWithBaseP>();
            CADCollection<DPoint> SingPts = new CADCollection<DPoint>();
            CADCollection<LineWithBaseP> Os = new CADCollection<LineWithBaseP>();
            CADCollection<CAD2DPoint_pf> arPts = new CADCollection<CAD2DPoint_pf>();

            try
            {
                for (int iii = 0; iii < patternDataItems.Count; iii++)
                {
                    minSegmentLength = Math.Min(minSegmentLength, patternDataItems[iii].offset.Length);

                    // The per-item lists are cleared so lines from earlier items are not clipped
                    // again.
                    gLinesIntersections.Clear();
                    Os.Clear();

                    GenerateHatchLines(ref patternDataItems[iii].baseP, ref patternDataItems[iii].offset,
                        CADMath.Radian(patternDataItems[iii].lineAngle), patternDataItems[iii].lines);

                    // Go around the hatch lines and find the intersection
                    // with each boundary
                    for (int w = 0; w < gLinesIntersections.Count; w++)
                    {
                        arPts.Clear();

                        //Compute the intersections
                        Common.cadUtils.ParseLinesHatch(BoundaryLoops, BoundaryIds, gLinesIntersections[w], arPts);
                        // Charges 72 per intersection point. Consecutive pairs (0-1, 2-3, and so
                        // on) are taken as inside pieces, an unpaired last point is dropped, and
                        // each piece keeps its hatch line's base point for the dash phase.
                        IncLinesLimit(72 * arPts.Count);
                        for (i = 0; i <= arPts.Count - 2; i += 2)
                        {
                            //get them in pairs
                            lnwbp = default(LineWithBaseP);
                            lnwbp.P1.X = arPts[i].pt.X;
                            lnwbp.P1.Y = (arPts[i].pt.Y);

                            lnwbp.P2.X = (arPts[i + 1].pt.X);
                            lnwbp.P2.Y = (arPts[i + 1].pt.Y);

                            lnwbp.BP.X = (gLinesIntersections[w].BP.X);
                            lnwbp.BP.Y = (gLinesIntersections[w].BP.Y);

                            Os.Add(lnwbp);
                        }
                    }
                    if (patternDataItems[iii].isDash)
                    {
                        if (Os.Count != 0)
                        {
                            // The angle is normalised into [0, 360); for -90, I = -1 and the angle
                            // becomes 270. From 180 up, Reverse is applied to a Clone of the dash
                            // list rather than to the item's own list.
                            I = (int)Math.Floor(patternDataItems[iii].lineAngle / 360f);
                            CADCollection<double> dashLines = patternDataItems[iii].lines;
                            if (((patternDataItems[iii].lineAngle) - (I * 360)) >= 180)
                            {
                                dashLines = (CADCollection<double>)dashLines.Clone();
                                dashLines.Reverse();
                            }

                            p1.Z = 0;
                            p2.Z = 0;
                            ptBase.Z = 0;

                            for (j = 0; j < Os.Count; j++)
                            {
                                SingPts.Clear();
                                p1.X = Os[j].P1.X;
                                p1.Y = Os[j].P1.Y;
                                p2.X = Os[j].P2.X;
                                p2.Y = Os[j].P2.Y;
                                ptBase.X = Os[j].BP.X;
                                ptBase.Y = Os[j].BP.Y;

                                // Only lists with at least two elements are cut into dashes; a
                                // single element draws the piece whole.
                                if (patternDataItems[iii].lines.Count > 1)
                                {
                                    HatchLine(dashLines, p1, p2, ptBase, SingPts);
                                    // Charges 24 per dash point.
                                    IncLinesLimit(24 * SingPts.Count);
                                    for (k = 0; k < SingPts.Count; k++)
                                    {
                                        parsedLines.Add(SingPts[k]);
                                    }
                                }
                                else
                                {
                                    p = p1;
                                    parsedLines.Add(p);
                                    p = p2;
                                    parsedLines.Add(p);
                                }
                            }
                        }
                    }
                    else
                    {
                        // For a continuous pattern, each inside piece is added as its two
                        // endpoints with Z = 0.
                        for (j = 0; j < Os.Count; j++)
                        {
                            ptCenter = new DPoint();
                            ptCenter.X = Os[j].P1.X;
                            ptCenter.Y = Os[j].P1.Y;
                            ptCenter.Z = 0;
                            parsedLines.Add(ptCenter);

                            ptCenter = new DPoint();
                            ptCenter.X = Os[j].P2.X;
                            ptCenter.Y = Os[j].P2.Y;
                            ptCenter.Z = 0;
                            parsedLines.Add(ptCenter);
                        }
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                Os.Clear();
                gLinesIntersections.Clear();
                SingPts.Clear();
                arPts.Clear();

                Os = null;
                gLinesIntersections = null;
                SingPts = null;
                arPts = null;
            }

        }

    }
}
