/*
 * Texture magnification filter choices: nearest or linear sampling.
 */
namespace OpenGL
{
    public enum TextureMagFilter
    {
        GL_NEAREST = 0x2600,
        GL_LINEAR = 0x2601
    }
}
