namespace OpenGL
{
    /// <summary>
    /// Light source parameters
    /// </summary>
    public enum LightParameter
    {
        Ambient = 0x1200,
        Diffuse = 0x1201,
        Specular = 0x1202,
        Position = 0x1203
    }
}
