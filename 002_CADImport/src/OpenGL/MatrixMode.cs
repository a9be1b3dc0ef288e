namespace OpenGL
{
    /// <summary>
    /// The matrix stack glMatrixMode selects
    /// </summary>
    public enum MatrixMode
    {
        Modelview = 0x1700,
        Projection = 0x1701
    }
}
