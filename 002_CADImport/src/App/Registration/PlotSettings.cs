using System;

namespace App.Registration
{
    /// <summary>
    /// Параметры печати интерфейса (PLOTSETTINGS)
    /// </summary>
    [Serializable]
    public class PlotSettings
    {
        /// <summary>Флаги печати (DXF 70)</summary>
        internal int bob;
        /// <summary>Единицы бумаги (DXF 72)</summary>
        internal int boc;
        /// <summary>Стандартный масштаб (DXF 75)</summary>
        internal byte bod;
        /// <summary>Числитель масштаба печати (DXF 142)</summary>
        internal float boe;
        /// <summary>Знаменатель масштаба печати (DXF 143)</summary>
        internal float bof;
        internal short plotLayoutFlags;
    }
}
