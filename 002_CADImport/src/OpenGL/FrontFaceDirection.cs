namespace OpenGL
{
    /// <summary>
    /// Winding of front-facing polygons
    /// </summary>
    public enum FrontFaceDirection
    {
        Cw = 0x0900
    }
}
