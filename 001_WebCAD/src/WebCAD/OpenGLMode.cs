/*
 * The OpenGL shading of a drawing's view, held in ViewMode.vMode.
 */
namespace WebCAD
{
    public enum OpenGLMode : short
    {
        Wireframe,
        HiddenLines,
        SmoothShading,
        FlatShading
    }
}
