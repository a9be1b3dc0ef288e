using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CADImport.Professional;

namespace CADImport
{
    /// <summary>
    /// Базовый класс всех объектов чертежа
    /// </summary>
    [Serializable]
    public class CADEntity : IDisposable
    {
        /// <summary>
        /// Not serialized, so after deserialization this is null until Loaded, ChangeHandle or
        /// Converter sets it; until then OnDraw does nothing.
        /// </summary>
        [NonSerialized]
        internal CADConverter aia;
        internal CADLayer layer;
        internal CADLineType lineType;
        internal Color color;
        internal Color baseColor;
        internal DRect box;
        internal bool aif;
        internal int flags;
        internal double lineTypeScale;
        internal double elwt;
        internal int paperSpace;
        internal bool complex;
        internal bool selected;
        internal ulong handle;
        internal ulong ownerHandle;
        internal ulong objectHandle;
        internal XtomesList extendedData;
        internal DxfRecordList embeddedRecords;
        /// <summary>
        /// Индекс активного маркера (при редактировании)
        /// </summary>
        internal int ahl;

        public CADEntity()
        {
            color = CADConst.clByLayer;
            baseColor = CADConst.clByLayer;
            // BadRect means bounds are not computed yet. IsInsideViewport and DrawEntityTrace
            // treat that case specially.
            box = DRect.BadRect;
            aif = true;
            lineTypeScale = 1.0;
            // -1 means by layer, as LineWeight documents.
            elwt = -1.0;
            // -1 means no active marker. CADCircle changes the radius only for ahl > 0.
            ahl = -1;
        }

        #region aliases of the same storage
        /// <summary>
        /// Visibility, Visible, visibility and visible all share aif. Only Visibility is virtual,
        /// so Visible and these aliases bypass overrides.
        /// </summary>
        internal ref bool visibility => ref aif;
        internal ref bool visible => ref aif;
        internal ref CADConverter creator => ref aia;
        #endregion

        /// <summary>
        /// Тип объекта
        /// </summary>
        public virtual EntityType EntType
        {
            get { return EntityType.None; }
        }

        /// <summary>
        /// Имя типа объекта
        /// </summary>
        public virtual string EntName
        {
            get
            {
                string s = GetType().Name;
                // For example, CADCircle gives "Circle". A name without the prefix is returned
                // unchanged.
                return s.StartsWith("CAD") ? s.Substring(3) : s;
            }
        }

        /// <summary>
        /// Границы объекта
        /// </summary>
        public virtual DRect Box
        {
            get { return box; }
            set { box = value; }
        }

        public virtual Color Color
        {
            get { return color; }
            set { color = value; }
        }

        public virtual CADLayer Layer
        {
            get { return layer; }
            set { layer = value; }
        }

        public virtual CADLineType LineType
        {
            get { return lineType; }
            set { lineType = value; }
        }

        public CADLineType LType
        {
            // Goes through the virtual LineType, so overrides apply to LType as well.
            get { return LineType; }
            set { LineType = value; }
        }

        /// <summary>
        /// Вес линии в мм (-1 по слою, -2 по блоку, -3 по умолчанию)
        /// </summary>
        public virtual double LineWeight
        {
            get { return elwt; }
            set { elwt = value; }
        }

        public double LineTypeScale
        {
            get { return lineTypeScale; }
            set { lineTypeScale = value; }
        }

        public virtual bool Visibility
        {
            get { return aif; }
            set { aif = value; }
        }

        public virtual bool Selected
        {
            get { return selected; }
            set { selected = value; }
        }

        /// <summary>
        /// Толщина штрихов объекта (по умолчанию - вес линии)
        /// </summary>
        internal virtual double Thickness
        {
            // This shares storage with LineWeight, so setting Thickness changes the weight.
            get { return LineWeight; }
            set { LineWeight = value; }
        }

        public ulong Handle
        {
            get { return handle; }
            // The setter goes through the virtual SetHandle, but Clone writes the field directly.
            set { SetHandle(value); }
        }

