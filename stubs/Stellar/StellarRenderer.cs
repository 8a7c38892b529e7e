// Stand-in for the Stellar engine binding: renderers, the distributed (cluster) renderer and the render
// drivers that run render graphs over a scene. A pass renders the plain frame image through the bound
// graph into the sink buffers and counts one iteration.
using System;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Renderer;

namespace Daldarix.Raytrace.Stellar
{
    public enum StellarDeviceType
    {
        NoAffinity,
        Cpu,
        Gpu,
        Mixed
    }

    /// <summary>
    /// The devices a renderer uses. GpuIDs points to GpuCount ids in unmanaged memory that Dispose frees.
    /// </summary>
    public unsafe class StellarDeviceConfig : IDisposable
    {
        public StellarDeviceType Type { get; set; }
        public int GpuCount { get; set; }
        public int ThreadCount { get; set; }
        public int* GpuIDs { get; set; }
        public bool ForceOptix { get; set; }

        public void Dispose()
        {
            if (GpuIDs != null)
            {
                Marshal.FreeHGlobal((IntPtr)GpuIDs);
                GpuIDs = null;
            }
        }
    }

    public enum RenderStatus
    {
        Started,
        Running,
        Reset,
        Cancelled,
        WaitingForArrangedIterations,
        PausedWhenDone
    }

    /// <summary>
    /// The outcome of a driver call: an empty message means success.
    /// </summary>
    public struct StellarResult
    {
        public string ErrorMsg { get; set; }
        public RendererErrorCodeEnum ErrorCode { get; set; }
    }

    public class StellarRenderer : IDisposable
    {
        public unsafe StellarRenderer(StellarDeviceConfig deviceConfig, bool realtime)
        {
            GpuIds = new int[deviceConfig.GpuCount];
            for (var i = 0; i < deviceConfig.GpuCount; i++)
            {
                GpuIds[i] = deviceConfig.GpuIDs[i];
            }

            Realtime = realtime;
        }

        public int[] GpuIds { get; }
        public bool Realtime { get; }
        public bool Disposed { get; private set; }

        public void Dispose()
        {
            Disposed = true;
        }
    }

    /// <summary>
    /// A renderer on a render cluster, reached over TCP at the given address and port.
    /// </summary>
    public class StellarDistributedRenderer : IDisposable
    {
        private const int ConnectTimeoutMilliseconds = 3000;
        private TcpClient _client;

        public StellarDistributedRenderer(string address, int port, bool gpuRender)
        {
            Address = address;
            Port = port;
        }

        public string Address { get; }
        public int Port { get; }

        public bool IsConnected => _client?.Connected == true;

        /// <summary>
        /// Opens the connection to the cluster head; false when it cannot be reached.
        /// </summary>
        public bool Connect()
        {
            Close();
            var client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(Address, Port).Wait(ConnectTimeoutMilliseconds))
                {
                    client.Close();
                    return false;
                }
            }
            catch (Exception)
            {
                client.Close();
                return false;
            }

