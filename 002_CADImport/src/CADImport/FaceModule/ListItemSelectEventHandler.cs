using System.Collections;

namespace CADImport.FaceModule
{
    /// <summary>
    /// Выбор строки списка CADListView: items - выделенные ячейки
    /// </summary>
    public delegate void ListItemSelectEventHandler(ArrayList items, ListEventSelectArgs e);
}
