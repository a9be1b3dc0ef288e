namespace OpenGL
{
    /// <summary>
    /// Texture parameters of glTexParameter
    /// </summary>
    public enum TextureParameterName
    {
        TextureMagFilter = 0x2800,
        TextureMinFilter = 0x2801
    }
}
