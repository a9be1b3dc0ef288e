/*
 * Names the GDSII record types by the record-type byte of the standard's record header, which
 * follows the two-byte record length and precedes the data-type byte.
 */
namespace GdsElements
{
    /// <summary>
    /// Типы записей GDSII
    /// </summary>
    internal enum RecordNumbers
    {
        rnHeader = 0x00,
        rnBgnLib = 0x01,
        rnLibName = 0x02,
        rnUnits = 0x03,
        rnEndLib = 0x04,
        rnBgnStr = 0x05,
        rnStrName = 0x06,
        rnEndStr = 0x07,
        rnBoundary = 0x08,
        rnPath = 0x09,
        rnSRef = 0x0A,
        rnARef = 0x0B,
        rnText = 0x0C,
        rnLayer = 0x0D,
        rnDataType = 0x0E,
        rnWidth = 0x0F,
        /// <summary>
        /// In GDSII, XY data holds coordinate pairs as signed 32-bit integers in database units.
        /// </summary>
        rnXY = 0x10,
        rnEndEl = 0x11,
        rnSName = 0x12,
        rnColRow = 0x13,
        rnTextNode = 0x14,
        rnNode = 0x15,
        rnTextType = 0x16,
        rnPresentation = 0x17,
        rnSpacing = 0x18,
        rnString = 0x19,
        rnSTrans = 0x1A,
        rnMag = 0x1B,
        rnAngle = 0x1C,
        /// <summary>
        /// 0x1D and 0x1E have no member here, so casting either byte gives an unnamed value and
        /// Enum.IsDefined returns false for it.
        /// </summary>
        rnRefLibs = 0x1F,
        rnFonts = 0x20,
        rnPathType = 0x21,
        rnGenerations = 0x22,
        rnAttrTable = 0x23,
        rnElFlags = 0x26,
        rnNodeType = 0x2A,
        rnPropAttr = 0x2B,
        rnPropValue = 0x2C,
        rnBox = 0x2D,
        rnBoxType = 0x2E,
        rnPlex = 0x2F,
        rnBgnExtn = 0x30,
        rnEndExtn = 0x31
    }
}
