// Stand-in for the ProRender native libraries: the table that keeps every object they hand out, by handle.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProRender.StandIn
{
    /// <summary>
    /// Every object either library creates gets a unique non-zero handle here; deleting it frees the handle.
    /// </summary>
    internal static class Handles
    {
        private static readonly object Lock = new object();
        private static readonly Dictionary<IntPtr, object> Objects = new Dictionary<IntPtr, object>();
        private static long _next = 0x10000;

        public static IntPtr Add(object value)
        {
            lock (Lock)
            {
                _next += 0x10;
                var handle = new IntPtr(_next);
                Objects.Add(handle, value);
                if (value is NativeObject native)
                {
                    native.Handle = handle;
                }
                return handle;
            }
        }

        /// <summary>
        /// The object behind a handle, or null when the handle is unknown or of another kind.
        /// </summary>
        public static T Get<T>(IntPtr handle) where T : class
        {
            lock (Lock)
            {
                return Objects.TryGetValue(handle, out var value) ? value as T : null;
            }
        }

        public static bool Remove(IntPtr handle)
        {
            lock (Lock)
            {
                return Objects.Remove(handle);
            }
        }

        /// <summary>
        /// Handles of the live objects of one kind that belong to a context.
        /// </summary>
        public static IntPtr[] OwnedBy(ContextObject context, Type kind)
        {
            lock (Lock)
            {
                return Objects.Where(o => o.Value is NativeObject n && n.Context == context && kind.IsInstanceOfType(n)).Select(o => o.Key).ToArray();
            }
        }
    }
}
