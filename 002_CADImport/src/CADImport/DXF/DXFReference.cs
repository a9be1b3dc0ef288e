using System;

namespace CADImport.DXF
{
    /// <summary>
    /// Отложенная ссылка объекта на другой объект по дескриптору (изображение - описание изображения),
    /// разрешается после чтения файла
    /// </summary>
    internal class DXFReference
    {
        private readonly CADEntity entity;
        private readonly ulong handle;

        public DXFReference(CADEntity entity, ulong handle)
        {
            this.entity = entity;
            this.handle = handle;
        }

        public CADEntity Entity
        {
            get { return entity; }
        }

        public ulong Handle
        {
            get { return handle; }
        }
    }
}
