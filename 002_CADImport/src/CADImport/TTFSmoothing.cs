namespace CADImport
{
    /// <summary>
    /// Сглаживание контуров текста TrueType: как у остального чертежа, без сглаживания, со сглаживанием
    /// </summary>
    public enum TTFSmoothing
    {
        Standard,
        None,
        AntiAlias
    }
}