            _client = client;
            return true;
        }

        private void Close()
        {
            _client?.Close();
            _client = null;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public abstract class StellarRenderDriverBase : IDisposable
    {
        private StellarRenderConfig _config;
        private StellarRenderGraph _graph;
        private StellarBufferBindings _bindings;
        private RenderStatus _status = RenderStatus.Started;
        private int _iterations;
        private int _updateCount;
        private bool _stopped;

        protected StellarRenderDriverBase(bool realtime, bool batched)
        {
            IsRealtime = realtime;
            IsBatched = batched;
        }

        public bool IsRealtime { get; }
        public bool IsBatched { get; }

        /// <summary>
        /// The iteration count a progressive render stops at; 0 for no limit.
        /// </summary>
        public int TargetIterations { get; private set; }

        /// <summary>
        /// The iteration count an interactive (realtime) render stops at; 0 for no limit.
        /// </summary>
        public int InteractiveIterations { get; private set; }

        public (float Min, float Max) UpdateInterval { get; private set; }
        public bool Disposed { get; private set; }

        /// <summary>
        /// Why the driver cannot render now, or null.
        /// </summary>
        protected virtual string RenderBlocker => null;

        protected virtual RendererErrorCodeEnum BlockerCode => RendererErrorCodeEnum.Unknown;

        /// <summary>
        /// Takes the camera configuration (null before a camera exists), graph and buffers for the next
        /// passes. A realtime driver renders a frame here.
        /// </summary>
        public StellarResult Update(StellarRenderConfig config, StellarRenderGraph graph, StellarBufferBindings bindings)
        {
            if (RenderBlocker != null)
            {
                return new StellarResult { ErrorMsg = RenderBlocker, ErrorCode = BlockerCode };
            }

            _config = config;
            _graph = graph;
            _bindings = bindings;
            return IsRealtime ? RenderPass(InteractiveIterations) : new StellarResult();
        }

        /// <summary>
        /// Renders one more progressive iteration.
        /// </summary>
        public StellarResult Accumulate()
        {
            if (RenderBlocker != null)
            {
                return new StellarResult { ErrorMsg = RenderBlocker, ErrorCode = BlockerCode };
            }

            return RenderPass(TargetIterations);
        }

        private StellarResult RenderPass(int limit)
        {
            if (_graph == null || _bindings == null)
            {
                return new StellarResult { ErrorMsg = "no render graph to render", ErrorCode = RendererErrorCodeEnum.Unknown };
            }

            if (_stopped)
            {
                _status = RenderStatus.Cancelled;
                return new StellarResult();
            }

            if (limit <= 0 || _iterations < limit)
            {
                var frame = new StellarFrame(_config, _bindings);
                foreach (var output in _bindings.Outputs.Where(o => _graph.Steps.Contains(o.Key)))
                {
                    output.Value.Write(output.Key.Evaluate(frame), frame.Width, frame.Height);
                }

                _iterations++;
                _updateCount++;
            }

            var done = limit > 0 && _iterations >= limit;
            _status = IsBatched ? RenderStatus.WaitingForArrangedIterations : done ? RenderStatus.PausedWhenDone : RenderStatus.Running;
            return new StellarResult();
        }

        /// <summary>
        /// Starts the image over.
        /// </summary>
        public void Invalidate()
        {
            _iterations = 0;
            _stopped = false;
            _status = RenderStatus.Reset;
        }

        /// <summary>
        /// Waits for the current pass; passes run synchronously here.
        /// </summary>
        public void Wait()
        {
        }

        public RenderStatus Status() => _status;

        public int Iterations() => _iterations;

        public int RenderUpdateCount() => _updateCount;

        public void SetInteractiveIterations(int iterations) => InteractiveIterations = iterations;

        public void SetTargetIterations(int iterations) => TargetIterations = iterations;

        public void SetUpdateInterval(float min, float max) => UpdateInterval = (min, max);

        public void Stop()
        {
            _stopped = true;
            _status = RenderStatus.Cancelled;
        }

        public void Dispose()
        {
            Disposed = true;
        }
    }

    public class StellarRenderDriver : StellarRenderDriverBase
    {
        public StellarRenderDriver(StellarRenderer renderer, bool batched) : base(renderer.Realtime, batched)
        {
            Renderer = renderer;
        }

        public StellarRenderer Renderer { get; }

        protected override string RenderBlocker => Renderer.Disposed ? "the renderer is disposed" : null;
    }

    /// <summary>
    /// Renders on the cluster the distributed renderer is connected to.
    /// </summary>
    public class DStellarRenderDriver : StellarRenderDriverBase
    {
        public DStellarRenderDriver(StellarDistributedRenderer renderer) : base(false, false)
        {
            Renderer = renderer;
        }

        public StellarDistributedRenderer Renderer { get; }

        protected override string RenderBlocker =>
            Renderer.IsConnected ? null : $"not connected to the render cluster at {Renderer.Address}:{Renderer.Port}";

        protected override RendererErrorCodeEnum BlockerCode => RendererErrorCodeEnum.ClusterConnectionLost;
    }
}