        public ulong OwnerHandle
        {
            get { return ownerHandle; }
            set { ownerHandle = value; }
        }

        /// <summary>
        /// Дескриптор связанного неграфического объекта (например, объекта LAYOUT)
        /// </summary>
        public ulong ObjectHandle
        {
            get { return objectHandle; }
            set { objectHandle = value; }
        }

        /// <summary>
        /// 0 - пространство модели, 1 - пространство листа
        /// </summary>
        public int PaperSpace
        {
            get { return paperSpace; }
            set { paperSpace = value; }
        }

        /// <summary>
        /// Объект содержит подчиненные объекты (атрибуты, вершины)
        /// </summary>
        public bool Complex
        {
            get { return complex; }
            set { complex = value; }
        }

        public bool IsInsert
        {
            get { return this is CADInsert; }
        }

        /// <summary>
        /// Слой объекта заблокирован
        /// </summary>
        public bool LockedLayer
        {
            // An entity with no layer is never locked.
            get { return layer != null && layer.Locked; }
        }

        public CADConverter Converter
        {
            get { return aia; }
            set { aia = value; }
        }

        /// <summary>
        /// Расширенные данные (XDATA)
        /// </summary>
        public XtomesList ExtendedData
        {
            get
            {
                // Created on first read, so ExtendedData is never null. To test for XDATA without
                // allocating, check the field.
                if (extendedData == null)
                    extendedData = new XtomesList();
                return extendedData;
            }
            set { extendedData = value; }
        }

        internal XtomesList ahs
        {
            get { return ExtendedData; }
            // The setter writes the field directly. The getter goes through ExtendedData and may
            // allocate.
            set { extendedData = value; }
        }

        /// <summary>
        /// Текущее (последнее добавленное) приложение расширенных данных
        /// </summary>
        internal Xtome lastTome
        {
            // Reading this allocates an empty list when none exists.
            get { return ExtendedData.Last; }
        }

        /// <summary>
        /// Записи объекта, не разобранные в свойства
        /// </summary>
        public DxfRecordList EmbeddedRecords
        {
            get { return embeddedRecords; }
            set { embeddedRecords = value; }
        }

        public virtual int Count
        {
            get
            {
                CADEntityCollection e = Entities;
                // No child collection counts as zero.
                return e == null ? 0 : e.Count;
            }
        }

        public virtual CADEntityCollection Entities
        {
            get { return null; }
        }

        public virtual bool AddEntity(CADEntity entity)
        {
            // A plain entity accepts no children.
            return false;
        }

        protected virtual void SetHandle(ulong value)
        {
            handle = value;
        }

        public virtual void SetLType(CADEntity value)
        {
            LineType = value as CADLineType;
        }

        /// <summary>
        /// Вычисляет геометрию и границы объекта
        /// </summary>
        public virtual void Loaded(CADConverter converter)
        {
            aia = converter;
        }

        /// <summary>
        /// Обновляет свойства объекта после чтения (слой, тип линии по умолчанию)
        /// </summary>
        public void UpdateProperties(CADConverter converter)
        {
            // Fills in only what is still unset: layer "0" and the by-layer line type. Values
            // already assigned are kept.
            if (layer == null)
                layer = converter.LayerByName("0");
            if (lineType == null)
                lineType = converter.LTypeByName(CADConst.StrByLayer);
        }

        /// <summary>
        /// Копирует общие свойства объекта source
        /// </summary>
        public virtual void AssignEntity(CADEntity source)
        {
            // A null source leaves the entity unchanged.
            if (source == null)
                return;
            aia = source.aia;
            layer = source.layer;
            lineType = source.lineType;
            color = source.color;
            baseColor = source.baseColor;
            aif = source.aif;
            flags = source.flags;
            lineTypeScale = source.lineTypeScale;
            elwt = source.elwt;
            paperSpace = source.paperSpace;
            // Only the list reference is copied, so both entities then share one XDATA list.
            // Handles, box, selection and Complex are not copied here.
            extendedData = source.extendedData;
        }

