using System;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Daldarix.UDrive.Drawing.Interfaces;
using Daldarix.Common.Asset;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.Types.Interfaces;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Daldarix.Raytrace.Stellar.Adapter.Buffer;
using EulaResources = Daldarix.LocalizationResources.EULAResources;
using MainResources = Daldarix.LocalizationResources.MainResources;
using LogManager = Daldarix.Common.Base.Diagnostics.LogManager;
using MdlModuleLoadSave = Daldarix.Common.Asset.Asset.MdlModuleLoadSave;


namespace Daldarix.Raytrace.Stellar.Adapter.Api
{
    /// <summary>
    /// Api class that provides interface functions to Stellar.
    /// </summary>
    public class StellarVizApi : IStellarApi
    {
        /// <summary>
        /// Path relative to where the Stellar libraries are copied to
        /// ("Daldarix.Raytrace.Stellar.Adapter\.out\").
        /// If this method is called when running UDrive, the path will end up as
        /// "UDrive\Debug\x64\Stellar" and will contain the runtime and db files necessary
        /// for Stellar to work.
        ///
        /// This value can be changed to point to a different location in order to iterate on
        /// the backend shader & db files without building a new version of the visualizer Core.
        /// </summary>
        private const string STELLAR_RUNTIME_PATH = "Stellar";

        /// <summary>
        /// Identifier for the 'main' context (essentially a reserved keyword).
        /// </summary>
        private const string MainContextId = "main";

        public StellarVizApi(ISystemInfo systemInfo, IUserSettings userSettings,
            IDeviceManager deviceManager)
        {
            _systemInfo = systemInfo;
            _userSettings = userSettings;
            _deviceManager = deviceManager;
            // The names of the user settings properties below are looked up by reflection in
            // EvaluateRenderModeSupportFromUserSettings, so they must match IUserSettings property
            // names exactly.
            Details = new RendererApiDetails(AllRequirements.Create<StellarRequirements>(systemInfo))
            {
                CameraFovForPerspectiveFocalLength = CameraFov.Horizontal,
                CameraAddMotionTransforms = true,
                CanAssignExtraAttributes = true,
                //Stellar does not support R16G16B16F render targets, converting them into R16G16B16A16F.
                //For now this means our pipeline can not make use of the R16G16B16F format, converting
                // to pipeline images as R16G16B16F actually won't save any memory. Once the 16bit GPU
                // path is able to output R16G16B16F natively we shouldn't need to carry that through
                // the pipeline as a format.
                ComputeShadersConvertRGBETo16BitImages = true,
                ComputeShadersConvert16bitTo32bitImages = false,
                Convert16bitToFloatBufferImages = false,
                AdaptiveKeyframesForMotion = true,
                GenerateSunSkyProcedural = false,
                MaxAdaptiveKeyframes = 21,
                VelocityThreshold = 0.1f,
                EnvironmentAssignEnvOptions = true,
                MaterialsDeclareModify = true,
                MaterialsSupportMDL = true,
                MaterialsSupportAxF = true,
                SupportsDistillation = true,
                DistilledColorTexturesAreInsRGBSpace = true,
                DistilledColorTexturesGamma = 3.0f,
                DistilledNormalMapsInDirectXConvention = false,
                MaterialsUpdateDistTextures = false,
                MaterialsAssignOpacity = true,
                EmissiveDecalsRequirePartSplitting = true,
                DecalsLayerOffsetFactor = 0.00001f,
                UnmaskedDecalsDeclareFullWhiteTexture = true,
                RoundedCornersHandledByShape = true,
                SupportsClusterRendering = true,
                SupportsPowerboostRendering = true,
                SupportsDenoiser = true,
                SupportsDynamicDeviceUpdate = true,
                SupportsUpscalingInFastMode = true,
                // Below are Stellar supplied user settings property names
                UserSettingsGpuDevicesPropertyName = "StellarGpuDevices",
                UserSettingsCpuLoadPropertyName = "StellarRenderCpuLoad",
                UserSettingsIsCpuEnabledPropertyName = "StellarRenderIsCpuEnabled",
                UserSettingsShowDriverWarningPropertyName = "ShowStellarDriverWarning",

                // Below are settings controlling the texture generation process
                TexturesNormalFlipUV = (false, true),
                // Below are settings controlling the thumbnail generation process
                ThumbnailRenderPasses = 5,
                ThumbnailsUseDenoiser = true,

                // Below are settings for the newer MDL material graph generation
                // process
                UVTextureTransforms = new StellarUVTextureTransforms(),

                ProjectorTransforms = new StellarProjectorTransforms(),

                CornerRadiusFactor = 1.0f,
                RendererSupportsFiniteSunAndSkyEnvironment = false,
                SupportsHeterogeneousGpus = false,
                SupportedRenderLayers = new Dictionary<RenderingMethodEnum, List<RenderLayers>>()
                {
                    {
                        RenderingMethodEnum.Accurate,
                        new List<RenderLayers>()
                        {
                            RenderLayers.Primary,
                            RenderLayers.Shadow,
                            RenderLayers.Reflection,
                            RenderLayers.Refraction,
                            RenderLayers.Background,
                            RenderLayers.AO,
                            RenderLayers.Caustic,
                            RenderLayers.Diffuse,
                            RenderLayers.Specular,
                            RenderLayers.Emissive,
                            RenderLayers.Segmentation,
                            RenderLayers.Opacity
                        }
                    },
                    {
                        RenderingMethodEnum.Fast,
                        new List<RenderLayers>()
                        {
                            RenderLayers.Primary,
                            RenderLayers.Shadow,
                            RenderLayers.Reflection,
                            RenderLayers.AO
                        }
                    },
                    {
                        RenderingMethodEnum.None,
                        new List<RenderLayers>{ RenderLayers.None }
                    },
                    {
                        RenderingMethodEnum.AccurateWithLightCache,
                        new List<RenderLayers>()
                        {
                            RenderLayers.Primary,
                            RenderLayers.Shadow,
                            RenderLayers.Reflection,
                            RenderLayers.Refraction,
                            RenderLayers.Background,
                            RenderLayers.AO,
                            RenderLayers.Caustic,
                            RenderLayers.Diffuse,
                            RenderLayers.Specular,
                            RenderLayers.Emissive,
                            RenderLayers.Opacity
                        }
                    },
                },
                SyncRenderDriverWithUIThread = false,
            };

            // This one mutex is handed to every renderer created here and disposed with this
            // instance.
            RendererMutex = new Mutex();
        }

