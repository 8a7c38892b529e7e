/*
 * Holds a raw Vulkan physical-device handle taken from the context; it owns nothing and frees
 * nothing.
 */
using System;
using LANLETRA.ProRender.Common;

namespace LANLETRA.ProRender.RprPp
{
    internal class RprPpVkPhysicalDevice
    {
        public IntPtr Ptr { get; }

        public RprPpVkPhysicalDevice(IntPtr physicalDevice)
        {
            Ptr = physicalDevice;
        }
    }
}
