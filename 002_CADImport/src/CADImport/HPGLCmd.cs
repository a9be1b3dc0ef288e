namespace CADImport
{
    /// <summary>
    /// Команды HPGL/2, которые экспорт может не выводить
    /// </summary>
    public enum HPGLCmd
    {
        IN,
        SP,
        PU,
        PD,
        PA,
        PC,
        PW,
        LT,
        PJL
    }
}
