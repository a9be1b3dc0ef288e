namespace CADImport
{
    /// <summary>
    /// Point of the drawing that becomes the machine's zero: the drawing's origin or a corner of its extents
    /// </summary>
    public enum GCodeZeroPointID
    {
        zpCADZero,
        zpTopLeft,
        zpTopRight,
        zpBottomRight,
        zpBottomLeft
    }
}
