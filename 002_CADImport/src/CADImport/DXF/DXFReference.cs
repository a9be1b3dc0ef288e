using System;

namespace CADImport.DXF
{
    /// <summary>
    /// Отложенная ссылка объекта на другой объект по дескриптору (изображение - описание изображения),
    /// разрешается после чтения файла
    /// </summary>
    internal class DXFReference
    {
        public DXFReference(CADEntity entity, ulong handle)
        {
            Entity = entity;
            Handle = handle;
        }

        public CADEntity Entity { get; }

        public ulong Handle { get; }
    }
}
