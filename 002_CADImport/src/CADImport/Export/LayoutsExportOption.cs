namespace CADImport.Export
{
    /// <summary>
    /// Какие интерфейсы (листы) чертежа выводятся при экспорте: текущий или все, каждый на своей странице
    /// </summary>
    public enum LayoutsExportOption
    {
        Current,
        All
    }
}
