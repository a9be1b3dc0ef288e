/*
 * Shading choices, flat or smooth, each with a fixed numeric value.
 */
namespace OpenGL
{
    public enum ShadingModel
    {
        Flat = 0x1D00,
        Smooth = 0x1D01
    }
}
