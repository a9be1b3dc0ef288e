using System.Collections;

namespace CADImport
{
    /// <summary>
    /// Вид цвета объекта: значением, по слою, по блоку, по умолчанию
    /// </summary>
    public class ColorTypeConverter : NameListConverter
    {
        protected override ICollection Names
        {
            get { return ObjEntity.colorTypeNames; }
        }
    }
}
