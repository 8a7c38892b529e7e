using System;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Renderer;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// Renders one scene of a renderer API into render targets, synchronously (Render) or on its
    /// own thread (BeginRender, then FrameReady).
    /// </summary>
    public interface IRenderer : IDisposable
    {
        string Name { get; }

        bool IsRendering { get; }

        RendererStatus Status { get; }

        /// <summary>
        /// The iterations accumulated since the last invalidation.
        /// </summary>
        int Iterations { get; }

        int RenderUpdateCount { get; }

        /// <summary>
        /// The target of the render in progress or last done.
        /// </summary>
        IRenderTarget GetRenderTarget { get; }

        RendererException LastError { get; }

        event EventHandler<FrameReadyEventArgs> FrameReady;

        /// <summary>
        /// Log and progress messages (<see cref="LogEventArgs"/>, <see cref="RenderProgressEventArgs"/>).
        /// </summary>
        event EventHandler<EventArgs> RenderEvent;

        bool BeginRender(IRenderTarget target, bool invalidate);

        RenderResult Render(IRenderTarget target, bool invalidate);

        RenderResult Render(IRenderTarget target, bool invalidate, int iterations);

        void Cancel(bool quickStop);

        void SetOption(string name, object value);
    }
}
