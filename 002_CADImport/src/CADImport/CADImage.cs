using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using CADImport.FaceModule.SnapModule;
using CADImport.Professional;

namespace CADImport
{
    /// <summary>
    /// Чертеж: загрузка, границы, интерфейсы (листы), слои, выбор и привязка
    /// </summary>
    public class CADImage : IDisposable
    {
        /// <summary>
        /// Папка последнего загруженного файла (в ней ищутся шрифты SHX и внешние ссылки)
        /// </summary>
        public static string LastLoadedFilePath = string.Empty;

        protected CADConverter converter;
        private int currentLayoutIndex = -1;
        private DRect extents = DRect.BadRect;
        private CADPresenter painter;
        private readonly CADGraphicsGDI gdiPainter = new CADGraphicsGDI();

        public CADImage()
        {
            converter = CreateConverter();
            gdiPainter.cbo = this;
            painter = gdiPainter;
        }

        protected virtual CADConverter CreateConverter()
        {
            return new CADConverter();
        }

        /// <summary>
        /// Создает объект чертежа по расширению файла (null, если формат не поддерживается)
        /// </summary>
        public static CADImage CreateImageByExtension(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".dxf":
                    return new DXF.DXFImage();
                case ".dwg":
                    return new DWG.DWGImage();
                case ".cgm":
                    return new CGM.CGMImage();
                case ".plt":
                case ".hpgl":
                case ".hgl":
                case ".hpg":
                case ".hp2":
                case ".pcl":
                case ".prn":
                case ".spl":
                case ".rtl":
                    return new HPGL2.HPGLImage();
                case ".gbr":
                case ".ger":
                case ".gbx":
                case ".pho":
                case ".art":
                case ".gtl":
                case ".gbl":
                    return new GBR.GBRImage();
                case ".gds":
                case ".gdsii":
                case ".gds2":
                    return new GDS.GDSImage();
                default:
                    return null;
            }
        }

        public CADConverter Converter
        {
            get { return converter; }
        }

        internal CADConverter abo
        {
            get { return converter; }
        }

        /// <summary>
        /// Конвертер, в котором загружаются объекты чертежа
        /// </summary>
        public CADConverter Container
        {
            get { return converter; }
        }

        public virtual void LoadFromFile(string path)
        {
            LastLoadedFilePath = Path.GetDirectoryName(Path.GetFullPath(path));
            converter.Source = path;
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                LoadFromStream(stream);
        }

        /// <summary>
        /// Завершает загрузку: после чтения объекты конвертера приводятся к окончательному виду и вычисляются границы
        /// </summary>
        public virtual void LoadFromStream(Stream stream)
        {
            FinishLoading(converter);
            GetExtents();
        }

        /// <summary>
        /// Вычисляет границы всех интерфейсов и текущего интерфейса
        /// </summary>
        public void GetExtents()
        {
            converter.DoExtents();
            CADLayout layout = CurrentLayout;
            extents = layout == null ? DRect.BadRect : layout.Box;
            converter.Extents = extents;
        }

        public DRect Extents
        {
            get { return extents; }
        }

        public double AbsWidth
        {
            get { return DRect.IsBadRect(extents) ? 0.0 : extents.Width; }
        }

        public double AbsHeight
        {
            get { return DRect.IsBadRect(extents) ? 0.0 : extents.Height; }
        }

        public DPoint Center
        {
            get { return extents.Center; }
        }

        public bool Is3D
        {
            get { return converter.Is3D; }
        }

        #region layouts and layers
        public CADLayoutCollection Layouts
        {
            get { return converter.Layouts; }
        }

        public int LayoutsCount
        {
            get { return converter.LayoutsCount; }
        }

        public int CurrentLayoutIndex
        {
            get
            {
                if (currentLayoutIndex < 0 || currentLayoutIndex >= LayoutsCount)
                    currentLayoutIndex = converter.DefaultLayoutIndex;
                return currentLayoutIndex;
            }
        }

        public CADLayout CurrentLayout
        {
            get
            {
                int i = CurrentLayoutIndex;
                return i >= 0 && i < LayoutsCount ? converter.Layouts[i] : null;
            }
        }

