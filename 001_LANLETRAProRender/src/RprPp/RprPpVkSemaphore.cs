/*
 * Wraps a Vulkan semaphore that is either created and owned here or adopted from an existing
 * handle.
 */
using System;
using LANLETRA.ProRender.Common;

namespace LANLETRA.ProRender.RprPp
{
    internal class RprPpVkSemaphore : UnmanagedObject
    {
        /// <summary>
        /// True only when the first constructor created the semaphore; adopted handles, such as the
        /// one RprPpFilter.Run returns, are not destroyed on disposal.
        /// </summary>
        private readonly bool _canBeSelfDestructed;
        private readonly RprPpVkDevice _device;

        public RprPpVkSemaphore(RprPpVkDevice device)
        {
            _canBeSelfDestructed = true;
            _device = device;
            RprPp.Vk.CreateSemaphore(device.Ptr, out _ptr);
        }

        public RprPpVkSemaphore(RprPpVkDevice device, IntPtr ptr)
        {
            _canBeSelfDestructed = false;
            _device = device;
            _ptr = ptr;
        }

        protected override void Dispose(bool disposing)
        {
            if (_canBeSelfDestructed)
            {
                RprPp.Vk.DestroySemaphore(_device.Ptr, Ptr);
            }

            base.Dispose(disposing);
        }
    }
}
