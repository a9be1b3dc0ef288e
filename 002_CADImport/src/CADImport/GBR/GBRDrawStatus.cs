namespace CADImport.GBR
{
    /// <summary>
    /// Состояние программы Gerber (M00, M01, M02)
    /// </summary>
    public enum GBRDrawStatus
    {
        RunProgram,
        ProgramStop,
        OptionalStop,
        EndProgram
    }
}
