namespace CADImport.HpglInternal
{
    /// <summary>
    /// Вставка блока, собирающего объекты внутри окна IW (input window)
    /// </summary>
    internal class BlockInsert : CADInsert
    {
        /// <summary>
        /// Окно отсечения в координатах чертежа
        /// </summary>
        public DRect ClipBox { get; set; } = DRect.BadRect;
    }
}
