namespace CADImport
{
    /// <summary>
    /// Создание объекта завершено или прервано
    /// </summary>
    public delegate void ChangeOptionsEventHandler(bool value);
}
