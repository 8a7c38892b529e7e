/*
 * Implements a dictionary keyed by a pair of values, stored as a named value tuple in an ordinary
 * generic dictionary. The two-key indexer and the Add, Remove, TryGetValue and ContainsKey
 * overloads pack both keys into that tuple and forward to the base members, so lookups by pair
 * work exactly as with the base dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANLETRA.ProRender.Common
{
    internal class Dictionary<TKey0, TKey1, TValue> : Dictionary<(TKey0 key0, TKey1 key1), TValue> where TKey0:IEquatable<TKey0>
    {
#pragma warning disable CA1010 // Collections should implement generic interface
        #region shortcuts

        internal TValue this[TKey0 key0, TKey1 key1]
        {
            get => this[ToKeyTuple(key0, key1)];
            set => this[ToKeyTuple(key0, key1)] = value;
        }

        /// <summary>
        /// Scans every entry, comparing the first key with Equals, and yields second key and value
        /// pairs. The result is lazy, so enumerating it later sees the current contents. An unknown
        /// first key gives an empty sequence, not an exception.
        /// </summary>
        internal IEnumerable<KeyValuePair<TKey1, TValue>> this[TKey0 key0] 
            => this.Where(x => x.Key.key0.Equals(key0)).Select(x=>new KeyValuePair<TKey1, TValue>(x.Key.key1, x.Value));

        /// <summary>
        /// A first key appears once per pair it belongs to, so (a,1) and (a,2) yield a twice.
        /// </summary>
        internal IEnumerable<TKey0> Keys0 => Keys.Select(k => k.key0);
        internal IEnumerable<TKey1> Keys1 => Keys.Select(k => k.key1);

        #endregion

        #region helpers

        (TKey0 key0, TKey1 key1) ToKeyTuple(TKey0 key0, TKey1 key1) => (key0, key1);

        #endregion

        #region shortcuts implementation

        internal void Add(TKey0 key0, TKey1 key1, TValue value) => Add(ToKeyTuple(key0, key1), value);
        internal bool Remove(TKey0 key0, TKey1 key1) => Remove(ToKeyTuple(key0, key1));
        internal bool TryGetValue(TKey0 key0, TKey1 key1, out TValue value) => TryGetValue(ToKeyTuple(key0, key1), out value);
        internal bool ContainsKey(TKey0 key0, TKey1 key1) => ContainsKey(ToKeyTuple(key0, key1));

        #endregion
#pragma warning restore CA1010 // Collections should implement generic interface
    }
}
