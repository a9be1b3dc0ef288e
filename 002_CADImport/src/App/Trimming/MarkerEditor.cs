/*
 * Keeps marker collections for the entities of a CADImage and uses them to reshape, move and
 * redraw those entities, with an undo/redo history. Markers are stored by entity handle in
 * MarkerCollections. A marker drag reads the points of the active marker's entity, shifts them in
 * MoveMarkerPoints according to the marker's pointType code, and passes the new points to the
 * entity through agk, after which the entity's markers are rebuilt. Before an entity is changed or
 * deleted, RecordEntityChange or RecordEntityCollectionChange appends a RedoClass record to the
 * undo list. Undo and Redo then move records between the two lists and restore entities in
 * Drawing.Converter.Entities.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using CADImport;
using System.Drawing;
using CADImport.FaceModule;
using CADImport.Professional;

namespace App.Trimming
{
    /// <summary>
    /// Прототип
    /// </summary>
    internal class MarkerEditor
    {
        /// <summary>
        /// Image whose converter entity list, painter, selector and grid are used by every edit
        /// here; it is set once in the constructor.
        /// </summary>
        internal CADImage Drawing;
        /// <summary>
        /// Коллекция маркеров
        /// </summary>
        internal Dictionary<UInt64, CADCollection<Marker>> MarkerCollections;
        /// <summary>
        /// Текущий маркер (что редактируем)
        /// </summary>
        internal Marker ActiveMarker;

        internal DPoint LastPoint;
        /// <summary>
        /// Последние действия над объектами
        /// </summary>
        ArrayList undoActions;
        /// <summary>
        /// Последние действия которые были отменены. (Чтоб была возможность отменить действ. которые отменили)
        /// </summary>
        ArrayList redoActions;

        /// <summary>
        /// Выполняется ли Undo операция.
        /// </summary>
        internal bool undoEnabled;

        /// <summary>
        /// When true, MoveMarkerPoints corrects each marker offset by Drawing.CorrectByGrid before
        /// applying it; the CADEntityCollection overload of ChangePositionSelectedEntities snaps
        /// its offset whether this flag is set or not.
        /// </summary>
        internal bool snapToGrid;


        /// <summary>
        /// Returns false for any control that is not a CADPictureBox, so any control may be passed;
        /// otherwise it returns that box's Ortho flag.
        /// </summary>
        internal bool IsOrthoPictureBox(Control i)
        {
            if (!(i is CADPictureBox))
                return false;
            return (i as CADPictureBox).Ortho;
        }


        /// <summary>
        /// Создает новую коллекцию маркеров и добавляет в общий словарь
        /// </summary>
        /// <param name="ent">Сущность для создания маркеров</param>
        /// <returns>Коллекция маркеров</returns>
        public CADCollection<Marker> AddNewEntityMarkerCollect(CADEntity ent)
        {
            // The collection is created before the null check, so a null entity simply discards it
            // and returns null.
            CADCollection<Marker> markerCollect = new CADCollection<Marker>();
            if (ent == null)
                return null;

            // Only the first collection stored for a handle is kept. If the handle is already
            // present, the new empty collection is returned but not stored, so callers that need
            // the stored collection to be the one just filled remove the handle first, as
            // ChangePositionSelectedEntities and SetNewEntityMarkerPos do.
            if (!MarkerCollections.ContainsKey(ent.Handle))
                MarkerCollections.Add(ent.Handle, markerCollect);

            return markerCollect;
        }

        /// <summary>
        /// Get/Set. Коллекция маркеров для текущей выделенной сущности.
        /// </summary>
        public CADCollection<Marker> Markers
        {
            get
            {
                // Returns null when nothing is active or the active marker has no entity;
                // otherwise it indexes the dictionary directly, so a handle without a stored
                // collection throws KeyNotFoundException instead of returning null.
                if (ActiveMarker != null)
                {
                    if (ActiveMarker.markedEntity != null)
                        return MarkerCollections[ActiveMarker.markedEntity.Handle];
                    else
                        return null;
                }
                else
                    return null;

            }
            set
            {
                // The setter requires ActiveMarker and its markedEntity to be non-null; it adds or
                // overwrites the collection under that handle.
                MarkerCollections[ActiveMarker.markedEntity.Handle] = value;
            }
        }

        /// <summary>
        /// Get/Set for property UndoMode.
        /// </summary>
        public bool UndoMode { get { return undoEnabled; } set { undoEnabled = value; } }

        /// <summary>
        /// Текущий маркер (что редактируем)
        /// </summary>
        public Marker CurrentMarker { get { return ActiveMarker; } }

        /// <summary>
        /// Последние действия над объектами
        /// </summary>
        public ArrayList UndoCollection { get { return undoActions; } set { undoActions = value; } }

        /// <summary>
        /// Последние действия которые были отменены. (Чтоб была возможность отменить действ. которые отменили)
        /// </summary>
        public ArrayList RedoCollection { get { return redoActions; } set { redoActions = value; } }


        /// <summary>
        /// Очищает/удаляет все маркеры изображения
        /// </summary>
        public void ClearMarkers() 
        { 
            // Drops every entity's marker collection but leaves the undo and redo lists as they
            // are; Undo calls this before it applies a record.
            MarkerCollections.Clear(); 
        }

        #region Методы для всего расположения этого класса (Конструктор)


        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="image">Что будем редактировать</param>
        public MarkerEditor(CADImage image)
        {
            Drawing = image;
            // Marker collections and both history lists start empty, and Undo and Redo return
            // early when their list is empty.
            MarkerCollections = new Dictionary<UInt64, CADCollection<Marker>>();
            undoActions = new ArrayList();
            redoActions = new ArrayList();
            // Recording is on from the start, so the first change is already undoable; once
            // UndoMode is set to false, RecordEntityChange and RecordEntityCollectionChange add
            // nothing.
            undoEnabled = true; // Сохранить результаты операции в нижний буфер.
        }

        #endregion

        #region Методы отображения временной траектории, при перемещении и масштабировании объекта

        /// <summary>
        /// Вычисляет прямоугольник для выделения
        /// </summary>
        /// <param name="startPointSelectedBox">Начальная точка трассировки</param>
        /// <param name="lastPointSelectedBox">Последняя точка трассировки</param>
        /// <returns>Выделенный прямоугольник размером с трассировку от начальной точки до текущей точки</returns>
        private Rectangle GetSelectionRectangle(Point startPointSelectedBox, Point lastPointSelectedBox)
        {
            // Turns two corner points into a rectangle whose origin is the smaller coordinate and
            // whose size includes both end pixels. For example, start (10,20) and last (4,25) give
            // x=4, width 10-4+1=7, y=20 and height 25-20+1=6; equal points give a 1×1 rectangle.
            int x, y, width, height;

            if (lastPointSelectedBox.X > startPointSelectedBox.X)
            {
                x = startPointSelectedBox.X;
                width = lastPointSelectedBox.X - startPointSelectedBox.X + 1;
            }
            else
            {
                x = lastPointSelectedBox.X;
                width = startPointSelectedBox.X - lastPointSelectedBox.X + 1;
            }

            if (lastPointSelectedBox.Y > startPointSelectedBox.Y)
            {
                y = startPointSelectedBox.Y;
                height = lastPointSelectedBox.Y - startPointSelectedBox.Y + 1;
            }
            else
            {
                y = lastPointSelectedBox.Y;
                height = startPointSelectedBox.Y - lastPointSelectedBox.Y + 1;
            }
            return new Rectangle(x, y, width, height);
        }

        private void MoveActiveMarker(double dx, double dy, double dz)
        {
            // Does nothing when the active marker has no entity; ActiveMarker itself must be
            // non-null.
            if (ActiveMarker.markedEntity == null)
                return;

            MoveMarker(dx, dy, dz, ActiveMarker.markedEntity, ActiveMarker.markerIndex, ActiveMarker.pointType);
        }

        /// <summary>
        /// Двигает именно текущий маркер
        /// </summary>
        /// <param name="dx">Изменение по х</param>
        /// <param name="dy">Изменение по у</param>
        /// <param name="dz">Изменение по z</param>
        /// <param name="ent">Сущность против которого был захвачен маркер</param>
        /// <param name="indexMarkerPoint">Индекс маркера</param>
        private void MoveMarker(double dx, double dy, double dz, CADEntity ent, int indexMarkerPoint, byte act)
        {
            // Markers must already exist for this handle: GetMarkerPoints returns null otherwise,
            // and every case in MoveMarkerPoints indexes the array.
            DPoint[] pts = GetMarkerPoints(ent.Handle);
            DPoint um = new DPoint(dx, dy, dz);

            MoveMarkerPoints(ref pts, um, indexMarkerPoint, act);

            // Sets ahl to the grabbed marker's index before agk receives the full updated point
            // array; DrawMarkerChangeEntityTrace sets ahl and calls agk in the same order on its
            // copy.
            ent.ahl = indexMarkerPoint;

            ent.agk(pts, Drawing.Converter);
        }




        /// <summary>
        /// Отображает траекторию при изменении размера объекта
        /// </summary>
        /// <param name="dx">Изменение по х</param>
        /// <param name="dy">Изменение по y</param>
        public void DrawMarkerChangeEntityTrace(int dx, int dy, Control control)
        {
            // Returns quietly when no marker is active; otherwise it traces against the active
            // marker's entity.
            if (ActiveMarker == null)
                return;

            DrawMarkerChangeEntityTrace(dx, dy, ActiveMarker.markedEntity, control);
        }

        /// <summary>
        /// Отображает траекторию при изменении размера объекта
        /// </summary>
        /// <param name="dx">Изменение по х</param>
        /// <param name="dy">Изменение по y</param>
        /// <param name="ent">Какой объект.</param>
        public void DrawMarkerChangeEntityTrace(int dx, int dy, CADEntity ent, Control control)
        {
            // A null entity, for example an active marker with no entity, ends the trace without
            // drawing anything.
            if (ent == null)
                return;
            // Reshapes a new instance of the same runtime type, set up with AssignEntity, instead
            // of ent itself, and drops it after drawing. Activator.CreateInstance needs the type
            // to have a public parameterless constructor.
            CADEntity tmp = Activator.CreateInstance(ent.GetType()) as CADEntity;

            tmp.AssignEntity(ent);

            // ПРЕОБРАЗУЕТ ПИКСЕЛ В СОГЛАШЕНИЙ
            double kfw = Drawing.Painter.ccb.Width / (double)Drawing.AbsWidth;
            // kfw is the ratio of ccb.Width to AbsWidth. Dividing the pixel offsets by it gives
            // drawing units, with dx negated and dy kept. For example, a width of 1000 over an
            // AbsWidth of 500 gives kfw 2, so dx=10 and dy=6 become (-5, 3, 0) before bnx is
            // applied with acr.
            DPoint clickPoint = new DPoint(-dx / kfw, dy / kfw, 0);
            // ПРЕОБРАЗУЕТ ТОЧКУ КЛИКА С ЭКРАННЫХ В  УСЛОВНЫХ ЕДИНИЦАХ
            CADConst.bnx(ref clickPoint, Drawing.acr);

            DPoint[] pts;
            // If this entity has no stored markers there is nothing to move, so no trace is drawn.
            pts = GetMarkerPoints(ent.Handle);
            if (pts == null)
                return;

            // Uses the active marker's index and pointType, so the reshaping rule is the one
            // MoveActiveMarker would apply to the real entity.
            MoveMarkerPoints(ref pts, clickPoint, ActiveMarker.markerIndex, ActiveMarker.pointType);

            tmp.ahl = ActiveMarker.Index;
            tmp.agk(pts, Drawing.Converter);

            // Drawn with a zero offset because the offset is already in the points; tmp is
            // discarded afterwards.
            tmp.DrawEntityTrace(0, 0, this.Drawing, control);
            tmp = null;



        }




        #endregion

        #region Рабочие методы


        /// <summary>
        /// 9-ти точечный квадрат
        /// </summary>
        /// <param name="pp1">1-ая точка</param>
        /// <param name="pp2">Последняя точка</param>
        private void BuildRectangleMarkers(DPoint pp1, DPoint pp2, ref DPoint[] pts)
        {
            //ПРЯМОУГОЛЬНИК МАРКЕРОВ
            DPoint pp3 = new DPoint(pp2.X, pp1.Y, pp1.Z);
            // pp1 and pp2 are opposite corners, and pp3 and pp4 complete the rectangle. The nine
            // markers are the centre, then pp1, midpoint, pp3, midpoint, pp2, midpoint, pp4,
            // midpoint going round. For corners (0,0) and (4,2) the markers are (2,1), (0,0),
            // (2,0), (4,0), (4,1), (4,2), (2,2), (0,2), (0,1).
            DPoint pp4 = new DPoint(pp1.X, pp2.Y, pp2.Z);

            // МАРКЕРЫ СТАНОВИТСЯ В ЗАВИСИМОСТИ ОТ КООРДИНАТ ПРЯМОУГОЛЬНИКА МАРКЕРОВ.
            pts[0] = DPoint.Middle(pp1, pp2);
            // The array is overwritten in place and needs at least nine elements. Index 1 and
            // index 5 always hold the two corners passed in, and the resize cases in
            // MoveMarkerPoints read pts[1] and pts[5] as the fixed corners.
            pts[1] = pp1;
            pts[2] = DPoint.Middle(pp1, pp3);
            pts[3] = pp3;
            pts[4] = DPoint.Middle(pp3, pp2);
            pts[5] = pp2;
            pts[6] = DPoint.Middle(pp2, pp4);
            pts[7] = pp4;
            pts[8] = DPoint.Middle(pp4, pp1);

        }

        /// <summary>
        /// Изменяет координаты точки по заданой формуле
        /// </summary>
        /// <param name="pt1">Первая точка прямой</param>
        /// <param name="pt2">Вторая точка прямой</param>
        /// <param name="point">Исходная точка</param>
        /// <returns>Проекция точки на прямую</returns>
        private DPoint ProjectPointOnLine(DPoint pt1, DPoint pt2, DPoint point)
        {
            // Projects point onto the infinite line through pt1 and pt2 in XY, using slope kX and
            // intercept oY, and keeps point's Z. For the line through (0,0) and (2,2), kX=1 and
            // oY=0, so point (2,0) projects to X=(0+0+2)/2=1 and Y=1.
            double kX, oY;
            DPoint ccPoint = new DPoint();
            // The slope branch divides by pt2.X - pt1.X. The else branch returns the projection
            // onto the vertical line x = pt1.X, taking pt1's Z instead of point's.
            if (!CADConst.boa(pt2.X, pt1.X))
            {
                kX = (pt2.Y - pt1.Y) / (pt2.X - pt1.X);
                oY = pt1.Y - kX * pt1.X;

                ccPoint.X = ((-oY * kX) + (point.Y * kX) + (point.X)) / (1 + kX * kX);
                ccPoint.Y = kX * ccPoint.X + oY;
                ccPoint.Z = point.Z;
                return ccPoint;
            }
            else
                return new DPoint(pt1.X, point.Y, pt1.Z);
        }

        /// <summary>
        /// Двигает все маркеры
        /// </summary>
        /// <param name="pts">Все маркеры</param>
        /// <param name="dPoint">Изменения</param>
        /// <param name="indexMarkerPoint">Какой именно маркер изменили</param>
        private void MoveMarkerPoints(ref DPoint[] pts, DPoint dPoint, int indexMarkerPoint, byte act)
        {
            // With snapping on, the offset itself is grid-corrected before any case uses it.
            switch (snapToGrid)
            {
                case true:
                    Drawing.CorrectByGrid(ref dPoint);
                    break;
                default:
                    break;
            }
            int i = indexMarkerPoint;
            byte marker = act;
            int count = 0;
            DPoint pt0,pt1,pt2;
            // act is the marker's pointType code and i is the grabbed marker's index. Each case
            // reads the current points, so pts must be at least as long as the highest index the
            // case touches: nine for rectangles and five for circles. Codes not listed leave the
            // points unchanged.
            switch (marker)
            {
                // Codes 1 and 11 shift every marker by the same offset, which moves the whole
                // shape.
                case 1://Двигает всю фигуру
                case(11):
                    count = pts.Length;
                    for (int j = 0; j < count; j++)
                    {
                        pts[j] += dPoint;
                    }
                    break;
                // Code 10 moves only the grabbed marker.
                case 10:
                    pts[i] += dPoint;
                    break;
                // Code 2 makes the grabbed marker plus the offset a new corner opposite the fixed
                // corner pts[5], and rebuilds the nine markers from that pair.
                case (2): //двигает вниз
                    BuildRectangleMarkers(pts[i] + dPoint, pts[5], ref pts);
                    break;
                case (3): //влево-вниз
                    // Diagonal codes 3, 5, 7 and 9 first project the dragged point onto the line
                    // through two current markers, so the corner slides along that line. The
                    // rectangle is then rebuilt against a fixed corner: pts[5] for 3 and 9, pts[1]
                    // for 5 and 7.
                    pt0 = ProjectPointOnLine(pts[1], pts[7], pts[i] + dPoint);
                    BuildRectangleMarkers(pt0, pts[5], ref pts);
                    break;
                case (4): //влево
                    // Code 4 changes one coordinate of each stored corner: pt1 takes the dragged Y
                    // and pt2 takes the dragged X. With corners (0,0) and (4,2) and a dragged
                    // point (1,3), the corners become (0,3) and (1,2).
                    pt0 = pts[i] + dPoint;
                    pt1 = pts[1];
                    pt1.Y = pt0.Y;
                    pt2 = pts[5];
                    pt2.X = pt0.X;

                    BuildRectangleMarkers(pt1, pt2, ref pts);
                    break;
                case (5): //влево-вверх
                    pt0 = ProjectPointOnLine(pts[5], pts[7], pts[i] + dPoint);
                    BuildRectangleMarkers(pts[1], pt0, ref pts);
                    break;
                case (6): //вверх
                    BuildRectangleMarkers(pts[1], pts[i] + dPoint, ref pts);
                    break;
                case (7): //вправо-вверх
                    pt0 = ProjectPointOnLine(pts[3], pts[5], pts[i] + dPoint);
                    BuildRectangleMarkers(pts[1], pt0, ref pts);
                    break;
                case (8)://вправо 
                    // Code 8 is the reverse of code 4: pt1 takes the dragged X and pt2 takes the
                    // dragged Y.
                    pt0 = pts[i] + dPoint;
                    pt1 = pts[1];
                    pt1.X = pt0.X;
                    pt2 = pts[5];
                    pt2.Y = pt0.Y;
                    BuildRectangleMarkers(pt1, pt2, ref pts);
                    break;
                case (9): //вправо-вниз
                    pt0 = ProjectPointOnLine(pts[1], pts[3], pts[i] + dPoint);
                    BuildRectangleMarkers(pt0, pts[5], ref pts);
                    break;
                case (13): //двигает нижний левый уголь окружности\дуги
                case(15):
                case(17):
                case(19):
                    // Codes 13, 15, 17 and 19 resize a circle. The centre pts[0] stays, the radius
                    // becomes the distance from the centre to the dragged marker, and the five
                    // circle markers are rebuilt; both branches compute this radius the same way.
                    // For centre (0,0) and marker (0,5) dragged by (0,1), the radius becomes 6.
                    // The active entity must be a CADCircle for the cast to succeed.
                    DPoint ptCent = pts[0];
                    if (DPoint.Extruded((ActiveMarker.markedEntity as CADCircle).Extrusion))
                        //окружность в плоскости 2Д, высота равна 0. 
                    {
                        pt2 = pts[i] + dPoint;
                        double dist = DPoint.Distance(ptCent, pt2);
                        BuildCircleMarkers(ref pts, ptCent, dist);
                    }
                    else //Изменяет радиус окружности в 3D-пространстве
                    {
                        DPoint pt;
                        double radius;
                        pt = pts[i] + dPoint;
                        radius = DPoint.Distance(ptCent, pt);

                        this.BuildCircleMarkers(ref pts, ptCent, radius);
                    }
                    
                    break;
                case (21): //круг. окружность
                    // Code 21 moves pts[0], then sets pts[1] to the projection of the new pts[0]
                    // onto the line through the old pts[1] and pts[2].
                    pts[0] += dPoint;
                    pts[1] = this.ProjectPointOnLine(pts[1], pts[2], pts[0]);
                    break;
                case (22): //сверху овала
                    // Codes 22 and 23 behave alike. The dragged point is projected onto the line
                    // pts[0]–pts[1] and onto the line pts[2]–pts[3], and these projections replace
                    // pts[1] and pts[2].
                    pt0 = pts[i] + dPoint;
                    pts[1] = this.ProjectPointOnLine(pts[0], pts[1], pt0);
                    pts[2] = this.ProjectPointOnLine(pts[2], pts[3], pt0);
                    break;
                case(23)://левый нижний угол
                    pt0 = pts[i] + dPoint;
                    pts[1] = this.ProjectPointOnLine(pts[0], pts[1], pt0);
                    pts[2] = this.ProjectPointOnLine(pts[2], pts[3], pt0);
                    break;
                case (24): //правый верхний угол
                    // Code 24 moves pts[3] and replaces pts[2] with the projection of the new
                    // pts[3] onto the line pts[1]–pts[2].
                    pts[3] += dPoint;
                    pts[2] = this.ProjectPointOnLine(pts[1], pts[2], pts[3]);
                    break;
                case (30): //нажали верхний угол
                    // Codes 30, 31 and 32 each move one fixed marker (1, 2 or 3), whatever the
                    // grabbed index i is.
                    pts[1] = pts[1] + dPoint;
                    break;
                case (31):
                    pts[2] = pts[2] + dPoint;
                    break;
                case (32): //нижний угол
                    pts[3] = pts[3] + dPoint;
                    break;
                case (41): //левый нижний
                    // Codes 41–44 move one marker and recompute its partner two slots away with
                    // DPoint.Minor against pts[0]; markers 1 and 3 form one pair, and markers 2
                    // and 4 form the other.
                    pts[1] = pts[1] + dPoint;
                    pts[3] = DPoint.Minor(pts[1], pts[0], 3);
                    break;
                case (42):
                    pts[2] = pts[2] + dPoint;
                    pts[4] = DPoint.Minor(pts[2], pts[0], 3);
                    break;
                case (43):
                    pts[3] = pts[3] + dPoint;
                    pts[1] = DPoint.Minor(pts[3], pts[0], 3);
                    break;
                case (44):
                    pts[4] = pts[4] + dPoint;
                    pts[2] = DPoint.Minor(pts[4], pts[0], 3);
                    break;
                case (51):
                    
                    // Codes 51–54 move one corner fully and pass one coordinate of the offset to
                    // each neighbouring marker. For 51 with offset (2,3), pts[1] moves by (2,3),
                    // pts[2] by (0,3) and pts[4] by (2,0).
                    pts[1] += dPoint;
                    pts[2].Y += dPoint.Y; //ИЗМЕНЯЕТ Y
                    pts[4].X += dPoint.X; //ИЗМЕНЯЕТ Х
                    break;
                case (52):
                    pts[2] += dPoint;
                    pts[1].Y += dPoint.Y;
                    pts[3].X += dPoint.X;
                    break;
                case (53):
                    pts[3] += dPoint;
                    pts[2].X += dPoint.X;
                    pts[4].Y += dPoint.Y;
                    break;
                case (54):
                    pts[4] += dPoint;
                    pts[1].X += dPoint.X;
                    pts[3].Y += dPoint.Y;
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Изменяет размер, положение выделенного объекта
        /// </summary>
        /// <param name="dx">Изменение по х</param>
        /// <param name="dy">Изменение по у</param>
        /// <param name="dz">Изменение по z</param>
        /// <param name="graph">Какой Graphics</param>
        /// <param name="det">Нужно ли перерисовать весь графический элемент</param>
        /// <param name="entCollect">Какие объекты?</param>
        public void ChangePositionSelectedEntities(double dx, double dy, double dz, Graphics graph, bool det, CADEntityCollection entCollect)
        {
            #region Undo operation
            // One undo record covering the whole collection is taken before any entity moves, so a
            // single Undo call processes all of them.
            RecordEntityCollectionChange(entCollect, Operation.Change);
            #endregion
            for (int i = 0; i < entCollect.Count; i++)
            {

                CADEntity ent = entCollect[i];
                // The offset is rebuilt and grid-snapped for each entity, whatever snapToGrid is
                // set to.
                DPoint dpDel = new DPoint(dx, dy, dz);
                Drawing.CorrectByGrid(ref dpDel);
                ChangePositionSelectedEntity(dpDel.X, dpDel.Y, dpDel.Z, graph, det, ent);
                // The old marker collection is removed first, so AddNewEntityMarkerCollect stores
                // the new collection that UpdateEntityMarker has the entity fill.
                MarkerCollections.Remove(ent.Handle);
                UpdateEntityMarker(ent);
            }
        }
        /// <summary>
        /// The SortedList overload takes no undo record and does no grid snapping. It reads values
        /// in key order through GetByIndex, and every value must be a CADEntity.
        /// </summary>
        public void ChangePositionSelectedEntities(double dx, double dy, double dz, Graphics graph, bool det, SortedList entCollect)
        {
            for (int i = 0; i < entCollect.Count; i++)
            {
                CADEntity ent = (CADEntity)entCollect.GetByIndex(i);

                ChangePositionSelectedEntity(dx, dy, dz, graph, det, ent);
                MarkerCollections.Remove(ent.Handle);
                UpdateEntityMarker(ent);
            }
        }

        /// <summary>
        /// Draws move previews with the raw pixel offset and skips entities on locked layers. The
        /// list is copied first, so RemoveAll does not change lstEnt.
        /// </summary>
        public void DrawMoveEntityTrace(int dx, int dy, CADEntityCollection lstEnt, Control control)
        {
            List<CADEntity> entitiesForMove = new List<CADEntity>(lstEnt);
            entitiesForMove.RemoveAll(IsOnLockedLayer);

            for (int i = 0; i < entitiesForMove.Count; i++)
            {
                entitiesForMove[i].DrawEntityTrace(dx, dy, Drawing, control);
            }
        }

        /// <summary>
        /// Predicate used by RemoveAll in DrawMoveEntityTrace.
        /// </summary>
        private bool IsOnLockedLayer(CADEntity x)
        {
            return x.LockedLayer;
        }

        /// <summary>
        /// Изменяет размер, положение выделенного объекта
        /// </summary>
        /// <param name="dx">Изменение по х</param>
        /// <param name="dy">Изменение по у</param>
        /// <param name="dz">Изменение по z</param>
        /// <param name="graph">Какой Graphics</param>
        /// <param name="det">Нужно ли перерисовать весь графический элемент</param>
        /// <param name="ent">Какие объекты?</param>
        public void ChangePositionSelectedEntity(double dx, double dy, double dz, Graphics graph, bool det, CADEntity ent)
        {
            // When det is false, the entity is drawn at once on graph: the Graphics is handed to
            // the GDI painter's caf before OnDraw. When det is true, nothing is drawn here.
            ent.ChangeEntity(dx, dy, dz, Drawing.Converter);

                if (!det)
                {
                    Drawing.GDIPainter.caf = graph;
                    ent.OnDraw(ent);
                }
        }

        /// <summary>
        /// Перерисовывает корректно выделенный, изменённый объект
        /// </summary>
        /// <param name="graph">Область для рисования</param>
        /// <param name="lst">Объекты которые перерисовывать</param>
        public void InvalidateSelectedEntities(Graphics graph, SortedList lst)
        {
            // The Graphics is set on the painter once, before the loop, so every OnDraw below
            // paints onto it; every SortedList value must be a CADEntity.
            Drawing.GDIPainter.caf = graph;

            for (int i = 0; i < lst.Count; i++)
            {
                CADEntity ent = (CADEntity)lst.GetByIndex(i);
                ent.OnDraw(ent);
            }
        }

        /// <summary>
        /// Does the same as the SortedList overload, but for an entity collection in index order.
        /// </summary>
        public void InvalidateSelectedEntities(Graphics graph, CADEntityCollection lst)
        {
            Drawing.GDIPainter.caf = graph;

            for (int i = 0; i < lst.Count; i++)
            {
                lst[i].OnDraw(lst[i]);
            }
        }

        /// <summary>
        /// Создает новую коллекцию маркеров, для отображения этих маркеров.
        /// </summary>
        internal void UpdateEntityMarker(CADEntity ent)
        {
            // Entities that are null or on a locked layer get no marker collection at all.
            if (ent == null || ent.LockedLayer)
                return;
            // AddNewEntityMarkerCollect registers a collection under the handle, and that returned
            // collection is passed to agk.
            ent.agk(this.AddNewEntityMarkerCollect(ent));
        }

        /// <summary>
        /// b forwards to UpdateEntityMarker.
        /// </summary>
        internal void b(CADEntity ent) => UpdateEntityMarker(ent);

        /// <summary>
        /// Изменяет положение именно редактируемого маркера
        /// </summary>
        /// <param name="dx">Изменение по х</param>
        /// <param name="dy">Изменение по y</param>
        public void SetNewEntityMarkerPos(double dx, double dy, double dz)
        {
            // The entity's state is recorded as a Change before the move, so Undo can put the
            // pre-drag version back; ActiveMarker must be set and bound to an entity.
            RecordEntityChange(ActiveMarker.markedEntity, Operation.Change);
            MoveActiveMarker(dx, dy, dz);

            // After the move, the old markers are dropped and rebuilt from the entity's new shape.
            MarkerCollections.Remove(ActiveMarker.markedEntity.Handle);
            this.UpdateEntityMarker(ActiveMarker.markedEntity);
        }

        /// <summary>
        /// Удаляет сущность из списка сущностей.
        /// </summary>
        /// <param name="ent">Сущность.</param>
        public bool RemoveEntity(CADEntity ent, bool createUndo)
        {
            // A null entity returns false, and any exception in the block below is caught and
            // reported as false.
            if (ent == null)
                return false;
            try
            {
                // With createUndo set, the entity itself, not a clone, goes into a Delete record;
                // UndoRecord later adds that same object back to the converter.
                if (createUndo)
                    RecordEntityChange(ent, Operation.Delete);

                Drawing.ClearMarkers();
                Drawing.Converter.Entities.Remove(ent.Handle);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public bool RemoveEntity(CADEntityCollection entCollect, bool createUndo)
        {
            if (entCollect == null)
                return false;
            // One Delete record covers the whole collection. Each entity is then removed with
            // createUndo false, so no per-entity records are added; the method returns true
            // whatever the single removals return.
            if (createUndo)
                RecordEntityCollectionChange(entCollect, Operation.Delete);

            for (int i = 0; i < entCollect.Count; i++)
            {

                RemoveEntity(entCollect[i], false);
            }

            return true;
        }

        /// <summary>
        /// Undo. нельзя 2 раза подряд. Выполняет операции над сущностями, которые были выполнены последними
        /// </summary>
        public void Undo()
        {
            // Nothing happens when the undo list is missing or empty.
            if (UndoCollection == null)
                return;
            if (UndoCollection.Count == 0)
                return;
            // Marker collections are cleared before the record is applied, so no marker from
            // before the undo remains.
            ClearMarkers(); //Очищает выделенные маркеры (не сущности)
            int index = UndoCollection.Count - 1;
            // The newest record is the last element. A record without an entity collection stays
            // on the list, and nothing is undone.
            RedoClass rc = (RedoClass)UndoCollection[index];
            if (rc.entityCollection == null)
                return;

            RedoClass rcc = null;
            // If IsInsertRecord finds that the record below the top has an Entity whose IsInsert
            // is true, both records are undone in one call, top first. Index-1 is again the last
            // position once the top record has been removed.
            if (IsInsertRecord(UndoCollection, index-1, ref rcc))
            {
                    UndoRecord(rc, index);
                    UndoRecord(rcc, index-1);
            }
            else
                UndoRecord(rc, index);


        }

        private bool IsInsertRecord(ArrayList UndoArray, int index, ref RedoClass prevObject)
        {
            // A negative index, meaning only one record is present, means no pair. Otherwise
            // prevObject is set to the record at index, and its Entity's IsInsert decides the
            // result.
            if (index >= 0)
            {
                prevObject = (RedoClass)UndoArray[index];
                return prevObject.Entity.IsInsert;
            }
            else
                return false;
        }

        /// <summary>
        /// Выполняет Undo операцию
        /// </summary>
        /// <param name="rc"></param>
        /// <param name="index"></param>
        private void UndoRecord(RedoClass rc, int index)
        {
            CADEntity ent = null;
            // Each case moves a record from the undo list to the redo list. Delete re-adds and
            // reselects the stored entities, Change swaps the stored clones into the entity list
            // and pushes the replaced objects as a new Change record, and Create removes the
            // entities. Any other operation leaves both lists unchanged.
            switch (rc.operation)
            {
                //Если удаляли сущность.
                case Operation.Delete:
                    for (int i = 0; i < rc.entityCollection.Count; i++)
                    {
                        ent = rc.entityCollection[i];
                        // For each entity the order is: remove its handle from the selection, call
                        // OnCreate and Loads on the converter, add it to Entities, then add it
                        // back to the selection. After the loop the whole collection is selected
                        // in one DoSelectEntities call.
                        Drawing.Selector.SelectedEntities.Remove(ent.Handle);
                        Drawing.Converter.OnCreate(ent);
                        Drawing.Converter.Loads(ent);
                        Drawing.Converter.Entities.Add(ent);
                        Drawing.Selector.SelectedEntities.Add(ent);
                    }

                    

                    Drawing.Selector.DoSelectEntities(rc.entityCollection);


                    // The same record goes to the redo list, so Redo's Delete case removes these
                    // same entities again.
                    RedoCollection.Add(rc);
                    UndoCollection.RemoveAt(index);
                    break;
                case Operation.Change:
                    RedoClass changedEntity = new RedoClass();
                    for (int i = 0; i < rc.entityCollection.Count; i++)
                    {
                        ent = rc.entityCollection[i];

                        if (ent != null)
                        {
                            // The object currently under the handle is saved in a new record
                            // before it is replaced, so Redo can swap it back.
                            changedEntity.EntityCollection.Add(Drawing.Converter.Entities[ent.Handle]);

                            Drawing.Selector.bvq.Remove(ent.Handle);
                            // The current object's list position is looked up so the stored clone
                            // can take its place. When the position is -1 nothing is replaced,
                            // although the current object has already been saved.
                            int key = Drawing.Converter.Entities.IndexOf(Drawing.Converter.Entities[ent.Handle]);
                            if (key > -1)
                            {
                                Drawing.Converter.Entities[key] = ent;
                                Drawing.Converter.OnCreate(ent);
                                Drawing.Converter.Loads(ent);
                            }
                        }

                    }
                    changedEntity.operation = Operation.Change;
                    RedoCollection.Add(changedEntity);
                    UndoCollection.RemoveAt(index);
                    break;
                case Operation.Create:
                    // Undoing a create removes each entity by handle, and the record goes to the
                    // redo list unchanged.
                    for (int i = 0; i < rc.EntityCollection.Count; i++)
                    {
                        ent = rc.EntityCollection[i];
                        Drawing.Converter.Entities.Remove(ent.Handle);
                    }
                    RedoCollection.Add(rc);
                    UndoCollection.RemoveAt(index);
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Добавляет/заменяет выполненные операции
        /// </summary>
        /// <param name="ent">Над кем произвели операцию</param>
        /// <param name="act">какая-именно операция</param>
        internal void RecordEntityChange(CADEntity ent, Operation act)
        {
            // Nothing is stored while recording is off. For Change, a new instance of the entity's
            // type is filled with Clone and stored; other operations store ent itself.
            if (undoEnabled)
            {
                RedoClass redoElement = new RedoClass();
                if (act == Operation.Change)
                {
                    CADEntity entClone = (CADEntity)Activator.CreateInstance(ent.GetType());
                    entClone.Clone(ent);
                    redoElement.AddEntityToCollect(entClone);
                }
                else
                    redoElement.AddEntityToCollect(ent);

                redoElement.operation = act;
                // New records are appended to the end, which is where Undo takes them from.
                UndoCollection.Add(redoElement);
            }
        }
        /// <summary>
        /// Добавляет/заменяет выполненные операции
        /// </summary>
        /// <param name="entCollect">Над кем произвели операцию</param>
        /// <param name="act">какая-именно операция</param>
        internal void RecordEntityCollectionChange(CADEntityCollection entCollect, Operation act)
        {
            // entCollect must be non-null when recording is on, because it is cloned
            // unconditionally below.
            if (!undoEnabled)
                return;

            RedoClass redoElement = new RedoClass();
            redoElement.entityCollection = entCollect.Clone() as CADEntityCollection;
            // For Change, every slot of the record's collection is replaced by a new instance of
            // the entity's type filled with Clone, as in RecordEntityChange; other operations keep
            // the entities returned by entCollect.Clone().
            if (act == Operation.Change)
                for (int i = 0; i < entCollect.Count; i++)
                {
                    CADEntity entClone = (CADEntity)Activator.CreateInstance(entCollect[i].GetType());
                    entClone.Clone(entCollect[i]);
                    redoElement.entityCollection[i] = entClone;
                }
            redoElement.operation = act;
            UndoCollection.Add(redoElement);
        }
        /// <summary>
        /// Redo. выполняет последние Undo-операции
        /// </summary>
        public void Redo()
        {
            // Nothing happens when the redo list is missing or empty.
            if (RedoCollection == null)
                return;
            if (RedoCollection.Count == 0)
                return;
            // Marker collections are cleared on the image before anything is redone.
            Drawing.ClearMarkers(); //Очищает маркеры...
            int index = RedoCollection.Count - 1;
            RedoClass rc = (RedoClass)RedoCollection[index];

            RedoClass rcc = null;
            // When there are at least two records and IsInsertRecord finds an insert entity in the
            // top record, that record and the one below are both redone, top first.
            if (index > 0 && IsInsertRecord(RedoCollection, index, ref rcc))
            {
                RedoRecord(rcc, index);
                RedoClass rcc2 = (RedoClass)RedoCollection[index - 1];
                RedoRecord(rcc2, index -1);
                
            }
            else
                RedoRecord(rc, index);
        }

        private void RedoRecord(RedoClass rc, int index)
        {
            CADEntity ent;
            // RedoRecord reverses what UndoRecord did. Delete removes the stored entities again,
            // Change swaps the stored objects back in and pushes the replaced ones as a new Change
            // record, and Create re-adds and reselects them. Unlike UndoRecord, the default case
            // still moves the record to the undo list.
            switch (rc.operation)
            {
                //Если удаляли сущность.
                case Operation.Delete:
                    // The record is pushed back to the undo list before its entities are removed.
                    UndoCollection.Add(rc);
                    for (int i = 0; i < rc.entityCollection.Count; i++)
                    {
                        ent = rc.entityCollection[i];
                        Drawing.Converter.Entities.Remove(ent.Handle);
                    }
                    RedoCollection.RemoveAt(index);
                    
                    break;
                case Operation.Change:
                    // A Change record without a collection, or one that contains a null entity,
                    // returns early and stays on the redo list.
                    if (rc.entityCollection == null)
                        return;

                    RedoClass changedEntity = new RedoClass();
                    for (int i = 0; i < rc.entityCollection.Count; i++)
                    {
                        ent = rc.entityCollection[i];
                        if (ent == null)
                            return;

                        changedEntity.EntityCollection.Add(Drawing.Converter.Entities[ent.Handle]);

                        // Both the converter's entity list and the selector's bvq are indexed by
                        // handle and set to the stored object.
                        Drawing.Converter.Entities[ent.Handle] = ent;

                        Drawing.Selector.bvq[ent.Handle] = ent;

                        Drawing.Converter.OnCreate(ent);
                        Drawing.Converter.Loads(ent);
                        Drawing.Selector.DoSelectEntity(ent);
                    }
                    changedEntity.operation = Operation.Change;
                    UndoCollection.Add(changedEntity);
                    RedoCollection.RemoveAt(index);
                    break;
                case Operation.Create:

                    for (int i = 0; i < rc.entityCollection.Count; i++)
                    {
                        ent = rc.entityCollection[i];
                        // Follows the same order as the Delete case of UndoRecord, but also
                        // selects each entity on its own with DoSelectEntity.
                        Drawing.Selector.SelectedEntities.Remove(ent.Handle);
                        Drawing.Converter.Entities.Add(ent);
                        Drawing.Converter.OnCreate(ent);
                        Drawing.Converter.Loads(ent);
                        Drawing.Selector.SelectedEntities.Add(ent);
                        Drawing.Selector.DoSelectEntity(ent);
                    }
                    UndoCollection.Add(rc);
                    RedoCollection.RemoveAt(index);
                    break;
                default:
                    UndoCollection.Add(rc);
                    RedoCollection.RemoveAt(index);
                    break;
            }
        }
        #endregion

        #region


        /// <summary>
        /// Возвращает все принятые коордиинаты, из указанной сущности
        /// </summary>
        /// <param name="plID">Сущность с которой берем координаты маркеров</param>
        /// <returns>Множество координат</returns>
        private DPoint[] GetMarkerPoints(UInt64 plID)
        {
            // Returns null when the handle has no markers. Otherwise it returns an array in
            // collection order, so array index k is the marker MoveMarkerPoints addresses as index
            // k.
            if (!MarkerCollections.ContainsKey(plID))
                return null;
            CADCollection<Marker> markerCollection = MarkerCollections[plID];
            int c = markerCollection.Count;
            DPoint[] points = new DPoint[c];
            for (int i = 0; i < c; i++)
            {
                points[i] = markerCollection[i].markerPoint;
            }
            return points;
        }

        /// <summary>
        /// Создает множество координат для всех маркеров 
        /// </summary>
        /// <param name="pts">Точки которые мы будем соединять</param>
        /// <param name="center">Точка в центре окружности</param>
        /// <param name="rad">Радиус окружности</param>
        private void BuildCircleMarkers(ref DPoint[] pts, DPoint center, double rad)
        {
            // Fills five slots: the centre, then the points at +Y, +X, -Y and -X at distance rad,
            // all at the centre's Z. For centre (1,1) and rad 2 these are (1,1), (1,3), (3,1),
            // (1,-1) and (-1,1).
            pts[0] = center;
            pts[1] = new DPoint(center.X, center.Y + rad, center.Z);
            pts[2] = new DPoint(center.X + rad, center.Y, center.Z);
            pts[3] = new DPoint(center.X, center.Y - rad, center.Z);
            pts[4] = new DPoint(center.X - rad, center.Y, center.Z);
        }

        private void MoveVertex(double dx, double dy, double dz, CADPolyLine ent)
        {
            // Moves the polyline vertex at the active marker's index by the offset, writes the
            // point back through pt.Point, and reloads the polyline through the converter.
            CADVertex pt = (CADVertex)(object)ent.Vertexes[ActiveMarker.markerIndex];
            DPoint point = pt.Point;

            point.X = point.X + dx;
            point.Y = point.Y + dy;
            point.Z = point.Z + dz;

            pt.Point = point;

            this.Drawing.Converter.Loads(ent);
        }
        private void MoveNextVertex(double dx, double dy, double dz, CADPolyLine ent)
        {
            // Does the same for the vertex after the active marker's index, so that index must be
            // less than the vertex count minus one.
            CADVertex pt = (CADVertex)(object)ent.Vertexes[ActiveMarker.markerIndex + 1];
            DPoint point = pt.Point;

            point.X = point.X + dx;
            point.Y = point.Y + dy;
            point.Z = point.Z + dz;

            pt.Point = point;
            this.Drawing.Converter.Loads(ent);
        }
        #endregion

        #region Методы для лабораторной работы
        /// <summary>
        /// перемещает выбранный объект
        /// </summary>
        /// <param name="dx">перемещение по х</param>
        /// <param name="dy">перемещение по у</param>
        /// <param name="ent">перемещаемый элемент</param>
        public void SetNewPosEntity(double dx, double dy, double dz,CADEntity ent)
        {
            // Clears the marker collections of all entities, not only this one's, and takes no
            // undo record before the move.
            MarkerCollections.Clear();
            ent.ChangeEntity(dx, dy, dz, Drawing.Converter);
            UpdateEntityMarker(ent);
        }
        /// <summary>
        ///перемещает все выбранные объекты
        /// </summary>
        /// <param name="dx">перемещение по х</param>
        /// <param name="dy">перемещение по у</param>
        /// <param name="graph">область отображения элементов</param>
        /// <param name="entCollect">коллекция перемещаемых элементов</param>
        public void SetNewPosEntityExt(double dx, double dy, double dz, Graphics graph,CADEntityCollection entCollect)
        {
            // Clears all markers, then moves with det true so nothing is drawn during the move;
            // that call also records undo and rebuilds markers. The loop below calls
            // UpdateEntityMarker again for each entity, and because the handles are already
            // present, the collections stored during the move stay in the dictionary.
            MarkerCollections.Clear();
            ChangePositionSelectedEntities(dx,dy,dz,graph,true,entCollect);
            for (int i = 0; i < entCollect.Count; i++)
            {
                CADEntity ent = entCollect[i];
                UpdateEntityMarker(ent);
            }   
        }

        #endregion
    }
}
