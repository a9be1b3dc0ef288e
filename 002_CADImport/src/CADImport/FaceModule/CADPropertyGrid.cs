using System.Windows.Forms;

namespace CADImport.FaceModule
{
    /// <summary>
    /// Таблица свойств выбранных объектов: CADImportFace.SelectObject показывает в ней обертку объекта,
    /// обертки обновляют ее после изменений (ObjEntity.propGrid - последняя созданная таблица)
    /// </summary>
    public class CADPropertyGrid : PropertyGrid
    {
        public CADPropertyGrid()
        {
            PropertySort = PropertySort.Categorized;
            ObjEntity.propGrid = this;
        }
    }
}