        /// <summary>
        /// Пространство модели (интерфейс 0)
        /// </summary>
        public CADLayout model
        {
            get { return converter.ModelLayout; }
        }

        /// <summary>
        /// Делает текущим интерфейс с индексом index и пересчитывает границы
        /// </summary>
        public void SetCurrentLayout(int index)
        {
            if (index < 0 || index >= LayoutsCount)
                return;
            currentLayoutIndex = index;
            CADLayout layout = CurrentLayout;
            converter.Loads(layout);
            extents = layout.Box;
        }

        /// <summary>
        /// Заново вычисляет текущий интерфейс после изменения объектов
        /// </summary>
        public void RefreshCurrentLayout()
        {
            SetCurrentLayout(CurrentLayoutIndex);
        }

        public int LayersCount
        {
            get { return converter.Layers == null ? 0 : converter.Layers.Count; }
        }

        /// <summary>
        /// Выбранные объекты (список выбора Selector)
        /// </summary>
        public CADEntityCollection SelectedEntities
        {
            get { return Selector.SelectedEntities; }
        }

        /// <summary>
        /// Подавляет уведомления при массовых изменениях выбора
        /// </summary>
        internal bool bIgnoreNotify;
        #endregion

        #region drawing
        /// <summary>
        /// Вывод чертежа пропускается (OpenGL)
        /// </summary>
        internal bool abc;

        /// <summary>
        /// Трехмерный вид выводится с материалом интерфейса (OpenGL: CurrentLayout.atp[0].ati)
        /// </summary>
        internal bool acf;

        /// <summary>
        /// Размер видимой области окна вывода OpenGL
        /// </summary>
        internal SizeF visibleArea;

        /// <summary>
        /// Центр чертежа (источники света OpenGL ставятся относительно него)
        /// </summary>
        internal DPoint abd
        {
            get { return Center; }
        }

        /// <summary>
        /// Рисовальщик, которым выводится чертеж (по умолчанию - GDI+)
        /// </summary>
        public CADPresenter Painter
        {
            get { return painter; }
            set
            {
                (value ?? gdiPainter).IsDrawOnBitMap = painter.IsDrawOnBitMap;
                painter = value ?? gdiPainter;
                painter.cbo = this;
            }
        }

        /// <summary>
        /// Рисовальщик GDI+ (текущий рисовальщик, если он GDI+)
        /// </summary>
        public CADGraphicsGDI GDIPainter
        {
            get { return painter as CADGraphicsGDI ?? gdiPainter; }
        }

        /// <summary>
        /// Рисовальщик, переводящий точки чертежа в точки устройства и обратно
        /// </summary>
        public CAD2DPainter CAD2DPainter
        {
            get { return painter as CAD2DPainter ?? gdiPainter; }
        }

        /// <summary>
        /// Выводит текущий интерфейс на g: вписывая в rect или, если rect пуст, с текущей матрицей отрисовки Painter.DrawMatrix
        /// </summary>
        public void Draw(Graphics g, RectangleF rect)
        {
            if (!SkipMMtoPixel)
                SetNewMMToPixel(g);
            painter.Draw(g, rect, null);
            if (painter != gdiPainter)
            {
                // выбор, маркеры и привязка идут через рисовальщик GDI+: ему передаются g и вид рисовальщика (ось Y вниз)
                gdiPainter.DrawTarget = g;
                gdiPainter.DrawMatrix = painter.DrawMatrix * new CADMatrix(new DPoint(1, -1, -1),
                    new DPoint(0, painter.viewportRect.top + painter.viewportRect.bottom, 0));
            }
            DrawSelection(g);
        }

        /// <summary>
        /// Миллиметров на единицу устройства (толщины линий в мм переводятся в единицы устройства)
        /// </summary>
        public double MMToPixelX = 25.4 / 96.0;

        /// <summary>
        /// MMToPixelX задан вызывающим: Draw его не пересчитывает
        /// </summary>
        public bool SkipMMtoPixel;

