namespace CADImport
{
    /// <summary>
    /// Точка чертежа для точки (x, y) элемента управления; snap - с привязкой
    /// </summary>
    public delegate DPoint GetRealPointEvent(int x, int y, bool snap);
}
