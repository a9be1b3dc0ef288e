namespace CADImport
{
    /// <summary>
    /// Единицы бумаги при печати (как группа 72 PLOTSETTINGS в DXF: 0 - дюймы, 1 - миллиметры)
    /// </summary>
    public enum PlotPaperUnits
    {
        Inches = 0,
        Millimeters = 1
    }
}
