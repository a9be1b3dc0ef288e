using System.Drawing;

namespace CADImport.FaceModule
{
    /// <summary>
    /// Дорисовка ячейки списка CADListView (x, y, w, h - прямоугольник ячейки)
    /// </summary>
    public delegate void DrawListItemCell(Graphics graph, int x, int y, int w, int h);
}
