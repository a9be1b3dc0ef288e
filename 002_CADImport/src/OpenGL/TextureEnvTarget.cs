namespace OpenGL
{
    /// <summary>
    /// Specifies the TextureEnvironment target
    /// </summary>
    public enum TextureEnvTarget
    {
        /// <summary>
        /// OpenGL constants; each target accepts its own set of parameter names.
        /// </summary>
        TextureEnv = 0x2300,
        TextureFilterControl = 0x8500,
        PointSprite = 0x8861
    }
}
