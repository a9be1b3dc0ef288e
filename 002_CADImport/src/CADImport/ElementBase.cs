namespace b
{
    /// <summary>
    /// Элемент, который рисовальщик выводит после разбиения (тесселяции)
    /// </summary>
    public class ElementBase
    {
        /// <summary>
        /// Элемент разбит и готов к выводу
        /// </summary>
        internal bool Tessellated;

        public ElementBase()
        {
        }

        internal virtual void Tessellate(TessellationContext context)
        {
            Tessellated = true;
        }
    }
}
