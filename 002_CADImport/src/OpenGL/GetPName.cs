namespace OpenGL
{
    /// <summary>
    /// State values glGetIntegerv/glGetDoublev read
    /// </summary>
    public enum GetPName
    {
        Viewport = 0x0BA2,
        ModelviewMatrix = 0x0BA6,
        ProjectionMatrix = 0x0BA7
    }
}
