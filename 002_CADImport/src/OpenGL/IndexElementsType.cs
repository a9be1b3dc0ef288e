namespace OpenGL
{
    /// <summary>
    /// Types of glDrawElements indices
    /// </summary>
    public enum IndexElementsType
    {
        UnsignedInt = 0x1405
    }
}
