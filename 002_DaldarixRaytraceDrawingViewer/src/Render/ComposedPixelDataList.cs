/*
 * Wraps a private List of composed pixel data and forwards each collection operation to it
 * unchanged, so ordering, indexing, duplicates, nulls and out-of-range errors all behave exactly
 * as List does; IsReadOnly is always false.
 */
using System.Collections;
using System.Collections.Generic;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;

namespace Daldarix.Raytrace.Drawing.Viewer.Render
{
    public class ComposedPixelDataList : IComposedPixelDataList
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so Clear empties this same list
        /// rather than swapping in a new one.
        /// </summary>
        private readonly List<IComposedPixelData> _canvases;

        public ComposedPixelDataList()
        {
            _canvases = new List<IComposedPixelData>();
        }

        public bool IsReadOnly => false;

        public void Add(IComposedPixelData item)
        {
            _canvases.Add(item);
        }

        public void Clear()
        {
            _canvases.Clear();
        }

        public bool Contains(IComposedPixelData item)
        {
            return _canvases.Contains(item);
        }

        public void CopyTo(IComposedPixelData[] array, int arrayIndex)
        {
            _canvases.CopyTo(array, arrayIndex);
        }

        public int IndexOf(IComposedPixelData item)
        {
            return _canvases.IndexOf(item);
        }

        public void Insert(int index, IComposedPixelData item)
        {
            _canvases.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _canvases.RemoveAt(index);
        }

        public IComposedPixelData this[int index]
        {
            get { return _canvases[index]; }
            set { _canvases[index] = value; }
        }

        public bool Remove(IComposedPixelData item)
        {
            return _canvases.Remove(item);
        }

        public int Count => _canvases.Count;

        /// <summary>
        /// The explicit generic enumerator and the public one below return the same List
        /// enumerator, but foreach over a variable of this class type binds to the public
        /// non-generic method, so items arrive typed as object unless iterated through the
        /// interface.
        /// </summary>
        IEnumerator<IComposedPixelData> IEnumerable<IComposedPixelData>.GetEnumerator()
        {
            return _canvases.GetEnumerator();
        }

        public IEnumerator GetEnumerator()
        {
            return _canvases.GetEnumerator();
        }
    }
}
