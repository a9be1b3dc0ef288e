using System.Collections.Generic;
using CADImport;
using CADImport.FaceModule;

namespace App.Registration
{
    /// <summary>
    /// Основа оберток объектов для таблицы свойств: изменения свойств записываются в объект (ApplyChanges)
    /// </summary>
    internal abstract class EntityProperties : ObjEntity
    {
        /// <summary>Имена текстовых стилей чертежа (для TextStyleConverter)</summary>
        internal static readonly List<string> styleNames = new List<string>();

        protected EntityProperties(CADEntity entity)
            : base(entity)
        {
        }

        /// <summary>
        /// Загружает имена текстовых стилей чертежа
        /// </summary>
        internal void bpv()
        {
            styleNames.Clear();
            CADGroup styles = cadImage == null ? null : cadImage.abo.GetSection(ConvSection.Styles);
            if (styles == null)
                return;
            foreach (CADEntity style in styles.Entities)
                if (style is CADStyle && !styleNames.Contains(((CADStyle)style).Name))
                    styleNames.Add(((CADStyle)style).Name);
        }

        /// <summary>
        /// Есть ли в чертеже текстовый стиль name
        /// </summary>
        internal bool bpw(string name)
        {
            return styleNames.Contains(name);
        }
    }
}
