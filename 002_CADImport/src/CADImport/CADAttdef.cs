using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Определение атрибута блока: текст с тегом и значением по умолчанию
    /// </summary>
    [Serializable]
    public class CADAttdef : CADText
    {
        internal string tag = string.Empty;

        /// <summary>
        /// Тег атрибута
        /// </summary>
        public string Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        /// <summary>
        /// Значение атрибута (текст)
        /// </summary>
        public string Value
        {
            get { return Text; }
            set { Text = value; }
        }

        /// <summary>
        /// Флаги атрибута (1 - невидимый, 2 - постоянный, 4 - с проверкой, 8 - предустановленный)
        /// </summary>
        public int Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        public override bool Visibility
        {
            get { return base.Visibility && (flags & 1) == 0; }
            set { base.Visibility = value; }
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADAttdef attdef = source as CADAttdef;
            if (attdef != null)
                tag = attdef.tag;
        }

        /// <summary>
        /// Определения атрибутов в составе вставки не выводятся: выводятся атрибуты вставки
        /// </summary>
        internal override void ProcessEntity(CADConverter converter, CADEntityProc proc, CADEntityProc finishProc)
        {
            if (!(this is CADAttrib) && converter.Params.insert != null)
                return;
            base.ProcessEntity(converter, proc, finishProc);
        }
    }
}
