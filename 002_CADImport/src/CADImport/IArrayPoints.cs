namespace CADImport
{
    /// <summary>
    /// Доступ к списку точек по индексу (для построения сплайнов)
    /// </summary>
    public interface IArrayPoints
    {
        DPoint GetPoint(int index);

        int PointsCount();

        /// <summary>
        /// Истина, если точка index совпадает с тремя следующими
        /// </summary>
        bool Equal(int index);
    }
}
