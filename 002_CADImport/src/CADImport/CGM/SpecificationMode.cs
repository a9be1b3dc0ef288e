namespace CADImport.CGM
{
    /// <summary>
    /// Способ задания толщины линий и кромок в CGM (индекс в EntProperty.wdtArray)
    /// </summary>
    public enum SpecificationMode
    {
        absolute = 0,
        scaled = 1,
        fractional = 2,
        mm = 3
    }
}
