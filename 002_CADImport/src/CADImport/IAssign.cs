namespace CADImport
{
    /// <summary>
    /// Объект, копирующий в себя свойства другого объекта того же типа
    /// </summary>
    public interface IAssign<T>
    {
        /// <summary>
        /// Copies the properties of source into this object.
        /// </summary>
        void Assign(T source);
    }
}
