using System;
using System.Collections;

namespace CADImport.FaceModule
{
	/// <summary>
	/// Typed list of headers. Its order is the on-screen column order.
	/// </summary>
	public class ListHeaderCollection: CollectionBase
    {
        /// <summary>
        /// Common indexer.
        /// </summary>
        public ListHeader this[int index]
        {
            get
            {
                return ((ListHeader)(this.List[index]));
            }
            set
            {
                // Replacing a header here leaves its Index unchanged.
                this.List[index] = value;
            }
        }
        /// <summary>
        /// Добавляет заголовок в конец коллекции.
        /// </summary>
        public int Add(ListHeader value)
        {
            // Index is set before adding so it equals the new position. A null value fails here
            // before validation.
            value.Index = Count;
            return (this.List.Add(value));
        }
        /// <summary>
        /// Ищет в коллекции Collection указанный объект и возвращает его отсчитываемый от нуля индекс.
        /// </summary>
        public int IndexOf(ListHeader value)
        {
            return (this.List.IndexOf(value));
        }
        /// <summary>
        /// Вставляет указанный объект в коллекцию с Collection по заданному индексу на основе нуля.
        /// </summary>
        public void Insert(int index, ListHeader value)
        {
            // Only the inserted header gets a new Index. Headers after it keep their previous
            // values, as they do after Remove.
            value.Index = index;
            this.List.Insert(index, value);
        }
        /// <summary>
        /// Удаляет указанный объект из коллекции.
        /// </summary>
        public void Remove(ListHeader value)
        {
            this.List.Remove(value);
        }
        /// <summary>
        /// Определяет, содержится ли указанный объект в коллекции.
        /// </summary>
        public bool Contains(ListHeader value)
        {
            return (this.List.Contains(value));
        }
        protected override void OnValidate(Object value)
        {
            // Null is rejected as well, since it is not a ListHeader.
            if (!(value is ListHeader))
                throw new ArgumentException("value must be of type ListHeader.", "value");
        }
        public ListHeaderCollection(){}
    }
}
