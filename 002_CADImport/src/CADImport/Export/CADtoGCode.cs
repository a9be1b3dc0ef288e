/*
 * Converts the entities of a CAD image's current layout into G-code text for a mill or for a
 * switched tool such as a laser, appending lines to FCode. CreateCode writes a header and flattens
 * the layout through getGcElements and getinsTransformedEnts. It then repeatedly takes the path
 * whose end lies nearest the current tool position from getNearestItemCode and emits it through
 * LineTo, ArcTo, CircleTo or HelixTo. getNearestItemCode sets FFirstNoInversion, the traversal
 * direction read by every drawing method, and CreateCode sets _first, which decides whether a path
 * begins with a rapid G0 approach and a tool enable. Written coordinates are rounded to Precision
 * and shifted by FZeroPoint, which only the ZeroPointID setter computes from the cached extents
 * and ZeroPointOffset, so Image and ZeroPointOffset must be set before ZeroPointID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace CADImport.Export
{
    /// <summary>The class implements convertor from CAD to NC(numerical control).</summary>
    public partial class CADtoGCode
    {
        /// <summary>
        /// Source image; its extents are cached in FImageExtents each time it is assigned.
        /// </summary>
        private CADImage FImage;
        /// <summary>
        /// Output buffer; lines are only appended and never cleared, so a second CreateCode call on
        /// one instance appends a second program after the first.
        /// </summary>
        private StringBuilder FCode;
        private int FFeedOnZ;
        private int FFeedOnXY;
        private double FDepartureOnZ;
        private double FDepthOnZ;
        /// <summary>
        /// Character that replaces every ',' in lines written with formatting, turning
        /// comma-decimal culture output such as "X1,5" into "X1.5".
        /// </summary>
        private char FDecimalSeparator = '.';
        /// <summary>
        /// Decimal places passed to Math.Round for all coordinates; also sets the point-equality
        /// tolerance 10^-FPrecision.
        /// </summary>
        private int FPrecision;
        /// <summary>
        /// Count of lines written while the registration level is below 1; CreateCode does not
        /// reset it.
        /// </summary>
        private ulong _N;
        private int FSpindleSpeed;
        /// <summary>
        /// Set to true by CreateCode only just before its final DisableTool, which makes that call
        /// skip the G4 dwell.
        /// </summary>
        private bool FEnableSpindle;
        private string FToolOnCommand;
        private string FToolOffCommand;
        private string FToolStartComand;
        private string FToolEndComand;
        private int FDelay;
        private GcodeMachineTypeID FMachineType;
        /// <summary>
        /// Set by UstWrite_ once the 50-line limit is exceeded; CreateCode checks it after each
        /// path and stops the loop.
        /// </summary>
        private bool FEndWork;
        private bool FUseIJNotationForArcs;
        private bool FEntityLayerComment;
        private bool FCommentsTurnOn;
        private bool FUseLaserPower;
        /// <summary>
        /// True when the next path cannot continue from the tool's current position, so the drawing
        /// method must emit a G0 to its start and enable the tool again.
        /// </summary>
        private bool _first = true;
        /// <summary>
        /// Direction chosen by getNearestItemCode: true runs a path in stored order, false runs it
        /// from its last point back to its first.
        /// </summary>
        private bool FFirstNoInversion;
        private int FLaserPower;
        private GCodeZeroPointID FZeroPointID;
        /// <summary>
        /// Extents captured when the image is assigned; the ZeroPointID setter reads the corners
        /// from here.
        /// </summary>
        private DRect FImageExtents;
        private CAD2DPoint FOffsetPoint;
        /// <summary>
        /// Translation added to every written X and Y.
        /// </summary>
        private CAD2DPoint FZeroPoint;
        /// <summary>Gets or sets zero point coordinates.</summary>
        public CAD2DPoint ZeroPointOffset
        {
            get { return FOffsetPoint; }
            // Only the ZeroPointID setter reads this value, so a change made afterwards has no
            // effect until ZeroPointID is assigned again.
            set { FOffsetPoint = value; }
        }

        /// <summary>Create instance <see cref="CADtoGCode"/> class.</summary>
        /// <param name="Image">Source image.
        /// Need to call the function CADImage.GetExtents.</param>
        public CADtoGCode(CADImage Image)
        {
            FCode = new StringBuilder();
            FImage = Image;
            // GetExtents runs first so that the Extents value read on the next line is computed
            // for this image.
            FImage.GetExtents();
            FImageExtents = FImage.Extents;
            _N = 0;
            FOffsetPoint = CAD2DPoint.Empty;
        }

        #region Properties

        /// <summary>Gets or sets a feed on the Z axis.</summary>
        public int FeedOnZ
        {
            get { return FFeedOnZ; }
            set { FFeedOnZ = value; }
        }

        /// <summary>Gets or sets a feed on the XY axis.</summary>
        public int FeedOnXY
        {
            get { return FFeedOnXY; }
            set { FFeedOnXY = value; }
        }

        /// <summary>Gets or sets the height.</summary>
        public double DepartureOnZ
        {
            get { return FDepartureOnZ; }
            set { FDepartureOnZ = value; }
        }

        /// <summary>Gets source image.</summary>
        public CADImage Image
        {
            get { return FImage; }
            set
            {
                FImage = value;
                // Extents are refreshed here but FZeroPoint is not, so ZeroPointID must be
                // assigned again after a new image for a corner-based zero point to follow it.
                FImage.GetExtents();
                FImageExtents = FImage.Extents;
            }
        }

        /// <summary>Gets or sets the number of decimal places in the coordinates.</summary>
        public int Precision
        {
            get { return FPrecision; }
            set
            {
                // Clamped to 0..15, the digit range Math.Round(double, int) accepts; for example
                // 20 becomes 15 and -2 becomes 0.
                if (value < 0) FPrecision = 0;
                else if (value > 15) FPrecision = 15;
                else FPrecision = value;
            }
        }

        /// <summary>Gets generated code. To string, you must use the function ToString.</summary>
        public StringBuilder Code
        {
            // The live builder is returned, so text appended by later CreateCode calls also
            // appears in it.
            get { return FCode; }
        }

        /// <summary>Gets or sets the depth on the Z coordinate.</summary>
        public double DepthOnZ
        {
            get { return FDepthOnZ; }
            set { FDepthOnZ = value; }
        }

        /// <summary>Gets or sets a value indicating that is used I J notation for arcs.</summary>
        public bool UseIJNotationForArcs
        {
            get { return FUseIJNotationForArcs; }
            set { FUseIJNotationForArcs = value; }
        }

        /// <summary>Gets or sets the speed of the tool.</summary>
        public int SpindleSpeed
        {
            get { return FSpindleSpeed; }
            set { FSpindleSpeed = value; }
        }

        /// <summary>Gets or sets the command on the tool.</summary>
        public string ToolOnCommand
        {
            get { return FToolOnCommand; }
            set { FToolOnCommand = value; }
        }

        /// <summary>Gets or sets the command off the tool.</summary>
        public string ToolOffCommand
        {
            get { return FToolOffCommand; }
            set { FToolOffCommand = value; }
        }

        /// <summary>Gets or sets the type of the postprocessor.</summary>
        /// <seealso cref="GcodeMachineTypeID"/>
        public GcodeMachineTypeID MachineType
        {
            get { return FMachineType; }
            set { FMachineType = value; }
        }

        /// <summary>Gets or sets the comand for start work.</summary>
        public string StartCommand
        {
            get { return FToolStartComand; }
            set { FToolStartComand = value; }
        }

        /// <summary>Gets or sets the comand for end work.</summary>
        public string EndCommand
        {
            get { return FToolEndComand; }
            set { FToolEndComand = value; }
        }

        /// <summary>Gets or sets delay time in milliseconds (for laser - heating).</summary>
        public int Delay
        {
            get { return FDelay; }
            set { FDelay = value; }
        }

        /// <summary>Gets or sets a value indicating the separator of the decimal part.</summary>
        public char DecimalSeparator
        {
            get { return FDecimalSeparator; }
            set { FDecimalSeparator = value; }
        }

        /// <summary>Gets or sets a value indicating that is included in the source code layer name entity.</summary>
        public bool EntityLayerComment
        {
            get { return FEntityLayerComment; }
            set { FEntityLayerComment = value; }
        }

        /// <summary>Gets or sets a value indicating whether is included in the source code comments.</summary>
        public bool CommentsTurnOn
        {
            get { return FCommentsTurnOn; }
            set { FCommentsTurnOn = value; }
        }

        /// <summary>Gets or sets a value indicating whether is used power for the light tool.</summary>
        public bool UseLaserPower
        {
            get { return FUseLaserPower; }
            set { FUseLaserPower = value; }
        }

        /// <summary>Gets or sets the starting point machining.</summary>
        public GCodeZeroPointID ZeroPointID
        {
            get { return FZeroPointID; }
            set
            {
                // FZeroPoint becomes the negated chosen corner, so adding it measures coordinates
                // from that corner; with a zero offset and extents left 10, bottom 20,
                // zpBottomLeft maps (10,20) to (0,0) and (15,25) to (5,5).
                switch (value)
                {
                    case GCodeZeroPointID.zpCADZero:
                        FZeroPoint = CAD2DPoint.Empty;
                        break;

                    case GCodeZeroPointID.zpTopLeft:
                        FZeroPoint = CAD2DPoint.Empty - new CAD2DPoint(FImageExtents.TopLeft);
                        break;

                    case GCodeZeroPointID.zpTopRight:
                        FZeroPoint = CAD2DPoint.Empty - new CAD2DPoint(FImageExtents.right, FImageExtents.top);
                        break;

                    case GCodeZeroPointID.zpBottomRight:
                        FZeroPoint = CAD2DPoint.Empty - new CAD2DPoint(FImageExtents.BottomRight);
                        break;

                    case GCodeZeroPointID.zpBottomLeft:
                        FZeroPoint = CAD2DPoint.Empty - new CAD2DPoint(FImageExtents.left, FImageExtents.bottom);
                        break;
                }
                // The offset is subtracted after the corner, so written coordinates equal point
                // minus corner minus ZeroPointOffset, using the offset as it stands at this
                // moment.
                FZeroPoint -= FOffsetPoint;
                FZeroPointID = value;
            }
        }

        /// <summary>Gets or sets the power of the laser (the amount of milliwatts).</summary>
        public int LaserPower
        {
            get { return FLaserPower; }
            set { FLaserPower = value; }
        }

        #endregion Properties

        /// <summary>
        /// Writes a polyline as a chain of G-code moves in the direction given by
        /// FFirstNoInversion, beginning with TravelTo when _first is set so the tool approaches the
        /// start point.
        /// </summary>
        private void LineTo(CADPolyLine polyline)
        {
            // Move to starting point
            if (_first) TravelTo(polyline);
            string gcode;
            CADVertex v;
            int i;
            // Create GCode for the path segments
            if (FFirstNoInversion)
            {
                // v holds the last vertex actually reached and advances only when a move was
                // written, so a vertex that rounds onto the previous one is merged into the
                // following move instead of producing an empty step.
                v = polyline.Vertexes[0] as CADVertex;
                for (i = 1; i < polyline.Vertexes.Count; i++)
                {
                    gcode = StepLineTo(v, polyline.Vertexes[i] as CADVertex, true);
                    if (!string.IsNullOrEmpty(gcode))
                    {
                        UstWrite_(gcode, true);
                        v = polyline.Vertexes[i] as CADVertex;
                    }
                }
            }
            else
            {
                // A reversed run starts at the last vertex and walks back to vertex 0, which
                // matches the start point TravelTo approached.
                v = polyline.Vertexes[polyline.Vertexes.Count - 1] as CADVertex;
                for (i = polyline.Vertexes.Count - 2; i >= 0; i--)
                {
                    gcode = StepLineTo(v, polyline.Vertexes[i] as CADVertex, true);
                    if (!string.IsNullOrEmpty(gcode))
                    {
                        UstWrite_(gcode, true);
                        v = polyline.Vertexes[i] as CADVertex;
                    }
                }
            }

            // If it is a closed poly line, connect the last vertex to the first
            if (polyline.Closed)
            {
                var v1 = (CADVertex)polyline.Vertexes[0];
                var v2 = (CADVertex)polyline.Vertexes[polyline.Vertexes.Count - 1];
                // The closing move joins the last and first vertices in the current direction, and
                // its bulge comes from the last vertex in both cases; false is passed so the move
                // is written even when its rounded ends coincide.
                gcode = FFirstNoInversion ? StepLineTo(v2, v1, false) : StepLineTo(v1, v2, false);
                UstWrite_(gcode, true);
            }
        }

        /// <summary>
        /// True only when X, Y and Z scales are exactly equal, the rotation axis is exactly (0,0,1)
        /// and the rotation is 0; such inserts keep true circles, arcs and bulges, while every
        /// other insert is flattened.
        /// </summary>
        private bool IsUniformScaleInsert(CADInsert insert)
        {
            var sc = insert.Scale.X == insert.Scale.Y && insert.Scale.X == insert.Scale.Z;
            var rt = insert.RotationAxis.X == 0 && insert.RotationAxis.Y == 0 && insert.RotationAxis.Z == 1;
            var rg = insert.Rotation == 0;
            return sc && rt && rg;
        }

        private DPoint ApplyMatrix(DPoint point, CADInsert insert)
        {
            // A null insert returns the point unchanged; otherwise the insert's cached host
            // transform is applied.
            return insert == null ? point : insert.HostTransformCache.PtXMat(point);
        }

        /// <summary>
        /// Builds a transformed copy: a line keeps its two endpoints, and any other entity must be
        /// a CADPolylineBase, rebuilt as a polyline whose vertices carry only its PolyPoints, so
        /// curves arrive as straight segments; anything else returns null, which callers drop.
        /// </summary>
        private CADPenLine ApplyMatrix(CADPenLine pl, CADInsert insert)
        {
            if (pl == null || insert == null) return null;
            switch (pl.EntType)
            {
                case EntityType.Line:
                    var ln = new CADLine();
                    ln.AssignEntity(pl);
                    ln.Point = ApplyMatrix(ln.Point, insert);
                    ((CADLine)ln).Point1 = ApplyMatrix(((CADLine)ln).Point1, insert);
                    return ln;

                default:
                    var newpl = new CADPolyLine();
                    var bulgepl = pl as CADPolylineBase;
                    if (bulgepl == null) return null;
                    foreach (DPoint point in bulgepl.PolyPoints)
                    {
                        var vertex = new CADVertex();
                        vertex.Point = new DPoint(ApplyMatrix(point, insert));
                        newpl.Vertexes.Add(vertex);
                    }
                    newpl.Closed = ((CADPolylineBase)pl).Closed;
                    newpl.Loaded(FImage.Container);
                    return newpl;
            }
        }

        private CADPenLine ApplyMatrixTransform(CADPenLine pl, CADInsert insert)
        {
            if (pl == null || insert == null) return null;
            switch (pl.EntType)
            {
                case EntityType.Circle:
                case EntityType.Arc:
                    // A new object of the same runtime type is created, and its radius is the
                    // distance from the transformed center to the transformed first polyline
                    // point; because callers reach this only for uniform unrotated inserts, a
                    // radius of 2 under scale 3 becomes 6.
                    var newpl = (CADCircle)Activator.CreateInstance(pl.GetType());
                    newpl.Point = ApplyMatrix(pl.Point, insert);
                    newpl.Radius = DPoint.Distance(newpl.Point, ApplyMatrix(((CADCircle)pl).PolyPointsValue[0], insert));
                    // Start and end angles are copied unchanged, since no rotation applies on this
                    // path.
                    if (pl.EntType == EntityType.Arc)
                    {
                        ((CADArc)newpl).EndParamValue = ((CADArc)pl).EndParamValue;
                        ((CADArc)newpl).StartParamValue = ((CADArc)pl).StartParamValue;
                    }
                    newpl.Loaded(FImage.Container);
                    return newpl;

                case EntityType.Polyline:
                case EntityType.LWPolyline:
                    var newpoly = new CADPolyLine();
                    foreach (CADVertex vertex in ((CADPolyLine)pl).Vertexes)
                    {
                        var newVertex = new CADVertex();
                        newVertex.Point = new DPoint(ApplyMatrix(vertex.PointValue, insert));
                        // Bulge values are copied as they are, so each segment keeps its arc angle
                        // after the points move.
                        newVertex.BulgeValue = vertex.BulgeValue;
                        newpoly.Vertexes.Add(newVertex);
                    }
                    newpoly.Closed = ((CADPolylineBase)pl).Closed;
                    newpoly.Loaded(FImage.Container);
                    return newpoly;

                default:
                    // Lines, splines and other types fall back to the pointwise ApplyMatrix.
                    return ApplyMatrix(pl, insert);
            }
        }

        /// <summary>
        /// Two points count as equal when both X and Y differ by less than 10^-FPrecision; with
        /// Precision 3 that means less than 0.001.
        /// </summary>
        private bool PointsIsEquals(DPoint p1, DPoint p2)
        {
            return Math.Abs(p1.X - p2.X) < 1 / Math.Pow(10, FPrecision) && Math.Abs(p1.Y - p2.Y) < 1 / Math.Pow(10, FPrecision);
        }

        /// <summary>
        /// Returns one G-code move from v1 to v2 after rounding both to Precision, or an empty
        /// string when useNotationArc is set and the rounded points coincide, in which case LineTo
        /// skips the step.
        /// </summary>
        private string StepLineTo(CADVertex v1, CADVertex v2, bool useNotationArc)
        {
            var p1 = new DPoint(Math.Round(v1.PointValue.X, FPrecision), Math.Round(v1.PointValue.Y, FPrecision), 0);
            var p2 = new DPoint(Math.Round(v2.PointValue.X, FPrecision), Math.Round(v2.PointValue.Y, FPrecision), 0);
            if (useNotationArc && PointsIsEquals(p1, p2)) return string.Empty;
            var str = string.Empty;
            // The bulge belongs to the vertex that starts the segment in stored order: v1 on a
            // forward run, v2 on a reversed run.
            var vertex = FFirstNoInversion ? v1 : v2;
            if (vertex.Bulge == 0)
            {
                str = "G1 ";
                // Only the axes that change are written, each shifted by FZeroPoint; with a zero
                // shift, (1,2) to (4,2) gives "G1 X4 ".
                if (p1.X != p2.X) str += "X" + (p2.X + FZeroPoint.X) + " ";
                if (p1.Y != p2.Y) str += "Y" + (p2.Y + FZeroPoint.Y);
            }
            else
            {
                // A reversed run flips the arc's sense, so the test is mirrored: a forward
                // negative bulge or a reversed positive bulge sets isGZIP, which ArcTo receives as
                // clockwise = false.
                var isGZIP = (FFirstNoInversion && vertex.Bulge < 0) || (!FFirstNoInversion && vertex.Bulge > 0);
                // The arc is always built in stored vertex order; direction reaches ArcTo only
                // through its clockwise flag.
                var tempArc = FFirstNoInversion ? CADArc.CreateArcFromVertexes(v1, v2) : CADArc.CreateArcFromVertexes(v2, v1);
                str += ArcTo(tempArc, !isGZIP, FUseIJNotationForArcs);
            }
            return str;
        }

        /// <summary>
        /// Appends one line to FCode and replaces commas with FDecimalSeparator when useformat is
        /// set; below registration level 1 every call is counted, and from the 51st call on nothing
        /// is written and FEndWork is set.
        /// </summary>
        private void UstWrite_(string s, bool useformat)
        {
            // if too many lines code(for a trial version)
            if (Protection.registrationLevel < 1)
            {
                _N++;
                if (_N > 50)
                {
                    FEndWork = true;
                    return;
                }
            }
            if (useformat) FCode.AppendLine(s.Replace(',', FDecimalSeparator));
            else FCode.AppendLine(s);
        }

        /// <summary>
        /// Writes the entity's layer name as a parenthesized comment straight into FCode, so the
        /// line is neither counted nor reformatted by UstWrite_.
        /// </summary>
        private void AppendLayerCommentLine(CADEntity sender)
        {
            FCode.AppendLine("(Layer " + sender.Layer.Name + ")");
        }

        /// <summary>
        /// Non-mill machines get the configured on command, plus M10 Q with LaserPower when
        /// UseLaserPower is set; mills plunge instead, setting the Z feed, moving G1 to DepthOnZ,
        /// then restoring the XY feed for cutting.
        /// </summary>
        private void EnableTool()
        {
            if (FMachineType != GcodeMachineTypeID.mtMill)
            {
                UstWrite_(FToolOnCommand, false);
                if (UseLaserPower) UstWrite_("M10 Q" + LaserPower, false);
            }
            else
            {
                UstWrite_("F" + FFeedOnZ, true);
                UstWrite_("G1 Z" + FDepthOnZ, true);
                UstWrite_("F" + FFeedOnXY, true);
            }
        }

        /// <summary>
        /// Reverses EnableTool: M11 and the off command, or on mills a rapid retract to
        /// DepartureOnZ; a G4 P dwell of Delay follows between paths, but not in CreateCode's final
        /// call, where FEnableSpindle is true.
        /// </summary>
        private void DisableTool()
        {
            if (FMachineType != GcodeMachineTypeID.mtMill)
            {
                if (UseLaserPower) UstWrite_("M11 ", false);
                UstWrite_(FToolOffCommand, false);
            }
            else UstWrite_("G0 Z" + FDepartureOnZ, true);
            if (FDelay > 0 && !FEnableSpindle) UstWrite_("G4 P" + FDelay, true);
        }

        /// <summary>
        /// Writes a standalone arc entity, approaching its start on a forward run or its end on a
        /// reversed one when _first is set; FFirstNoInversion is passed as the clockwise flag, so a
        /// forward run emits G3 to EndPoint and a reversed run G2 to StartPoint.
        /// </summary>
        private void ArcTo(CADArc arc)
        {
            // Move to arc starting point
            if (_first)
            {
                UstWrite_("G0 " + PointAsString(FFirstNoInversion ? arc.StartPoint : arc.EndPoint, FPrecision), true);
                EnableTool();
            }

            UstWrite_(ArcTo(arc, FFirstNoInversion, FUseIJNotationForArcs), true);
        }

        /// <summary>
        /// Builds an arc move: clockwise true gives G3 to the arc's EndPoint, false gives G2 to its
        /// StartPoint, followed by either I/J center offsets or a signed radius.
        /// </summary>
        private string ArcTo(CADArc arc, bool clockwise, bool useIJnotation)
        {
            var start = arc.StartPoint;
            var end = arc.EndPoint;
            var cen = arc.Point;

            var gi = clockwise ? "G3 " + PointAsString(arc.EndPoint, FPrecision) : "G2 " + PointAsString(arc.StartPoint, FPrecision);
            if (useIJnotation)
            {
                var distStart = Math.Round(start.X - cen.X, FPrecision);
                var distEnd = Math.Round(end.X - cen.X, FPrecision);
                var distStartY = Math.Round(start.Y - cen.Y, FPrecision);
                var distEndY = Math.Round(end.Y - cen.Y, FPrecision);

                if (distStart != distEnd || distStartY != distEndY)
                {
                    if (!clockwise)
                    {
                        CADConst.Swap(ref distStart, ref distEnd);
                        CADConst.Swap(ref distStartY, ref distEndY);
                    }
                    gi += " I" + (-distStart);
                    gi += " J" + (-distStartY);
                }
            }
            else
            {
                // Add the radius of the circle
                gi += " R";
                // A negative R selects the longer of the two possible arcs, the G-code convention
                // for sweeps over 180 degrees, decided by IsLargeArc.
                if (IsLargeArc(arc)) gi += "-";
                gi += Math.Round(DPoint.Distance(arc.StartPoint, arc.Point), FPrecision);
            }
            return gi;
        }

        /// <summary>
        /// Writes a helix as straight G1 moves through its fit points, and only when IsByAngles is
        /// set; the points already carry the zero-point shift and rounding from GetPointForHelix.
        /// </summary>
        private void HelixTo(CADHelix helix)
        {
            if (helix.IsByAngles && helix.IsByAngles)
            {
                string s;
                var points = GetPointForHelix(helix);
                if (_first)
                {
                    s = "X" + points[0].X + "Y" + points[0].Y;
                    UstWrite_("G0 " + s, true);
                    EnableTool();
                }
                for (var i = 1; i < points.Count; i++)
                {
                    s = "X" + points[i].X + " Y" + points[i].Y;
                    UstWrite_("G1 " + s, true);
                }
            }
        }

        /// <summary>
        /// Returns the rounded, zero-point-shifted fit points of a helix with consecutive
        /// duplicates dropped; for any other entity type the list is empty.
        /// </summary>
        private List<DPoint> GetPointForHelix(CADEntity helix)
        {
            var points = new List<DPoint>();
            if (helix.EntType == EntityType.Helix)
            {
                DPoint pt, nextPoint;
                var he = helix as CADHelix;
                // FFirstNoInversion here is whatever the previously selected path left, because
                // getNearestItemCode does not handle helices; when it is false the Fit list is
                // reversed in place, which changes the helix entity itself.
                if (_first)
                {
                    // if helix generated from trace of solid then point order in polyline is reversed
                    pt = FFirstNoInversion ? he.Fit[0] : he.Fit[he.Fit.Count - 1];
                    pt = AddOffsetPoint(pt);
                    points.Add(pt);
                    if (!FFirstNoInversion) he.Fit.Reverse();
                }
                else
                {
                    pt = AddOffsetPoint(he.Fit[0]);
                    points.Add(pt);
                }
                for (var i = 1; i < he.FitCount; i++)
                {
                    nextPoint = AddOffsetPoint(he.Fit[i]);
                    // The comparison is made on rounded points, so fit points closer together than
                    // one precision step are skipped.
                    if (!nextPoint.Equals(pt))
                    {
                        points.Add(nextPoint);
                        pt = nextPoint;
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// Adds FZeroPoint and rounds to Precision; with a zero shift and Precision 2, (1.23456, 2)
        /// becomes (1.23, 2).
        /// </summary>
        private DPoint AddOffsetPoint(DPoint inPoint)
        {
            return new DPoint(Math.Round(inPoint.X + FZeroPoint.X, Precision), Math.Round(inPoint.Y + FZeroPoint.Y, Precision), 0);
        }
        /// <summary>
        /// Writes a circle as one G3 full-circle move back to its first polyline point, and an
        /// ellipse as G1 moves through its polyline points; after an approach move, i starts at 1
        /// so the point just reached is not repeated.
        /// </summary>
        private void CircleTo(CADCircle circle)
        {
            // Move to circle starting point
            int i = 0;
            if (_first)
            {
                UstWrite_("G0 " + PointAsString(FFirstNoInversion ? circle.PolyPoints[0] : circle.PolyPoints[circle.PolyPoints.Count - 1], FPrecision), true);
                EnableTool();
                i++;
            }
            if (circle.EntType == EntityType.Circle)
            {
                // Create GCode for the full circle vectors
                var sLine = "G3 " + PointAsString(circle.PolyPoints[0], FPrecision);
                // I/J or R are measured from the first stored polyline point to the center; a
                // point (5,0) with center (0,0) gives I-5 J0, or R5.
                var @from = circle.PolyPointsValue[0];
                var to = circle.Point;
                if (FUseIJNotationForArcs)
                {
                    sLine += " I" + (-Math.Round(from.X - to.X, FPrecision));
                    sLine += " J" + (-Math.Round(from.Y - to.Y, FPrecision));
                }
                else sLine += " R" + Math.Round(DPoint.Distance(from, to), FPrecision);

                UstWrite_(sLine, true);
            }
            else
                for (; i < circle.PolyPoints.Count; i++)
                    UstWrite_("G1 " + PointAsString(circle.PolyPoints[i], FPrecision), true);
        }

        /// <summary>
        /// Params are in degrees, and the sweep counts as large when it exceeds 180 either directly
        /// (start 10, end 250 gives 240) or across 0 when the end is below the start (start 300,
        /// end 150 gives 360-300+150 = 210).
        /// </summary>
        private bool IsLargeArc(CADArc arc)
        {
            if (arc.EndParam - arc.StartParam > 180 && arc.EndParam > arc.StartParam)
                return true;
            if (arc.EndParam < arc.StartParam && 360 - arc.StartParam + arc.EndParam > 180)
                return true;
            return false;
        }

        /// <summary>
        /// Rapid-moves to the polyline's first point in the current direction, vertex 0 on a
        /// forward run and the last vertex on a reversed one, then enables the tool.
        /// </summary>
        private void TravelTo(CADPolyLine polyline)
        {
            var firstPoint = FFirstNoInversion ? ((CADVertex)polyline.Vertexes[0]).Point :
                                                ((CADVertex)polyline.Vertexes[polyline.Vertexes.Count - 1]).Point;
            UstWrite_("G0 " + PointAsString(firstPoint, Precision), true);
            EnableTool();
        }

        /// <summary>
        /// Formats "X.. Y.." with the zero point added and rounding to prec; commas from the
        /// current culture are replaced later by UstWrite_.
        /// </summary>
        private string PointAsString(DPoint p, int prec)
        {
            return "X" + Math.Round(p.X + FZeroPoint.X, prec) + " Y" + Math.Round(p.Y + FZeroPoint.Y, prec);
        }

        /// <summary>
        /// Flattens an insert into transformed pen entities: a frozen layer gives an empty list,
        /// entities rejected by CkeckRect are dropped, nested inserts are expanded recursively, and
        /// Text and MText are gathered for separate conversion.
        /// </summary>
        private List<CADPenLine> getinsTransformedEnts(CADInsert insert)
        {
            var entlist = new List<CADPenLine>();
            if (insert.Layer.Frozen) return entlist;
            var blockents = new CADCollection<CADEntity>(insert.Block.Entities);

            var insents = new CADCollection<CADEntity>();
            var for_remove = new CADCollection<CADEntity>();
            // separate block entity collection to primitive entities and inserts/hatches for futher
            // processing
            var textents = new CADEntityCollection();
            for (var i = 0; i < blockents.Count; i++)
            {
                var entity = blockents[i];
                if (!FImage.Painter.CkeckRect(entity, insert, false)) for_remove.Add(entity);
                else if (entity.IsInsert)
                {
                    var xins = entity as CADInsert;
                    var enttmp = getinsTransformedEnts(xins);
                    // The nested insert is removed and replaced by its flattened entities, which
                    // then pass through this insert's transform as well.
                    for_remove.Add(xins);
                    foreach (var e in enttmp) if (e != null) insents.Add(e);
                }
                else
                {
                    if (entity.EntType == EntityType.Text || entity.EntType == EntityType.MText) textents.Add(entity);
                }
            }
            // Removal is done after the loop so the indices stay valid while iterating.
            foreach (var entity in for_remove) blockents.Remove(entity);

            // processed entities (were found with inserts or hatches in subblock) from subblock to
            // current block collection
            blockents.AddRange(insents);

            // Text entities are converted by the collection overload of getinsTransformedEnts, and
            // their results are added like any other entity.
            var tmpl = getinsTransformedEnts(textents);
            foreach (var e in tmpl) blockents.Add(e);

            // Uniform unrotated inserts keep circles, arcs and bulges through
            // ApplyMatrixTransform; others go through ApplyMatrix, which turns curves into
            // straight-segment polylines. Null results are skipped in both branches.
            if (IsUniformScaleInsert(insert))
            {
                foreach (var entity in blockents)
                {
                    var pl = entity as CADPenLine;
                    var en = ApplyMatrixTransform(pl, insert);
                    if (en != null)
                        entlist.Add(en);
                }
            }
            else
            {
                foreach (var entity in blockents)
                {
                    var pl = entity as CADPenLine;
                    var en = ApplyMatrix(pl, insert);
                    if (en != null)
                        entlist.Add(en);
                }
            }

            return entlist;
        }

        /// <summary>
        /// Builds the flat path list for CreateCode: text first through the collection overload,
        /// then a second pass that skips frozen layers, expands inserts, and keeps pen entities on
        /// used layers.
        /// </summary>
        private List<CADPenLine> getGcElements(CADEntityCollection textEntities)
        {
            var listRes = new List<CADPenLine>();
            var gc1 = new CADEntityCollection();
            foreach (var entity in textEntities)
            {
                if (entity.EntType == EntityType.Text || entity.EntType == EntityType.MText)
                {
                    gc1.Add(entity);
                }
            }
            listRes.AddRange(getinsTransformedEnts(gc1));

            foreach (var entity in textEntities)
            {
                if (entity.Layer.Frozen) continue;
                switch (entity.EntType)
                {
                    case EntityType.Insert:
                        var inss = entity as CADInsert;
                        listRes.AddRange(getinsTransformedEnts(inss));
                        break;

                    default:
                        var ent = entity as CADPenLine;
                        if (ent != null && ent.Layer.Used)
                        {
                            // If we have a spline path we need to convert it into some line segments
                            if (ent.EntType == EntityType.Spline)
                            {
                                // The spline is replaced by a polyline through its PolyPoints with
                                // zero bulge, so it is cut as straight segments.
                                var pl = new CADPolyLine();
                                foreach (DPoint p in ((CADSpline)ent).PolyPoints)
                                {
                                    var vert = new CADVertex();
                                    vert.Point = p;
                                    vert.Bulge = 0;
                                    pl.AddEntity(vert);
                                }
                                pl.Loaded(FImage.Container);
                                ent = pl;
                            }

                            // Polylines with fewer than two points are dropped; every other
                            // surviving entity is kept.
                            if (ent != null && (!(ent is CADPolyLine) || ((CADPolyLine)ent).PolyPoints.Count >= 2))
                            {
                                listRes.Add(ent);
                            }
                        }

                        break;
                }
            }
            return listRes;
        }

        /// <summary>Create GCode.</summary>
        public void CreateCode()
        {
            // Header: a notice line below registration level 1, then the start command, the XY
            // feed, and the spindle speed on mills.
            if (Protection.registrationLevel < 1) UstWrite_("(Trial version CAD.NET - www.vendor.example)", false);
            UstWrite_(FToolStartComand, false);
            UstWrite_("F" + FFeedOnXY, true);
            if (FMachineType == GcodeMachineTypeID.mtMill) UstWrite_("S " + FSpindleSpeed, true);
            // Collect polygonal path collection from sketch (many layers)
            List<CADPenLine> citems = getGcElements(FImage.CurrentLayout.Entities);

            // Building code algorithm starts from the initial position point (0,0). The initial position
            // changes depending on the selected path. By default initial point equals (0,0).
            DPoint pt;
            // pt is the tool position passed by ref to getNearestItemCode, which moves it to the
            // chosen path's start; lastPt is where the previous path ended.
            pt = default(DPoint);
            CADPenLine pi;
            DPoint lastPt;
            lastPt = default(DPoint);
            // flag marks the first path: no tool has been enabled yet, so no DisableTool precedes
            // it, and it always gets an approach move.
            var flag = true;
            FEnableSpindle = false;
            // Continue as long as they have undrawn lines
            while (citems.Count != 0)
            {
                // from citems get one nearest path
                pi = getNearestItemCode(ref pt, citems);
                if (CommentsTurnOn) AppendLayerCommentLine(pi);
                // Check for node tool stop at one path
                _first = DPoint.Distance(pt, lastPt) > 1 / Math.Pow(10, FPrecision) | flag;
                if (_first && !flag) DisableTool();
                // Create GCode for the path segments
                switch (pi.EntType)
                {
                    case EntityType.Polyline:
                    case EntityType.LWPolyline:
                        var p = pi as CADPolyLine;
                        // End point of the run: vertex 0 for an open polyline run in reverse, the
                        // last vertex otherwise.
                        var newpt = !FFirstNoInversion && !p.Closed ? ((CADVertex)p.Vertexes[0]).Point :
                                                                     ((CADVertex)p.Vertexes[p.Vertexes.Count - 1]).Point;
                        LineTo(p);
                        pt = newpt;
                        lastPt = newpt;
                        break;

                    case EntityType.Line:
                        var ls = pi as CADLine;
                        var ptLine1 = FFirstNoInversion ? ls.Point1 : ls.Point;
                        // The line becomes a two-vertex polyline from Point to Point1 so LineTo
                        // handles direction and approach; it ends at Point1 on a forward run and
                        // at Point on a reversed one.
                        var plTmp = new CADPolyLine();
                        var v1 = new CADVertex();
                        v1.Point = new DPoint(ls.Point);
                        var v2 = new CADVertex();
                        v2.Point = new DPoint(ls.Point1);
                        plTmp.Vertexes.Add(v1);
                        plTmp.Vertexes.Add(v2);
                        LineTo(plTmp);
                        pt = ptLine1;
                        lastPt = ptLine1;
                        break;

                    case EntityType.Arc:
                        var arc = pi as CADArc;
                        var newptArc = FFirstNoInversion ? arc.EndPoint : arc.StartPoint;
                        ArcTo(arc);
                        pt = newptArc;
                        lastPt = newptArc;
                        break;

                    case EntityType.Circle:
                    case EntityType.Ellipse:
                        var circ = pi as CADCircle;
                        CircleTo(circ);
                        // A circle ends where it began, at its first polyline point; an ellipse
                        // ends at its last polyline point.
                        pt = circ.EntType == EntityType.Circle ? circ.PolyPoints[0] : circ.PolyPoints[circ.PolyPoints.Count - 1];
                        lastPt = pt;
                        break;

                    case EntityType.Helix:
                        var hx = pi as CADHelix;
                        HelixTo(hx);
                        // pt moves only for helices that produced output, taking the last point of
                        // the possibly reversed Fit list; like the other cases it stays in drawing
                        // coordinates, without FZeroPoint.
                        if (hx.IsByAngles && hx.FitCount > 0)
                        {
                            pt = hx.Fit[hx.Fit.Count - 1];
                            lastPt = pt;
                        }
                        break;

                    case EntityType.Solid:
                        // Solids write nothing but are still removed from the list below.
                        break;
                }
                flag = false;
                // Removing the drawn path means each item is handled once, so the loop ends when
                // the list is empty.
                citems.Remove(pi);
                // if too many lines code(for a trial version)
                if (FEndWork)
                {
                    CADConst.ShowMessageBox("G-code maximum 50 rows!", "CAD .NET", CADConst.MsgBoxIconEx.Exclamation);
                    break;
                }
            }
            // Set before the final DisableTool so no dwell follows the last path.
            FEnableSpindle = true;
            DisableTool();
            UstWrite_(FToolEndComand, false);
        }

        /// <summary>
        /// Greedy nearest-neighbour choice: the path with an end nearest pt wins, with the image
        /// diagonal as the starting bound, and ties go to the later item. pt moves to the chosen
        /// start; if nothing lies within the bound, the first item is returned and pt is unchanged.
        /// </summary>
        private CADPenLine getNearestItemCode(ref DPoint pt, List<CADPenLine> tmpCadentitys)
        {
            var min = DPoint.Distance(new DPoint(0, 0, 0), new DPoint(FImage.AbsWidth, FImage.AbsHeight, 0));
            var citem = tmpCadentitys[0];
            var earlyPt = pt;
            for (var i = 0; i < tmpCadentitys.Count; i++)
            {
                double dFirst, dLast;
                bool inverse;
                switch (tmpCadentitys[i].EntType)
                {
                    case EntityType.Polyline:
                    case EntityType.LWPolyline:
                        var p = tmpCadentitys[i] as CADPolyLine;
                        if (p == null) continue;
                        dFirst = DPoint.Distance(earlyPt, ((CADVertex)p.Vertexes[0]).Point);
                        dLast = DPoint.Distance(earlyPt, ((CADVertex)p.Vertexes[p.Vertexes.Count - 1]).Point);
                        if (dFirst > min && dLast > min) continue;
                        // The stored start wins only when strictly nearer, so equal distances give
                        // a reversed run; from (0,0), a line (5,0)-(1,0) gives dFirst 5 and dLast
                        // 1, so it runs from (1,0) with FFirstNoInversion false.
                        FFirstNoInversion = inverse = dFirst < dLast;
                        if (inverse)
                        {
                            min = dFirst;
                            pt = ((CADVertex)p.Vertexes[0]).Point;
                        }
                        else
                        {
                            min = dLast;
                            pt = ((CADVertex)p.Vertexes[p.Vertexes.Count - 1]).Point;
                        }
                        citem = p;
                        break;

                    case EntityType.Line:
                        var l = tmpCadentitys[i] as CADLine;
                        dFirst = DPoint.Distance(earlyPt, l.Point);
                        dLast = DPoint.Distance(earlyPt, l.Point1);
                        if (dFirst > min && dLast > min) continue;
                        FFirstNoInversion = inverse = dFirst < dLast;
                        if (inverse)
                        {
                            min = dFirst;
                            pt = l.Point;
                        }
                        else
                        {
                            min = dLast;
                            pt = l.Point1;
                        }
                        citem = l;
                        break;

                    case EntityType.Arc:
                        var aS = tmpCadentitys[i] as CADArc;
                        dFirst = DPoint.Distance(earlyPt, aS.StartPoint);
                        dLast = DPoint.Distance(earlyPt, aS.EndPoint);
                        if (dFirst > min && dLast > min) continue;
                        FFirstNoInversion = inverse = dFirst < dLast;
                        if (inverse)
                        {
                            min = dFirst;
                            pt = aS.StartPoint;
                        }
                        else
                        {
                            min = dLast;
                            pt = aS.EndPoint;
                        }
                        citem = aS;
                        break;

                    case EntityType.Circle:
                    case EntityType.Ellipse:
                        var e = tmpCadentitys[i] as CADCircle;
                        // Circles and ellipses are judged only by their first polyline point and
                        // leave FFirstNoInversion unchanged.
                        var dPt = DPoint.Distance(earlyPt, e.PolyPoints[0]);
                        if (dPt > min) continue;
                        min = dPt;
                        pt = e.PolyPoints[0];
                        citem = e;
                        break;
                }
            }
            return citem; // Return the nearest path
        }
    }
}
