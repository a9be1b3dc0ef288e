using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace CADImport
{
    /// <summary>
    /// Описание растрового изображения (IMAGEDEF): файл и загруженная картинка
    /// </summary>
    [Serializable]
    public class CADImageDef : CADEntity
    {
        internal string awy = string.Empty;
        [NonSerialized]
        private Image picture;

        /// <summary>
        /// Путь к файлу изображения
        /// </summary>
        public string FileName
        {
            get { return awy; }
            set
            {
                awy = value;
                picture = null;
            }
        }

        /// <summary>
        /// Изображение; загружается при первом обращении (из FileName или из папки чертежа), null если файла нет
        /// </summary>
        public Image Picture
        {
            get
            {
                if (picture == null && !string.IsNullOrEmpty(awy))
                {
                    string path = File.Exists(awy) ? awy : Path.Combine(CADImage.LastLoadedFilePath, Path.GetFileName(awy.Replace('\\', '/')));
                    if (File.Exists(path))
                    {
                        try
                        {
                            picture = Image.FromFile(path);
                        }
                        catch (Exception)
                        {
                            picture = null;
                        }
                    }
                }
                return picture;
            }
            set { picture = value; }
        }

        public override void Dispose()
        {
            if (picture != null)
                picture.Dispose();
            picture = null;
            base.Dispose();
        }
    }
}
