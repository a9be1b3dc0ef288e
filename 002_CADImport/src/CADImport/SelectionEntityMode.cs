namespace CADImport
{
    /// <summary>
    /// Выбор объектов мышью: выключен или включен (тогда при выводе заполняется битовая карта выбора)
    /// </summary>
    public enum SelectionEntityMode
    {
        Disabled,
        Enabled
    }
}
