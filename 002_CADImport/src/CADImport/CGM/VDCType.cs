namespace CADImport.CGM
{
    /// <summary>
    /// Тип координат VDC в CGM (VDC TYPE)
    /// </summary>
    public enum VDCType
    {
        Integer = 0,
        Real = 1
    }
}
