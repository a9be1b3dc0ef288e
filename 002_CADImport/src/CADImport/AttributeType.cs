namespace CADImport
{
    /// <summary>
    /// Вид атрибута DWG R2018 (однострочный или многострочный)
    /// </summary>
    public enum AttributeType
    {
        SingleLine = 1, AttribMLine = 2, AttdefMLine = 4
    }
}
