namespace OpenGL
{
    /// <summary>
    /// Internal formats of texture images
    /// </summary>
    public enum PixelInternalFormat
    {
        Rgb8 = 0x8051
    }
}
