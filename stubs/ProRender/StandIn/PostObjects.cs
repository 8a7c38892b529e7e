// Stand-in for the post-processing library: the objects behind its handles.
using System;
using System.Collections.Generic;
using static LANLETRA.ProRender.RprPp.RprPp;

namespace ProRender.StandIn
{
    internal sealed class PostContextObject
    {
        public uint DeviceId { get; set; }
        public IntPtr PhysicalDevice { get; set; }
        public IntPtr Device { get; set; }
        public IntPtr Queue { get; set; }
    }

    internal sealed class PostBufferObject
    {
        public IntPtr Memory { get; set; }
        public long Size { get; set; }
    }

    /// <summary>
    /// A post-processing image; one made from a framebuffer's interop image shares its pixels.
    /// </summary>
    internal sealed class PostImageObject
    {
        public ImageDescription Description { get; set; }
        public PixelStore Pixels { get; set; }
    }

    internal sealed class FenceObject
    {
        public bool Signaled { get; set; }
    }

    internal enum FilterKind
    {
        Bloom,
        ToneMap,
        Denoiser,
        ComposeColorShadowReflection,
        ComposeOpacityShadow,
    }

    /// <summary>
    /// A filter keeps every parameter and image it is given, by name.
    /// </summary>
    internal sealed class FilterObject
    {
        public FilterKind Kind { get; set; }
        public IntPtr Input { get; set; }
        public IntPtr Output { get; set; }
        public Dictionary<string, IntPtr> Aovs { get; } = new Dictionary<string, IntPtr>();
        public Dictionary<string, float[]> Parameters { get; } = new Dictionary<string, float[]>();
        public IntPtr SignalSemaphore { get; set; }
    }
}
