/*
 * Creates a native buffer in the given context, passing the description by address along with the
 * caller's data pointer.
 */
using System;
using FireRender.LANLETRA.RenderEngine.Core;

namespace LANLETRA.ProRender.RadeonProRender
{
    internal class RprBuffer : RprObject
    {
        public unsafe RprBuffer(RprContext context, Rpr.BufferDesc desc, IntPtr data)
        {
            Rpr.ContextCreateBuffer(context.Ptr, (IntPtr)(&desc), data, out _ptr);
        }
    }
}