        /// <summary>
        /// Копирует в объект свойства source вместе с дескрипторами
        /// </summary>
        public void Clone(CADEntity source)
        {
            AssignEntity(source);
            // Clone adds the handles that AssignEntity leaves out. These are direct field writes
            // that bypass SetHandle.
            handle = source.handle;
            ownerHandle = source.ownerHandle;
            objectHandle = source.objectHandle;
        }

        public virtual void Dispose()
        {
            // Only references are dropped. Nothing else is released.
            extendedData = null;
            embeddedRecords = null;
        }

        /// <summary>
        /// Передает в proc точки, задающие границы объекта; false, если точек нет
        /// </summary>
        public virtual bool GetBoxPoints(FPointProc proc, bool full)
        {
            return false;
        }

        /// <summary>
        /// Пересчитывает границы объекта по точкам GetBoxPoints
        /// </summary>
        public virtual void ApplyBox()
        {
            DRect r = DRect.BadRect;
            // r is captured, so each Expand in the delegate accumulates into it. The box is
            // replaced only when GetBoxPoints reports points; otherwise the old box stays.
            if (GetBoxPoints(delegate (DPoint p) { r.Expand(p); }, true))
                box = r;
        }

        #region editing
        protected virtual bool ChangeEntityExt(double dx, double dy, double dz, CADConverter conv)
        {
            return false;
        }

        protected virtual bool ChangeEntityExt(DPoint[] pts, CADConverter conv)
        {
            return false;
        }

        /// <summary>
        /// Перемещает объект на (dx, dy, dz)
        /// </summary>
        public bool ChangeEntity(double dx, double dy, double dz, CADConverter conv)
        {
            return ChangeEntityExt(dx, dy, dz, conv);
        }

        /// <summary>
        /// Задает ключевые точки объекта (маркеры) и перестраивает его
        /// </summary>
        public bool agk(DPoint[] pts, CADConverter conv)
        {
            return ChangeEntityExt(pts, conv);
        }

        /// <summary>
        /// Рисует контур объекта при перетаскивании (XOR)
        /// </summary>
        public virtual void DrawEntityTrace(int dx, int dy, CADImage img, Control control)
        {
            DRect r = Box;
            // Nothing is drawn while bounds are unknown. dx and dy are pixel offsets added to both
            // corners.
            if (DRect.IsBadRect(r))
                return;
            Point p1 = img.CAD2DPainter.GetPoint(r.TopLeft);
            Point p2 = img.CAD2DPainter.GetPoint(r.BottomRight);
            CADImport.FaceModule.PenXorDrawing.DrawXORRectangle(p1.X + dx, p1.Y + dy, p2.X + dx, p2.Y + dy, false, false, control, true);
        }

        /// <summary>
        /// Вызывается после изменения объекта при редактировании
        /// </summary>
        public void OnDraw(CADEntity entity)
        {
            // Without a converter the edited entity is not reloaded.
            if (aia != null)
                aia.Loads(entity);
        }
        #endregion

        #region markers and snap points
        /// <summary>
        /// Собирает маркеры (ручки) объекта
        /// </summary>
        public void agk(CADCollection<Marker> markers)
        {
            // The marker collectors run in this fixed order, so marker positions in the collection
            // depend on it.
            AddMarkers(markers);
            AddMarker(markers);
            CollectMarkers(markers);
            Traverse(markers);
        }

        internal virtual void AddMarkers(CADCollection<Marker> markers)
        {
        }

        internal virtual void AddMarker(CADCollection<Marker> markers)
        {
        }

        internal virtual void CollectMarkers(CADCollection<Marker> markers)
        {
        }

        internal virtual void Traverse(CADCollection<Marker> markers)
        {
        }

        /// <summary>
        /// Точки объекта для привязки к конечным точкам (ручки, контур)
        /// </summary>
        internal void agk(List<DPoint> points)
        {
            AddGripPoints(points);
            AddBoundaryPoints(points);
            CollectOutlinePoints(points);
            AddCurvePoints(points);
        }

