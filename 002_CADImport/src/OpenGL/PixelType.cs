namespace OpenGL
{
    /// <summary>
    /// Types of pixel data components
    /// </summary>
    public enum PixelType
    {
        UnsignedByte = 0x1401
    }
}
