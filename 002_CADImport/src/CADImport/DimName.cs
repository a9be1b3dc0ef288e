/*
 * Each dimension variable has one bit, so overrides combine with | into one uint. The bits used
 * run from 1 << 0 through 1 << 22, which is 23 flags.
 */
namespace CADImport
{
    /// <summary>
    /// Флаги переопределенных размерных переменных
    /// </summary>
    [System.Flags]
    public enum DimName : uint
    {
        DIMASZ = 1 << 0, DIMBLK1 = 1 << 1, DIMBLK2 = 1 << 2, DIMCLRD = 1 << 3, DIMCLRE = 1 << 4, DIMCLRT = 1 << 5,
        DIMDEC = 1 << 6, DIMEXE = 1 << 7, DIMEXO = 1 << 8, DIMGAP = 1 << 9, DIMLFAC = 1 << 10, DIMLWD = 1 << 11,
        DIMLWE = 1 << 12, DIMSD1 = 1 << 13, DIMSD2 = 1 << 14, DIMSE1 = 1 << 15, DIMSE2 = 1 << 16, DIMTAD = 1 << 17,
        DIMTIH = 1 << 18, DIMTIX = 1 << 19, DIMTOH = 1 << 20, DIMTXSTY = 1 << 21, DIMTXT = 1 << 22
    }
}
