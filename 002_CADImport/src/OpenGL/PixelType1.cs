/*
 * Pixel type choices, RGBA or indexed, stored in a single byte.
 */
namespace OpenGL
{
    public enum PixelType1 : byte
    {
        RGBA = 0,
        INDEXED = 1
    }
}
