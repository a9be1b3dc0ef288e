using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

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
        private CAD2DPainter cad2DPainter;

        public CADImage()
        {
            converter = CreateConverter();
            cad2DPainter = new CAD2DPainter(this);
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
            converter.OnAfterRead(this);
            converter.FinalizeEntities();
            GetExtents();
        }

        /// <summary>
        /// Вычисляет границы всех интерфейсов и текущего интерфейса
        /// </summary>
        public void GetExtents()
        {
            converter.DoExtents();
            if (currentLayoutIndex < 0 || currentLayoutIndex >= LayoutsCount)
                currentLayoutIndex = converter.DefaultLayoutIndex;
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

        public CADEntityCollection SelectedEntities
        {
            get { return selectedEntities; }
        }

        private readonly CADEntityCollection selectedEntities = new CADEntityCollection();

        /// <summary>
        /// Подавляет уведомления при массовых изменениях выбора
        /// </summary>
        internal bool bIgnoreNotify;
        #endregion

        #region coordinates
        /// <summary>
        /// Рисователь, переводящий точки чертежа в точки экрана
        /// </summary>
        public CAD2DPainter CAD2DPainter
        {
            get { return cad2DPainter; }
        }

        /// <summary>
        /// Точка экрана для точки чертежа
        /// </summary>
        public Point GetPoint(DPoint point)
        {
            return cad2DPainter.GetPoint(point);
        }

        /// <summary>
        /// Точка чертежа (на плоскости XY) для точки экрана
        /// </summary>
        public DPoint GetCADCoords(float x, float y)
        {
            return cad2DPainter.GetCADPoint(x, y);
        }
        #endregion

        #region library switches
        private static bool markersHidden;
        private static bool quickCalculation;

        /// <summary>
        /// Скрывать маркеры (ручки) объектов
        /// </summary>
        public static bool HideMarkers
        {
            get { return markersHidden; }
            set { markersHidden = value; }
        }

        /// <summary>
        /// Упрощенный расчет: без маркеров для больших полилиний
        /// </summary>
        public static bool QuickCalculation
        {
            get { return quickCalculation; }
            set { quickCalculation = value; }
        }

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

        internal static bool MarkersHidden()
        {
            return markersHidden;
        }

        internal static bool IsQuickCalculation()
        {
            return quickCalculation;
        }

        /// <summary>
        /// Параметры спиралей считаются быстро (маркеры по точкам)
        /// </summary>
        internal static bool IsParamFast()
        {
            return quickCalculation;
        }

        /// <summary>
        /// Маркеры объектов в трехмерном виде
        /// </summary>
        internal static bool Is3DMarkers()
        {
            return false;
        }
        #endregion

        public virtual void Dispose()
        {
            if (converter != null)
            {
                converter.Dispose();
                converter = null;
            }
        }
    }
}
