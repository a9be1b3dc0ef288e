namespace CADImport
{
    /// <summary>
    /// Вид цвета: по слою, по блоку, индекс ACI, RGB
    /// </summary>
    public enum CADActiveColor
    {
        acByLayer, acByBlock, acIndexColor, acRGBColor, acNone
    }
}
