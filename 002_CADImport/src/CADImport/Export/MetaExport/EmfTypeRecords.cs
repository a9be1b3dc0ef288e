namespace CADImport.Export.MetaExport
{
    /// <summary>
    /// Record family being parsed
    /// </summary>
    public enum EmfTypeRecords
    {
        Wmf, Emf, EmfPlus
    }
}