        /// <summary>
        /// Точек устройства на единицу страницы устройства
        /// </summary>
        internal double ach = 1.0;

        /// <summary>
        /// Вывод на печать: не выводятся слои, которые не печатаются
        /// </summary>
        public bool printDraw;

        /// <summary>
        /// Пересчитывает MMToPixelX и ach по разрешению и единицам страницы g
        /// </summary>
        public void SetNewMMToPixel(Graphics g)
        {
            double perInch;
            switch (g.PageUnit)
            {
                case GraphicsUnit.Point: perInch = 72.0; break;
                case GraphicsUnit.Inch: perInch = 1.0; break;
                case GraphicsUnit.Document: perInch = 300.0; break;
                case GraphicsUnit.Millimeter: perInch = 25.4; break;
                default: perInch = g.DpiX; break;
            }
            perInch /= g.PageScale;
            if (perInch > 0.0 && g.DpiX > 0f)
            {
                ach = g.DpiX / perInch;
                MMToPixelX = 25.4 / perInch;
            }
        }

        public CADDrawMode DrawMode
        {
            get { return painter.Settings.DrawMode; }
            set { painter.Settings.DrawMode = value; }
        }

        /// <summary>
        /// Цвет объектов без цвета и совпадающих с фоном
        /// </summary>
        public Color DefaultColor
        {
            get { return Color.FromArgb(painter.Settings.DefaultColor); }
            set { painter.Settings.DefaultColor = value.ToArgb(); }
        }

        public Color BackgroundColor
        {
            get { return Color.FromArgb(painter.Settings.BackgroundColor); }
            set { painter.Settings.BackgroundColor = value.ToArgb(); }
        }

        public CADBorderType BorderType
        {
            get { return painter.Settings.BorderType; }
            set { painter.Settings.BorderType = value; }
        }

        public double BorderSize
        {
            get { return painter.Settings.BorderSize; }
            set { painter.Settings.BorderSize = value; }
        }

        public virtual bool IsShowLineWeight
        {
            get { return painter.Settings.IsShowLineWeight; }
            set { painter.Settings.IsShowLineWeight = value; }
        }

        public bool TextVisible
        {
            get { return painter.Settings.TextVisible; }
            set { painter.Settings.TextVisible = value; }
        }

        public bool DimensionsVisible
        {
            get { return painter.Settings.DimensionsVisible; }
            set { painter.Settings.DimensionsVisible = value; }
        }

        /// <summary>
        /// Толщина линий без веса (в единицах устройства)
        /// </summary>
        public float NullWidth
        {
            get { return painter.Settings.NullWidth; }
            set { painter.Settings.NullWidth = value; }
        }

        public int NumberOfPartsInCircle
        {
            get { return converter.NumberOfPartsInCircle; }
            set { converter.NumberOfPartsInCircle = value; }
        }

        /// <summary>
        /// Цвет фона вывода (ARGB)
        /// </summary>
        internal virtual int BckColor
        {
            get { return painter.Settings.BackgroundColor; }
        }

        /// <summary>
        /// Цвет объектов без цвета на время вывода
        /// </summary>
        internal virtual Color PenColor
        {
            get { return painter.curColor; }
        }

        /// <summary>
        /// Масштаб матрицы отрисовки по оси Y (точек устройства на единицу чертежа)
        /// </summary>
        internal virtual double GetYScale()
        {
            CADConst.DoScale2D(ref painter.cbw);
            return painter.cbw.yScale;
        }

        /// <summary>
        /// Точек устройства на единицу чертежа для толщин линий, заданных в единицах чертежа
        /// </summary>
        internal virtual double ahv()
        {
            return GetYScale();
        }

        /// <summary>
        /// Толщины линий чертежа заданы в единицах чертежа (ahv), а не в миллиметрах
        /// </summary>
        internal virtual bool a()
        {
            return false;
        }

        /// <summary>
        /// Матрица поворота вида
        /// </summary>
        public CADMatrix GetRealImageMatrix()
        {
            return (CADMatrix)painter.RotMatrix.Clone();
        }

