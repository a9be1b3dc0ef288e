namespace OpenGL
{
    /// <summary>
    /// Types of normal array components
    /// </summary>
    public enum NormalPointerType
    {
        Double = 0x140A
    }
}
