namespace WebCAD.Data
{
    /// <summary>
    /// The border the engine draws around a drawing (SetCADBorderType)
    /// </summary>
    public enum BorderType
    {
        None = 0
    }
}
