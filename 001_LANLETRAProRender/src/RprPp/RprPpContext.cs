/*
 * Owns a post-processing context on one device, exposes its Vulkan physical device, device and
 * queue, and creates per-frame synchronisation objects: one released semaphore and one fence for
 * each frame in flight. Ready semaphores are assigned from outside. Buffers, images and filters
 * created in this context destroy themselves through it, so they must be disposed before it.
 */
using LANLETRA.ProRender.Common;

namespace LANLETRA.ProRender.RprPp
{
    internal class RprPpContext : UnmanagedObject
    {
        public RprPpVkPhysicalDevice PhysicalDevice { get; }
        public RprPpVkDevice Device { get; }
        public RprPpVkQueue Queue { get; }

        public uint FramesInFlight { get; }

        public uint CurrentFrame { get; }
        
        /// <summary>
        /// May stay null; Dispose checks for that before disposing the array.
        /// </summary>
        public RprPpVkSemaphore[] AovsReadySemaphores { get; set; }
        public RprPpVkSemaphore[] AovsReleasedSemaphores { get; }
        public RprPpVkFence[] Fences { get; }

        public RprPpContext(uint deviceId, uint framesInFlight)
        {
            RprPp.CreateContext(deviceId, out _ptr);
            RprPp.Context.GetVkPhysicalDevice(Ptr, out var physicalDevice);
            RprPp.Context.GetVkDevice(Ptr, out var device);
            RprPp.Context.GetVkQueue(Ptr, out var queue);

            PhysicalDevice = new RprPpVkPhysicalDevice(physicalDevice);
            Device = new RprPpVkDevice(device);
            Queue = new RprPpVkQueue(queue);
            FramesInFlight = framesInFlight;

            // Both arrays have framesInFlight entries; with 2 frames in flight there are two
            // semaphores and two fences, all on this context's device.
            AovsReleasedSemaphores = new RprPpVkSemaphore[framesInFlight];
            Fences = new RprPpVkFence[framesInFlight];

            for (int i = 0; i < framesInFlight; i++)
            {
                AovsReleasedSemaphores[i] = new RprPpVkSemaphore(Device);
                Fences[i] = new RprPpVkFence(Device);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Sync objects are disposed only on explicit disposal, and before the native context
            // is destroyed, since they were created on its device.
            if (disposing)
            {
                if (AovsReadySemaphores != null)
                {
                    foreach (var semaphore in AovsReadySemaphores)
                    {
                        semaphore.Dispose();
                    }
                }

                foreach (var semaphore in AovsReleasedSemaphores)
                {
                    semaphore.Dispose();
                }

                foreach (var fence in Fences)
                {
                    fence.Dispose();
                }
            }
            
            // The native context is destroyed whether disposing is true or false.
            RprPp.DestroyContext(Ptr);
            base.Dispose(disposing);
        }

        public void CopyBufferToImage(RprPpBuffer buffer, RprPpImage image)
        {
            RprPp.Context.CopyBufferToImage(Ptr, buffer.Ptr, image.Ptr);
        }

        public void CopyImageToBuffer(RprPpImage image, RprPpBuffer buffer)
        {
            RprPp.Context.CopyImageToBuffer(Ptr, image.Ptr, buffer.Ptr);
        }

        public void CopyImage(RprPpImage src, RprPpImage dst)
        {
            RprPp.Context.CopyImage(Ptr, src.Ptr, dst.Ptr);
        }

        public void WaitQueueIdle()
        {
            RprPp.Context.WaitQueueIdle(Ptr);
        }
    }
}
