/*
 * Applies the fields shared by all table records once a record is complete. The flags come from
 * dlt[10], the owner handle from dmf and the name from dlq[2], which goes to whichever of the
 * record classes dlp turns out to be.
 */
using System;
using CADImport;

namespace CadLoading
{
    /// <summary>
    /// Загрузчик записи таблицы (слой, тип линии, стиль, размерный стиль, запись блока, приложение)
    /// </summary>
    internal class StyleLoaderBase : EntityLoaderBase
    {
        internal override void Apply(GroupCode r)
        {
            // The base values are applied first, so the flags, owner and name set here win over
            // anything the base sets.
            base.Apply(r);
            dlp.flags = dlt[10];
            dlp.OwnerHandle = dmf;
            string name = dlq[2];
            // Only the five matched record classes receive the name; any other dlp is left without
            // one.
            switch (dlp)
            {
                case CADLayer layer:
                    layer.Name = name;
                    break;
                case CADLineType lineType:
                    lineType.Name = name;
                    break;
                case CADStyle style:
                    style.Name = name;
                    break;
                case CADPenTableItem item:
                    item.Name = name;
                    break;
                case CADBlockRecord record:
                    record.Name = name;
                    break;
            }
        }
    }
}
