namespace CADImport.CGM
{
    /// <summary>
    /// Ход загрузки CGM: этап, текущая позиция и размер данных
    /// </summary>
    public delegate void CGMProgressEvent(ProgressStage stage, int current, int total);
}
