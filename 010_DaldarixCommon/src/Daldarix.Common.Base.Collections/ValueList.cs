using System;
using System.Collections;
using System.Collections.Generic;

namespace Daldarix.Common.Base.Collections
{
    /// <summary>
    /// A growing list of values whose indexer hands out the stored element itself, so that a mutating
    /// call such as <c>list[i].Normalize()</c> changes the element in the list.
    /// </summary>
    public class ValueList<T> : IEnumerable<T> where T : struct
    {
        private T[] _items = new T[4];

        public int Count { get; private set; }

        public ref T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)Count)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return ref _items[index];
            }
        }

        public void Add(T item)
        {
            if (Count == _items.Length)
                Array.Resize(ref _items, _items.Length * 2);
            _items[Count++] = item;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return _items[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
