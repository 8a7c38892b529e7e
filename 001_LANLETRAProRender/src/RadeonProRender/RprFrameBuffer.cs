/*
 * Wraps a native frame buffer, optionally paired with a second buffer of the same format and
 * description that serves as a resolve target. Clear and SetLPE act on the main buffer. Resolve
 * copies the main buffer into the second one through the context, and GetData, GetVkImage and
 * SaveToFile read the second buffer when it exists. Dispose deletes the resolve buffer, then the
 * base deletes the main one.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;
using System;

namespace LANLETRA.ProRender.RadeonProRender
{
    internal class RprFrameBuffer : RprObject
    {
        /// <summary>
        /// Raw info key used by GetVkImage to fetch an image handle.
        /// </summary>
        private const FrameBuffer VkInteropImage = (FrameBuffer)0x5001;

        private IntPtr _resolvedBuffer = IntPtr.Zero;
        private readonly RprContext _context;

        public FramebufferFormat Format { get; }

        public FrameBufferDesc Desc { get; }

        public unsafe RprFrameBuffer(RprContext context, FramebufferFormat format, FrameBufferDesc desc, bool useResolveBuffer)
        {
            // desc is passed by the address of the parameter copy, valid only during the call, and
            // the same description is reused for the resolve buffer.
            ContextCreateFrameBuffer(context.Ptr, format, new IntPtr(&desc), out _ptr);

            if (useResolveBuffer)
            {
                ContextCreateFrameBuffer(context.Ptr, format, new IntPtr(&desc), out _resolvedBuffer);
            }

            _context = context;
            Format = format;
            Desc = desc;
        }

        public long GetBufferSize()
        {
            // Size-only query on the main buffer; the resolve buffer is created with the same
            // format and description.
            FrameBufferGetInfo(Ptr, FrameBuffer.DATA, 0, IntPtr.Zero, out var bufferSize);
            return bufferSize;
        }

        public void GetData(IntPtr buffer, long size)
        {
            var src = _resolvedBuffer == IntPtr.Zero ? Ptr : _resolvedBuffer;
            FrameBufferGetInfo(src, FrameBuffer.DATA, size, buffer, out _);
        }

        public unsafe IntPtr GetVkImage()
        {
            var buffer = _resolvedBuffer == IntPtr.Zero ? Ptr : _resolvedBuffer;
            FrameBufferGetInfo(buffer, VkInteropImage, 0, IntPtr.Zero, out var size);

            var result = IntPtr.Zero;
            FrameBufferGetInfo(buffer, VkInteropImage, size, new IntPtr(&result), out var _);

            return result;
        }

        public void SetLPE(string lpe)
        {
            FrameBufferSetLPE(Ptr, lpe);
        }

        public void SaveToFile(string path)
        {
            var buffer = _resolvedBuffer == IntPtr.Zero ? Ptr : _resolvedBuffer;
            FrameBufferSaveToFile(buffer, path);
        }

        public void Clear()
        {
            FrameBufferClear(Ptr);
        }

        public void Resolve(bool noDisplayGamma)
        {
            if (_resolvedBuffer != IntPtr.Zero)
            {
                // Without a resolve buffer this does nothing, and reads come straight from the
                // main buffer.
                ContextResolveFrameBuffer(_context.Ptr, Ptr, _resolvedBuffer, noDisplayGamma);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (_resolvedBuffer != IntPtr.Zero)
            {
                ObjectDelete(ref _resolvedBuffer);
            }
            base.Dispose(disposing);
        }
    }
}
