namespace WebCAD
{
    /// <summary>
    /// The view mode of a drawing: viewer or OpenGL, and the OpenGL shading
    /// </summary>
    public class ViewMode
    {
        public ABViewerMode aMode;
        public OpenGLMode vMode;
    }
}
