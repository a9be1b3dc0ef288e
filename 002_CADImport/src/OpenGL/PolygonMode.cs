/*
 * Polygon drawing modes (points, outlines or filled), with consecutive numeric values.
 */
namespace OpenGL
{
    public enum PolygonMode
    {
        Point = 0x1B00,
        Line = 0x1B01,
        Fill = 0x1B02
    }
}
