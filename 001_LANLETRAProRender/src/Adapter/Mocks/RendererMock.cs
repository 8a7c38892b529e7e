/*
 * Implements IRenderer without producing any image. It always reports that it is not rendering,
 * has zero iterations and zero updates, and has Completed status. BeginRender and both Render
 * overloads only remember the target they are given and report success, so a caller can read
 * GetRenderTarget afterwards to see which target was last passed in.
 */
namespace LANLETRA.ProRender.Adapter.Mocks
{
    using System;

    using Daldarix.Common.Base.Exceptions;
    using Daldarix.Common.Base.Renderer;
    using Daldarix.Common.Interfaces.Raytrace;

    internal class RendererMock : IRenderer
    {
        public bool IsRendering => false;

        public int RenderUpdateCount => 0;

        public int Iterations => 0;

        public string Name => "mock";

        public RendererStatus Status => RendererStatus.Completed;

        /// <summary>
        /// Nothing in this class assigns LastError; it holds only what a caller sets.
        /// </summary>
        public RendererException LastError { get; set; }

        public IRenderTarget GetRenderTarget { get; set; }

        public event EventHandler<FrameReadyEventArgs> FrameReady;

        public event EventHandler<EventArgs> RenderEvent;

        /// <summary>
        /// Records the target and returns true, but IsRendering stays false because no rendering
        /// starts.
        /// </summary>
        public bool BeginRender(IRenderTarget target, bool invalidate)
        {
            this.GetRenderTarget = target;
            return true;
        }

        public void Cancel(bool quickStop)
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Overwrites GetRenderTarget with each call, so only the most recent target is kept.
        /// </summary>
        public RenderResult Render(IRenderTarget target, bool invalidate)
        {
            this.GetRenderTarget = target;
            return RenderResult.Completed;
        }

        /// <summary>
        /// The iteration count is ignored; Iterations still reports 0 afterwards.
        /// </summary>
        public RenderResult Render(IRenderTarget target, bool invalidate, int iterations)
        {
            this.GetRenderTarget = target;
            return RenderResult.Completed;
        }

        public void SetOption(string name, object value)
        {
        }
    }
}
