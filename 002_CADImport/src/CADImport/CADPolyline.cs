/*
 * Turns a list of CADVertex children into drawable geometry: the traced outline in pointsPolyLine,
 * with bulged segments split into arc points; line-type pattern points in pointsDotted; CADLine
 * and CADArc segment entities in import mode; face index groups for polyface meshes; and
 * width-outline points in arrows. SetNormal and ReloadPolyPoints both lead to RebuildPoly, which
 * runs BuildGeometry and then CreateArrowPoints; ApplyBox then widens the box by the arrows.
 * BuildGeometry leaves per-vertex widths in currentStartWidth/currentEndWidth for the
 * AddWidthPoints callback, and sets hardVarWidth, which AdjustParamForWidth reads afterwards.
 * BuildTriangleIndexes and AppendMeshIndexes turn mesh and polyface data into pairs of edge
 * indices.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using App.Registration;

namespace CADImport
{
   [Serializable()]

   public class CADPolyLine : CADPolylineBase
   {
      /// <summary>
      /// Width-outline points. AddWidthPoints adds them in side pairs, CalculateArrows in quads of
      /// four corners, and CalculateArcVertices in groups of four per arc step; ApplyBox expands
      /// the box to cover them.
      /// </summary>
      private CADCollection<DPoint> arrows;
      
      /// <summary>
      /// The CADVertex children; Entities and Vertexes both return this collection, and AddEntity
      /// only accepts CADVertex items into it.
      /// </summary>
      internal CADEntityCollection vertexEntities;
      internal int meshMCount;
      internal int meshNCount;
      /// <summary>
      /// When positive, the override values are what MeshM and MeshN return in place of
      /// meshMCount/meshNCount; the MeshM/MeshN setters only write the counts.
      /// </summary>
      internal int meshMOverride;
      internal int meshNOverride;
      /// <summary>
      /// Polyface data in groups of four per face vertex; positive entries are 1-based point
      /// indices, and entries of zero or below are skipped by BuildTriangleIndexes and
      /// CollectVertexPoints.
      /// </summary>
      internal List<int> polyFaceIndexList;
      /// <summary>
      /// Filled with CADLine and CADArc entities only when creator.ImportMode is ImportMode.Import;
      /// created lazily on first use.
      /// </summary>
      internal CADEntityCollection polyLineSegments;
      internal float defaultStartWidth;
      internal float defaultEndWidth;
      /// <summary>
      /// Widths of the vertex that BuildGeometry is currently processing, read back by the
      /// AddWidthPoints callback during Lines.StartePoint.
      /// </summary>
      private float currentStartWidth;
      private float currentEndWidth;
      /// <summary>
      /// Largest of the global, default and per-vertex widths, recomputed by CheckCommonVarWidth on
      /// every build.
      /// </summary>
      internal float maxWidth;
      internal double elevation;
      /// <summary>
      /// Set when either the pattern points or the vertices outnumber CADConst.PointsThreshold.
      /// </summary>
      internal bool hasExtendedPoints;
      /// <summary>
      /// Set by BuildGeometry once any default or per-vertex width is nonzero; while set,
      /// AdjustParamForWidth forces ratio to -1.
      /// </summary>
      private bool hardVarWidth;
      /// <summary>
      /// May be overwritten by CreateArrowPoints, either with a width shared by all checked
      /// vertices or with defaultStartWidth.
      /// </summary>
      private float globalWidth;

      /// <summary>
      /// Releases and nulls the owned collections before base cleanup, so any later access to
      /// arrows, vertexEntities or polyLineSegments finds null.
      /// </summary>
      public override void Dispose()
      {
         CADConst.DisposeObject(arrows);
         CADConst.DisposeObject(vertexEntities);

         arrows = null;
         vertexEntities = null;
         if (polyFaceIndexList != null)
            polyFaceIndexList.Clear();
         polyFaceIndexList = null;
         CADConst.DisposeObject(polyLineSegments);
         polyLineSegments = null;
         base.Dispose();
      }

      /// <summary>
      /// Applies elevation only when it is nonzero and the first vertex lies at Z≈0 (|Z| &lt;
      /// 1e-06), so points that already carry Z are not raised again. The offset (0,0,elevation) is
      /// turned through the extrusion when it is not the default and then added to every point;
      /// with elevation 5 and no extrusion, each point's Z rises by 5. At least one vertex is
      /// required.
      /// </summary>
      protected override void DoElevation(CADCollection<DPoint> points)
      {
         if (elevation != 0 && Math.Abs((Vertexes[0] as CADVertex).Point.Z) < 1e-06)
         {
            DPoint v = new DPoint(0, 0, elevation);
            if (DPoint.Extruded(Extrusion))
               CADConst.CheckR(ref v, Extrusion);
            for (int i = points.Count, j = 0; j < i; j++)
               points[j] += v;
         }
      }

      /// <summary>
      /// For a solid line type or a polygon mesh there is no dash pattern, so the dotted list is
      /// just a copy of the outline; in other cases the list built by BuildGeometry is left as it
      /// is.
      /// </summary>
      protected override void CreateDottedList()
      {
         if (Lines.IsSolid() || IsPolygonMesh)
         {
            CADConst.ResetCollection(ref pointsDotted);
            pointsDotted = (CADCollection<DPoint>)pointsPolyLine.Clone();
         }
      }

      public float GlobalWidth
      {
         get { return globalWidth; }
         set { globalWidth = value; }
      }

      public bool IsPlinegen
      {
         get { return (flags & 128) != 0; }
         // Clears bit 7 with the mask 0xFF7F and then ORs the new value into it; flags 0x81 set to
         // false becomes 0x01.
         set { flags = (flags & 0xFF7F) | ((value ? 1 : 0) << 7); }
      }

      public override bool IsPolygonMesh
      {
         get
         {
            // A polygon mesh needs at least 2 by 2 vertices, and when PolyPoints exists its count
            // must equal M*N; a 3 by 4 mesh needs exactly 12 points.
            bool ret = (MeshM > 1) && (MeshN > 1);
            if (PolyPoints != null)
               ret = ret && (MeshN * MeshM == PolyPoints.Count);
            return ret;
         }
      }

      /// <summary>
      /// A polyface mesh returns its raw outline. Otherwise the base points are collected and, when
      /// closed, the first point is repeated. A nonzero global width is compared with a limit: a
      /// quarter of the smaller box side when closed, or half the path length when open. If the
      /// width exceeds the limit, the list is emptied. Example: an open path with segments of 3 and
      /// 5 gives a limit of 4, so a global width of 5 clears it.
      /// </summary>
      internal override void CollectOutlinePoints(List<DPoint> vs)
      {
         if (IsPolyFaceMesh)
         {
            vs.AddRange(pointsPolyLine);
            return;
         }

         base.AddOutlinePoints(vs);
         if (Closed)
            vs.Add(vs[0]);
         if (globalWidth != 0)
         {
            double w = 0;
            if (Closed)
               w = Math.Min(box.Width, box.Height) / 4;
            else
            {
               for (int i = 0; i < vs.Count - 1; i++)
                  w += DPoint.Distance(vs[i], vs[i + 1]);
               w /= 2;
            }
            if (globalWidth > w)
               vs.Clear();
         }
      }

      internal override void AdjustParamForWidth(ref double ratio, double d, bool skipAngleSegments)
      {
         // && binds tighter than ||, so a global width matters only together with
         // skipAngleSegments, while hardVarWidth alone forces -1. Otherwise the ratio grows by
         // globalWidth/d: ratio 1, width 2 and d 10 give 1.2. A d at or below 1e-09 leaves it
         // unchanged.
         if (hardVarWidth || (globalWidth != 0) && skipAngleSegments)
            ratio = -1;
         else 
            if (d > 1e-09)
                ratio += globalWidth / d;
      }

      /// <summary>
      /// The OffsetWriter callback that BuildGeometry installs right after arrows is reset. widthX
      /// is the interpolation fraction between start and end width.
      /// </summary>
      internal void AddWidthPoints(DPoint A, double widthX, double angleA)
      {
         float gw = globalWidth;
         // Vertex widths win over the default widths, which win over globalWidth. Start 2, end 4
         // and widthX 0.5 give 3.
         if (currentStartWidth > 0 || currentEndWidth > 0)
            gw = currentStartWidth + (currentEndWidth - currentStartWidth) * (float)widthX;
         else
          if (defaultStartWidth > 0 || defaultEndWidth > 0)
            gw = defaultStartWidth + (defaultEndWidth - defaultStartWidth) * (float)widthX;
         // Halves the width and places one point on each side of A, perpendicular to angleA. Width
         // 3 at angle 0 gives (X, Y+1.5) and (X, Y-1.5).
         gw /= 2;
         arrows.Add(new DPoint(A.X - gw * Math.Sin(angleA), A.Y + gw * Math.Cos(angleA), A.Z));
         arrows.Add(new DPoint(A.X + gw * Math.Sin(angleA), A.Y - gw * Math.Cos(angleA), A.Z));
      }

      /// <summary>
      /// Copies widths and the box, and rebuilds the vertex list with new CADVertex copies so that
      /// both polylines do not share vertex objects. MeshM/MeshN copy the source's effective
      /// values, overrides included, into this polyline's counts.
      /// </summary>
      public override void AssignEntity(CADEntity source)
      {
         base.AssignEntity(source);
         if (source is CADPolyLine)
         {
            vertexEntities.Clear();
            CADPolyLine pl = source as CADPolyLine;
            defaultStartWidth = pl.defaultStartWidth;
            defaultEndWidth = pl.defaultEndWidth;
            globalWidth = pl.globalWidth;
            Box = source.Box;
            for (int i = 0; i < pl.vertexEntities.Count; i++)
            {
               CADVertex v = new CADVertex();
               vertexEntities.Add(v);
               v.AssignEntity(pl.vertexEntities[i]);
            }
            MeshM = pl.MeshM;
            MeshN = pl.MeshN;
         }
      }

      protected override bool ChangeEntityExt(DPoint[] pts, CADConverter conv)
      {
         // pts[i] goes to vertex i, so pts must not be longer than the vertex list; conv.Loads
         // then rebuilds the geometry from the moved vertices.
         for (int i = pts.Length - 1; i >= 0; i--)
            (Entities[i] as CADVertex).Point = pts[i];
         conv.Loads(this); 
         return true;
      }

      /// <summary>
      /// Moves every vertex by the same offset and then reloads the entity so the derived points
      /// follow.
      /// </summary>
      protected override bool ChangeEntityExt(double dx, double dy, double dz, CADConverter conv)
      {
         for (int i = 0; i < Entities.Count; i++)
         {
            CADVertex v = Entities[i] as CADVertex;
            DPoint p = v.Point;
            v.Point = new DPoint(p.X + dx, p.Y + dy, p.Z + dz);
         }
         conv.Loads(this);
         return true;
      }

      /// <summary>
      /// Projects the vertex points to screen space, shifts them by dx/dy and draws straight chords
      /// between them, so bulges are not traced. When closed, the first point is repeated at the
      /// end.
      /// </summary>
      public override void DrawEntityTrace(int dx, int dy, CADImage img, System.Windows.Forms.Control control)
      {
         CADVertex v;
         Point p = new Point();
         int delta = 0;
         if (Closed)
            delta++;
         Point[] points = new Point[Entities.Count + delta];
         for (int i = 0; i < Entities.Count; i++)
         {
            v = (CADVertex)Entities[i];
            p = img.CAD2DPainter.GetPoint(v.Point);
            p.X += dx;
            p.Y += dy;
            points[i] = p;
         }
         if (Closed)
            points[Entities.Count] = points[0];
         
         CADImport.FaceModule.PenXorDrawing.DrawXORLines(points, control);
      }
      
      /// <summary>
      /// Adds nothing during quick calculation. A polygon mesh gets one marker per outline point;
      /// other polylines get one per vertex, placed through the extrusion when it is not the
      /// default.
      /// </summary>
      internal override void AddMarkers(CADCollection<Professional.Marker> drawIt)
      {
         if (CADImage.IsQuickCalculation())
            return;
         if (IsPolygonMesh)
         {
            for (int i = 0; i < pointsPolyLine.Count; i++)
               drawIt.Add(new CADImport.Professional.Marker(this, 10, i, pointsPolyLine[i]));
            return;
         }
         int j = Count;
         if (DPoint.Extruded(Extrusion))
         {
            for (int i = 0; i < j; i++)
            {
               DPoint p = (Entities[i] as CADVertex).Point;
               CADExtrusion.DoExtrusion(ref p, Extrusion);
               drawIt.Add(new CADImport.Professional.Marker(this, 10, i, p));
            }
            return;
         }
         for (int i = 0; i < j; i++)
            drawIt.Add(new CADImport.Professional.Marker(this, 10, i, (Entities[i] as CADVertex).Point));
      }

      public override EntityType EntType
      {
         get { return EntityType.Polyline; }
      }

      public override double LineWeight
      {
         get { return elwt; }
         set { elwt = value; }
      }

      public CADCollection<DPoint> Arrows
      {
         get { return arrows; }
         set { arrows = value; }
      }

      public override bool IsPolyFaceMesh
      {
         get { return CheckPolyFace(); }
      }

      public int MeshM
      {
         // An override greater than zero takes priority over the stored count.
         get { return (meshMOverride > 0) ? meshMOverride : meshMCount; }
         set { meshMCount = value; }
      }

      public int MeshN
      {
         get { return (meshNOverride > 0) ? meshNOverride : meshNCount; }
         set { meshNCount = value; }
      }

      public List<int> PolyFaceVertexIndexes
      {
         get {return polyFaceIndexList;}
      }

      public CADEntityCollection PolyLineEntities
      {
         get { return polyLineSegments; }
      }

      public CADEntityCollection Vertexes
      {
         get { return Entities; }
      }

      public override System.Drawing.Color Color
      {
         get { return color; }
         set { color = value; }
      }
      public override int Count
      {
         get { return OnCount(); }
      }

      public override CADEntityCollection Entities
      {
         get { return vertexEntities; }
      }

      public override CADLayer Layer
      {
         get { return layer; }
         set { layer = value; }
      }

      public CADPolyLine()
      {
         vertexEntities = new CADEntityCollection();
      }

      private int OnCount()
      {
         return base.Count;
      }

      /// <summary>
      /// Requires the index list and flags equal to exactly 64, so any other bit set alongside bit
      /// 6 fails the test. It also needs either meshMCount &gt; 1 with meshNCount ≥ 1, or at least
      /// two stored indices.
      /// </summary>
      private bool CheckPolyFace()
      {
         if (this.polyFaceIndexList == null)
            return false;
         return ((flags == (1 << 6)) && ((meshMCount > 1 && meshNCount >= 1) || (this.polyFaceIndexList.Count >= 2)));
      }

      internal override bool ClosedThickNonpolygon
      {
         get
         {
            return IsPolyZThickness && !IsPolygonMesh && Closed;
         }
      }

      /// <summary>
      /// Vertices with bit 4 (value 16) of Flags set are not traced as ordinary points;
      /// BuildGeometry passes them to NullChecker and CreateArrowPoints skips them.
      /// </summary>
      private bool CheckNull(CADVertex cv)
      {
         return ((cv.Flags & (1 << 4)) != 0);
      }

      private bool CheckPolyFaceVertex(CADVertex cv)
      {
         // Only a Flags value of exactly 128 counts; such vertices add face indices instead of
         // points.
         return ((cv.Flags == (1 << 7)));
      }

      private void AddPoint(DPoint p)
      {
         pointsPolyLine.Add(p);
      }

      /// <summary>
      /// Appends the vertex's four face indices, so the list grows by four per face vertex;
      /// BuildTriangleIndexes reads it in those groups of four.
      /// </summary>
      private void AddPolyFaceVertices(int V1)
      {
         if (this.polyFaceIndexList == null)
            this.polyFaceIndexList = new List<int>();
         this.polyFaceIndexList.Add(((CADVertex)Vertexes[V1]).PolyFaceVertexIndex1);
         this.polyFaceIndexList.Add(((CADVertex)Vertexes[V1]).PolyFaceVertexIndex2);
         this.polyFaceIndexList.Add(((CADVertex)Vertexes[V1]).PolyFaceVertexIndex3);
         this.polyFaceIndexList.Add(((CADVertex)Vertexes[V1]).PolyFaceVertexIndex4);
      }

      private void DoExtrusions(ref DPoint p)
      {
         if (DPoint.Extruded(Extrusion))
            CADExtrusion.DoExtrusion(ref p, Extrusion);
      }

      /// <summary>
      /// Copies the polyline's colour, line type, scale, layer and visibility to the new segment
      /// before loading it.
      /// </summary>
      private void AddLineEntity(DPoint P1, DPoint P2)
      {
         CADLine l = new CADLine();
         creator.OnCreate(l);

         l.Color = Color;
         l.LineType = LineType;
         l.LineTypeScale = lineTypeScale;
         l.Layer = layer;
         l.Visibility = visibility;

         l.virtualStart = P1;
         l.virtualEnd = P2;
         creator.Loads(l);
         if (polyLineSegments == null)
            polyLineSegments = new CADEntityCollection();
         polyLineSegments.Add(l);
      }

      /// <summary>
      /// Copies the points out because BuildGeometry reuses and clears line after each segment.
      /// </summary>
      private void AddInvisiblePoints(CADCollection<DPoint> points, CADCollection<DPoint> checker)
      {
         checker.AddRange(points);
      }

      /// <summary>
      /// Returns the direction from (x1,y1) to (x2,y2) in [0, 2π): a direction of (0,-1) gives
      /// atan2 = -π/2, which becomes 3π/2.
      /// </summary>
      private double GetAngle4Points(double x1, double y1, double x2, double y2)
      {
            double a = Math.Atan2(y2 - y1, x2 - x1);
            if (a < 0)
                a += Math.PI * 2;
            return a;
        }

      /// <summary>
      /// Finds the arc centre from the chord midpoint M and the half-chord p = start - M as M +
      /// ((1-b²)/(2b))·(p.Y, -p.X). The radius is measured to the arc midpoint M + b·(-p.Y, p.X).
      /// Example: start (1,0), end (-1,0), bulge 1 give centre (0,0) and radius 1. Callers pass
      /// only nonzero bulges.
      /// </summary>
      private void DoArcEntity(DPoint startPoint, DPoint endPoint, double bulge, CADCollection<DPoint> line, int sFlags, int numberOfParts)
      {
         int i;

         double cx, cy, cz, a, r1, r2, sa, ea;
         DPoint p = new DPoint();
         cx = (startPoint.X + endPoint.X) / 2;
         cy = (startPoint.Y + endPoint.Y) / 2;
         cz = startPoint.Z;
         double czd = (endPoint.Z - cz) / 15;
         a = bulge;
         p.X = startPoint.X - cx;
         p.Y = startPoint.Y - cy;
         r1 = cx - a * p.Y;
         double r22 = cy + a * p.X;
         a = (1 - a * a) / 2 / a;
         cx = cx + a * p.Y;
         cy = cy - a * p.X;
         p.X = r1 - cx;
         p.Y = r22 - cy;
         a = Math.Sqrt(p.X * p.X + p.Y * p.Y);
         r1 = GetAngle4Points(cx, cy, startPoint.X, startPoint.Y);
         r2 = GetAngle4Points(cx, cy, endPoint.X, endPoint.Y);
         // Unwraps the angles so that stepping from r1 towards r2 follows the bulge's side:
         // counterclockwise when the bulge is positive, clockwise when negative.
         if (bulge > 0 && r1 > r2) r1 -= Math.PI * 2;
         if (bulge < 0 && r1 < r2) r2 -= Math.PI * 2;
         if (creator.ImportMode == ImportMode.Import)
         {
            CADArc arc = new CADArc();
            creator.OnCreate(arc);

            arc.lineTypeScale = lineTypeScale;
            arc.Layer = layer;
            arc.Visibility = visibility;

            arc.Point = new DPoint(cx, cy, 0);
            arc.Radius = a;
            // The arc entity runs from the end angle to the start angle, swapped if needed. In the
            // semicircle example the angles are 180 and 0, which are swapped to 0..180.
            arc.StartParam = CADConst.RadToDeg(r2);
            arc.EndParam = CADConst.RadToDeg(r1);
            if (arc.StartParam > arc.EndParam)
               CADMath.SwapDouble(ref arc.StartParamValue, ref arc.EndParamValue);
            creator.Loads(arc);
            if (polyLineSegments == null)
               polyLineSegments = new CADEntityCollection();
            polyLineSegments.Add(arc);
         }
         line.Add(startPoint);
         // Produces start, numberOfParts-1 inner points and end, so numberOfParts+1 points in all.
         // The semicircle with 4 parts gives 0°, 45°, 90°, 135°, 180°. Inner points get Z from the
         // start Z plus czd per step.
         r2 = (r1 - r2) / numberOfParts;
         for (i = 0; i < numberOfParts - 1; i++)
         {
            r1 = r1 - r2;
            sa = Math.Sin(r1);
            ea = Math.Cos(r1);
            p = new DPoint(cx + a * ea, cy + a * sa, cz);
            line.Add(p);
            cz += czd;
         }
         line.Add(endPoint);
      }

      /// <summary>
      /// Rebuilds the outline, the dotted points, the segment entities and the face indices from
      /// the vertices. It relies on RebuildPoly having already cleared the lists and checked that
      /// vertices exist.
      /// </summary>
      internal void BuildGeometry(DPoint objectAxisZ)
      {
         int i, index;
         CADCollection<DPoint> line, tmpL;
         // Pattern points are collected into pointsDotted only when invisible lines are neither
         // ignored for this build nor hidden by the line type.
         bool invisibleness = !ignoreInvisiblelines && !Lines.Invisible;
         bool varWidth = IsPlinegen && Count > 2 && toLoadVariableWidth;
         // Also refreshes maxWidth; true when any width is positive.
         bool commonVarWidth = CheckCommonVarWidth();
         // An ordinary polyline has zero mesh counts, so 0 equals the vertex count only when the
         // list is empty, which RebuildPoly rules out.
         bool hasMesh = meshMCount * meshNCount == Entities.Count;

         // True when the line type is not solid, that is, when pattern points must be generated.
         bool solided = !Lines.IsSolid();
         // Starts from the default widths; the loop below ORs in every vertex's own widths.
         hardVarWidth = defaultStartWidth != 0 || defaultEndWidth != 0;
         if (hasMesh)
         {
            // Mesh vertices are copied straight into the outline, without segments, arcs or
            // patterns. Null-flagged vertices are skipped and polyface vertices add indices
            // instead of points.
            int len = Entities.Count;
            for (i = 0; i < len; i++)
            {
               if (CheckNull((Vertexes[i] as CADVertex)))
                  continue;
               if (!CheckPolyFaceVertex((Vertexes[i] as CADVertex)))
                  AddPoint((Vertexes[i] as CADVertex).virtualPlace);
               else
                  AddPolyFaceVertices(i);
            }
            return;
         }
         OffsetWriter checker = new OffsetWriter(D2D);
         // With visible lines and some width, pattern generation reports through AddWidthPoints so
         // that arrows receive side points; otherwise D2D is used.
         if (invisibleness & commonVarWidth)
         {
            CADConst.ResetCollection(ref arrows);
            checker = new OffsetWriter(AddWidthPoints);
         }
         int numberOfSegments;
         if (creator != null)
            numberOfSegments = creator.NumberOfPartsInCircle;
         else
            numberOfSegments = 47;
         // Falls back to 47 parts per circle when there is no creator.
         if (pointsDotted == null)
            pointsDotted = new CADCollection<DPoint>();
         else
            CADConst.ResetCollection(ref pointsDotted);
         line = new CADCollection<DPoint>();
         tmpL = new CADCollection<DPoint>();
         int entCount = Entities.Count;
         double startW = 0;
         double endW = 0;
         Lines.StartCalcDashedScale();
         for (i = 0; i < entCount; i++)
         {
            CADVertex v = (CADVertex)Vertexes[i];
            currentStartWidth = v.startWidth;
            currentEndWidth = v.endWidth;
            hardVarWidth = hardVarWidth || (v.startWidth != 0) || (v.endWidth != 0);
            // NullChecker may consume the following vertices by advancing i.
            if (CheckNull(v))
            {
               NullChecker(invisibleness, ref i);
               continue;
            }
            if (CheckPolyFaceVertex(v))
            {
               this.AddPolyFaceVertices(i);
               continue;
            }
            
            DPoint currentPoint = v.virtualPlace;
            double bulge = v.Bulge;
            CADVertex endCad;
            // The last vertex closes back to vertex 0 when the polyline or mesh N is closed;
            // otherwise it only contributes its own point.
            if (i == Entities.Count - 1)
            {
               if (IsMeshNClosed || this.Closed)
                  endCad = (CADVertex)Vertexes[0];
               else
               {
                  DoExtrusions(ref currentPoint);
                  AddPoint(currentPoint);
                  continue;
               }
            }
            else
               endCad = (CADVertex)Vertexes[i + 1];
            DPoint endPoint = endCad.virtualPlace;
            // Coincident neighbours produce no segment; only the start point is kept.
            if (CADConst.PointsDiffer(currentPoint, endPoint))
            {
               if (bulge == 0)
               {
                  if (creator.ImportMode == ImportMode.Import)
                     AddLineEntity(currentPoint, endPoint);
                  DoExtrusions(ref currentPoint);
                  AddPoint(currentPoint);
                  if (solided)
                  {
                     DoExtrusions(ref endPoint);
                     // With variable width, pattern points are produced once for the whole outline
                     // after the loop instead of per segment.
                     if (!varWidth)
                     {
                        Lines.StartePoint(currentPoint, endPoint, line, objectAxisZ, checker);
                        if (invisibleness)
                           AddInvisiblePoints(line, pointsDotted);
                        else
                           if (IsPolyZThickness)
                           {
                              pointsDotted.Add(currentPoint);
                              pointsDotted.Add(endPoint);
                           }
                     }
                  }
               }
               else
               {
                  // The arc is tessellated into tmpL and every point is then extruded. Its end
                  // point is added again as the start of the next segment.
                  DoArcEntity(currentPoint, endPoint, bulge, tmpL, 0, numberOfSegments);
                  int count = tmpL.Count;
                  for (index = 0; index < count; index++)
                  {
                     DPoint p = tmpL[index];
                     DoExtrusions(ref p);
                     tmpL[index] = p;
                  }
                  if (solided && !varWidth)
                  {
                     Lines.StartePoint(tmpL, line, false);
                     if (invisibleness)
                     {
                        // Width points along the arc are added with a step of 2 over the pattern
                        // points in line; the widths come from GetWidths.
                        if (commonVarWidth)
                        {
                           int add = 0;
                           GetWidths(v, ref startW, ref endW);
                           CalculateArcVertices(v, endCad, line, 2, ref add, ref startW, ref endW, creator.NumberOfPartsInCircle, 0);
                        }
                        AddInvisiblePoints(line, pointsDotted);
                     }
                     else
                        if (IsPolyZThickness)
                        {
                           // Stores consecutive arc points as pairs, one pair per chord.
                           int count2 = count - 1;
                           for (index = 0; index < count2; index++)
                           {
                              pointsDotted.Add(tmpL[index]);
                              pointsDotted.Add(tmpL[index + 1]);
                           }
                        }
                  }
                  pointsPolyLine.AddRange(tmpL);
                  tmpL.Clear();
               }
               line.Clear();
            }
            else
            {
               DoExtrusions(ref currentPoint);
               AddPoint(currentPoint);
            }
         }
         // For variable width the closing point is added, and both StartePoint overloads then run
         // over the whole outline into pointsDotted.
         if (varWidth & solided)
         {
            if (Closed)
               pointsPolyLine.Add(pointsPolyLine[0]);
            if (invisibleness)
            {
               Lines.StartePoint(pointsPolyLine, pointsDotted, objectAxisZ, checker);
               Lines.StartePoint(pointsPolyLine, pointsDotted);
            }
         }
         // The ignore flag applies to a single build and is reset here.
         ignoreInvisiblelines = false;
         hasExtendedPoints = pointsDotted.Count > CADConst.PointsThreshold || vertexEntities.Count > CADConst.PointsThreshold;
         CADConst.ClearCollection(tmpL);
         CADConst.ClearCollection(line);

      }

      /// <summary>
      /// Acts only when polyline flag bit 2 is set, bits 4–6 are clear and both mesh counts are
      /// zero. It then gathers the following vertices that carry vertex flag bit 3 as spline fit
      /// points. At the first vertex without it, i is stepped back so the caller's i++ lands on
      /// that vertex. Example: null vertex at 0, flagged vertices at 1 and 2, plain vertex at 3:
      /// fit points 1 and 2, i returns as 2, and the loop resumes at 3.
      /// </summary>
      private void NullChecker(bool forBreaks, ref int i)
      {
         if ((flags & (1 << 2)) == 0 || (flags & (7 << 4)) != 0 || meshMCount != 0 || meshNCount != 0)
            return;
         CADSpline sp = new CADSpline();
         sp.baseColor = baseColor;
         sp.Layer = layer;
         sp.visible = visible;
         while (++i < vertexEntities.Count)
         {
            CADVertex v = Vertexes[i] as CADVertex;
            if ((v.flags & (1 << 3)) == 0)
            {
               i--;
               break;
            }
            DPoint p = v.virtualPlace;
            // Without polyline flag bit 3, fit points take the polyline's own Z.
            if ((flags & (1 << 3)) == 0)
               p.Z = virtualPlace.Z;
            sp.Fit.Add(p);
         }
         sp.Loaded(creator);
         // The spline's outline and, if requested, its pattern points are merged into this
         // polyline's lists.
         pointsPolyLine.AddRange(sp.pointsPolyLine);
         if (forBreaks)
            pointsDotted.AddRange(sp.pointsDotted);
      }

      /// <summary>
      /// The base box covers the outline; the arrows are added so wide polylines are not clipped.
      /// </summary>
      public override void ApplyBox()
      {
         base.ApplyBox();
         if (arrows != null)
         {
            for (int i = arrows.Count - 1; i >= 0; i--)
               box.Expand(arrows[i]);
         }
      }

      private void CreateArrows(CADVertex v, double gw, double sa, double ca)
      {
         gw /= 2;
         DPoint point = new DPoint(v.virtualPlace.X - ca * gw, v.virtualPlace.Y + sa * gw, v.virtualPlace.Z);
         arrows.Add(point);
      }

      /// <summary>
      /// Returns the same arc centre as DoArcEntity, with the Z of a. For (1,0), (-1,0) and bulge 1
      /// it gives (0,0); a zero bulge would divide by zero, so callers use it only for arcs.
      /// </summary>
      private DPoint CalculatePointFromBulge(DPoint a, DPoint b, double bulge)
      {
         DPoint c;
         c = new DPoint();
         double r, delta, cx, cy, cz;
         c.X = (a.X + b.X) / 2;
         c.Y = (a.Y + b.Y) / 2;
         c.Z = a.Z;
         c.Z = (b.Z - c.Z) / 15;
         r = bulge;
         c.X = a.X - c.X;
         c.Y = a.Y - c.Y;
         delta = ((1 - r * r) / 2) / r;
         cx = (a.X + b.X) / 2;
         cy = (a.Y + b.Y) / 2;
         cz = a.Z;
         cx = cx + delta * c.Y;
         cy = cy - delta * c.X;
         return new DPoint(cx, cy, cz);
      }

      private double GetAngle(DPoint p0, DPoint p1)
      {
         // Direction from p1 to p0, in (-π, π].
         return Math.Atan2(p0.Y - p1.Y, p0.X - p1.X);
      }

      /// <summary>
      /// Linear search from start for a point equal to p, returning its index or -1 when it is not
      /// found.
      /// </summary>
      private int GetIndex(DPoint p, int start, CADCollection<DPoint> dps)
      {
         int span = start;
         int end = dps.Count;
         while (span < end && p != dps[span])
            span++;
         if (span == dps.Count)
            span = -1;
         return span;
      }

      /// <summary>
      /// Adds p plus or minus the XY offset in element; Z comes from p.
      /// </summary>
      private void AddCalculatedPoint(DPoint p, DPoint element, int sign)
      {
         DPoint dp;
         dp = new DPoint();
         dp.X = p.X + sign * (element.X);
         dp.Y = p.Y + sign * element.Y;
         dp.Z = p.Z;
         arrows.Add(dp);
      }

      private void GetWidths(CADVertex v, ref double startWidth, ref double endWidth)
      {
         // A nonzero global width overrides the vertex's own start and end widths.
         if (globalWidth == 0)
         {
            startWidth = v.StartWidth;
            endWidth = v.EndWidth;
         }
         else
         {
            startWidth = globalWidth;
            endWidth = globalWidth;
         }
      }


      /// <summary>
      /// Returns the XY unit direction and length from v0 to v1: (0,0)→(3,4) gives 0.6, 0.8, 5.
      /// Equal points leave dx, dy and l at 0.
      /// </summary>
      private void GetDifference(CADVertex v0, CADVertex v1, ref double dx, ref double dy, ref double l)
      {
         dx = v1.Point.X - v0.Point.X;
         dy = v1.Point.Y - v0.Point.Y;
         l = Math.Sqrt(dx * dx + dy * dy);
         if (l != 0)
         {
            dx = dx / l;
            dy = dy / l;
         }
      }

      /// <summary>
      /// An index past the end wraps to the first point, which serves the closing step of an arc.
      /// </summary>
      private DPoint GetSafeElement(CADCollection<DPoint> line, int span)
      {
         if (span < line.Count)
            return line[span];
         else
            return line[0];
      }

      /// <summary>
      /// sx is a full width, and sy/sa are the unit direction's X and Y. The result is p +
      /// (sx/2)·(-sa, sy): the left side for positive widths, the right side for negative ones.
      /// Point (0,0), width 2 and direction (1,0) give (0,1). The point is then extruded when
      /// virtualOrth is not the default.
      /// </summary>
      private DPoint CalculateCorner(DPoint p, double sx, double sy, double sa)
      {
         sx /= 2;
         DPoint point = new DPoint(p.X - sa * sx, p.Y + sy * sx, p.Z);
         if (DPoint.Extruded(virtualOrth))
            CADExtrusion.DoExtrusion(ref point, virtualOrth);
         return point;
      }

      /// <summary>
      /// True when neither the global width nor the vertex widths are set.
      /// </summary>
      private bool CheckWidth(CADVertex v)
      {
         return ((globalWidth == 0) && (v.StartWidth == 0) && (v.EndWidth == 0));
      }

      /// <summary>
      /// Returns the vertex before i, wrapping to the last one for a closed polyline at i 0, but
      /// only if that segment is straight and has width. It is dropped when it sits on v's point,
      /// so no mitre is attempted against a zero-length segment.
      /// </summary>
      private CADVertex ItsPrevious(CADVertex v, int i)
      {
         CADVertex cv = null;
         if (i > 0)
         {
            var sc = Vertexes[i - 1] as CADVertex;
            if (sc.Bulge == 0 && !CheckWidth(sc))
               cv = Vertexes[i - 1] as CADVertex;
         }
         else
         {
            var sc = Vertexes[Count - 1] as CADVertex;
            if (Closed && sc.Bulge == 0 && !CheckWidth(sc))
               cv = Vertexes[Entities.Count - 1] as CADVertex;
         }
         if (cv != null && !CADConst.PointsDiffer(v.Point, cv.Point))
            cv = null;
         return cv;
      }

      /// <summary>
      /// Emits edges as consecutive index pairs into faceIndexes. The first branch handles polygon
      /// meshes and closed thick non-polygons, the second polyface index groups; it relies on
      /// polyFaceIndexList being present.
      /// </summary>
      internal override void BuildTriangleIndexes(DynamicArray<int> faceIndexes)
      {
         DynamicArray<int> integrated = new DynamicArray<int>();
         int[] faceSegments;
         if (IsPolygonMesh || ClosedThickNonpolygon)
         {
            int m, n;
            if (IsPolygonMesh)
            {
               m = meshMCount;
               n = MeshN;
            }
            else
            {
               // A closed thick outline is treated as two rows, each half of the outline.
               m = 2;
               n = pointsPolyLine.Count >> 1;
            }
            for (int i = 0; i < pointsPolyLine.Count; i++)
            {
               integrated.Add(i);
               // For closed rows, the row's first index is repeated after every n entries so the
               // last edge wraps around.
               if (IsMeshNClosed || ClosedThickNonpolygon)
                  if ((i + 1) % n == 0)
                     integrated.Add(integrated[integrated.Length - n]);
            }
            faceSegments = AppendMeshIndexes(integrated, m, n);
         }
         else
         {
            // Each face of four 1-based entries adds its positive ones (minus 1) plus a repeat of
            // its first. Face (1,2,3,0) adds 0,1,2,0, giving edges 0-1, 1-2, 2-0.
            int len = polyFaceIndexList.Count / 4;
            faceSegments = new int[len];
            for (int i = 0; i < len; i++)
            {
               int span = 0;
               for (int j = 0; j < 4; j++)
               {
                  int index = i * 4 + j;
                  if (polyFaceIndexList[index] > 0)
                  {
                     integrated.Add(polyFaceIndexList[index] - 1);
                     span++;
                  }
               }
               integrated.Add(integrated[integrated.Length - span]);
               faceSegments[i] = span + 1;
            }
         }

         // faceSegments holds run lengths; each run of k indices yields k-1 edges between
         // neighbours. The walk stops once the runs overrun the index list.
         int j1 = 0;
         for (int i = 0; i < faceSegments.Length; i++)
         {
            if (j1 >= integrated.Length)
               break;
            int to = j1 + faceSegments[i];
            for (int j = j1; j < to - 1; j++)
            {
               faceIndexes.Add(integrated[j]);
               faceIndexes.Add(integrated[j + 1]);
            }
            j1 += faceSegments[i];
         }
      }

      /// <summary>
      /// Appends each column by stepping down the rows with stride limN+close, which skips the
      /// repeated closing entries. When M is closed, the column's first index is repeated. Run
      /// lengths follow: lmtN rows of limN+close, then limN columns of lmtN+update. For an open 2
      /// by 3 mesh, columns 0,3 / 1,4 / 2,5 are appended and the runs are [3,3,2,2,2].
      /// </summary>
      internal int[] AppendMeshIndexes(DynamicArray<int> integrated, int lmtN, int limN)
      {
         byte close = Convert.ToByte(IsMeshNClosed || ClosedThickNonpolygon);
         byte update = Convert.ToByte(IsMeshMClosed);
         int ind;
         int len = integrated.Length;
         for (int t = 0; t < limN; t++)
         {
            ind = t;
            while (ind < len)
            {
               integrated.Add(integrated[ind]);
               ind += limN + close;
            }
            if (update == 1)
            {
               ind = t;
               integrated.Add(integrated[ind]);
            }
         }
         len = lmtN + limN;
         int[] faceSegments = new int[len];
         int l = 0;
         for (; l < lmtN; l++)
            faceSegments[l] = limN + close;
         for (; l < len; l++)
            faceSegments[l] = lmtN + update;
         return faceSegments;
      }

      /// <summary>
      /// Meshes and thick outlines report outline points, a polyface mesh reports each referenced
      /// point (1-based entries), and other polylines report the raw, unextruded vertex points.
      /// </summary>
      internal override void CollectVertexPoints(List<DPoint> vs)
      {
         if (IsPolygonMesh || ClosedThickNonpolygon)
         {
            vs.AddRange(pointsPolyLine);
            return;
         }
         if (IsPolyFaceMesh)
         {
            for (int i = 0; i < polyFaceIndexList.Count; i++)
            {
               if (polyFaceIndexList[i] > 0)
                  vs.Add(pointsPolyLine[polyFaceIndexList[i] - 1]);
            }
            return;
         }
         for (int i = 0; i < Vertexes.Count; i++)
            vs.Add((Vertexes[i] as CADVertex).Point);
      }

      /// <summary>
      /// Adds midpoints of straight segments only, plus the closing segment when the last vertex is
      /// straight.
      /// </summary>
      internal override void AddMidpoints(List<DPoint> vs)
      {
         if (IsPolyFaceMesh || IsPolygonMesh || ClosedThickNonpolygon)
            return;
         CADVertex p1;
         CADVertex p2 = new CADVertex();
         for (int i = 0; i < Vertexes.Count - 1; i++)
         {
            p1 = (Vertexes[i] as CADVertex);
            p2 = (Vertexes[i + 1] as CADVertex);
            if (p1.bulge == 0)
                vs.Add(DPoint.Middle(p1.virtualPlace, p2.Point));
         }
         if (Closed)
            if (p2.bulge == 0)
            {
                p1 = (Vertexes[0] as CADVertex);
                vs.Add(DPoint.Middle(p1.Point, p2.Point));
            }
      }

      /// <summary>
      /// Angle in degrees between the directions from v to end and from v to start, with magnitudes
      /// of 180 or more reduced by 180. v (0,0), start (1,0) and end (0,1) give 90.
      /// </summary>
      private double CalculateArcBetweenSegments(CADVertex v, CADVertex start, CADVertex end)
      {
         double ang = CADConst.RadToDeg(GetAngle(end.Point, v.Point) - GetAngle(start.Point, v.Point));
         if (Math.Abs(ang) >= 180)
            return Math.Abs(ang) - 180;
         return ang;
      }

      /// <summary>
      /// Fills s1 with the left edge and s2 with the right edge of segment v0→v1 at its start and
      /// end widths, and leaves dx, dy and the widths describing this segment.
      /// </summary>
      private void PrecalcAngles(CADVertex v0, CADVertex v1, ref double dx, ref double dy, ref double length, ref double startW, ref double endW, PointPair s1, PointPair s2)
      {
         GetWidths(v0, ref startW, ref endW);
         GetDifference(v0, v1, ref dx, ref dy, ref length);
         s1.point1 = CalculateCorner(v0.Point, startW, dx, dy);
         s1.point2 = CalculateCorner(v1.Point, endW, dx, dy);
         s2.point1 = CalculateCorner(v0.Point, -startW, dx, dy);
         s2.point2 = CalculateCorner(v1.Point, -endW, dx, dy);
      }

      /// <summary>
      /// Looks two vertices past i, which is the vertex after the segment's end vertex v. A closed
      /// polyline wraps to 0 or 1. This only happens when v's segment is straight and has width,
      /// and the result is dropped when it coincides with v.
      /// </summary>
      private CADVertex ItsNext(CADVertex v, int i)
      {
         CADVertex cv = null;
         if (v.Bulge == 0 && !CheckWidth(v))
         {
            if (i < Count - 2)
               cv = Vertexes[i + 2] as CADVertex;
            else if (this.Closed)
            {
               if (i == Count - 1)
                  cv = Vertexes[1] as CADVertex;
               if (i == Count - 2)
                  cv = Vertexes[0] as CADVertex;
            }
            if (cv != null && !CADConst.PointsDiffer(v.Point, cv.Point))
               cv = null;
         }
         return cv;
      }

      private bool CheckSupressed(CADVertex v0, CADVertex v1, CADVertex next)
      {
         // No neighbour, or a joint angle below 29 or above 170 degrees, makes the caller use
         // square ends instead of intersecting edges.
         bool checkedPoints = next == null;
         if (!checkedPoints)
         {
            double angle = Math.Abs(CalculateArcBetweenSegments(v0, v1, next));
            checkedPoints = (angle < 29) | (angle > 170);
         }
         return checkedPoints;
      }

      /// <summary>
      /// Locates v0 and v1 in cp from max(index, column); if either is missing it returns without
      /// adding points. Widths are halved (also in the caller's variables) and capped at the
      /// radius. Each step interpolates by (end-start)/(arcSegs-2): widths 2 and 4 with 6 segments
      /// give halves 1 and 2 and a delta of 0.25. Every step adds four radially offset points.
      /// </summary>
      private void CalculateArcVertices(CADVertex v0, CADVertex v1, CADCollection<DPoint> cp, int step, ref int index, ref double start, ref double end, int arcSegs, int column)
      {
         if (index < column)
            index = column;
         int si = GetIndex(v1.Point, index, cp);
         index = GetIndex(v0.Point, index, cp);
         if (si < 0 || index < 0)
            return;
         DPoint c = CalculatePointFromBulge(v0.Point, v1.Point, v0.Bulge);
         double prev;
         double dist = DPoint.Distance(cp[index], c);
         end /= 2;
         start /= 2;
         if (end > dist)
            end = dist;
         if (start > dist)
            start = dist;
         prev = start;
         double delta = (end - start) / (arcSegs - 2);
         int i;
         // Starts one point later when the first two points coincide, so no step has a zero-length
         // chord.
         for (i = index + Convert.ToInt32(!CADConst.PointsDiffer(GetSafeElement(cp, index), GetSafeElement(cp, index + 1))); i <= si - 1; i += step)
         {
            start = prev + (i - index) * delta;
            end = prev + (i + 1 - index) * delta;
            DPoint element;
            DPoint mDots = GetSafeElement(cp, i);
            double ang = GetAngle(mDots, c);
            double r = Math.Sin(ang);
            double n = Math.Cos(ang);
            element = new DPoint();
            element.X = start * n;
            element.Y = start * r;
            AddCalculatedPoint(mDots, element, 1);
            AddCalculatedPoint(mDots, element, -1);
            mDots = GetSafeElement(cp, i + 1);
            ang = GetAngle(mDots, c);
            r = Math.Sin(ang);
            n = Math.Cos(ang);
            element.X = end * n;
            element.Y = end * r;
            AddCalculatedPoint(mDots, element, -1);
            AddCalculatedPoint(mDots, element, 1);
         }
         // The next search continues from this arc's end, so arcs later along the outline are
         // found in order.
         index = si;
      }

      /// <summary>
      /// Builds the four corners of a straight wide segment in the order: start right, start left,
      /// end left, end right. When not extruded, each end is mitred against a straight wide
      /// neighbour by intersecting the offset edges. If the joint is suppressed or the edges do not
      /// meet in a point, the end is square. The last argument is the segment's start index.
      /// </summary>
      private void CalculateArrows(CADVertex v0, CADVertex v1, ref double dx, ref double dy, ref double length, ref double startW, ref double endW, int numberOfSegments)
      {
         IntersectionMode im = IntersectionMode.None;
         CADVertex nextVertex;
         PointPair ss1, ss2, es1, es2, ns1, ns2;
         DPoint[] quard;
         ss1 = new PointPair();
         ss2 = new PointPair();
         es1 = new PointPair();
         es2 = new PointPair();
         ns1 = new PointPair();
         ns2 = new PointPair();
         PrecalcAngles(v0, v1, ref dx, ref dy, ref length, ref startW, ref endW, es1, es2);
         quard = new DPoint[4];
         if (!DPoint.Extruded(virtualOrth))
         {
            // Keeps this segment's widths because PrecalcAngles for the neighbours overwrites
            // startW and endW.
            double sw = startW, ew = endW;
            nextVertex = ItsPrevious(v0, numberOfSegments);
            if (CheckSupressed(v0, v1, nextVertex))
            {
               quard[0] = CalculateCorner(v0.Point, -sw, dx, dy);
               quard[1] = CalculateCorner(v0.Point, sw, dx, dy);
            }
            else
            {
               PrecalcAngles(nextVertex, v0, ref dx, ref dy, ref length, ref startW, ref endW, ss1, ss2);
               quard[0] = CADConst.AreIntersected(ss2, es2, ref im); 
               if (im != IntersectionMode.Point)
                  quard[0] = CalculateCorner(v0.Point, -sw, dx, dy);
               quard[1] = CADConst.AreIntersected(ss1, es1, ref im); 
               if (im != IntersectionMode.Point)
                  quard[1] = CalculateCorner(v0.Point, sw, dx, dy);
            }
            nextVertex = ItsNext(v1, numberOfSegments);
            if (CheckSupressed(v1, v0, nextVertex))
            {
               // Recomputed because PrecalcAngles for the previous segment may have replaced dx
               // and dy.
               GetDifference(v0, v1, ref dx, ref dy, ref length);
               quard[2] = CalculateCorner(v1.Point, ew, dx, dy);
               quard[3] = CalculateCorner(v1.Point, -ew, dx, dy);
            }
            else
            {
               PrecalcAngles(v1, nextVertex, ref dx, ref dy, ref length, ref startW, ref endW, ns1, ns2);
               quard[2] = CADConst.AreIntersected(es1, ns1, ref im); 
               if (im != IntersectionMode.Point)
               quard[2] = CalculateCorner(v1.Point, ew, dx, dy);
               quard[3] = CADConst.AreIntersected(es2, ns2, ref im); 
               if (im != IntersectionMode.Point)
               quard[3] = CalculateCorner(v1.Point, -ew, dx, dy);
            }
         }
         else
         {
            quard[0] = CalculateCorner(v0.Point, -startW, dx, dy);
            quard[1] = CalculateCorner(v0.Point, startW, dx, dy);
            quard[2] = CalculateCorner(v1.Point, endW, dx, dy);
            quard[3] = CalculateCorner(v1.Point, -endW, dx, dy);
         }
         arrows.Add(quard[0]);
         arrows.Add(quard[1]);
         arrows.Add(quard[2]);
         arrows.Add(quard[3]);
      }

      /// <summary>
      /// Rebuilds arrows from the vertex widths. It is skipped when variable width is loaded and
      /// pattern points already exist.
      /// </summary>
      private void CreateArrowPoints()
      {
         if (toLoadVariableWidth && pointsDotted != null && pointsDotted.Count > 0)
            return;
         int cnt = 0;
         CADVertex v, next;
         double dx = 0, dy = 0, length = 0, startW = 0, endW = 0;
         int w = 0;
         arrows = new CADCollection<DPoint>();
         var devices = pointsPolyLine;

         int numberOfSegments;
         if (creator != null)
            numberOfSegments = creator.NumberOfPartsInCircle + 1;
         else
            numberOfSegments = 48;
         v = Vertexes[0] as CADVertex;
         if (v != null)
         {
            // If vertices 0..Count-2 all have equal start and end widths matching each other, that
            // shared width becomes globalWidth; widths (2,2),(2,2) give 2, and (2,2),(3,3) stop
            // the check. Without a first start width, a zero global width takes defaultStartWidth.
            if (Count > 0 && v.StartWidth > 0)
            {
               bool comon = true;
               endW = v.StartWidth;
               next = null;
               for (cnt = 0; cnt < Count - 1; cnt++)
               {
                  next = Vertexes[cnt] as CADVertex;
                  comon = ((next.StartWidth == next.EndWidth) && (next.StartWidth == endW)) && comon;
                  endW = next.StartWidth;
                  if (!comon)
                     break;
               }
               if (comon && next != null)
                  globalWidth = next.StartWidth;
            }
            else
               if (globalWidth == 0)
                  globalWidth = defaultStartWidth;
         }

         var vl = new List<CADVertex>();
         foreach (var en in Vertexes)
            vl.Add(en as CADVertex);
         // Repeating the first vertex makes the closing segment part of the loop.
         if (Closed)
            vl.Add(vl[0]);
         for (cnt = 0; cnt < vl.Count - 1; cnt++)
         {
            v = vl[cnt];
            if (CheckNull(v))
               continue;
            if (globalWidth != 0 || v.StartWidth != 0 || v.EndWidth != 0)
            {
               GetWidths(v, ref startW, ref endW);
               next = vl[cnt + 1];
               // Skips null-flagged followers; if they run to the end, next falls back to v
               // itself.
               while (CheckNull(next))
               {
                  cnt++;
                  int i = cnt + 1;
                  if (i == vl.Count)
                  {
                     next = v;
                     break;
                  }
                  next = vl[i];
               }
               GetDifference(v, next, ref dx, ref dy, ref length);

               // Straight segments get corner quads when their ends differ; arcs get width points
               // along the tessellated outline, with w carrying the search position between arcs.
               if (v.Bulge == 0)
               {
                  if (CADConst.PointsDiffer(v.Point, next.Point))
                     CalculateArrows(v, next, ref dx, ref dy, ref length, ref startW, ref endW, cnt);
               }
               else
                  CalculateArcVertices(v, next, devices, 1, ref w, ref startW, ref endW, numberOfSegments, cnt);
            }
         }
      }

      /// <summary>
      /// Every width source is compared, so a single wide vertex is enough to make the result true.
      /// </summary>
      private bool CheckCommonVarWidth()
      {
         maxWidth = Math.Max(globalWidth, defaultStartWidth);
         maxWidth = Math.Max(maxWidth, defaultEndWidth);
         for (int i = 0; i < vertexEntities.Count; i++)
         {
            CADVertex v = vertexEntities[i] as CADVertex;
            float mW = Math.Max(v.startWidth, v.endWidth);
            if (mW > maxWidth)
               maxWidth = mW;
         }
         return maxWidth > 0;
      }

      /// <summary>
      /// Добавляет вершину к полилинии
      /// </summary>
      public override bool AddEntity(CADEntity E)
      {
         // Anything other than a CADVertex is rejected with false and not stored.
         bool ok = (E is CADVertex);
         if (!ok)
            return ok;
         vertexEntities.Add(E);
         return ok;
      }

      protected CADVertex GetLastVertex()
      {
         // Requires at least one vertex.
         int last = Entities.Count - 1;
         return Entities[last] as CADVertex;
      }

      public override DRect Box
      {
         get { return box; }
         set { box = value; }
      }

      public bool Is3dPolyLine
      {
         get { return (Flags & 8) != 0 && !(this.EntType == EntityType.LWPolyline); }
      }   
      
      /// <summary>
      /// CreateSymbol must run first because the rebuild reads toLoadVariableWidth; ApplyBox comes
      /// last so the new arrows count in the box.
      /// </summary>
      internal override void SetNormal(DPoint p)
      {
         toLoadVariableWidth = Lines.CreateSymbol(pointsPolyLine, p);
         RebuildPoly(p);
         base.SetNormal(DPoint.Empty);
         ApplyBox();
      }

      protected void RebuildPoly(DPoint p)
      {
         // Calls the base reload directly, not the override, so this does not recurse through
         // ReloadPolyPoints. Clearing the index and segment lists keeps a rebuild from appending
         // to old data.
         base.ReloadPolyPoints();
         if (PolyFaceVertexIndexes != null)
            PolyFaceVertexIndexes.Clear();
         if (PolyLineEntities != null)
            PolyLineEntities.Clear();
         // An empty vertex list stops here because BuildGeometry and CreateArrowPoints index the
         // vertices.
         if (Entities == null || Entities.Count == 0)
            return;
         BuildGeometry(p);
         CreateArrowPoints();
      }

      protected override void ReloadPolyPoints()
      {
         // Rebuilds with an empty normal.
         RebuildPoly(DPoint.Empty);
      }
   }
}