        public bool IsInitialized { get; private set; }
        public Int2 RecommendedResolution => new Int2(960, 540);
        public string Name => STELLAR_RUNTIME_PATH;
        /// <summary>
        /// The first access creates the main context if it doesn't exist yet, using whatever
        /// configuration is current.
        /// </summary>
        public IMdlImporter MdlImporter => _mdlImporter ??= new StellarVizMdlImporter(GetContext().Scene);
        public Mutex RendererMutex { get; }
        public IClusterManager ClusterManager => _clusterManager ??= new ClusterManager();
        public RendererApiDetails Details { get; }
        public bool IsAnyGpuEnabled => VizConfiguration.EnabledGpus.Any();
        public event EventHandler RendererRecreatingRequested;
        public RendererNoCpuWarningDetails NoCpuWarningDetails { get; } = new RendererNoCpuWarningDetails();
        public RendererApiDriverWarningDetails WarningDetails { get; } = new RendererApiDriverWarningDetails
        {
            Message = RendererApiDriverWarningDetails.FormattedMessage(),
            LinkOneText = MainResources.MainResource.MA_GPU_Certification_link,
            LinkOne = EulaResources.eula.GPU_Certification_URL,
            LinkTwoText = MainResources.MainResource.MA_GPU_Benchmarks_link,
            LinkTwo = EulaResources.eula.GPU_Benchmarks_URL,
        };

        public RendererLogger RendererLogger => _logger;

        /// <summary>
        /// The settings used for enabling/disabling CPU and GPU, and setting the thread count.
        /// </summary>
        private StellarVizConfig VizConfiguration
        {
            get => _vizConfiguration;
            set
            {
                // Contexts hear about a change only through this setter. Assigning the same
                // instance back returns early, so changes are made on a clone and then assigned,
                // as EnableCpu, EnableGpu, SetGpus and SetCpuLoad do.
                if (_vizConfiguration == value)
                {
                    return;
                }
                // Contexts receive the new configuration before the field is stored. If
                // UpdateContexts throws, the field keeps the previous value.
                UpdateContexts(value);
                _vizConfiguration = value;
            }
        }


        public void Initialize()
        {
            Logger().Debug("Initializing StellarApi");

            var absolutePath = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).LocalPath;
            string runtimePath = Path.Combine(absolutePath, STELLAR_RUNTIME_PATH);
            Logger().Debug($"Stellar runtime path: {runtimePath}");

            // This throws before any native initialization, leaving IsInitialized false.
            if (!Directory.Exists(runtimePath))
            {
                var message = $"Stellar runtime path {runtimePath} not found!";
                Logger().Error(message);
                throw new DirectoryNotFoundException(message);
            }

