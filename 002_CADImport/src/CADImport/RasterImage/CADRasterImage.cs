namespace CADImport.RasterImage
{
    /// <summary>
    /// Растровый рисунок, открытый как чертеж: своих блоков и объектов для дерева (CADTreeView) у него нет
    /// </summary>
    public class CADRasterImage : CADImage
    {
    }
}
