namespace CADImport.CGM
{
    /// <summary>
    /// Сегмент CGM: байты элементов между BEGIN SEGMENT и END SEGMENT для последующего вывода
    /// </summary>
    public class SegmentRecord
    {
        public SegmentRecord(bool isReferenced, byte[] bytes, short lineVisibility, short edgeVisibility)
        {
            IsReferenced = isReferenced;
            Bytes = bytes;
            LineVisibility = lineVisibility;
            EdgeVisibility = edgeVisibility;
        }

        /// <summary>
        /// Сегмент выводится копиями (COPY SEGMENT)
        /// </summary>
        public bool IsReferenced { get; set; }

        public byte[] Bytes { get; }

        public short LineVisibility { get; }

        public short EdgeVisibility { get; }
    }
}