            var stellarCachePath = Path.Combine(PathSettings.FolderPaths.ProgramDataViz, "StellarCache");

            Logger().Debug($"Stellar cache path: {stellarCachePath}");

            StellarApi.InitializeStellar(runtimePath, stellarCachePath);

            var LogConfigPath = LogUtils.GetLogConfigPathForStellar("BoostVisualizeLog.conf", "BoostVisualize.log");
            StellarApi.InitializeDistribution(absolutePath, LogConfigPath);

            Logger().Info("Initialized StellarApi");
            // IsInitialized is set only after both native calls return. An exception from either
            // leaves it false.
            IsInitialized = true;
        }
        public void Configure(Configuration configuration)
        {
            // VizConfiguration must be set before SetResourceUsage, because SetCpuLoad, EnableGpu
            // and EnableCpu all clone from it and would dereference null otherwise.
            VizConfiguration = new StellarVizConfig
            {
                Configuration = configuration.Clone()
            };

            CreateMainContext();

            SetResourceUsage(configuration);
            AddResourcePath(configuration.ShadersPath);
        }

        private void SetResourceUsage(Configuration configuration)
        {
            SetCpuLoad(configuration.CpuLoad);
            bool localIsCpuEnabled = configuration.CpuEnabled;

            if (configuration.GpuDetectionEnabled)
            {
                VizConfiguration.Configuration.GpuDevices = StellarCudaInfo.GetGPUList().ToList();
                // An empty device list yields the default value, and the loop below then does nothing.
                var highestComputeCapability = VizConfiguration.Configuration.GpuDevices.Select(g => g.CudaComputeCapabilityMajor).DefaultIfEmpty().Max();

                // Only cards at the highest CUDA major capability stay enabled. For example, cards
                // at 8, 8 and 7 leave the first two enabled and the third disabled.
                foreach (var gpu in VizConfiguration.Configuration.GpuDevices)
                {
                    // Only enable cards that are at the highest compute capability
                    gpu.IsEnabled = gpu.CudaComputeCapabilityMajor == highestComputeCapability;
                }

                // This reads the detection defaults set just above, before the saved per-device
                // states below are applied. A requested CPU is dropped only when the caller's
                // configuration carries no GPU selection at all.
                if (IsAnyGpuEnabled && localIsCpuEnabled)
                {
                    if (configuration.GpuDevices == null||configuration.GpuDevices.Count == 0)
                    {
                        localIsCpuEnabled = false;
                    }
                }

                // Saved states come from the caller's configuration, not the freshly detected
                // list, and are applied over the detection defaults. Each EnableGpu call clones
                // and reassigns VizConfiguration, so every contexts update runs once per device.
                configuration.GpuDevices?.ForEach(dev =>
                {
                    EnableGpu(dev.Id, dev.IsEnabled);
                });
            }

            // The non-short-circuit '|' always evaluates localIsCpuEnabled, while the '||' group
            // stops at its first true operand. The CPU ends up enabled if detection is off, no GPU
            // is enabled, no GPU backend passes either test, or the CPU was kept on above.
            // Enabling the CPU here disables every GPU through EnableCpu.
            EnableCpu(
                (
                    !configuration.GpuDetectionEnabled || // we have never enumerated the gpus or we want CPU for fall back if no GPUs supported
                    !IsAnyGpuEnabled || // no GPUs are enabled
                    (!SupportsGpuAccurate() && !SupportsGpuFast()) // no GPUs are capable of rendering
                )
                | // Or CPU was already enabled
                localIsCpuEnabled
            );
        }

        /// <summary>
        /// Accurate rendering maps to the GPUSlow backend flag.
        /// </summary>
        public bool SupportsGpuAccurate()
        {
            return StellarApi.BackendsTest(StellarRendererFlags.GPUSlow);
        }
        public bool SupportsGpuFast()
        {
            // On CUDA systems Fast also needs the Accurate backend to pass. Other systems test
            // only the Fast backend.
            if (_systemInfo.HasCudaGpus)
            {
                //For Nvidia cards, both GPU Accurate and GPU Fast should be functional
                return (StellarApi.BackendsTest(StellarRendererFlags.GPUFast) && SupportsGpuAccurate());
            }
            return StellarApi.BackendsTest(StellarRendererFlags.GPUFast);
        }

        public bool SupportsGpuDenoiser(long minimumGraphicsMemory)
        {
            return StellarCudaInfo.GetSupportsDenoising();
        }
        public bool SupportsCpuAccurate()
        {
            return _systemInfo.SupportsAvx2;
        }

