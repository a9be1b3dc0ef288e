namespace OpenGL
{
    /// <summary>
    /// Depth test functions
    /// </summary>
    public enum DepthFunction
    {
        Lequal = 0x0203
    }
}
