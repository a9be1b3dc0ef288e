namespace CADImport.Export
{
    /// <summary>
    /// Параметры экспорта в PDF: страница и поля в миллиметрах, выводимая часть чертежа, интерфейсы; цвета, режим
    /// вывода (DrawMode) и толщины линий (IsShowLineWeight, LineWeightScale) - параметры рисовальщика
    /// </summary>
    public class PDFExportSettings : CADPresenterSettings
    {
        public PDFExportSettings()
        {
            ClipRectangle = DRect.BadRect;
            Centered = true;
            PageWidth = 210.0;
            PageHeight = 297.0;
        }

        /// <summary>
        /// Выводимая часть текущего интерфейса в единицах чертежа (BadRect - весь интерфейс)
        /// </summary>
        public DRect ClipRectangle { get; set; }

        /// <summary>
        /// Чертеж по центру области страницы внутри полей (иначе - в ее левом верхнем углу)
        /// </summary>
        public bool Centered { get; set; }

        /// <summary>
        /// Ширина страницы в миллиметрах
        /// </summary>
        public double PageWidth { get; set; }

        /// <summary>
        /// Высота страницы в миллиметрах
        /// </summary>
        public double PageHeight { get; set; }

        /// <summary>
        /// Поля страницы в миллиметрах (если Enabled)
        /// </summary>
        public PDFMargins Margins { get; set; }

        /// <summary>
        /// Точность координат на странице в миллиметрах (0 - 0.001 точки)
        /// </summary>
        public double Quality { get; set; }

        public LayoutsExportOption LayoutsExportMode { get; set; }
    }
}
