namespace CADImport
{
    /// <summary>
    /// Положение части текста MTEXT (индексы, дроби)
    /// </summary>
    public enum CADTextPos
    {
        None, HiWord, LowWord, Indexes, Fraction, Denominator, Division, DivisionD, DivisionHi, DivisionLow
    }
}
