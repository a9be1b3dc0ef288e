namespace OpenGL
{
    /// <summary>
    /// Faces a material is set for
    /// </summary>
    public enum MaterialFace
    {
        Front = 0x0404
    }
}
