/*
 * Owns a native post-processing image that is either created fresh or wrapped around an existing
 * Vulkan sampled image or Direct3D 11 texture, and destroys it through its context on disposal.
 */
using System;
using LANLETRA.ProRender.Common;

namespace LANLETRA.ProRender.RprPp
{
    internal class RprPpImage : UnmanagedObject
    {
        private readonly RprPpContext _context;

        public RprPp.ImageDescription Description { get; }

        /// <summary>
        /// Private so instances come only from the three factories; each stores the description it
        /// was given, not one queried back from the native image.
        /// </summary>
        private RprPpImage(RprPpContext context, IntPtr ptr, RprPp.ImageDescription description)
        {
            _context = context;
            _ptr = ptr;
            Description = description;
        }

        public static RprPpImage Create(RprPpContext context, RprPp.ImageDescription description)
        {
            RprPp.Context.CreateImage(context.Ptr, description, out IntPtr ptr);
            return new RprPpImage(context, ptr, description);
        }

        public static RprPpImage CreateFromVkSampledImage(RprPpContext context, IntPtr vkSampledImage, RprPp.ImageDescription description)
        {
            RprPp.Context.CreateImageFromVkSampledImage(context.Ptr, vkSampledImage, description, out IntPtr ptr);
            return new RprPpImage(context, ptr, description);
        }

        public static RprPpImage CreateFromDx11Texture(RprPpContext context, IntPtr dx11textureHandle, RprPp.ImageDescription description)
        {
            RprPp.Context.CreateImageFromDx11Texture(context.Ptr, dx11textureHandle, description, out IntPtr ptr);
            return new RprPpImage(context, ptr, description);
        }

        /// <summary>
        /// Destruction goes through the owning context, so the context must still be alive when the
        /// image is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            RprPp.Context.DestroyImage(_context.Ptr, Ptr);
            base.Dispose(disposing);
        }
    }
}
