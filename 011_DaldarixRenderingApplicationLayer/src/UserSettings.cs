/*
 * Holds the user's rendering settings as properties whose defaults sit in the backing fields, and
 * fills them from a text file by reflection. Load strips each line's comment, splits name from
 * value at the first '=', finds a writable public property of that exact name, and converts the
 * text with Parse. Every setter goes through Set, which stores a changed value and raises
 * PropertyChanged, and does nothing for an equal one. RendererApiManager reads the render engine,
 * the Stellar GPUs and the CPU choice from here, and RenderViewManager.GetSampleCount reads the
 * sample counts.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// The user's rendering settings, read from a plain settings file: one "Name = Value" a line
    /// (# starts a comment), names as the properties, enums by member name, lists separated by ';'.
    /// A missing file or name keeps the default.
    /// </summary>
    public class UserSettings : IUserSettings, IViewportViewModel
    {
        /// <summary>
        /// The logger is named by the type name. Only Load writes to it, one warning per skipped
        /// line.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(UserSettings).Name);

        /// <summary>
        /// Stellar unless the file names another engine. RendererApiManager reads this in its
        /// constructor and throws NotSupportedException for any engine it has no case for.
        /// </summary>
        private RenderEngine _renderEngine = RenderEngine.Stellar;
        private RenderingMethodEnum _rendererSelection = RenderingMethodEnum.Fast;
        private RenderLayers _renderLayer = RenderLayers.Beauty;
        private DisplayMethodEnum _displayMethod = DisplayMethodEnum.Continuous;
        private InteractivityAccelerationModes _interactivityAccelerationMode = InteractivityAccelerationModes.Downscaling;
        private int _interactiveFramerate = 30;
        private float _displayBlendStartTime = 0.5f;
        private float _displayBlendEndTime = 1.5f;
        /// <summary>
        /// With no initializer this is 0 until the file sets it.
        /// </summary>
        private int _upscalingMode;
        private bool _denoiserEnabled;
        private int _denoiserPassCount = 10;
        /// <summary>
        /// Both sample counts start at 100000, so switching RendererSelection leaves the limit
        /// unchanged until the file sets one of them.
        /// </summary>
        private int _fastRenderingSampleCount = 100000;
        private int _accurateRenderingSampleCount = 100000;
        /// <summary>
        /// The L suffix makes the shift 64-bit: 4L &lt;&lt; 30 = 4 × 1,073,741,824 = 4,294,967,296.
        /// The int shift 4 &lt;&lt; 30 would overflow to 0.
        /// </summary>
        private long _minimumGraphicsMemoryForDenoiser = 4L << 30;
        private bool _fastModeAutoCameraMotionBlur;
        private string _clusterAddress = "localhost";
        /// <summary>
        /// Empty rather than null by default, but a file line "ClusterUsername =" sets null, since
        /// Parse turns empty text into null.
        /// </summary>
        private string _clusterUsername = string.Empty;
        private string _boostAddress = "localhost";
        private ClusterTransmissionModes _clusterTransmissionMode = ClusterTransmissionModes.Video;
        private ClusterTransmissionFormats _clusterTransmissionFormat = ClusterTransmissionFormats.H264;
        private int _clusterBitrate = 20000;
        private int _clusterFrameRate = 30;
        private float _clusterLatency = 0.1f;
        /// <summary>
        /// Both collections start empty, not null. A file value holding only separators or blanks
        /// also yields an empty collection.
        /// </summary>
        private StringCollection _stellarRenderOptions = new StringCollection();
        private StringCollection _stellarGpuDevices = new StringCollection();
        private bool _stellarRenderIsCpuEnabled = true;
        private float _stellarBrightness = 1f;
        private float _stellarClampColorValue = 10f;
        /// <summary>
        /// Strings without an initializer, like this one, stay null unless the file gives them
        /// text.
        /// </summary>
        private string _stellarClampColorMethod;
        private float _stellarClampColorHeuristicValue = 1f;
        private float _stellarClampColorHeuristicMultiplier = 1f;
        private int _stellarRayTerminationStartDepth = 3;
        private int _stellarRayTerminationMaxBounces = 16;
        private float _stellarGlossyThreshold = 0.1f;
        private float _stellarReconstructionFilterRadius = 1.5f;
        private float _stellarReconstructionFilterAlpha = 2f;
        private bool _stellarReconstructionGauss = true;
        private int _stellarFinalGatheringPhotonPaths = 100000;
        private int _stellarFinalGatheringMaxBounces = 4;
        private float _stellarFinalGatheringRadius = 0.05f;
        private int _stellarCausticMapPhotonPaths = 100000;
        private int _stellarCausticMapMaxBounces = 8;
        private float _stellarCausticMapRadius = 0.01f;
        private string _stellarLightSamplingMode;
        private float _stellarLightSamplingMeshlightRatio = 0.5f;
        private float _stellarAmbientOcclusionMaxDistance = 1f;
        private int _stellarAmbientOcclusionSamples = 16;
        private int _stellarBaseSeed;
        private float _stellarBakingOffset = 0.001f;
        private float _stellarVoxelAmbientOcclusionDarkness = 0.5f;
        private float _stellarVoxelAmbientOcclusionEdgeIntensity = 0.5f;
        private float _stellarVoxelAmbientOcclusionEdgeDepthThreshold = 0.1f;
        private bool _stellarRoundEdgesEnabled = true;
        private int _stellarAntialiasingMultisampling = 4;
        private float _stellarWhittedRayTerminationContributionThreshold = 0.01f;
        private int _stellarWhittedRayTerminationMaxBounces = 8;
        private float _stellarWhittedSpecularThreshold = 0.1f;
        private int _stellarPixelSubsampling = 1;
        private string _stellarPixelSubsamplingRenderTechnique;
        private bool _stellarProgressiveIBLEnabled = true;
        private int _stellarProgressiveIBLSamples = 64;
        private string _stellarProgressiveIBLRenderTechnique;
        private string _stellarHighlightBackfacesColor;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The settings file of the user: UserSettings.txt in the local application data folder.
        /// </summary>
        public static string DefaultPath
        {
            get { return Path.Combine(PathSettings.FolderPaths.LocalAppDataViz, "UserSettings.txt"); }
        }

        /// <summary>
        /// The settings of the file at <paramref name="path"/>; the defaults when it does not exist.
        /// A line that names no setting or holds no valid value is skipped with a warning.
        /// </summary>
        public static UserSettings Load(string path)
        {
            // A fresh instance carries the field defaults above, and that is the whole result when
            // the file is missing. Run logs that case; Load does not.
            var settings = new UserSettings();
            if (!File.Exists(path))
            {
                return settings;
            }

            // The file is read whole before parsing. Errors other than a missing file, such as a
            // denied read, are not caught here and reach the caller.
            foreach (var rawLine in File.ReadAllLines(path))
            {
                // Everything from the first '#' on is dropped, value text included. For example, "
                // RenderEngine = ProRender  # engine" becomes "RenderEngine = ProRender".
                var line = rawLine.Split('#')[0].Trim();
                var separator = line.IndexOf('=');
                // Skips, without a warning, blank and comment-only lines (IndexOf gives -1) and
                // lines starting with '=' (index 0, an empty name).
                if (separator <= 0)
                {
                    continue;
                }

                // Only the first '=' splits, so the value may contain more. For example,
                // "StellarRenderOptions = a=1;b=2" gives the text "a=1;b=2".
                var name = line.Substring(0, separator).Trim();
                var text = line.Substring(separator + 1).Trim();
                // GetProperty matches public property names case-sensitively, so "renderengine" is
                // unknown. The static DefaultPath is found but has no setter, so the CanWrite test
                // rejects it too.
                var property = typeof(UserSettings).GetProperty(name);
                if (property == null || !property.CanWrite)
                {
                    Log.Warn("Unknown user setting skipped: " + name);
                    continue;
                }

                // Lines apply in file order, so a name given twice keeps its last valid value. A
                // rejected value leaves whatever the property held before: the default or an
                // earlier line's value.
                try
                {
                    // The value goes through the property's setter and so through Set, which
                    // raises PropertyChanged; on this fresh instance no handler is attached yet.
                    property.SetValue(settings, Parse(property.PropertyType, text));
                }
                catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
                {
                    Log.Warn(string.Format("Invalid value of user setting {0} skipped: {1}", name, text));
                }
            }

            return settings;
        }

        /// <summary>
        /// Chooses the conversion by the property's type. Strings come first, then enums, then
        /// StringCollection, and everything else (bool, int, long, float) goes through
        /// Convert.ChangeType.
        /// </summary>
        private static object Parse(Type type, string text)
        {
            if (type == typeof(string))
            {
                // An empty value, as in "StellarClampColorMethod =", gives null, so such a line
                // clears a string back to its unset state.
                return text.Length == 0 ? null : text;
            }

            if (type.IsEnum)
            {
                // Matches member names ignoring case, so "fast" gives Fast. Enum.Parse also
                // accepts a number, which becomes that enum value even when no member has it.
                // Unknown names throw ArgumentException.
                return Enum.Parse(type, text, true);
            }

            if (type == typeof(StringCollection))
            {
                var list = new StringCollection();
                // Items are trimmed and empty ones dropped. For example, " 0:true ; ;1:false"
                // gives the two items "0:true" and "1:false".
                list.AddRange(text.Split(';').Select(item => item.Trim()).Where(item => item.Length > 0).ToArray());
                return list;
            }

            // The invariant culture fixes '.' as the decimal point on every machine, so "0.5"
            // reads as a half. Bool takes only "true" or "false", in any case. "3000000000" for an
            // int throws OverflowException.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// RendererApiManager reads this in its constructor to choose which renderer API to create.
        /// </summary>
        public RenderEngine RenderEngine { get => _renderEngine; set => Set(ref _renderEngine, value); }

        /// <summary>
        /// Picks the sample count in RenderViewManager.GetSampleCount: Fast gives
        /// FastRenderingSampleCount, and every other method gives AccurateRenderingSampleCount.
        /// </summary>
        public RenderingMethodEnum RendererSelection { get => _rendererSelection; set => Set(ref _rendererSelection, value); }

        public RenderLayers RenderLayer { get => _renderLayer; set => Set(ref _renderLayer, value); }

        public DisplayMethodEnum DisplayMethod { get => _displayMethod; set => Set(ref _displayMethod, value); }

        public InteractivityAccelerationModes InteractivityAccelerationMode { get => _interactivityAccelerationMode; set => Set(ref _interactivityAccelerationMode, value); }

        public int InteractiveFramerate { get => _interactiveFramerate; set => Set(ref _interactiveFramerate, value); }

        public float DisplayBlendStartTime { get => _displayBlendStartTime; set => Set(ref _displayBlendStartTime, value); }

        public float DisplayBlendEndTime { get => _displayBlendEndTime; set => Set(ref _displayBlendEndTime, value); }

        public int UpscalingMode { get => _upscalingMode; set => Set(ref _upscalingMode, value); }

        public bool DenoiserEnabled { get => _denoiserEnabled; set => Set(ref _denoiserEnabled, value); }

        public int DenoiserPassCount { get => _denoiserPassCount; set => Set(ref _denoiserPassCount, value); }

        /// <summary>
        /// The samples after which the viewport stops rendering in Fast mode (the render driver
        /// follows its changes); by default the renderers' own limit.
        /// </summary>
        public int FastRenderingSampleCount { get => _fastRenderingSampleCount; set => Set(ref _fastRenderingSampleCount, value); }

        /// <summary>
        /// The samples after which the viewport stops rendering in the other modes.
        /// </summary>
        public int AccurateRenderingSampleCount { get => _accurateRenderingSampleCount; set => Set(ref _accurateRenderingSampleCount, value); }

        /// <summary>
        /// Kept as a long so values above int's 2,147,483,647 fit. The file gives it as a plain
        /// integer such as "4294967296".
        /// </summary>
        public long MinimumGraphicsMemoryForDenoiser { get => _minimumGraphicsMemoryForDenoiser; set => Set(ref _minimumGraphicsMemoryForDenoiser, value); }

        public bool FastModeAutoCameraMotionBlur { get => _fastModeAutoCameraMotionBlur; set => Set(ref _fastModeAutoCameraMotionBlur, value); }

        public string ClusterAddress { get => _clusterAddress; set => Set(ref _clusterAddress, value); }

        public string ClusterUsername { get => _clusterUsername; set => Set(ref _clusterUsername, value); }

        public string BoostAddress { get => _boostAddress; set => Set(ref _boostAddress, value); }

        public ClusterTransmissionModes ClusterTransmissionMode { get => _clusterTransmissionMode; set => Set(ref _clusterTransmissionMode, value); }

        public ClusterTransmissionFormats ClusterTransmissionFormat { get => _clusterTransmissionFormat; set => Set(ref _clusterTransmissionFormat, value); }

        public int ClusterBitrate { get => _clusterBitrate; set => Set(ref _clusterBitrate, value); }

        public int ClusterFrameRate { get => _clusterFrameRate; set => Set(ref _clusterFrameRate, value); }

        public float ClusterLatency { get => _clusterLatency; set => Set(ref _clusterLatency, value); }

        /// <summary>
        /// Each option is one ';'-separated item of the file line. The collection is stored as
        /// given, and Set compares collections by reference.
        /// </summary>
        public StringCollection StellarRenderOptions { get => _stellarRenderOptions; set => Set(ref _stellarRenderOptions, value); }

        /// <summary>
        /// The Stellar GPUs, "id:enabled" each (e.g. "0:true"); read by the Stellar renderer through
        /// the name in its details.
        /// </summary>
        public StringCollection StellarGpuDevices { get => _stellarGpuDevices; set => Set(ref _stellarGpuDevices, value); }

        /// <summary>
        /// Whether Stellar renders on the CPU (read by the Stellar renderer through the name in its details).
        /// </summary>
        public bool StellarRenderIsCpuEnabled { get => _stellarRenderIsCpuEnabled; set => Set(ref _stellarRenderIsCpuEnabled, value); }

        /// <summary>
        /// Stellar tuning values, each stored and announced through Set like the others. Load
        /// converts them only by type, so a negative radius or a zero sample count in the file is
        /// stored as written.
        /// </summary>
        public float StellarBrightness { get => _stellarBrightness; set => Set(ref _stellarBrightness, value); }
        public float StellarClampColorValue { get => _stellarClampColorValue; set => Set(ref _stellarClampColorValue, value); }
        public string StellarClampColorMethod { get => _stellarClampColorMethod; set => Set(ref _stellarClampColorMethod, value); }
        public float StellarClampColorHeuristicValue { get => _stellarClampColorHeuristicValue; set => Set(ref _stellarClampColorHeuristicValue, value); }
        public float StellarClampColorHeuristicMultiplier { get => _stellarClampColorHeuristicMultiplier; set => Set(ref _stellarClampColorHeuristicMultiplier, value); }
        public int StellarRayTerminationStartDepth { get => _stellarRayTerminationStartDepth; set => Set(ref _stellarRayTerminationStartDepth, value); }
        public int StellarRayTerminationMaxBounces { get => _stellarRayTerminationMaxBounces; set => Set(ref _stellarRayTerminationMaxBounces, value); }
        public float StellarGlossyThreshold { get => _stellarGlossyThreshold; set => Set(ref _stellarGlossyThreshold, value); }
        public float StellarReconstructionFilterRadius { get => _stellarReconstructionFilterRadius; set => Set(ref _stellarReconstructionFilterRadius, value); }
        public float StellarReconstructionFilterAlpha { get => _stellarReconstructionFilterAlpha; set => Set(ref _stellarReconstructionFilterAlpha, value); }
        public bool StellarReconstructionGauss { get => _stellarReconstructionGauss; set => Set(ref _stellarReconstructionGauss, value); }
        public int StellarFinalGatheringPhotonPaths { get => _stellarFinalGatheringPhotonPaths; set => Set(ref _stellarFinalGatheringPhotonPaths, value); }
        public int StellarFinalGatheringMaxBounces { get => _stellarFinalGatheringMaxBounces; set => Set(ref _stellarFinalGatheringMaxBounces, value); }
        public float StellarFinalGatheringRadius { get => _stellarFinalGatheringRadius; set => Set(ref _stellarFinalGatheringRadius, value); }
        public int StellarCausticMapPhotonPaths { get => _stellarCausticMapPhotonPaths; set => Set(ref _stellarCausticMapPhotonPaths, value); }
        public int StellarCausticMapMaxBounces { get => _stellarCausticMapMaxBounces; set => Set(ref _stellarCausticMapMaxBounces, value); }
        public float StellarCausticMapRadius { get => _stellarCausticMapRadius; set => Set(ref _stellarCausticMapRadius, value); }
        public string StellarLightSamplingMode { get => _stellarLightSamplingMode; set => Set(ref _stellarLightSamplingMode, value); }
        public float StellarLightSamplingMeshlightRatio { get => _stellarLightSamplingMeshlightRatio; set => Set(ref _stellarLightSamplingMeshlightRatio, value); }
        public float StellarAmbientOcclusionMaxDistance { get => _stellarAmbientOcclusionMaxDistance; set => Set(ref _stellarAmbientOcclusionMaxDistance, value); }
        public int StellarAmbientOcclusionSamples { get => _stellarAmbientOcclusionSamples; set => Set(ref _stellarAmbientOcclusionSamples, value); }
        public int StellarBaseSeed { get => _stellarBaseSeed; set => Set(ref _stellarBaseSeed, value); }
        public float StellarBakingOffset { get => _stellarBakingOffset; set => Set(ref _stellarBakingOffset, value); }
        public float StellarVoxelAmbientOcclusionDarkness { get => _stellarVoxelAmbientOcclusionDarkness; set => Set(ref _stellarVoxelAmbientOcclusionDarkness, value); }
        public float StellarVoxelAmbientOcclusionEdgeIntensity { get => _stellarVoxelAmbientOcclusionEdgeIntensity; set => Set(ref _stellarVoxelAmbientOcclusionEdgeIntensity, value); }
        public float StellarVoxelAmbientOcclusionEdgeDepthThreshold { get => _stellarVoxelAmbientOcclusionEdgeDepthThreshold; set => Set(ref _stellarVoxelAmbientOcclusionEdgeDepthThreshold, value); }
        public bool StellarRoundEdgesEnabled { get => _stellarRoundEdgesEnabled; set => Set(ref _stellarRoundEdgesEnabled, value); }
        public int StellarAntialiasingMultisampling { get => _stellarAntialiasingMultisampling; set => Set(ref _stellarAntialiasingMultisampling, value); }
        public float StellarWhittedRayTerminationContributionThreshold { get => _stellarWhittedRayTerminationContributionThreshold; set => Set(ref _stellarWhittedRayTerminationContributionThreshold, value); }
        public int StellarWhittedRayTerminationMaxBounces { get => _stellarWhittedRayTerminationMaxBounces; set => Set(ref _stellarWhittedRayTerminationMaxBounces, value); }
        public float StellarWhittedSpecularThreshold { get => _stellarWhittedSpecularThreshold; set => Set(ref _stellarWhittedSpecularThreshold, value); }
        public int StellarPixelSubsampling { get => _stellarPixelSubsampling; set => Set(ref _stellarPixelSubsampling, value); }
        public string StellarPixelSubsamplingRenderTechnique { get => _stellarPixelSubsamplingRenderTechnique; set => Set(ref _stellarPixelSubsamplingRenderTechnique, value); }
        public bool StellarProgressiveIBLEnabled { get => _stellarProgressiveIBLEnabled; set => Set(ref _stellarProgressiveIBLEnabled, value); }
        public int StellarProgressiveIBLSamples { get => _stellarProgressiveIBLSamples; set => Set(ref _stellarProgressiveIBLSamples, value); }
        public string StellarProgressiveIBLRenderTechnique { get => _stellarProgressiveIBLRenderTechnique; set => Set(ref _stellarProgressiveIBLRenderTechnique, value); }
        public string StellarHighlightBackfacesColor { get => _stellarHighlightBackfacesColor; set => Set(ref _stellarHighlightBackfacesColor, value); }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter's event names its
        /// own property without a string literal. A call from outside a property would need the
        /// name passed.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // The static object.Equals handles null on either side and compares numbers, enums and
            // strings by value. A StringCollection is compared only by reference, so assigning a
            // different collection with the same items still raises the event.
            if (Equals(field, value))
            {
                return;
            }

            // The field is written before the event, so handlers that read the property see the
            // new value. With no subscriber, the ?. skips the call.
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
