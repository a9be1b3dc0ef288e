using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Внешняя ссылка: чертеж из другого файла внутри блока внешней ссылки
    /// </summary>
    [Serializable]
    public class CADXRef : CADPlotEntity
    {
        internal string name = string.Empty;
        [NonSerialized]
        internal CADImage image;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Загруженный чертеж внешней ссылки
        /// </summary>
        public CADImage CADImage
        {
            get { return image; }
            set { image = value; }
        }

        /// <summary>
        /// Границы - границы модели чертежа внешней ссылки
        /// </summary>
        public override void Loaded(CADConverter converter)
        {
            base.Loaded(converter);
            box = DRect.BadRect;
            if (image == null)
                return;
            CADLayout model = image.Converter.ModelLayout;
            image.Converter.Loads(model);
            box = model.Box;
        }

        /// <summary>
        /// Обходит объекты модели внешней ссылки с текущей матрицей conv.Params
        /// </summary>
        internal override void ProcessEntity(CADConverter conv, CADEntityProc proc, CADEntityProc finishProc)
        {
            if (image != null)
                image.Converter.ModelLayout.PaperSpaceBlock.Iterate(conv, proc, finishProc);
        }
    }
}
