using System;
using System.Collections.Generic;
using System.Linq;

using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Common
{
    internal static class CollectionExtensions
    {
        /// <summary>
        /// Allow deconstruction of a KeyValulePair
        /// </summary>
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> tuple, out TKey key, out TValue value)
        {
            // Enables the form foreach (var (k, v) in dict) on .NET Framework, where KeyValuePair
            // has no Deconstruct of its own.
            key = tuple.Key;
            value = tuple.Value;
        }

        /// <summary>
        /// Copy values from one AttributeSet into another
        /// </summary>
        /// <param name="origin">The destination AttributeSet</param>
        /// <param name="newValues">The source AttributeSet</param>
        public static void Update(this AttributeSet origin, AttributeSet newValues)
        {
            // Keys found only in origin stay as they are; shared keys take the value from
            // newValues.
            foreach (var key in newValues.Attributes.Keys)
            {
                origin.AssignAttribute(key, newValues.Attributes[key].Value);
            }
        }

        /// <summary>
        /// Calls Dispose on the value stored under the key, then removes the key from the dictionary.
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="this">The dictionary to remove the value from.</param>
        /// <param name="key">The key of the item.</param>
        /// <returns>True if the key was removed.</returns>
        public static bool DisposeAndRemove<TKey, TValue>(this IDictionary<TKey, TValue> @this, TKey key) where TValue : IDisposable
        {
            // When the key is missing nothing is disposed and Remove returns false.
            if (@this.TryGetValue(key, out var val))
            {
                // Dispose runs before Remove, so if Dispose throws the entry stays in the
                // dictionary.
                val.Dispose();
            }
            return @this.Remove(key);
        }

        /// <summary> Check if an attribute set has an entry with the given key. </summary>
        /// <param name="this">The attributesset to check.</param>
        /// <param name="key">The key to attempt to find.</param>
        /// <returns> Returns true if the set has the key or false if it doesnt. </returns>
        public static bool HasEntry(this AttributeSet @this, string key)
        {
            return @this.Attributes.ContainsKey(key);
        }

        /// <summary> Try to get an attribute given by its key. </summary>
        /// <typeparam name="T">The type of the attribute.</typeparam>
        /// <param name="this">The attributesset to check.</param>
        /// <param name="key">The key of the attribute to retrieve.</param>
        /// <param name="value">The value to output the attribute into if the attribute was found.</param>
        /// <returns>True if the attribute was found, and false if it wasnt.</returns>
        public static bool TryGetValue<T>(this AttributeSet @this, string key, out T value)
        {
            // The output is default when the key is missing.
            value = default(T);
            if (@this.Attributes.TryGetValue(key, out AttributeEntry e))
            {
                // A hard cast: a stored value of the wrong type throws InvalidCastException
                // instead of returning false.
                value = (T)e.Value;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary> Get an attribute given by its key. </summary>
        /// <typeparam name="T">The type of the attribute.</typeparam>
        /// <param name="this">The attributeset to check.</param>
        /// <param name="key">The key of the attribute to check.</param>
        /// <param name="defaultValue">The value to return if the attribute was not found./param>
        /// <returns>The value of the attribute, or the default value provided.</returns>
        public static T GetValueOrDefault<T>(this AttributeSet @this, string key, T defaultValue)
        {
            // The default is returned only when the key is missing; a wrong type still throws from
            // TryGetValue.
            return @this.TryGetValue(key, out T v) ? v : defaultValue;
        }

        /// <summary> Get an attribute given by its key. </summary>
        /// <typeparam name="T">The type of the attribute.</typeparam>
        /// <param name="this">The attributeset to check.</param>
        /// <param name="key">The key of the attribute to check.</param>
        /// <param name="defaultValue">The value to return if the attribute was not found./param>
        /// <returns>The value of the attribute, or the default value provided.</returns>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> @this, TKey key, TValue defaultValue)
        {
            // Name-clashes with .NET's own GetValueOrDefault on some targets; here it works on
            // IDictionary.
            return @this.TryGetValue(key, out var v) ? v : defaultValue;
        }

        /// <summary>
        /// Tries to get the value at <paramref name="key"/>, casting it to a given type if it is of that type.
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <typeparam name="TSpecificType">The type to attempt to cast the value to.</typeparam>
        /// <param name="this">The dictionary to retrieve the value from.</param>
        /// <param name="key">The key of the item.</param>
        /// <param name="value">The output value, <see langword="default"/> if the key isn't in the dictionary, or the value isn't of type <see cref="TSpecificType"/>.</param>
        /// <returns><see langword="true"/> if the key is in the dictionary, <see langword="false"/> otherwise.</returns>
        public static bool TryGetValue<TKey, TValue, TSpecificType>(this IDictionary<TKey, TValue> @this, TKey key, out TSpecificType value) where TSpecificType : TValue
        {
            value = default;
            if (@this.TryGetValue(key, out var v))
            {
                // Returns false both when the key is missing and when the value has another type,
                // so the two cases can't be told apart.
                if (v is TSpecificType casted)
                {
                    value = casted;
                    return true;
                }
            }
            return false;
        }

        /// <summary> Check if an enumerable or collection is empty. </summary>
        /// <typeparam name="T">The value type the collection contains.</typeparam>
        /// <param name="this">The enumerable to check.</param>
        /// <returns>True if the enumerable is zero length, false if theres at least one element inside.</returns>
        public static bool IsEmpty<T>(this IEnumerable<T> @this)
        {
            // Any() stops at the first element, so only one item of a lazy sequence is enumerated.
            return !@this.Any();
        }
    }
}
