/*
 * Numbers the converter's sections and tables; each member has an explicit value, so its code does
 * not depend on declaration order.
 */
namespace CADImport.FaceModule
{
    /// <summary>
    /// Секции и таблицы конвертера
    /// </summary>
    public enum ConvSection
    {
        Tables = 0,
        Blocks = 1,
        Entities = 2,
        LTypes = 3,
        Layers = 4,
        Styles = 5,
        DimStyles = 6,
        BlockRecords = 7,
        VPorts = 8,
        MLine = 9,
        ImageDefs = 10,
        Layouts = 11
    }
}
