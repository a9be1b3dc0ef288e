/*
 * The values rise with each later format, and alias names share a value, so R14 and ACR14 are the
 * same byte, 5.
 */
namespace CADImport
{
    /// <summary>
    /// Версия формата DWG (нумерация CADConverter.GetDWGVersion)
    /// </summary>
    public enum DWGVersion : byte
    {
        R9 = 0,
        R10 = 1,
        R11 = 2,
        R12 = 3,
        R13 = 4,
        R14 = 5, ACR14 = 5,
        R2000 = 6, ACR15 = 6, ACR2000 = 6,
        R2004 = 7, ACR2004 = 7, AC1018 = 7,
        R2007 = 8, ACR2007 = 8, AC1021 = 8,
        R2010 = 9,
        R2013 = 10,
        R2018 = 11
    }
}
