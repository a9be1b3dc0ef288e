namespace CADImport
{
    /// <summary>
    /// Этап длительной операции
    /// </summary>
    public enum ProgressStage
    {
        Starting,
        Running,
        Ending
    }
}
