using System.Collections;

namespace CADImport
{
    /// <summary>
    /// Имена типов линий чертежа (с ByLayer и ByBlock)
    /// </summary>
    public class LineTypeConverter : NameListConverter
    {
        protected override ICollection Names
        {
            get { return ObjEntity.lineTypeNameList; }
        }
    }
}
