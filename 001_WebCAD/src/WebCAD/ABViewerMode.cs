/*
 * Enumerates two modes, Viewer (0) and OpenGL (1), by declaration order.
 */
namespace WebCAD
{
    public enum ABViewerMode
    {
        Viewer,
        OpenGL
    }
}
