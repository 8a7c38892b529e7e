/*
 * Owns a Vulkan fence created on a device wrapper and destroys it through that same device when
 * disposed, so the device must still be valid then.
 */
using LANLETRA.ProRender.Common;

namespace LANLETRA.ProRender.RprPp
{
    internal class RprPpVkFence : UnmanagedObject
    {
        private readonly RprPpVkDevice _device;

        public RprPpVkFence(RprPpVkDevice device)
        {
            _device = device;
            RprPp.Vk.CreateFence(device.Ptr, 1u, out _ptr);
        }

        protected override void Dispose(bool disposing)
        {
            RprPp.Vk.DestroyFence(_device.Ptr, _ptr);
            base.Dispose(disposing);
        }
    }
}
