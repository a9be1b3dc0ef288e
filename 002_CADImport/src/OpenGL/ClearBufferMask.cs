/*
 * Buffer bits for glClear; combine them with |, e.g. ColorBufferBit | DepthBufferBit clears both
 * at once.
 */
namespace OpenGL
{
    /// <summary>
    /// Buffers glClear clears
    /// </summary>
    [System.Flags]
    public enum ClearBufferMask
    {
        DepthBufferBit = 0x00000100,
        AccumBufferBit = 0x00000200,
        StencilBufferBit = 0x00000400,
        ColorBufferBit = 0x00004000
    }
}
