namespace OpenGL
{
    /// <summary>
    /// Light sources
    /// </summary>
    public enum LightName
    {
        Light0 = 0x4000,
        Light1 = 0x4001,
        Light2 = 0x4002
    }
}
