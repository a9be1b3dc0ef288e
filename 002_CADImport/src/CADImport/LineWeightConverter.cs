using System.Collections;

namespace CADImport
{
    /// <summary>
    /// Стандартные веса линий (мм), по слою, по блоку, по умолчанию
    /// </summary>
    public class LineWeightConverter : NameListConverter
    {
        protected override ICollection Names
        {
            get { return ObjEntity.lineWeightNames; }
        }
    }
}
