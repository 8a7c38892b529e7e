/*
 * Disposes a Lazy's value only when it already exists, so disposal never forces creation.
 */
#nullable enable

using System;

namespace LANLETRA.ProRender.Common
{
    static class LazyExtensions
    {
        public static void DisposeCreatedValue<T>(this Lazy<T> @this)
        where T : IDisposable
        {
            if (@this.IsValueCreated)
            {
                @this.Value.Dispose();
            }
        }
    }
}
