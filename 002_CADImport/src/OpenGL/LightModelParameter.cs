namespace OpenGL
{
    /// <summary>
    /// Lighting model parameters
    /// </summary>
    public enum LightModelParameter
    {
        LightModelLocalViewer = 0x0B51,
        LightModelAmbient = 0x0B53
    }
}
