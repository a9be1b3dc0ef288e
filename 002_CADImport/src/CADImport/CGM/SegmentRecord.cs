namespace CADImport.CGM
{
    /// <summary>
    /// Сегмент CGM: байты элементов между BEGIN SEGMENT и END SEGMENT для последующего вывода
    /// </summary>
    public class SegmentRecord
    {
        private readonly byte[] bytes;
        private readonly short lineVisibility;
        private readonly short edgeVisibility;

        public SegmentRecord(bool isReferenced, byte[] bytes, short lineVisibility, short edgeVisibility)
        {
            IsReferenced = isReferenced;
            this.bytes = bytes;
            this.lineVisibility = lineVisibility;
            this.edgeVisibility = edgeVisibility;
        }

        /// <summary>
        /// Сегмент выводится копиями (COPY SEGMENT)
        /// </summary>
        public bool IsReferenced { get; set; }

        public byte[] Bytes
        {
            get { return bytes; }
        }

        public short LineVisibility
        {
            get { return lineVisibility; }
        }

        public short EdgeVisibility
        {
            get { return edgeVisibility; }
        }
    }
}