        /// <summary>
        /// Вид сверху
        /// </summary>
        public void RotDefault()
        {
            painter.RotDefault();
        }

        /// <summary>
        /// Прямоугольник устройства, в который надо вписать границы чертежа, чтобы в окне высотой height
        /// (ширина - по отношению сторон вида) был виден активный вид VPORT
        /// </summary>
        public DRect GetVPortExtents(double height)
        {
            CADVPort vp = converter.ActiveVPort;
            if (vp == null || vp.ViewHeight <= 0.0 || DRect.IsBadRect(extents))
                return new DRect(0.0, 0.0, height, height);
            double k = height / vp.ViewHeight, w = height * (vp.ViewAspectRatio > 0.0 ? vp.ViewAspectRatio : 1.0);
            DPoint c = vp.ViewCenterPoint;
            return new DRect((extents.left - c.X) * k + w / 2.0, height / 2.0 - (extents.top - c.Y) * k,
                (extents.right - c.X) * k + w / 2.0, height / 2.0 - (extents.bottom - c.Y) * k);
        }

        /// <summary>
        /// Точка устройства для точки чертежа
        /// </summary>
        public Point GetPoint(DPoint point)
        {
            return CAD2DPainter.GetPoint(point);
        }

        /// <summary>
        /// Точка чертежа (на плоскости XY) для точки устройства
        /// </summary>
        public DPoint GetCADCoords(float x, float y)
        {
            return CADConst.Unproject(CAD2DPainter.DrawMatrix, x, y);
        }
        #endregion

        #region selection and snap
        private CADSelector selector;
        /// <summary>Привязка к точкам объектов</summary>
        internal readonly Snapping.SnapTracer snapModule = new Snapping.SnapTracer();
        /// <summary>Элемент управления, на котором рисуются знаки привязки (null - знаки не рисуются)</summary>
        internal System.Windows.Forms.Control snapControl;
        /// <summary>Шаг сетки, к которой приводятся точки и смещения (null - сетки нет)</summary>
        public DPoint? grid;

        /// <summary>
        /// Выбор объектов, их маркеры и отмена изменений
        /// </summary>
        public CADSelector Selector
        {
            get
            {
                if (selector == null)
                    selector = new CADSelector(this);
                return selector;
            }
        }

        /// <summary>
        /// Выбор мышью; включенный выбор при каждом выводе заполняет битовую карту выбора
        /// </summary>
        public SelectionEntityMode SelectionMode
        {
            get { return Selector.SelectionMode; }
            set
            {
                Selector.SelectionMode = value;
                painter.IsDrawOnBitMap = value != SelectionEntityMode.Disabled;
            }
        }

        /// <summary>
        /// Выбирает объект (или маркер) в точке (x, y) устройства последнего вывода вместо прежнего выбора
        /// </summary>
        public bool Select(int x, int y)
        {
            return Selector.Select(x, y);
        }

        public int SelectEntitiesCount
        {
            get { return Selector.SelectEntitiesCount; }
        }

        public void ClearSelection()
        {
            Selector.ClearSelection();
        }

        public void ClearMarkers()
        {
            Selector.bvn.ClearMarkers();
        }

        /// <summary>
        /// Сдвигает активный маркер выбранного объекта на (dx, dy, dz) единиц чертежа и меняет объект по маркеру;
        /// изменение записывается в список отмены
        /// </summary>
        public void MoveMarker(double dx, double dy, double dz)
        {
            if (Selector.bvn.CurrentMarker != null)
                Selector.bvn.SetNewEntityMarkerPos(dx, dy, dz);
        }

        /// <summary>
        /// Отменяет последнее изменение объектов
        /// </summary>
        public void Undo()
        {
            Selector.bvn.Undo();
        }

        /// <summary>
        /// Возвращает последнее отмененное изменение
        /// </summary>
        public void Redo()
        {
            Selector.bvn.Redo();
        }

        /// <summary>
        /// Записывает созданный объект в список отмены
        /// </summary>
        public void AddToUndoList(CADEntity entity)
        {
            Selector.bvn.RecordEntityChange(entity, Operation.Create);
        }

