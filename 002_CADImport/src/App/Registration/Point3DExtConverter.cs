using CADImport;

namespace App.Registration
{
    /// <summary>
    /// Точка вершины полилинии (Point3DExt) в таблице свойств
    /// </summary>
    public class Point3DExtConverter : Point3DConverter
    {
        protected override Point3D Create(DPoint point)
        {
            return new Point3DExt(point);
        }
    }
}
