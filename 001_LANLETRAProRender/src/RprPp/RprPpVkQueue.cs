/*
 * Holds a raw Vulkan queue handle without owning it and submits work to it with an optional fence.
 */
using System;

namespace LANLETRA.ProRender.RprPp
{
    internal class RprPpVkQueue
    {
        public IntPtr Ptr { get; }

        public RprPpVkQueue(IntPtr queue)
        {
            Ptr = queue;
        }

        public void Signal(RprPpVkFence fence)
        {
            // No wait or signal semaphores, so the fence is the only thing this submission hands
            // to the queue.
            var submitInfo = new RprPp.VkSubmitInfo
            {
                waitSemaphoreCount = 0,
                pWaitSemaphores = IntPtr.Zero,
                signalSemaphoreCount = 0,
                pSignalSemaphores = IntPtr.Zero
            };

            Submit(submitInfo, fence);
        }

        public void Submit(RprPp.VkSubmitInfo submitInfo, RprPpVkFence fence)
        {
            RprPp.Vk.QueueSubmit(Ptr, submitInfo, fence?.Ptr ?? IntPtr.Zero);
        }
    }
}
