using System;
using System.IO;
using CadLoading;

namespace CADImport.DXF
{
    /// <summary>
    /// Чертеж из файла DXF (текстового или двоичного)
    /// </summary>
    public class DXFImage : CADImage
    {
        /// <summary>
        /// Читает DXF из потока, затем завершает загрузку (объекты, границы)
        /// </summary>
        public override void LoadFromStream(Stream stream)
        {
            converter.OnBeforeRead(this);
            converter.ApplySHXParams();
            new GroupCode(converter, stream).Read();
            base.LoadFromStream(stream);
        }
    }
}
