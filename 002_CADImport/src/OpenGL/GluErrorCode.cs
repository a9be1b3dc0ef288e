namespace OpenGL
{
    /// <summary>
    /// GLU error codes (gluErrorString): the tessellator's and the general ones
    /// </summary>
    public enum GluErrorCode
    {
        TessMissingBeginPolygon = 100151,
        TessMissingBeginContour = 100152,
        TessMissingEndPolygon = 100153,
        TessMissingEndContour = 100154,
        TessCoordTooLarge = 100155,
        TessNeedCombineCallback = 100156,
        InvalidEnum = 100900,
        InvalidValue = 100901,
        OutOfMemory = 100902
    }
}
