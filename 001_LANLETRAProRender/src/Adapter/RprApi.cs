/*
 * Provides the renderer API as an abstract base that keeps native render state per string context
 * id, while subclasses supply GPU discovery and native context construction. The constructor fixes
 * the capability details and puts device enumeration behind a lazy value. GetContext creates a
 * context the first time an id is seen and seeds empty renderer, target and buffer lists for it.
 * The Create methods append to those lists, and GetOrCreateRenderLoop pairs each context with one
 * render loop. Configure, EnableGpu and UpdateConfig turn settings into the enabled GPU set,
 * trimmed to one, and CleanMemory and Dispose tear everything down per id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using LANLETRA.ProRender.Adapter.HybridPro;
using LANLETRA.ProRender.Adapter.Mocks;
using LANLETRA.ProRender.Common;
using LANLETRA.ProRender.RadeonProRender;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.Types.Interfaces;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.EULAResources;
using Daldarix.LocalizationResources.MainResources;
using Daldarix.UDrive.Drawing.Interfaces;
using SharpDX.DXGI;
using Configuration=Daldarix.Common.Interfaces.Raytrace.Data.Configuration;
using Device=SharpDX.DXGI.Device;

namespace LANLETRA.ProRender.Adapter
{
    /// <summary>
    /// Subclasses implement GPU discovery and native context creation; everything else, including
    /// the per-context bookkeeping, lives here. The static HybridPro factory returns the only
    /// concrete subclass constructed in this file.
    /// </summary>
    public abstract class RprApi : IRprApi, IDisposable
    {
        /// <summary>
        /// Context id used whenever a Create method or CleanMemory receives a null id, so all
        /// unqualified calls share one context.
        /// </summary>
        internal const string MainContextId = "main";

        /// <summary>
        /// Device enumeration is deferred: GetGpuDevices runs on the first read of Devices.Value,
        /// not here. Any exception there is logged and replaced with an empty device set, so later
        /// device queries see zero GPUs instead of throwing.
        /// </summary>
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Fallback to no devices.")]
        internal RprApi(IDeviceManager deviceManager, ISystemInfo systemInfo, List<RenderLayers> supportedRenderLayers, bool supportsIntermediateResultsBetweenIterations)
        {
            _deviceManager = deviceManager;
            SystemInfo = systemInfo;
            Devices = new Lazy<RprDevices>(() => {
                try
                {
                    return new RprDevices(GetGpuDevices(SystemInfo));
                }
                catch (Exception ex)
                {
                    RprLog.Error(ex);
                    return new RprDevices(new List<RprDevice>());
                }
            });

            // Requirements are built from the system info. Then every CUDA compute capability
            // entry across all GPU groups is overwritten with the minimum this adapter accepts,
            // Version(6,0), whose two-component string is "6.0".
            var requirements = AllRequirements.Create<ProRenderRequirements>(systemInfo);

            foreach (var entry in requirements.GpuRequirements.SelectMany(kv => kv.Value).Where(entry => entry.Type == RequirementType.CudaComputeCapability))
            {
                entry.RequiredValue = NvidiaComputeCapability;
                entry.RequiredValueStr = NvidiaComputeCapability.ToString(2);
            }

            // Progressive and batched modes each get their own copy of the caller's layer list, so
            // later edits to one list do not reach the other or the caller's list. Interactive and
            // denoiser-check modes are limited to the surface layer. Intermediate results are on
            // only if the subclass supports them and the environment switch is also set.
            Details = new RendererApiDetails(requirements)
            {
                CameraAddMotionTransforms = true,
                ComputeShadersConvertRGBETo16BitImages = false,
                ComputeShadersConvert16bitTo32bitImages = false,
                Convert16bitToFloatBufferImages = true,
                AdaptiveKeyframesForMotion = false,
                MaxAdaptiveKeyframes = 2,
                GenerateSunSkyProcedural = true,
                VelocityThreshold = 7f,
                CameraFovForPerspectiveFocalLength = CameraFov.VERTICAL,
                EmissiveDecalsRequirePartSplitting = false,
                CanAssignExtraAttributes = true,
                UnmaskedDecalsDeclareFullWhiteTexture = false,
                EnvironmentAssignEnvOptions = true,
                EnvironmentUpdateMaterialWithBackplateTexture = true,
                MaterialsAssignOpacity = true,
                MaterialsDeclareModify = true,
                MaterialsSupportMDL = false,
                MaterialsSupportAxF = false,
                SupportsDistillation = false,
                MaterialsUpdateDistTextures = true,
                MeshSupportsProceduralMapping = false,
                PartsAssignMaterialToInstance = false,
                PartsUseEnvironmentShadowCatcherProperties = true,
                SupportsClusterRendering = false,
                SupportsPowerboostRendering = false,
                SupportsCPUToonShading = false,
                SupportsDenoiser = true,
                SupportsDynamicDeviceUpdate = false,
                SupportsUpscalingInFastMode = false,
                UserSettingsGpuDevicesPropertyName = "ProRenderGpuDevices",
                UserSettingsCpuLoadPropertyName = "ProRenderCpuLoad",
                UserSettingsIsCpuEnabledPropertyName = "ProRenderIsCpuEnabled",
                UserSettingsShowDriverWarningPropertyName = "ShowProRenderDriverWarning",
                ThumbnailRenderPasses = 50,
                ThumbnailsUseDenoiser = false,
                UVTextureTransforms = new RprUVTextureTransforms(),
                ProjectorTransforms = new RprProjectorTransforms(),
                CornerRadiusFactor = 1.0f,
                RendererSupportsFiniteSunAndSkyEnvironment = true,
                SupportedRenderLayers = new Dictionary<RenderingMethodEnum, List<RenderLayers>>
                {
                    { RenderingMethodEnum.RM_PROGRESSIVE, supportedRenderLayers.ToList() },
                    { RenderingMethodEnum.RM_BATCHED, supportedRenderLayers.ToList() },
                    { RenderingMethodEnum.RM_INTERACTIVE, new List<RenderLayers>
                        {
                            RenderLayers.Surface
                        }
                    },
                    { RenderingMethodEnum.RM_DENOISER_CHECK, new List<RenderLayers>
                        {
                            RenderLayers.Surface
                        }
                    }
                },
                SupportsMultiGpus = false,
                SupportsCpu = false,
                SupportsIntermediateResultsBetweenIterations = supportsIntermediateResultsBetweenIterations && EnvironmentVariables.IntermediateResultsBetweenIterations
            };
            // Exposed publicly and released in Dispose(bool) after all contexts are cleaned.
            RendererMutex = new Mutex();

            // Writes a header once per instance with the assembly's product version, the current
            // date and the runtime and OS versions.
            RprLog.Info("LANLETRA Radeon ProRender for SOLIDWORKS Visualize Log");
            RprLog.Info("-----------------------------------------------------------------------------");
            RprLog.Info("Version: " + System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion);
            RprLog.Info($"Date: {DateTime.Now:MM/dd/yyyy}");
            RprLog.Info($".NET Version: {System.Environment.Version}");
            RprLog.Info($"RadeonProRender Version: {0x00300104u:X}");
            RprLog.Info($"OS Version: {System.Environment.OSVersion}");
            RprLog.Info("-----------------------------------------------------------------------------");
        }

        /// <summary>
        /// Supplies the D3D11 device whose adapter decides which buffer type
        /// CreateRenderTargetBuffer builds.
        /// </summary>
        private readonly IDeviceManager _deviceManager;
        /// <summary>
        /// Holds one native context per id; GetContext fills it and CleanMemory empties it. Its
        /// keys move in step with Renderers, RenderTargets and RenderTargetBuffers.
        /// </summary>
        private readonly Dictionary<string, RprApiContext> _contexts = new Dictionary<string, RprApiContext>();
        /// <summary>
        /// Replaced wholesale by Configure, and UpdateConfig reads RendererOptions and GpuDevices
        /// from it. It starts as a default instance rather than null, so EnableGpu before Configure
        /// has something to read.
        /// </summary>
        private Configuration _configuration = new Configuration();
        /// <summary>
        /// Built once on the first read of AvailableRenderModes.
        /// </summary>
        private RenderingMethodEnum[] _availableRenderModes;

        /// <summary>
        /// Configurations enabling incremental renderings, like populating buffers, matching post-fx results before and after render-cancelling.
        /// <para>When enabled, also prolongs the shut-down time of the renderer since we're wating for the results to be complete.</para>
        /// </summary>
        internal static class EnvironmentVariables
        {
            /// <summary>
            /// Integers are tried first, so "1" or "5" mean true and "0" or "-3" mean false.
            /// Otherwise bool.TryParse accepts "true" or "false" in any case. Anything else reports
            /// failure, which leaves the caller's default in place.
            /// </summary>
            private static bool TryParseBool(string value, out bool result)
            {
                result = false;
                if (int.TryParse(value, out var parsedVal))
                {
                    result = parsedVal > 0;
                    return true;
                }
                if (bool.TryParse(value, out var parsedBool))
                {
                    result = parsedBool;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Negative integers clamp to zero, so "-2" gives 0 and "8" gives 8. Because parsing
            /// goes through int, the accepted range is 0 to int.MaxValue.
            /// </summary>
            private static bool TryParseUint(string value, out uint result)
            {
                result = 0;
                if (int.TryParse(value, out var parsedVal))
                {
                    result = (uint)Math.Max(parsedVal, 0);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Uses the same clamping as TryParseUint, but on failure the result stays null, so an
            /// unset or non-integer variable means no explicit value.
            /// </summary>
            private static bool TryParseNullableUint(string value, out uint? result)
            {
                result = default;
                if (int.TryParse(value, out var parsedVal))
                {
                    result = (uint)Math.Max(parsedVal, 0);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Static auto-property initializers run once per process, so changing a variable after
            /// this class is first touched has no effect.
            /// </summary>
            public static bool UseFiniteEnvSphere { get; } = EnvironmentExtensions.GetEnvironemntVariableOrDefault("SWV_RPR_USE_FINITE_ENV_SPHERE", TryParseBool, true);
            public static bool IntermediateResultsBetweenIterations { get; } = EnvironmentExtensions.GetEnvironemntVariableOrDefault("SWV_RPR_INTERMEDIATE_RESULTS_BETWEEN_ITERATIONS", TryParseBool, true);
            public static bool LogMetrics { get; } = EnvironmentExtensions.GetEnvironemntVariableOrDefault("SWV_RPR_LOG_METRICS", TryParseBool, false);
            /// <summary>
            /// Defaults to 4 when the variable is unset or not an integer; a negative setting
            /// becomes 0.
            /// </summary>
            public static uint FramesInFlight { get; } = EnvironmentExtensions.GetEnvironemntVariableOrDefault("SWV_RPR_FRAMES_IN_FLIGHT", TryParseUint, 4u);
            /// <summary>
            /// The four HybridPro memory sizes stay null unless their variable holds an integer.
            /// </summary>
            public static uint? HybridProAccMemorySizeInMB { get; } = EnvironmentExtensions.GetEnvironemntVariableOrDefault<uint?>(
                "SWV_RPR_HYBRID_ACC_MEMORY_SIZE_IN_MB",
                TryParseNullableUint,
                null
            );
            public static uint? HybridProMeshMemorySizeInMB { get; } = EnvironmentExtensions.GetEnvironemntVariableOrDefault<uint?>(
                "SWV_RPR_HYBRID_MESH_MEMORY_SIZE_IN_MB",
                TryParseNullableUint,
                null
            );
            public static uint? HybridProStagingMemorySizeInMB { get; } = EnvironmentExtensions.GetEnvironemntVariableOrDefault<uint?>(
                "SWV_RPR_HYBRID_STAGING_MEMORY_SIZE_IN_MB",
                TryParseNullableUint,
                null
            );
            public static uint? HybridProScratchMemorySizeInMB { get; } = EnvironmentExtensions.GetEnvironemntVariableOrDefault<uint?>(
                "SWV_RPR_HYBRID_SCRATCH_MEMORY_SIZE_IN_MB",
                TryParseNullableUint,
                null
            );
        }

        /// <summary>
        /// Per-user root under the local app-data folder; RprCachePath nests rpr_cache inside it.
        /// </summary>
        private static string LocalAppFolder { get; } = Path.Combine(Daldarix.Common.Base.PathSettings.FolderPaths.LocalAppDataViz, "RadeonProRender");
        /// <summary>
        /// Texture and MaterialX folders resolve against the directory returned by
        /// IOExtensions.GetExecutingDirectory, not the working directory.
        /// </summary>
        private static string TexturesPath { get; } = Path.Combine(IOExtensions.GetExecutingDirectory(), "ProRender", "Textures");
        internal static string MaterialXFolder { get; } = Path.Combine(IOExtensions.GetExecutingDirectory(), "ProRender", "MaterialX");
        internal static string FlakesNormalPath { get; } = Path.Combine(TexturesPath, "flakes_normal.png");
        internal static string FlakesDensityPath { get; } = Path.Combine(TexturesPath, "flakes_density.png");

        /// <summary>
        /// Minimum CUDA compute capability. A new instance is created per read and compared by
        /// value in IsSupportedNvidiaGpu.
        /// </summary>
        private static Version NvidiaComputeCapability => new Version(6, 0);

        /// <summary>
        /// Called only inside the Devices lazy factory, which catches any exception it throws and
        /// substitutes an empty device list.
        /// </summary>
        internal abstract List<RprDevice> GetGpuDevices(ISystemInfo systemInfo);

        internal static string RprCachePath => Path.Combine(LocalAppFolder, "rpr_cache");

        /// <summary>
        /// Called only from the private CreateContext overload, after the cache directory exists;
        /// ConfigureContext then runs on the result.
        /// </summary>
        internal abstract RprApiContext CreateContext(string contextId, string rprCachePath, RprDevices devices);

        /// <summary>
        /// Signature for a native log callback that takes an integer level and a raw data pointer.
        /// </summary>
        internal delegate void RprHybridProLog(int logLevel, IntPtr data);

        protected ISystemInfo SystemInfo { get; }

        public string Name => "ProRender";

        public RendererApiDetails Details { get; }
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Fixed 960x540 suggestion, independent of the enumerated devices.
        /// </summary>
        public Int2 RecommendedResolution => new Int2(960, 540);

        /// <summary>
        /// No MDL importer or cluster manager is offered, consistent with MaterialsSupportMDL and
        /// SupportsClusterRendering being false in Details.
        /// </summary>
        public IMdlImporter MdlImporter => null;
        public Mutex RendererMutex { get; }
        public IClusterManager ClusterManager => null;

        /// <summary>
        /// Reading Value triggers GPU enumeration, and most GPU methods below do so.
        /// </summary>
        internal Lazy<RprDevices> Devices { get; }

        /// <summary>
        /// Localized message and two link pairs shown by the host when the driver check fails.
        /// </summary>
        public RendererApiDriverWarningDetails WarningDetails { get; protected set; } = new()
        {
            Message = MainResource.MA_ProRender_GPU_DriverError,
            LinkOneText = MainResource.MA_GPU_Certification_link,
            LinkOne = eula.GPU_Certification_URL,
            LinkTwoText = MainResource.MA_GPU_Benchmarks_link,
            LinkTwo = eula.GPU_Benchmarks_URL
        };

        public RendererNoCpuWarningDetails NoCpuWarningDetails { get; protected set; } = new();

        public event EventHandler RendererRecreatingRequested;
        public RendererLogger RendererLogger { get; } = new();

        /// <summary>
        /// All three lists are keyed by context id and seeded together in GetContext. Indexing them
        /// with an id right after GetContext therefore does not throw, and CleanMemory removes all
        /// three entries.
        /// </summary>
        internal Dictionary<string, List<RenderTargets.RprRenderTarget>> RenderTargets { get; } = new();
        internal Dictionary<string, List<IRenderTargetBuffer>> RenderTargetBuffers { get; } = new();
        internal Dictionary<string, List<RprRenderer>> Renderers { get; } = new();
        /// <summary>
        /// Holds at most one loop per id, created by GetOrCreateRenderLoop and shared by every
        /// renderer and transaction on that context.
        /// </summary>
        internal Dictionary<string, RprRenderLoop> RenderLoops { get; } = new();
        /// <summary>
        /// Requires CPU toon support or a disabled CPU, plus at least one render loop whose state
        /// supports contour rendering. With no loops yet, the result is false. Since IsCpuEnabled
        /// returns false here, the first clause always holds.
        /// </summary>
        internal bool CanEnableToonShading => (this.Details.SupportsCPUToonShading || !IsCpuEnabled()) && this.RenderLoops.Any(s => s.Value.State.SupportsContourRendering);

        /// <summary>
        /// Constructs the HybridPro subclass; nothing is enumerated or created until first use.
        /// </summary>
        public static RprApi HybridPro(IDeviceManager deviceManager, ISystemInfo systemInfo) => new HybridProApi(deviceManager, systemInfo);

        /// <summary>
        /// Compares versions, so 6.0, 7.5 and 8.6 pass while 5.2 fails.
        /// </summary>
        internal static bool IsSupportedNvidiaGpu(ICudaGpuInfo gpuInfo) => gpuInfo.CudaComputeCapability.CompareTo(NvidiaComputeCapability) >= 0;

        /// <summary>
        /// Every Create method checks this gate. With the CPU checks fixed to false, it reduces to
        /// whether any GPU was enumerated, so a machine with no devices gets mock objects.
        /// </summary>
        internal bool CanCreateContext() => this.SupportsCpuAccurate() || this.SupportsCpuFast() || this.SupportsGpuAccurate() || this.SupportsCpuFast();

        /// <summary>
        /// Makes sure the shared cache directory exists before the native context is built, then
        /// applies the common settings.
        /// </summary>
        private RprApiContext CreateContext(RprDevices devices, string contextId)
        {
            var path = RprCachePath;

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            var context = CreateContext(contextId, path, devices);
            ConfigureContext(context);

            return context;
        }

        /// <summary>
        /// Applies linear display gamma, a hidden IBL, a radiance clamp of 10 and no Y flip. Three
        /// timing callbacks forward native times to the context's logger at debug level. Overrides
        /// that skip this base call lose these settings.
        /// </summary>
        internal virtual void ConfigureContext(RprApiContext context)
        {
            context.Rpr.SetDisplayGamma(1.0f);
            context.Rpr.SetIblDisplay(false);
            context.Rpr.SetRadianceClamp(10);
            context.Rpr.SetFlipY(false);
            // Each lambda captures its own context, so timings land in that context's log, for
            // example "RENDER_TIME_CALLBACK_FUNC = 12.5ms".
            context.Rpr.SetUpdateTimeCallbackFunc((time, _) => LogTimeCallback(context.Logger, "UPDATE_TIME_CALLBACK_FUNC", time));
            context.Rpr.SetRenderTimeCallbackFunc((time, _) => LogTimeCallback(context.Logger, "RENDER_TIME_CALLBACK_FUNC", time));
            context.Rpr.SetFirstIterationTimeCallbackFunc((time, _) => LogTimeCallback(context.Logger, "FIRST_ITERATION_TIME_CALLBACK_FUNC", time));
        }

        private static void LogTimeCallback(RprLogger logger, string name, float time)
        {
            logger.Debug($"{name} = {time}ms");
        }

        /// <summary>
        /// Returns the stored context for a known id. Otherwise it creates one, which may enumerate
        /// devices first, and registers it with empty lists.
        /// </summary>
        internal RprApiContext GetContext(string contextId)
        {
            if (!_contexts.TryGetValue(contextId, out var context))
            {
                // The context is created before any Add call, so if creation throws nothing is
                // registered and the next call retries.
                context = CreateContext(Devices.Value, contextId);
                _contexts.Add(contextId, context);
                Renderers.Add(contextId, new List<RprRenderer>());
                RenderTargets.Add(contextId, new List<RenderTargets.RprRenderTarget>());
                RenderTargetBuffers.Add(contextId, new List<IRenderTargetBuffer>());
            }

            return context;
        }

        /// <summary>
        /// Resource and shader paths are accepted but not used; AddShaderPath always returns an
        /// empty string.
        /// </summary>
        public void AddResourcePath(string resourceSearchPath)
        {
        }

        public string AddShaderPath(string shaderSearchPath)
        {
            return string.Empty;
        }

        /// <summary>
        /// Only sets the flag; subclasses may override it to do real setup.
        /// </summary>
        public virtual void Initialize()
        {
            IsInitialized = true;
        }

        /// <summary>
        /// Cancels every registered renderer in every context, passing quickStop through.
        /// </summary>
        public void CancelAllRenders(bool quickStop)
        {
            foreach (var renderer in this.Renderers.Values.SelectMany(r => r))
            {
                renderer.Cancel(quickStop);
            }
        }

        /// <summary>
        /// Stores the new configuration and at once recomputes the enabled GPU set.
        /// </summary>
        public void Configure(Configuration configuration)
        {
            this._configuration = configuration;
            UpdateConfig();
        }

        /// <summary>
        /// Without a usable device it returns a mock that is not registered, so CleanMemory never
        /// sees it. Otherwise it resolves or creates the context and its loop, and records the
        /// renderer for cancellation and cleanup. The scene and batchedScheduling arguments are not
        /// used here.
        /// </summary>
        public virtual IRenderer CreateRenderer(string scene, RenderingMethodEnum renderingMethod, bool batchedScheduling, string contextId = null)
        {
            if (!this.CanCreateContext())
            {
                return new LANLETRA.ProRender.Adapter.Mocks.RendererMock();
            }
            contextId ??= RprApi.MainContextId;
            // C# evaluates arguments left to right, so the context exists before
            // GetOrCreateRenderLoop binds its native scene to the loop on first creation.
            var renderer = new RprRenderer(GetContext(contextId), GetOrCreateRenderLoop(contextId), this);
            Renderers[contextId].Add(renderer);
            return renderer;
        }

        /// <summary>
        /// The target is registered so that toon, stereo and cleanup calls reach it; the trailing
        /// false is passed through as given.
        /// </summary>
        public virtual IRenderTarget CreateRenderTarget(RenderTargetOptions options, string contextId = null)
        {
            if (!this.CanCreateContext())
            {
                return new RenderTargetMock();
            }
            contextId ??= RprApi.MainContextId;
            var context = GetContext(contextId);
            var renderTarget = new RenderTargets.RprRenderTarget(options, context, this, false);
            this.RenderTargets[contextId].Add(renderTarget);
            return renderTarget;
        }

        /// <summary>
        /// Returns a mock without a usable device. Otherwise the buffer type depends on whether the
        /// host's D3D11 device sits on the chosen GPU, and the buffer is registered for cleanup.
        /// </summary>
        public IRenderTargetBuffer CreateRenderTargetBuffer(string contextId = null)
        {
            if (!this.CanCreateContext())
            {
                return new RenderTargetBufferMock();
            }
            contextId ??= RprApi.MainContextId;
            var context = GetContext(contextId);

            IRenderTargetBuffer buffer;

            // The DXGI interface queried from the device manager's device for a null target is
            // released at the end of the using block.
            using (var gpuDevice11 = this._deviceManager.GetDeviceContextForTarget(null).DeviceContext.Device.QueryInterface<Device>())
            {
                // Use the primary GPU to create the buffer
                var primaryGpu = Devices.Value.EnabledGPUs.Values.FirstOrDefault() ?? Devices.Value.GPUs.FirstOrDefault(); 
                // LUIDs identify physical adapters, so two GPUs of the same model are still told
                // apart. The chosen GPU is the first enabled one, or else the first enumerated.
                if (gpuDevice11.Adapter.Description.Luid == primaryGpu.GpuInfo.Luid)
                {
                    buffer = new RenderTargets.RprDx11TargetBuffer(this._deviceManager, context.RprPp);
                }
                else
                {
                    //  Create the buffer for interop to another GPU
                    buffer = new RenderTargets.RprRenderTargetBuffer(context.RprPp);
                }
            }
            RenderTargetBuffers[contextId].Add(buffer);
            return buffer;
        }

        public ITileSplitter CreateTileSplitter() => new RprTileSplitter();

        /// <summary>
        /// Uses a case-sensitive prefix match, so thumbnail_scene_3 matches and Thumbnail_scene
        /// does not.
        /// </summary>
        internal bool IsThumbnailRendering(RprApiContext context) => context.Name.StartsWith("thumbnail_scene");

        /// <summary>
        /// On first request, a thumbnail context gets a thumbnail transaction state and false as
        /// the loop's second argument. The native scene is then set to the loop's scene, so renders
        /// and transactions target the same scene.
        /// </summary>
        internal virtual RprRenderLoop GetOrCreateRenderLoop(string contextId)
        {
            if (!RenderLoops.TryGetValue(contextId, out var loop))
            {
                var context = GetContext(contextId);
                var isThumbnailRendering = IsThumbnailRendering(context);
                loop = new RprRenderLoop(new RprTransactionState(context.Rpr, isThumbnailRendering), !isThumbnailRendering);
                context.Rpr.SetScene(loop.State.Scene);
                RenderLoops.Add(contextId, loop);
            }

            return loop;
        }

        /// <summary>
        /// Wraps the context's shared loop, so edits reach the scene every renderer on that id
        /// draws. Transactions are not registered for cleanup.
        /// </summary>
        public ITransactionApi CreateTransaction(string contextId = null)
        {
            if (!this.CanCreateContext())
            {
                return new TransactionApiMock();
            }
            contextId ??= RprApi.MainContextId;
            return new RprTransactionApi(GetOrCreateRenderLoop(contextId), this);
        }

        /// <summary>
        /// Starts from no GPUs. A positive "GPU" count in RendererOptions enables that many in id
        /// order. If none are enabled, per-device IsEnabled flags are used, and if still none, all
        /// GPUs. Finally only the GPU with the most dedicated memory is kept. Example: GPU=3 with
        /// ids 0, 1 and 2 holding 8, 24 and 12 GB enables all three, then leaves only id 1.
        /// </summary>
        private void UpdateConfig()
        {
            Devices.Value.DisableAllDevices();

            foreach (var (key, value) in _configuration.RendererOptions ?? Enumerable.Empty<KeyValuePair<string, object>>())
            {
                switch (key)
                {
                    // The value must be a boxed int or the cast throws. A count larger than the
                    // list simply enables every GPU.
                    case "GPU" when (int)value > 0:
                    {
                        Devices.Value.EnableGPUs(Devices.Value.GPUIds.Take((int)value));
                        break;
                    }
                }
            }

            if (Devices.Value.EnabledGPUs.IsEmpty())
            {
                foreach (var id in Devices.Value.GPUIds)
                {
                    // Null entries are skipped, and an id missing from the configuration stays
                    // disabled.
                    if (_configuration.GpuDevices.Any(d => d != null && d.Id == id && d.IsEnabled))
                    {
                        Devices.Value.EnableGPU(id);
                    }
                }
            }

            if (Devices.Value.EnabledGPUs.IsEmpty())
            {
                Devices.Value.EnableAllGPUs();
            }

            // OrderByDescending is stable, so on a memory tie the GPU earlier in the enabled order
            // survives.
            if (Devices.Value.EnabledGPUs.Count() > 1)
            {
                // Downsize to one GPU at a time for now
                foreach (var (id, _) in Devices.Value.EnabledGPUs.OrderByDescending(d => d.Value.GpuInfo.DedicatedVideoMemory).Skip(1))
                {
                    Devices.Value.DisableGPU(id);
                }
            }

            // Logs the surviving GPU descriptions joined by "; ".
            RprLog.Info("Enabled GPUs: " + string.Join("; ", Devices.Value.EnabledGPUs.Values.Select(gpu => gpu.GpuInfo.Description)));
        }

        /// <summary>
        /// CPU control is inert: enable requests and load limits are ignored, IsCpuEnabled is false
        /// and GetCpuLoad is 0.
        /// </summary>
        public void EnableCpu(bool enable)
        {
        }

        public void SetCpuLoad(float limit)
        {
        }

        /// <summary>
        /// Updates matching configuration entries and reruns UpdateConfig. The flag matters only
        /// when RendererOptions gives no positive GPU count. Disabling the last GPU still ends with
        /// one enabled through the enable-all fallback.
        /// </summary>
        public void EnableGpu(uint id, bool enable)
        {
            foreach (var gpu in _configuration.GpuDevices.Where(x => x.Id == id))
            {
                gpu.IsEnabled = enable;
            }

            UpdateConfig();
        }

        public bool IsCpuEnabled()
        {
            return false;
        }

        public float GetCpuLoad() => 0;

        public int GetCpuProcessorCount() => System.Environment.ProcessorCount;

        /// <summary>
        /// Returns false for unknown ids instead of throwing.
        /// </summary>
        public bool IsGpuEnabled(uint id)
        {
            return Devices.Value.HasGPU(id) && Devices.Value.IsGpuEnabled(id);
        }

        public uint GetGpuIdByIndex(int index)
        {
            return Devices.Value.GPUIds[index];
        }

        public int GetNumberOfGpus()
        {
            return Devices.Value.GPUs.Count;
        }

        public IGpuDevice GetGpu(uint id)
        {
            return Devices.Value.GetGPUById(id).AsGpuDevice(id, IsGpuEnabled(id));
        }

        public List<IGpuDevice> GetGpus()
        {
            return Devices.Value.AsGpuDevices();
        }

        /// <summary>
        /// Applies flags directly to the device set and bypasses the configuration. A later
        /// Configure or EnableGpu recomputes and can override them, and no single-GPU trim is
        /// applied here.
        /// </summary>
        public void SetGpus(List<IGpuDevice> gpus)
        {
            foreach (var gpu in gpus)
            {
                if (gpu.IsEnabled)
                {
                    Devices.Value.EnableGPU(gpu.Id);
                }
                else
                {
                    Devices.Value.DisableGPU(gpu.Id);
                }
            }
        }

        public long GetPhysicalMemory() => 0;
        public ILog Logger() => RprLog.Logger;

        public void LoadShaders()
        {
        }

        public void Start(bool blocking)
        {
        }
        /// <summary>
        /// Acts only when toon shading is possible. It stops all renders quickly first, then pushes
        /// the settings to every registered target, skipping null entries.
        /// </summary>
        public void UpdateToon(bool enabled, RenderLayers baseCanvas, Color3F edgeColor, float detailLevel)
        {
            if (this.CanEnableToonShading)
            {
                CancelAllRenders(true);
                foreach (var rt in this.RenderTargets.Values.SelectMany(t => t))
                {
                    rt?.UpdateToon(enabled, baseCanvas, edgeColor, detailLevel);
                }
            }
        }
        /// <summary>
        /// Uses the same guard and quick cancel as UpdateToon, but changes only the edge colour.
        /// </summary>
        public void UpdateToonEdgeColor(Color3F edgeColor)
        {
            if (this.CanEnableToonShading)
            {
                CancelAllRenders(true);
                foreach (var rt in this.RenderTargets.Values.SelectMany(t => t))
                {
                    rt.ToonEdgeColor = edgeColor;
                }
            }
        }
        /// <summary>
        /// Base canvas and detail level changes on their own are ignored; only UpdateToon applies
        /// them.
        /// </summary>
        public void UpdateToonBaseCanvas(RenderLayers baseCanvas) { }
        public void UpdateToonDetailLevel(float detailLevel) { }

        /// <summary>
        /// Applies stereo to all targets after a quick cancel, with no capability guard.
        /// </summary>
        public void UpdateStereo(bool on)
        {
            CancelAllRenders(true);
            foreach (var rt in this.RenderTargets.Values.SelectMany(t => t))
            {
                rt.Stereo = on;
            }
        }

        public bool SupportsDownscaling() => false;

        public bool SupportsRenderCancelling() => true;

        public bool SupportsBlendAccelerationMode() => true;

        public bool SupportsStereoRendering(RenderingMethodEnum method) => false;

        public bool SupportsToonRendering(RenderingMethodEnum method) => true;

        /// <summary>
        /// True once enumeration found at least one GPU, enabled or not.
        /// </summary>
        public bool SupportsGpuAccurate() => this.Devices.Value.GPUs.Any();

        public bool SupportsGpuFast() => false;

        /// <summary>
        /// Inclusive comparison, so memory exactly equal to the minimum qualifies.
        /// </summary>
        public bool SupportsGpuDenoiser(long minimumGraphicsMemory) => this.SystemInfo.MaxGpuMemory >= minimumGraphicsMemory;

        public bool SupportsCpuAccurate() => false;
        public bool SupportsCpuFast() => false;
        public bool SupportsCpuDenoiser() => false;
        public bool SupportsDenoiser(RenderingMethodEnum renderingMethod) => true;
        public bool IsDenoiserEnabledByDefault(RenderingMethodEnum renderingMethod) => false;
        public bool SupportsFastRenderModeWithActiveUserSettings() => false;
        public bool SupportsAccurateRenderModeWithActiveUserSettings() => true;
        public bool SupportsAccurateRenderModeWithActiveConfiguration() => true;
        /// <summary>
        /// Only progressive mode is offered; the array is built on first read and reused.
        /// </summary>
        public IEnumerable<RenderingMethodEnum> AvailableRenderModes => _availableRenderModes ??= new[] {
            RenderingMethodEnum.RM_PROGRESSIVE,  // ProRender
        };

        /// <summary>
        /// No requirement is shown outside progressive mode. Vendor entries show only for that
        /// vendor's GPUs. DirectX 11, system memory and rendering driver entries always show, other
        /// listed types never do, and an unlisted type throws.
        /// </summary>
        public bool ShowRequirementEntry(IGpuInfo gpuInfo, RequirementEntry entry, RenderingMethodEnum renderMode)
        {
            if (renderMode != RenderingMethodEnum.RM_PROGRESSIVE)
            {
                return false;
            }

            return entry.Type switch
            {
                RequirementType.NvidiaComputeCapability => gpuInfo.Vendor == GpuVendor.NVidia,
                RequirementType.RadeonDriverVersion => gpuInfo.Vendor == GpuVendor.Lanletra,
                RequirementType.DirectX11FeatureLevel => true,
                RequirementType.SystemMemoryMb => true,
                RequirementType.NvidiaForceCudaUnified => false,
                RequirementType.NvidiaDriverActiveCudaContext => false,
                RequirementType.NvidiaDriverDiscardVidMemory => false,
                RequirementType.NvidiaSmallerPatchSimT => false,
                RequirementType.NvidiaShaderCount => false,
                RequirementType.NvidiaWaveCount => false,
                RequirementType.NvidiaWaveWidth => false,
                RequirementType.RadeonForceCudaUnified => false,
                RequirementType.RadeonMaxTextureDimension => false,
                RequirementType.RenderingDriver => true,
                RequirementType.CudaComputeCapability => false,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Mirrors ShowRequirementEntry. Memory, version and boolean checks go to
        /// RequirementChecker, and vendor entries are unsupported on other vendors. Every other
        /// listed type is unsupported, and unknown types throw, so new enum members need a case in
        /// both switches.
        /// </summary>
        public CapabilityLevel SupportsRequirementEntry(IGpuInfo gpuInfo, RequirementEntry entry, RenderingMethodEnum renderMode)
        {
            if (renderMode != RenderingMethodEnum.RM_PROGRESSIVE)
            {
                return CapabilityLevel.Unsupported;
            }

            return entry.Type switch
            {
                RequirementType.SystemMemoryMb => RequirementChecker.CheckInt32(entry),
                RequirementType.NvidiaComputeCapability => gpuInfo.Vendor != GpuVendor.NVidia ? CapabilityLevel.Unsupported : RequirementChecker.CheckVersion(entry),
                RequirementType.RadeonDriverVersion => gpuInfo.Vendor != GpuVendor.Lanletra ? CapabilityLevel.Unsupported : RequirementChecker.CheckVersion(entry),
                RequirementType.RenderingDriver => RequirementChecker.CheckVersion(entry),
                RequirementType.CudaComputeCapability => CapabilityLevel.Unsupported,
                RequirementType.DirectX11FeatureLevel => RequirementChecker.CheckBoolean(entry),
                RequirementType.NvidiaForceCudaUnified => CapabilityLevel.Unsupported,
                RequirementType.NvidiaDriverActiveCudaContext => CapabilityLevel.Unsupported,
                RequirementType.NvidiaDriverDiscardVidMemory => CapabilityLevel.Unsupported,
                RequirementType.NvidiaSmallerPatchSimT => CapabilityLevel.Unsupported,
                RequirementType.NvidiaShaderCount => CapabilityLevel.Unsupported,
                RequirementType.NvidiaWaveCount => CapabilityLevel.Unsupported,
                RequirementType.NvidiaWaveWidth => CapabilityLevel.Unsupported,
                RequirementType.RadeonForceCudaUnified => CapabilityLevel.Unsupported,
                RequirementType.RadeonMaxTextureDimension => CapabilityLevel.Unsupported,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Disposes in order renderers, targets, buffers, the loop and then the native context,
        /// removing each registry entry. Lists are copied before iterating, so a Dispose that
        /// removes its item from the list does not break the loop. A null id means the main
        /// context, and an unknown id does nothing.
        /// </summary>
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Ignore failed clean ups.")]
        public void CleanMemory(string contextId)
        {
            contextId ??= MainContextId;
            if (this._contexts.TryGetValue(contextId, out var context))
            {
                // Times the whole cleanup; the scope closes at the end of this block.
                using var _ = context.Logger.TrackTime("RprApi.CleanMemory");

                if (Renderers.TryGetValue(contextId, out var renderer))
                {
                    foreach (var r in new List<RprRenderer>(renderer))
                    {
                        r.Dispose();
                    }
                    Renderers.Remove(contextId);
                }
                if (RenderTargets.TryGetValue(contextId, out var target))
                {
                    foreach (var rt in new List<LANLETRA.ProRender.Adapter.RenderTargets.RprRenderTarget>(target))
                    {
                        rt.Dispose();
                    }
                    RenderTargets.Remove(contextId);
                }

                if (RenderTargetBuffers.TryGetValue(contextId, out var buffer))
                {
                    foreach (var rt in new List<IRenderTargetBuffer>(buffer))
                    {
                        rt.Dispose();
                    }
                    RenderTargetBuffers.Remove(contextId);
                }

                if (RenderLoops.TryGetValue(contextId, out var loop))
                {
                    loop.Dispose();
                    RenderLoops.Remove(contextId);
                }
                // The native context goes last, after everything built on it.
                context.Dispose();
                this._contexts.Remove(contextId);
            }
        }

        /// <summary>
        /// Only the managed path does work. Context ids are copied because CleanMemory removes them
        /// from the dictionary while the loop runs.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Perform cleanup for all created contexts
                foreach (var contextId in new List<string>(this._contexts.Keys))
                {
                    this.CleanMemory(contextId);
                }

                // Dispose the singleton renderer's mutex
                this.RendererMutex.Dispose();
            }
        }

        /// <summary>
        /// Cleans up every context and then the mutex.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
