namespace OpenGL
{
    /// <summary>
    /// Stencil test functions
    /// </summary>
    public enum StencilFunction
    {
        Equal = 0x0202,
        Always = 0x0207
    }
}
