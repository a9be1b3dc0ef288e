namespace CADImport
{
    /// <summary>
    /// Rectangle in integer output units (CGM RECTANGLE)
    /// </summary>
    internal struct Rect2D
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
