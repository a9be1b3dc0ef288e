namespace OpenGL
{
    /// <summary>
    /// Primitive kinds of glBegin/glDrawArrays (and of the GLU tessellator's begin callback)
    /// </summary>
    public enum BeginMode
    {
        /// <summary>No primitive (e.g. no markers to draw)</summary>
        Undefined = -1,
        Points = 0x0000,
        Lines = 0x0001,
        LineLoop = 0x0002,
        LineStrip = 0x0003,
        Triangles = 0x0004,
        TriangleStrip = 0x0005,
        TriangleFan = 0x0006,
        Quads = 0x0007
    }
}