        public bool SupportsCpuFast()
        {
            return false;
        }

        public bool SupportsCpuDenoiser()
        {
            return SupportsCpuAccurate() && StellarApi.SupportsIntelOID();            
        }

        public bool SupportsDenoiser(RenderingMethodEnum renderingMethod)
        {
            return renderingMethod is RenderingMethodEnum.Accurate or RenderingMethodEnum.AccurateWithLightCache;
        }

        public bool IsDenoiserEnabledByDefault(RenderingMethodEnum renderingMethod)
        {
            return renderingMethod is RenderingMethodEnum.Fast;
        }

        public bool SupportsFastRenderModeWithActiveUserSettings()
        {
            // Passing false makes Fast unsupported whenever the user settings enable the CPU.
            // Accurate passes true, so an enabled CPU alone supports it.
            return EvaluateRenderModeSupportFromUserSettings(false,
                id => StellarCudaInfo.GetSupportsRealtimeGI(id),
                StellarRendererFlags.GPUFast);
        }

        public bool SupportsAccurateRenderModeWithActiveUserSettings()
        {
            return EvaluateRenderModeSupportFromUserSettings(true,
                id => StellarCudaInfo.GetSupportsWavefrontGI(id),
                StellarRendererFlags.GPUSlow);
        }

        private bool EvaluateRenderModeSupportFromUserSettings(bool renderModeCpuSupport,
            Func<int, bool> renderModeGpuSupportFunc, StellarRendererFlags flag)
        {
            // The setting names come from Details and are read by reflection. A missing CPU
            // property counts as CPU disabled, and a property whose value isn't a bool throws on
            // the cast.
            if ( (bool)(_userSettings.GetType().GetProperty(Details.UserSettingsIsCpuEnabledPropertyName)?.GetValue(_userSettings) ?? false)) // CPU Enabled
            {
                return renderModeCpuSupport;
            }
            // The backend must pass for the mode before any GPU is asked. The first enabled GPU
            // that supports the mode is enough.
            if (!StellarApi.BackendsTest(flag))
            {
                return false;
            }
            foreach (var gpu in (((StringCollection) _userSettings.GetType().GetProperty(Details.UserSettingsGpuDevicesPropertyName)?.GetValue(_userSettings)).FromStringCollection()).EnabledGpus())
            {
                if (renderModeGpuSupportFunc((int)gpu.Id))
                {
                    return true;
                }
            }
            return false;
        }

