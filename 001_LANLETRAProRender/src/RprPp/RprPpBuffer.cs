/*
 * Owns a native buffer of a given byte size in a post-processing context and lets callers map it
 * for direct memory access through a disposable Mapping.
 */
using System;
using LANLETRA.ProRender.Common;

namespace LANLETRA.ProRender.RprPp
{
    internal class RprPpBuffer : UnmanagedObject
    {
        private readonly RprPpContext _context;
        
        public RprPpBuffer(RprPpContext context, long size)
        {
            _context = context;
            RprPp.Context.CreateBuffer(_context.Ptr, size, out _ptr);
        }

        protected override void Dispose(bool disposing)
        {
            RprPp.Context.DestroyBuffer(_context.Ptr, Ptr);
            base.Dispose(disposing);
        }

        public Mapping Map(long size)
        {
            // Each call maps the buffer anew; the Mapping must be disposed to unmap it, and Memory
            // must not be used afterwards.
            return new Mapping(this, size);
        }

        internal class Mapping : IDisposable
        {
            private readonly RprPpBuffer _buffer;
            private readonly IntPtr _memory;

            public IntPtr Memory => _memory;
            public long Size { get; }

            public Mapping(RprPpBuffer buffer, long size)
            {
                _buffer = buffer;
                Size = size;
                RprPp.Buffer.Map(_buffer.Ptr, size, out _memory);
            }

            public void Dispose()
            {
                // Unmaps only; the buffer itself lives until the RprPpBuffer is disposed.
                RprPp.Buffer.Unmap(_buffer.Ptr);
            }
        }
    }
}
