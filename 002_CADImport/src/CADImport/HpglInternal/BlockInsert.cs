namespace CADImport.HpglInternal
{
    /// <summary>
    /// Вставка блока, собирающего объекты внутри окна IW (input window)
    /// </summary>
    internal class BlockInsert : CADInsert
    {
        private DRect clipBox = DRect.BadRect;

        /// <summary>
        /// Окно отсечения в координатах чертежа
        /// </summary>
        public DRect ClipBox
        {
            get { return clipBox; }
            set { clipBox = value; }
        }
    }
}