        /// <summary>
        /// Текущий интерфейс чертежа (его объекты выбираются)
        /// </summary>
        internal CADLayout Document
        {
            get { return CurrentLayout; }
        }

        /// <summary>
        /// Слой новых объектов (переменная заголовка CLAYER)
        /// </summary>
        public CADLayer CurrentLayer
        {
            get { return converter.LayerByName(string.IsNullOrEmpty(converter.HeadStruct.layer) ? "0" : converter.HeadStruct.layer); }
        }

        /// <summary>
        /// Обратная матрица поворота вида: векторы вида переводит в мировую систему
        /// </summary>
        internal CADMatrix acr
        {
            get
            {
                CADMatrix r = painter.RotMatrix, m = CADMatrix.Identity;
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        m[i, j] = r[j, i];
                return m;
            }
        }

        /// <summary>
        /// Выводит на g маркеры выбранных объектов; при включенном выборе перед этим заполняет битовую карту
        /// выбора объектами текущего интерфейса, а затем маркерами
        /// </summary>
        private void DrawSelection(Graphics g)
        {
            if (selector == null)
                return;
            App.Registration.EntityPicker picker = selector.hitTester;
            bool toBitmap = painter.IsDrawOnBitMap && picker != null && picker.Graph != null;
            if (toBitmap)
                App.Registration.PickerPainter.Fill(this, picker, g.VisibleClipBounds);
            foreach (CADCollection<Marker> markers in selector.Markers.Values)
                foreach (Marker marker in markers)
                {
                    if (toBitmap)
                        picker.AddElement(marker);
                    marker.Paint(g, this);
                }
        }

        public bool EnableSnap
        {
            get { return snapModule.Enable; }
            set { snapModule.Enable = value; }
        }

        public SnapOptions SnapOptions
        {
            get { return snapModule.snapSettings; }
        }

        /// <summary>
        /// Ищет точку привязки у точки (x, y) устройства и, если задан snapControl, рисует на нем ее знак
        /// </summary>
        public void DrawSnapTrace(int x, int y)
        {
            if (snapControl != null)
                snapModule.DrawSnapTrace(x, y, snapControl, this);
            else
                snapModule.GetSnapObject(x, y, this);
        }

        /// <summary>
        /// Вид последней найденной привязки; (SnapMode)(-1) - привязки нет
        /// </summary>
        public SnapMode SnapCurrent
        {
            get { return snapModule.lastSnapMode == SnapMode.None ? (SnapMode)(-1) : snapModule.lastSnapMode; }
        }

        /// <summary>Точка чертежа последней привязки</summary>
        public DPoint SnapRealPoint
        {
            get { return snapModule.RealPoint; }
        }

        /// <summary>Точка устройства последней привязки</summary>
        public Point SnapScreenPoint
        {
            get { return snapModule.ScreenPoint; }
        }

        /// <summary>
        /// Приводит точку (или смещение) чертежа к узлу сетки
        /// </summary>
        public void CorrectByGrid(ref DPoint point)
        {
            if (grid == null)
                return;
            DPoint step = grid.Value;
            if (step.X > 0.0)
                point.X = Math.Round(point.X / step.X) * step.X;
            if (step.Y > 0.0)
                point.Y = Math.Round(point.Y / step.Y) * step.Y;
        }

        /// <summary>
        /// Приводит точку устройства к ближайшему узлу сетки
        /// </summary>
        public void CorrectByGrid(ref int x, ref int y)
        {
            if (grid == null)
                return;
            DPoint p = GetCADCoords(x, y);
            CorrectByGrid(ref p);
            Point res = GetPoint(p);
            x = res.X;
            y = res.Y;
        }
        #endregion

        #region library switches
        /// <summary>
        /// Истек ли пробный период незарегистрированной библиотеки
        /// </summary>
        public static bool ExpiratedLicense()
        {
            return !Protection.Registered && Protection.IsTrialExpired(Protection.ExpiryDate);
        }

        /// <summary>
        /// Правка объектов маркерами недоступна (истек пробный период)
        /// </summary>
        internal static bool fzu()
        {
            return ExpiratedLicense();
        }

