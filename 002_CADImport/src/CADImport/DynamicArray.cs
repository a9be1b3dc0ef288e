/*
 * A growable array that exposes its backing buffer. Add doubles the capacity when it is full,
 * Clear only resets the count, and GetBuffer trims the buffer to Length and returns that same
 * array without copying it.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Растущий массив с прямым доступом к буферу
    /// </summary>
    public class DynamicArray<T>
    {
        private T[] items;
        private int length;

        public DynamicArray()
            : this(16)
        {
        }

        public DynamicArray(int capacity)
        {
            // The capacity is at least 1, so doubling always makes room.
            items = new T[Math.Max(capacity, 1)];
        }

        public int Length
        {
            get { return length; }
        }

        public T this[int index]
        {
            // Only the buffer's bounds are checked, not Length, so indexes from Length up to the
            // capacity reach old or default items.
            get { return items[index]; }
            set { items[index] = value; }
        }

        private void Grow(int size)
        {
            // With capacity 16, adding the 17th item grows the buffer to Max(17, 32) = 32.
            if (size > items.Length)
                Array.Resize(ref items, Math.Max(size, items.Length * 2));
        }

        public void Add(T item)
        {
            Grow(length + 1);
            items[length++] = item;
        }

        public void AddRange(IEnumerable<T> range)
        {
            foreach (T item in range)
                Add(item);
        }

        public void Clear()
        {
            length = 0;
        }

        /// <summary>
        /// Массив элементов точно по длине
        /// </summary>
        public T[] GetBuffer()
        {
            // After trimming, the returned array is the live buffer, so the next Add reallocates
            // it.
            if (items.Length != length)
                Array.Resize(ref items, length);
            return items;
        }
    }
}