        /// <summary>
        /// Узловые точки объекта (вершины, особые точки кривых)
        /// </summary>
        internal void ahv(List<DPoint> points)
        {
            CollectVertexPoints(points);
            AddCurveSnaps(points);
        }

        /// <summary>
        /// Середины сегментов объекта
        /// </summary>
        internal void aht(List<DPoint> points)
        {
            AddMidpoints(points);
        }

        internal virtual void AddGripPoints(List<DPoint> points)
        {
        }

        internal virtual void AddBoundaryPoints(List<DPoint> points)
        {
        }

        internal virtual void CollectOutlinePoints(List<DPoint> points)
        {
        }

        internal virtual void CollectVertexPoints(List<DPoint> points)
        {
        }

        internal virtual void AddMidpoints(List<DPoint> points)
        {
        }

        internal virtual void AddCurvePoints(List<DPoint> points)
        {
        }

        internal virtual void AddCurveSnaps(List<DPoint> points)
        {
        }
        #endregion

        #region iteration
        /// <summary>
        /// Истина, если объект виден в текущей области просмотра
        /// </summary>
        internal virtual bool IsInsideViewport(CADConverter conv)
        {
            // With no extents, or with no bounds of its own, the entity counts as visible.
            // Otherwise any result of Intersect other than -1 counts as visible.
            if (DRect.IsBadRect(conv.extentsRect))
                return true;
            DRect r = Box;
            if (DRect.IsBadRect(r))
                return true;
            return DRect.GetRealBox(r, conv.Params.matrix).Intersect(conv.extentsRect) != -1;
        }

        internal bool ahv(CADConverter conv)
        {
            return IsInsideViewport(conv);
        }

        /// <summary>
        /// Обход объекта: proc вызывается для каждого примитива с текущей матрицей conv.Params
        /// </summary>
        internal virtual void IterateEntity(CADConverter conv, CADEntityProc proc, CADEntityProc finishProc)
        {
            // A set sortedFlag stops all further iteration.
            if (conv.sortedFlag)
                return;
            if (ahv(conv))
                ProcessEntity(conv, proc, finishProc);
        }

        internal virtual void ProcessEntity(CADConverter conv, CADEntityProc proc, CADEntityProc finishProc)
        {
            if (proc != null)
                proc(this);
        }

        /// <summary>
        /// Обход объекта с подчиненными объектами
        /// </summary>
        internal virtual void Iterate(CADConverter conv, CADEntityProc proc, CADEntityProc finishProc)
        {
            IterateEntity(conv, proc, finishProc);
        }

        /// <summary>
        /// Обход объекта: forTransform для самого объекта, forContainer для контейнеров
        /// </summary>
        internal virtual void Traverse(CADConverter conv, CADEntityProc forTransform, CADEntityProc forContainer)
        {
            if (forTransform != null)
                forTransform(this);
        }

        /// <summary>
        /// Разрешает ссылки объекта после загрузки чертежа
        /// </summary>
        internal void aht(CADConverter conv)
        {
            ResolveTextLinks(conv);
        }

        internal virtual void ResolveTextLinks(CADConverter conv)
        {
        }
        #endregion


        /// <summary>
        /// Имя, под которым таблица или секция хранит объект в HandlesMap (null - объект хранится без имени)
        /// </summary>
        internal virtual string KeyName
        {
            // Null means the entity is stored without a name.
            get { return null; }
        }


        /// <summary>
        /// Видимость объекта без учета условий наследников (поле свойства Visibility)
        /// </summary>
        public bool Visible
        {
            get { return aif; }
            set { aif = value; }
        }

        /// <summary>
        /// Связывает объект с конвертером перед вычислением (часть Loaded без пересчета геометрии)
        /// </summary>
        internal void ChangeHandle(CADConverter converter)
        {
            // Only the converter is set; no geometry is computed.
            aia = converter;
        }

    }
}
