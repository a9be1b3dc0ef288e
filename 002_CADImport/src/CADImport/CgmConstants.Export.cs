namespace CADImport
{
    /// <summary>
    /// Binary CGM constants of the CGM export (CgmExporter)
    /// </summary>
    internal static partial class CgmConstants
    {
        /// <summary>
        /// Command header of BACKGROUND COLOUR: class 2, element 7, 3 octets (a direct colour R, G, B)
        /// </summary>
        internal const ushort Background = 0x20E3;

        /// <summary>
        /// Length of METAFILE DESCRIPTION's string parameter: the count octet and the 8 characters of "CADtoCGM"
        /// </summary>
        internal const int DescriptionLen = 9;
    }
}
