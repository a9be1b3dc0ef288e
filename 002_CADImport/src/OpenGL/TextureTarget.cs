namespace OpenGL
{
    /// <summary>
    /// Texture targets
    /// </summary>
    public enum TextureTarget
    {
        Texture2D = 0x0DE1
    }
}
