using System.Collections;
using System.ComponentModel;

namespace CADImport
{
    /// <summary>
    /// Строковое свойство таблицы свойств со списком допустимых имен (слои, типы линий, стили...)
    /// </summary>
    public abstract class NameListConverter : StringConverter
    {
        /// <summary>Имена списка</summary>
        protected abstract ICollection Names { get; }

        /// <summary>Можно ли вводить значения не из списка</summary>
        protected virtual bool Exclusive
        {
            get { return true; }
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return Exclusive;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(Names == null ? new ArrayList() : new ArrayList(Names));
        }
    }
}
