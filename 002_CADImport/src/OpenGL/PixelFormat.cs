namespace OpenGL
{
    /// <summary>
    /// Formats of pixel data
    /// </summary>
    public enum PixelFormat
    {
        Bgr = 0x80E0
    }
}