        public bool SupportsAccurateRenderModeWithActiveConfiguration()
        {
            // The rendering driver itself just needs one device to be compatible 
            if (IsCpuEnabled())
            {
                return true;
            }
            // This loop runs only when the CPU is off, and requires GpuDevices to be non-null.
            foreach (var gpu in VizConfiguration.Configuration.GpuDevices)
            {
                if (gpu.IsEnabled)
                {
                    if (StellarCudaInfo.GetSupportsWavefrontGI((int)gpu.Id))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private RenderingMethodEnum[] _availableRenderModes;
        /// <summary>
        /// Only Fast and Accurate are offered, even though Details also lists layers for
        /// AccurateWithLightCache and None.
        /// </summary>
        public IEnumerable<RenderingMethodEnum> AvailableRenderModes => _availableRenderModes ??= new[]{RenderingMethodEnum.Fast, RenderingMethodEnum.Accurate };

        /// <summary>
        /// Every RequirementType needs a case here and in SupportsRequirementEntry, because
        /// unlisted types throw ArgumentOutOfRangeException.
        /// </summary>
        public bool ShowRequirementEntry(IGpuInfo gpuInfo, RequirementEntry entry, RenderingMethodEnum renderMode)
        {
            switch (entry.Type)
            {
                case RequirementType.Cpu: return true;

                // Cuda
                case RequirementType.Cuda:          return gpuInfo.Vendor == GpuVendor.Nvidia;
                case RequirementType.CudaRealtimeGI: return (gpuInfo.Vendor == GpuVendor.Nvidia && renderMode == RenderingMethodEnum.Fast);

                // OptiX
                case RequirementType.OptiXVersion:
                case RequirementType.OptiXK40:      return renderMode == RenderingMethodEnum.Accurate;

                // Radeon
                case RequirementType.RadeonVersion: return (gpuInfo.Vendor == GpuVendor.Lanletra && renderMode == RenderingMethodEnum.Fast);

                // SYCL
                case RequirementType.SyclVersion:
                case RequirementType.SYCLDeviceHasNativeFP16: return (renderMode == RenderingMethodEnum.Fast);

                // Not used by Stellar
                case RequirementType.DX11:
                case RequirementType.CuTexIntrinsic:
                case RequirementType.OpenCLVersion:
                case RequirementType.OpenCLLanletraProVersion:
                case RequirementType.KnownBadDriver:
                case RequirementType.AssetUploadServiceVersion:
                case RequirementType.RadeonAdrenalinVersion:
                    return false;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Only Accurate and Fast are evaluated. AccurateWithLightCache and None fall through to
        /// NotSupported at the end.
        /// </summary>
        public CapabilityLevel SupportsRequirementEntry(IGpuInfo gpuInfo, RequirementEntry entry, RenderingMethodEnum renderMode)
        {
            if (renderMode == RenderingMethodEnum.Accurate)
            {
                switch (entry.Type)
                {
                    case RequirementType.Cpu:
                    case RequirementType.OptiXK40:
                        return RequirementChecker.CheckInt32(entry);

                    // In Accurate mode the CUDA version is checked whatever the vendor, unlike
                    // Fast, which rejects non-Nvidia cards first.
                    case RequirementType.Cuda:
                    case RequirementType.OptiXVersion:
                        return RequirementChecker.CheckVersion(entry);

                    // Not supported with Accurate rendering
                    case RequirementType.AssetUploadServiceVersion:
                    case RequirementType.RadeonVersion:
                    case RequirementType.SyclVersion:
                    case RequirementType.RadeonAdrenalinVersion:
                    case RequirementType.SYCLDeviceHasNativeFP16:
                    case RequirementType.CudaRealtimeGI:
                    case RequirementType.DX11:
                    case RequirementType.CuTexIntrinsic:
                    case RequirementType.OpenCLVersion:
                    case RequirementType.OpenCLLanletraProVersion:
                    case RequirementType.KnownBadDriver:
                        return CapabilityLevel.NotSupported;

                    default: throw new ArgumentOutOfRangeException();
                }
            }

            if (renderMode == RenderingMethodEnum.Fast)
            {
                // In Fast mode a CPU device is reported as optional before its entry type is
                // looked at.
                if (gpuInfo.Vendor == GpuVendor.Cpu)
                {
                    return CapabilityLevel.OptionalSupported;
                }
                switch (entry.Type)
                {
                    case RequirementType.Cpu:
                        return RequirementChecker.CheckInt32(entry);

                    case RequirementType.Cuda:
                    case RequirementType.CudaRealtimeGI:
                        return (gpuInfo.Vendor != GpuVendor.Nvidia) ? CapabilityLevel.NotSupported : RequirementChecker.CheckVersion(entry);

                    case RequirementType.RadeonVersion:
                        return (gpuInfo.Vendor != GpuVendor.Lanletra) ? CapabilityLevel.NotSupported : RequirementChecker.CheckVersion(entry);

                    case RequirementType.SyclVersion:
                        return RequirementChecker.CheckVersion(entry);
                    case RequirementType.SYCLDeviceHasNativeFP16:
                        return RequirementChecker.CheckBoolean(entry);
                    // Not supported with Fast rendering
                    case RequirementType.OptiXVersion:
                    case RequirementType.OptiXK40:
                    case RequirementType.DX11:
                    case RequirementType.CuTexIntrinsic:
                    case RequirementType.OpenCLVersion:
                    case RequirementType.OpenCLLanletraProVersion:
                    case RequirementType.KnownBadDriver:
                    case RequirementType.AssetUploadServiceVersion:
                    case RequirementType.RadeonAdrenalinVersion:
                        return CapabilityLevel.NotSupported;

                    default: throw new ArgumentOutOfRangeException();
                }
            }

            return CapabilityLevel.NotSupported;
        }

        public void CleanMemory(string contextId = null)
        {
        }

        private readonly Dictionary<string, StellarVizContext> _contexts = new Dictionary<string, StellarVizContext>();
        private List<StellarVizRenderer> _renderers = new List<StellarVizRenderer>();
        private readonly RendererLogger _logger = new RendererLogger();
        private readonly ISystemInfo _systemInfo;
        private readonly IUserSettings _userSettings;
        private readonly IDeviceManager _deviceManager;
        private StellarVizConfig _vizConfiguration;
        private IMdlImporter _mdlImporter;
        private IClusterManager _clusterManager;
        private bool _disposedValue;

        public ITransactionApi CreateTransaction(string contextId = null)
        {
            return new StellarVizTransactionApi(GetContext(contextId));
        }

        public ILog Logger()
        {
            return LogManager.GetLogger(STELLAR_RUNTIME_PATH);
        }

        public void AddResourcePath(string resourceSearchPath)
        {
            // StellarVizContext.ShaderPaths is static, so a path added here applies to every
            // context. Null and repeated paths are ignored.
            if (resourceSearchPath == null) return;
            if (StellarVizContext.ShaderPaths.Contains(resourceSearchPath))
            {
                return;
            }

            StellarVizContext.ShaderPaths.Add(resourceSearchPath);
        }

        public string AddShaderPath(string shaderSearchPath)
        {
            // The first registered root that occurs anywhere in the path is used. The result is
            // the path with its extension removed, every occurrence of the root removed, and
            // backslashes turned into slashes. For example, root "C:\lib\shaders" with
            // "C:\lib\shaders\car\paint.mdl" gives "/car/paint".
            var shaderPath = MdlModuleLoadSave.ShaderPathList.FirstOrDefault(shaderSearchPath.Contains);
            if (string.IsNullOrEmpty(shaderPath))
            {
                // The root becomes everything up to the last "shaders" plus "shaders". Such a path
                // must contain "shaders", otherwise LastIndexOf returns -1 and Substring throws.
                // Once the root is added, later paths under it take the first branch.
                if (shaderSearchPath.Contains("\\Assets\\Materials"))
                {
                    var tempPathArray = shaderSearchPath.Split(new string[] { "shaders" }, StringSplitOptions.None);
                    shaderSearchPath = shaderSearchPath.Substring(0, shaderSearchPath.LastIndexOf("shaders", StringComparison.Ordinal)) + "shaders";
                    var assetsPath = shaderSearchPath;
                    MdlModuleLoadSave.ShaderPathList.Add(assetsPath);
                    if (!StellarVizContext.ShaderPaths.Contains(assetsPath))
                    {
                        StellarVizContext.ShaderPaths.Add(assetsPath);
                    }
                    // Element 1 is the text after the first "shaders". For example,
                    // "D:\Assets\Materials\shaders\car\paint.mdl" gives root
                    // "D:\Assets\Materials\shaders" and result "/car/paint".
                    return Path.ChangeExtension(tempPathArray[1], null).Replace(assetsPath, null).Replace("\\", "/");
                }
                // With no known root, the file's own directory becomes the root. For example,
                // "E:\mdl\glass.mdl" registers "E:\mdl" and returns "/glass".
                var parentDir = Path.GetDirectoryName(shaderSearchPath);
                MdlModuleLoadSave.ShaderPathList.Add(parentDir);
                if (!StellarVizContext.ShaderPaths.Contains(parentDir))
                {
                    StellarVizContext.ShaderPaths.Add(parentDir);
                }
                return Path.ChangeExtension(shaderSearchPath, null).Replace(parentDir, null).Replace("\\", "/");
            }
            if (!StellarVizContext.ShaderPaths.Contains(shaderPath))
            {
                StellarVizContext.ShaderPaths.Add(shaderPath);
            }
            return Path.ChangeExtension(shaderSearchPath, null).Replace(shaderPath, "").Replace("\\", "/");
        }

        public void CancelAllRenders(bool quickStop)
        {
            foreach (var renderer in _renderers)
            {
                renderer.Cancel(quickStop);
            }
        }

        public IRenderer CreateRenderer(string scene, RenderingMethodEnum renderingMethod, bool batchedScheduling, string contextId = null)
        {
            var context = GetContext(contextId);
            // Fast maps to Realtime and every other method to Wavefront. The settings live on the
            // context, so renderers sharing a context share them, and the last CreateRenderer call
            // for it decides.
            context.RenderTechnique = renderingMethod == RenderingMethodEnum.Fast ? StellarRenderTechnique.Realtime : StellarRenderTechnique.Wavefront;
            context.BatchedScheduling = batchedScheduling;

            var renderer = new StellarVizRenderer(context, renderingMethod, context.Id, batchedScheduling, this, RendererMutex);
            _renderers.Add(renderer);
            // The handler removes the renderer from _renderers when it is disposed, so
            // CancelAllRenders reaches only live renderers.
            renderer.Disposing += RendererDisposing;
            return renderer;
        }

        private void RendererDisposing(object sender, EventArgs e)
        {
            StellarVizRenderer renderer = (StellarVizRenderer)sender;
            // Unsubscribing first keeps a repeated Disposing raise from calling Remove again
            // through this handler.
            renderer.Disposing -= RendererDisposing;
            _renderers.Remove(renderer);
        }

        public IRenderTarget CreateRenderTarget(RenderTargetOptions options, string contextId = null)
        {
            return new StellarVizRenderTarget(options.Type, GetContext(contextId), _userSettings);
        }

        public IRenderTargetBuffer CreateRenderTargetBuffer(string contextId = null)
        {
            // The device type of the context's configuration selects the buffer. CPU gets a plain
            // buffer, and anything else gets a GPU buffer backed by the device manager.
            using var config = GetContext(contextId).ConfigData.GetManagedConfig();
            if (config.Type == StellarDeviceType.Cpu)
            {
                return new StellarVizRenderTargetBuffer();
            }

            return new StellarVizGpuRenderTargetBuffer(_deviceManager);
        }


        /// <summary>
        /// Enables CPU resource usage for subsequent render calls.
        /// </summary>
        /// <param name="enable">Enables/Disables the use of CPU resources</param>
        public void EnableCpu(bool enable)
        {
            var newConfig = VizConfiguration.Clone();
            // DeviceType is either Cpu or Gpu. Enabling the CPU disables every GPU in the clone,
            // while disabling it re-enables none.
            newConfig.DeviceType = enable ? StellarDeviceType.Cpu : StellarDeviceType.Gpu;
            if (newConfig.DeviceType == StellarDeviceType.Cpu)
            {
                newConfig.GetGpus()?.ForEach(g => g.IsEnabled = false);
            }

            VizConfiguration = newConfig;
        }

        /// <summary>
        /// Enables GPU resource usage for subsequent render calls.
        /// </summary>
        /// <param name="id">The ID of the desired GPU.</param>
        /// <param name="enable">Enables/Disables the use of GPU resources</param>
        public void EnableGpu(uint id, bool enable)
        {
            var config = VizConfiguration.Clone();
            config.SetGpuState(id, enable);
            VizConfiguration = config;
        }

        public void SetGpus(List<IGpuDevice> gpus)
        {
            var config = VizConfiguration.Clone();
            config.Configuration.GpuDevices = gpus.DeepClone();
            VizConfiguration = config;
        }

        /// <summary>
        /// Gets the CPU resource usage for the renderer.
        /// </summary>
        /// <returns>Numbers of threads in use; the processor count when no limit is set.</returns>
        public float GetCpuLoad()
        {
            // A ThreadCount of 0 means no limit, so the processor count is reported instead. With
            // 16 logical processors that gives 16.
            return VizConfiguration.ThreadCount > 0 ? VizConfiguration.ThreadCount : GetCpuProcessorCount();
        }

        /// <summary>
        /// Gets the physical number of current processors.
        /// </summary>
        /// <returns>Number of processors.</returns>
        public int GetCpuProcessorCount()
        {
            // Environment.ProcessorCount counts logical processors, so with two hardware threads
            // per core this is twice the core count.
            return Environment.ProcessorCount;
        }

        /// <summary>
        /// Returns the number of GPUs returned from GPU detection.
        /// </summary>
        /// <returns>0 if GPU detection has failed or returned 0 cards, the count of GPUS discovered otherwise.</returns>
        public int GetNumberOfGpus()
        {
            return VizConfiguration.GetNumberOfGpus();
        }

        /// <summary>
        /// Helper method to get the gpu id based on index
        /// </summary>
        /// <param name="index">Index of the gpu</param>
        /// <returns>The ID of a gpu based on the index.</returns>
        public uint GetGpuIdByIndex(int index)
        {
            return VizConfiguration.GetGpuIdByIndex(index);
        }

        /// <summary>
        /// Returns the GPU with the matching id from the list of GPU detection results.
        /// </summary>
        /// <returns>The GPU with the matching id, null if no results exist or the id is not found.</returns>
        public IGpuDevice GetGpu(uint id)
        {
            return VizConfiguration.GetGpu(id);
        }

        public List<IGpuDevice> GetGpus()
        {
            return VizConfiguration.Configuration.GpuDevices;
        }

        /// <summary>
        /// Gets the total physical memory.
        /// </summary>
        /// <returns>The size of physical memory in bytes.</returns>
        public long GetPhysicalMemory()
        {
            PerformanceCounter memoryCounter = new PerformanceCounter("Mono Memory", "Total Physical Memory");
            return memoryCounter.RawValue;
        }

        /// <summary>
        /// Gets whether the CPU is currently enabled for usage.
        /// </summary>
        /// <returns>True if CPU usage is enabled, false otherwise.</returns>
        public bool IsCpuEnabled()
        {
            // This is the only accessor here that tolerates a missing configuration and returns
            // false. The others dereference VizConfiguration and need Configure to have run.
            return VizConfiguration?.IsCpuEnabled ?? false;
        }

        /// <summary>
        /// Gets whether the GPU with the matching id is currently enabled for usage.
        /// </summary>
        /// <param name="id">The ID of the GPU to check for use.</param>
        /// <returns>True if GPU usage is enabled, false otherwise.</returns>
        public bool IsGpuEnabled(uint id)
        {
            return VizConfiguration.GetGpuState(id);
        }

        /// <summary>
        /// Used to checks if shaders are loaded.
        /// <see cref="StellarApi"/>
        /// SLOW mode will automatically load accurate shaders
        /// REALTIME mode will automatically load realtime shaders
        /// </summary>
        public void LoadShaders()
        {
        }

        /// <summary>
        /// Validates and sets the number of threads to use when rendering on CPU.   If
        /// the limit is <= 0.0f or greater than the host has cpu threads to render on,
        /// the limit will be set to 0.0f, which tells the renderer to use all CPU threads
        /// available,
        /// </summary>
        /// <param name="limit">The number of threads to use during rendering.</param>
        public void SetCpuLoad(float limit)
        {
            int processors = GetCpuProcessorCount();
            // The accepted range is 1% of the processor count up to the processor count. With 16
            // processors, 0.16 through 16 are kept, while 0.1 or 20 become 0, meaning no limit.
            if (limit < processors * 0.01f || limit > processors)
            {
                limit = 0;
            }

            var config = VizConfiguration.Clone();
            config.ThreadCount = limit;
            VizConfiguration = config;
        }

        /// <summary>
        /// Starts the Stellar/Irayvizwork queue for processing.
        /// </summary>
        public void Start(bool blocking)
        {

        }

        /// <summary>
        /// Are we allowed to use the Downscaling user setting
        /// </summary>
        public bool SupportsDownscaling()
        {
            return _userSettings.RendererSelection != RenderingMethodEnum.Fast;
        }

        /// <summary>
        /// Are we allowed to use the cancel renders on camera move user setting
        /// </summary>
        public bool SupportsRenderCancelling()
        {
            return _userSettings.RendererSelection != RenderingMethodEnum.Fast && _userSettings.DisplayMethod == DisplayMethodEnum.Spp;
        }

        public bool SupportsBlendAccelerationMode()
        {
            return _userSettings.RendererSelection != RenderingMethodEnum.Fast;
        }

        public bool SupportsStereoRendering(RenderingMethodEnum method)
        {
            return method != RenderingMethodEnum.Fast;
        }

        public bool SupportsToonRendering(RenderingMethodEnum method)
        {
            return true; // All renderers support toon rendering
        }

        private void CreateMainContext()
        {
        }

        /// <summary>
        /// Gets the context with the given id, creating it when it does not exist yet.
        /// </summary>
        /// <returns>An instance of <c>StellarVizContext</c>.</returns>
        internal StellarVizContext GetContext(string id = null)
        {
            // A null id means the main context. A missing context is created with the current
            // configuration, and later changes reach it through UpdateContexts.
            id ??= MainContextId;

            if (!_contexts.TryGetValue(id, out var context))
            {
                context = new StellarVizContext(id, VizConfiguration, _userSettings);
                _contexts.Add(id, context);
                // Only the main context forwards RendererRecreatingRequired to
                // RendererRecreatingRequested.
                if (id == MainContextId)
                {
                    context.RendererRecreatingRequired += OnRendererRecreatingRequired;
                }
            }

            return context;
        }

        private void UpdateContexts(StellarVizConfig newConfig)
        {
            foreach (var context in _contexts.Values)
            {
                context.ConfigData = newConfig;
            }
        }

        private void OnRendererRecreatingRequired(object sender, EventArgs e)
        {
            RendererRecreatingRequested?.Invoke(this, e);
        }

        public ITileSplitter CreateTileSplitter()
        {
            return new StellarVizTileSplitter();
        }

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Only the main context has the handler attached. Removing it from the others
                    // is a no-op.
                    foreach (var context in _contexts.Values)
                    {
                        context.RendererRecreatingRequired -= OnRendererRecreatingRequired;
                        context.Dispose();
                    }

                    (_mdlImporter as IDisposable)?.Dispose();
                    RendererMutex.Dispose();
                    (_clusterManager as IDisposable)?.Dispose();
                    _clusterManager = null;
                }

                _disposedValue = true;
                IsInitialized = false;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