        /// <summary>
        /// Библиотека работает в пробном режиме (не зарегистрирована)
        /// </summary>
        internal static bool fzw()
        {
            return !Protection.Registered;
        }

        internal static bool IsTest()
        {
            return fzw();
        }

        internal static bool IsLoadingRestricted()
        {
            return fzw();
        }

        /// <summary>
        /// Маркеры объектов скрыты (переключателя нет)
        /// </summary>
        internal static bool MarkersHidden()
        {
            return false;
        }

        /// <summary>
        /// Упрощенный расчет: без маркеров больших полилиний, спирали по точкам (переключателя нет)
        /// </summary>
        internal static bool IsQuickCalculation()
        {
            return false;
        }

        internal static bool IsParamFast()
        {
            return IsQuickCalculation();
        }

        /// <summary>
        /// Маркеры объектов в трехмерном виде
        /// </summary>
        internal static bool Is3DMarkers()
        {
            return false;
        }
        #endregion

        #region loading of other formats
        /// <summary>
        /// Чертеж загружен незарегистрированной библиотекой (пробный режим)
        /// </summary>
        internal bool isTestFile;

        internal bool abe
        {
            get { return isTestFile; }
            set { isTestFile = value; }
        }

        internal bool loadingRestricted
        {
            get { return isTestFile; }
            set { isTestFile = value; }
        }

        /// <summary>
        /// Масштаб чертежа для размера листа (HPGL: точек на единицу чертежа)
        /// </summary>
        internal double acc = 1.0;

        /// <summary>
        /// Формат буфера обмена, в котором чертеж копируется
        /// </summary>
        internal int acs;

        /// <summary>
        /// Способ объединения области отсечения с областью вывода
        /// </summary>
        internal CombineMode ace = CombineMode.Intersect;

        /// <summary>
        /// Лист без полей (размер листа равен размеру чертежа)
        /// </summary>
        public bool IsWithoutMargins { get; set; }

        /// <summary>
        /// Завершает загрузку, выполненную читателем формата: событие AfterRead, таблицы по умолчанию, порядок объектов
        /// </summary>
        internal void FinishLoading(CADConverter conv)
        {
            conv.OnAfterRead(this);
            conv.FinalizeEntities();
        }

        /// <summary>
        /// Завершает загрузку Gerber (координаты читатель уже привел к миллиметрам)
        /// </summary>
        internal void Scale()
        {
            FinishLoading(converter);
        }

        /// <summary>
        /// Выход из режима чтения: снимает запрос на прерывание, чтобы обработка чертежа шла до конца
        /// </summary>
        internal void UnMapping()
        {
            if (converter != null)
                converter.sortedFlag = false;
        }

        internal void h()
        {
            UnMapping();
        }
        #endregion

        #region loading of DWG
        /// <summary>
        /// Загрузка со сведениями таблиц из кэша (индексы внешних ссылок не заменяются); кэша нет
        /// </summary>
        internal static bool UseTablesInfoCache()
        {
            return false;
        }

        /// <summary>
        /// Не заменять индексы таблиц внешних ссылок
        /// </summary>
        internal bool m_not_replace_xref_indexes;

        /// <summary>
        /// Делает conv конвертером чертежа и завершает чтение: событие AfterRead, таблицы по умолчанию
        /// </summary>
        protected void ApplyConverter(CADConverter conv)
        {
            converter = conv;
            conv.OnAfterRead(this);
        }

        /// <summary>
        /// Загружает изображения растровых объектов (IMAGEDEF) чертежа
        /// </summary>
        protected void CreateRasterLayers()
        {
            foreach (CADEntity e in converter.ImageDefs)
            {
                CADImageDef def = e as CADImageDef;
                if (def != null)
                    def.Picture = def.Picture; // чтение Picture загружает файл изображения
            }
        }
        #endregion

        public virtual void Dispose()
        {
            if (selector != null)
            {
                selector.Dispose();
                selector = null;
            }
            if (converter != null)
            {
                converter.Dispose();
                converter = null;
            }
        }
    }
}
