namespace OpenGL
{
    /// <summary>
    /// Capabilities of glEnable/glDisable and client arrays of glEnableClientState
    /// </summary>
    public enum EnableCap
    {
        Lighting = 0x0B50,
        ColorMaterial = 0x0B57,
        DepthTest = 0x0B71,
        StencilTest = 0x0B90,
        Texture2D = 0x0DE1,
        Light0 = 0x4000,
        Light1 = 0x4001,
        Light2 = 0x4002,
        VertexArray = 0x8074,
        NormalArray = 0x8075,
        ColorArray = 0x8076
    }
}
