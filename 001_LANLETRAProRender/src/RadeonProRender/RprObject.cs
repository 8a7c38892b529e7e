/*
 * Base for native-handle wrappers: equality and hashing go by the native handle, so two wrappers
 * around one handle compare equal, and Dispose deletes that handle through ObjectDelete before the
 * base disposal runs.
 */
using System.Collections.Generic;

namespace LANLETRA.ProRender.RadeonProRender
{
    /// <summary>
    /// RPR object class
    /// </summary>
    internal abstract class RprObject : Common.UnmanagedObject, IEqualityComparer<RprObject>, System.IEquatable<RprObject>
    {
        public bool Equals(RprObject x, RprObject y)
        {
            return x.Ptr == y.Ptr;
        }

        public bool Equals(RprObject other)
        {
            return Equals(this, other);
        }

        public int GetHashCode(RprObject obj)
        {
            return obj.Ptr.GetHashCode();
        }

        protected override void Dispose(bool disposing)
        {
            FireRender.LANLETRA.RenderEngine.Core.Rpr.ObjectDelete(ref _ptr);
            base.Dispose(disposing);
        }
    }
}
