/*
 * Base for post-processing filters: derived constructors create the native filter into _ptr, and
 * this class keeps the owning context to destroy it and to wrap run semaphores.
 */
using LANLETRA.ProRender.Common;

namespace LANLETRA.ProRender.RprPp.Filters
{
    internal class RprPpFilter : UnmanagedObject
    {
        private readonly RprPpContext _context;

        public RprPpFilter(RprPpContext context)
        {
            _context = context;
        }
        
        protected override void Dispose(bool disposing)
        {
            RprPp.Context.DestroyFilter(_context.Ptr, Ptr);
            base.Dispose(disposing);
        }

        public RprPpVkSemaphore Run(RprPpVkSemaphore waitSemaphore = null)
        {
            // A missing wait semaphore is sent as a zero handle; the signalled one is wrapped
            // without ownership, so disposing it leaves it alive.
            RprPp.Filter.Run(Ptr, waitSemaphore?.Ptr ?? System.IntPtr.Zero, out var signalSemaphore);
            return new RprPpVkSemaphore(_context.Device, signalSemaphore);
        }

        public void SetInput(RprPpImage image)
        {
            RprPp.Filter.SetInput(Ptr, image.Ptr);
        }

        public void SetOutput(RprPpImage image)
        {
            RprPp.Filter.SetOutput(Ptr, image.Ptr);
        }
    }
}
