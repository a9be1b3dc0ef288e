namespace CADImport.GBR
{
    /// <summary>
    /// Вид апертуры Gerber (%AD): C, O, R, P; FromFile - макро-апертура (не читается)
    /// </summary>
    public enum ApertureType
    {
        Circle,
        Obround,
        Rectangle,
        RegularPolygon,
        FromFile
    }
}
