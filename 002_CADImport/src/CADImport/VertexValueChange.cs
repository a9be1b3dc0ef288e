namespace CADImport
{
    /// <summary>
    /// Вершина полилинии изменена в таблице свойств
    /// </summary>
    public delegate void VertexValueChange(Vertex3D vertex);
}
