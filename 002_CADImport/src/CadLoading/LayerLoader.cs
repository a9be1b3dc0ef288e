using System;
using CADImport;

namespace CadLoading
{
    /// <summary>
    /// Слой (LAYER): отрицательный цвет - слой выключен, 290 - слой выводится на печать
    /// </summary>
    internal class LayerLoader : StyleLoaderBase
    {
        internal override void ReadRecord(GroupCode r)
        {
            base.ReadRecord(r);
            if (r.Code == 290)
                ((CADLayer)dlp).IsPlotting = r.IntValue != 0;
        }

        internal override void Apply(GroupCode r)
        {
            base.Apply(r);
            ((CADLayer)dlp).Visible = dlt[2] >= 0;
        }
    }
}
