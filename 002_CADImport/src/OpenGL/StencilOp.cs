namespace OpenGL
{
    /// <summary>
    /// Stencil buffer actions
    /// </summary>
    public enum StencilOp
    {
        Keep = 0x1E00,
        Replace = 0x1E01
    }
}
