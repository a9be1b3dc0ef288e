namespace CADImport
{
    /// <summary>
    /// Нужен новый чертеж (объект создается, а чертежа еще нет)
    /// </summary>
    public delegate void CreateNewObjectEventHandler();
}
