/*
 * Texture minification filter choices; the first two share TextureMagFilter's values, and the
 * other four add mipmap selection.
 */
namespace OpenGL
{
    public enum TextureMinFilter
    {
        GL_NEAREST = 0x2600,
        GL_LINEAR = 0x2601,
        GL_NEAREST_MIPMAP_NEAREST = 0x2700,
        GL_LINEAR_MIPMAP_NEAREST = 0x2701,
        GL_NEAREST_MIPMAP_LINEAR = 0x2702,
        GL_LINEAR_MIPMAP_LINEAR = 0x2703
    }
}
