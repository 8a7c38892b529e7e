/*
 * Base for objects holding a native pointer, exposed read-only as Ptr; disposal zeroes the pointer
 * before base disposal.
 */
using System;

namespace LANLETRA.ProRender.Common
{
    class UnmanagedObject : Disposable
    {
        protected IntPtr _ptr = IntPtr.Zero;
        public IntPtr Ptr => _ptr;

        protected override void Dispose(bool disposing)
        {
            _ptr = IntPtr.Zero;

            base.Dispose(disposing);
        }
    }
}
