namespace CADImport.FaceModule
{
    /// <summary>
    /// Выбор ячейки списка CADListView
    /// </summary>
    public delegate void ListCellSelectEventHandler(ListItem item, ListEventSelectArgs e);
}
