using System.Collections.Generic;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.Base.Collections
{
    /// <summary>
    /// Items kept by name. Adding under a name that is already taken replaces the earlier item.
    /// </summary>
    public class VizCollection<T> where T : class
    {
        private readonly Dictionary<string, T> _items = new Dictionary<string, T>();

        /// <summary>
        /// The items, in the order they were added.
        /// </summary>
        public IEnumerable<T> Items => _items.Values;

        public void Add(string name, T item)
        {
            Add(name, item, null);
        }

        /// <summary>
        /// Adds the item; a name that is already taken is reported on the given log and replaced.
        /// </summary>
        public void Add(string name, T item, ILog log)
        {
            if (_items.ContainsKey(name))
            {
                log?.Warn($"{GetType().Name}: an item named '{name}' already exists and is replaced");
            }

            _items[name] = item;
        }

        /// <summary>
        /// The item with the given name, or null when there is none.
        /// </summary>
        public T Get(string name)
        {
            if (name == null)
                return null;

            return _items.TryGetValue(name, out var item) ? item : null;
        }

        public bool Has(string name)
        {
            return name != null && _items.ContainsKey(name);
        }

        public void Remove(string name)
        {
            if (name != null)
                _items.Remove(name);
        }

        /// <summary>
        /// Replaces the item under an existing name; an unknown name is added.
        /// </summary>
        public void Update(string name, T item)
        {
            _items[name] = item;
        }
    }
}
