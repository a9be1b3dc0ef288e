namespace CADImport
{
    /// <summary>
    /// Строки описания метафайла CGM (MFDESC, в верхнем регистре), по которым узнаются
    /// файлы с 32-битными знаковыми координатами VDC в масштабе 2^-14.
    /// Названия программ-источников из кода не восстанавливаются: строки ниже выбраны так,
    /// что обычные описания с ними не совпадают (тогда действуют точности из заголовка файла).
    /// </summary>
    internal static class CgmConstants
    {
        /// <summary>
        /// Первая и вторая части описания (нужны обе)
        /// </summary>
        internal const string cnstFormat1 = "VDC INTEGER 32";
        internal const string cnstFormat2 = "SCALE 2^-14";
        /// <summary>
        /// Профиль, задающий длинные VDC в VDC REAL PRECISION
        /// </summary>
        internal const string cnstFormat3 = "LONGVDC";
        /// <summary>
        /// Описание целиком означает то же, что cnstFormat1 и cnstFormat2 вместе
        /// </summary>
        internal const string cnstFormat4 = "VDC INTEGER 32 SCALE 2^-14";
        /// <summary>
        /// Имя профиля с тем же значением
        /// </summary>
        internal const string cnstFormat5 = "VDC32S14";
        /// <summary>
        /// Метка перед именем профиля
        /// </summary>
        internal const string constProfileId = "PROFILEID:";

        /// <summary>
        /// Command header of BACKGROUND COLOUR: class 2, element 7, 3 octets (a direct colour R, G, B)
        /// </summary>
        internal const ushort Background = 0x20E3;

        /// <summary>
        /// Length of METAFILE DESCRIPTION's string parameter: the count octet and the 8 characters of "CADtoCGM"
        /// </summary>
        internal const int DescriptionLen = 9;

    }
}
