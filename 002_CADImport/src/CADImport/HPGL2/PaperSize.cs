namespace CADImport.HPGL2
{
    /// <summary>
    /// Размер листа из заголовка PJL (PAPERWIDTH, PAPERLENGTH)
    /// </summary>
    public struct PaperSize
    {
        public int PAPERWIDTH;
        public int PAPERLENGTH;
    }
}
