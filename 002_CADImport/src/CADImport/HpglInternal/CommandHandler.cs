namespace CADImport.HpglInternal
{
    /// <summary>
    /// Обработчик параметра команды PCL: буква параметра, есть ли знак, значение
    /// </summary>
    internal delegate void CommandHandler(char op, bool signed, int value);
}
