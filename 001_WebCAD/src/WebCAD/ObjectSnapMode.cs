namespace WebCAD
{
    /// <summary>
    /// Kind of an object snap; osDisabled (9) means no snap
    /// </summary>
    public enum ObjectSnapMode : byte
    {
        osInsert,
        osEndPt,
        osCenter,
        osNode,
        osMiddle,
        osNormal,
        osNearest,
        osIntersection,
        osExtension,
        osDisabled
    }
}
