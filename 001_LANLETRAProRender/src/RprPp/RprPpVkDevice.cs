/*
 * Holds a raw Vulkan device handle without owning it and offers single-fence wait and reset.
 */
using System;

namespace LANLETRA.ProRender.RprPp
{
    internal class RprPpVkDevice
    {
        public IntPtr Ptr { get; }

        public RprPpVkDevice(IntPtr device)
        {
            Ptr = device;
        }

        public unsafe void WaitForFence(RprPpVkFence fence, ulong timeoutInNanoseconds)
        {
            // The handle is copied to a local so its address can serve as a one-element fence
            // array with count 1.
            var ptrFence = fence.Ptr;
            RprPp.Vk.WaitForFences(
                Ptr,
                1,
                (IntPtr)(&ptrFence),
                1u,
                timeoutInNanoseconds);
        }

        public unsafe void ResetFence(RprPpVkFence fence)
        {
            var ptrFence = fence.Ptr;
            RprPp.Vk.ResetFences(Ptr, 1, (IntPtr)(&ptrFence));
        }
    }
}
