namespace CADImport.GBR
{
    /// <summary>
    /// Обработчик остановки или конца программы Gerber
    /// </summary>
    public delegate void EndGBRProgramEventHandler(GBRDrawStatus status);
}
