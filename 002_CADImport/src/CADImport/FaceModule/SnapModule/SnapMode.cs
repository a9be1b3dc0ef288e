using System;

namespace CADImport.FaceModule.SnapModule
{
    /// <summary>
    /// Виды привязки к точкам объектов
    /// </summary>
    [Flags]
    public enum SnapMode
    {
        None = 0,
        /// <summary>Конечная точка, вершина, маркер</summary>
        Point = 1,
        EndPoint = Point,
        /// <summary>Середина сегмента</summary>
        Middle = 2,
        MidPoint = Middle,
        Center = 4,
        Quadrant = 8,
        Intersection = 16,
        /// <summary>Видимое пересечение (кривые на разной высоте)</summary>
        Intersection_apparent = 32,
        Insertion = 64,
        /// <summary>Ближайшая точка объекта</summary>
        Object = 128
    }
}
