/*
 * A named line type that holds a dash pattern. Name, LineTypeName, EntName and KeyName all return
 * the same name field. AssignEntity copies the name and takes the source's pattern object by
 * reference, so both types then share one pattern. Dispose drops that reference.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Тип линии: имя и шаблон штрихов (SGLines)
    /// </summary>
    [Serializable]
    public class CADLineType : CADEntity
    {
        internal string name = string.Empty;
        internal SGLines lines = new SGLines();

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string LineTypeName
        {
            get { return name; }
        }

        public override string EntName
        {
            get { return name; }
        }

        internal override string KeyName
        {
            get { return name; }
        }

        public int Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        /// <summary>
        /// Шаблон штрихов типа линии
        /// </summary>
        public SGLines Lines
        {
            get { return lines; }
            set { lines = value; }
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADLineType lineType = source as CADLineType;
            if (lineType == null)
                return;
            name = lineType.name;
            // SGLines is a reference type, so after this line both line types hold the same
            // pattern object.
            lines = lineType.lines;
        }

        public override void Dispose()
        {
            // After Dispose, Lines returns null.
            lines = null;
            base.Dispose();
        }
    }
}
