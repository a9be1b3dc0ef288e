namespace CADImport.CGM
{
    /// <summary>
    /// Точность координат VDC: тип и точности вещественных, индексов и целых
    /// </summary>
    public struct VDCPrecision
    {
        public VDCType Type;
        public RealPrecision Real;
        public IntPrecision Index;
        public IntPrecision Integer;
    }
}
