namespace CADImport
{
    /// <summary>
    /// Тип неграфического объекта
    /// </summary>
    public enum SpecialType
    {
        None,
        Dictionary,
        Xrecord
    }
}
