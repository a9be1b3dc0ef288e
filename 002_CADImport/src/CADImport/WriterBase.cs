namespace CADImport
{
    /// <summary>
    /// Base of the text writers of the exporters (XamlWriter)
    /// </summary>
    internal abstract class WriterBase
    {
    }
}
