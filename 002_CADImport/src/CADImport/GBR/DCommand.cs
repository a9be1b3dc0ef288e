namespace CADImport.GBR
{
    /// <summary>
    /// D-коды Gerber: рисовать, перейти, засветить; Dnn (nn >= 10) выбирает апертуру
    /// </summary>
    internal enum DCommand
    {
        D01 = 1,
        D02 = 2,
        D03 = 3,
        SelectByAd
    }
}
