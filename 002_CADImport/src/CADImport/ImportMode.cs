namespace CADImport
{
    /// <summary>
    /// Режим работы конвертера: чтение файла (Import) или правка чертежа (Edit)
    /// </summary>
    public enum ImportMode
    {
        Edit,
        Import
    }
}
