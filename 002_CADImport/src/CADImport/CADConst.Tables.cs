using System;

namespace CADImport
{
    public static partial class CADConst
    {
        /// <summary>
        /// Дескриптор стандартного размерного стиля (STANDARD)
        /// </summary>
        internal const ulong cStandardDimStyleHandle = 0x27;

        /// <summary>
        /// Размер ячейки MINSERT в пикселях, меньше которого ячейка считается точкой
        /// </summary>
        internal const int TinyInsertCheck2 = 2;
    }
}
