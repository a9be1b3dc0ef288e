namespace CADImport
{
    /// <summary>
    /// Размер чертежа при печати: по странице, в натуральную величину (с масштабом), по формату бумаги
    /// </summary>
    public enum DrawingSize
    {
        Fit,
        Real,
        Format
    }
}
