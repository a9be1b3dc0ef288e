namespace CadLoading
{
    /// <summary>
    /// Загрузчик объекта DXF (то же, что EntityLoaderBase)
    /// </summary>
    internal class a : EntityLoaderBase
    {
    }
}
