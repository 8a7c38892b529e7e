/*
 * Holds the render state of one Stellar visualization and the resource caches that every instance
 * shares. The constructor turns user settings into initial render flags and options for the Scene,
 * and it counts live instances. Property setters mostly raise PropertyChanged when a value
 * changes. A change of device, Optix forcing or layer count instead raises
 * RendererRecreatingRequired so the owner rebuilds the renderer. Named option sets are merged into
 * one shared Options object, and OptionsChanged reports which keys changed. Textures are built
 * from images in the shared caches, and RGBE pixel data is converted to half-float RGBA.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Collections.Specialized;

using Daldarix.Common.Base.General;
using Daldarix.Raytrace.Stellar.Adapter.Data;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Events;
using Daldarix.Common.Base.Types.Interfaces;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Base.Maths;

namespace Daldarix.Raytrace.Stellar.Adapter.Api
{
	/// <summary>
	/// Per-layer render configs are kept in a list indexed by layer. A stereo setup has two layers,
	/// otherwise there is one.
	/// </summary>
	public class StellarVizContext : IDisposable, INotifyPropertyChanged
	{
		/// <summary>
		/// The argument lists the attribute keys that AccumulateOptions or ModifyOptions added or
		/// changed, or the single name passed to DeleteOptionAttribute.
		/// </summary>
		public event EventHandler<List<string>> OptionsChanged;

		public event PropertyChangedEventHandler PropertyChanged;

		private bool _disposed;

		public IEventAggregator Events { get; } = new EventAggregator();

		private StellarVizConfig _configData;

		private bool _forceOptix;

		private bool _advancedCausticsEnabled;

		private bool _denoiserEnabled;

		private int _denoiseStartPass;

		private bool _toonEnabled;

		private RenderLayers _toonBaseCanvas;

		/// <summary>
		/// Option-set names registered by AccumulateOptions; a name is stored once. ModifyOptions,
		/// DeleteOptionAttribute and DeleteOption do nothing for a name that is not in this list.
		/// </summary>
		private readonly List<string> _optionNames = [];

		public Options Options { get; } = new Options();

		/// <summary>
		/// Starts at 1 and is only set to 2 when stereo is on and the technique is
		/// DefaultRaytracing. Loops that push flags to the per-layer configs run up to this count,
		/// not up to the list length.
		/// </summary>
		private int _layerCount = 1;

		public StellarVizContext(string id, StellarVizConfig configData, Common.Interfaces.System.IUserSettings userSettings)
		{
			Id = id;
			// Goes through the ConfigData setter, but no handler can be attached yet, so no
			// recreation event fires during construction. A null config returns early at the
			// equality check.
			ConfigData = configData;
			// Enum.Parse inside both parse helpers throws for any settings text that names no enum
			// member, so bad settings make construction fail.
			Scene = new StellarVizScene(this, ParseStellarRenderFlags(userSettings.StellarRenderOptions),
				ParseStellarRenderOptions(userSettings));
			_renderConfigs = new List<StellarRenderConfig>();

			// An upscaling value that is not a defined StellarUpscaling member falls back to
			// Default instead of being cast blindly.
			FastModeUpscaling = Enum.IsDefined(typeof(StellarUpscaling), userSettings.UpscalingMode)
				? (StellarUpscaling)userSettings.UpscalingMode
				: StellarUpscaling.Default;

			// Incremented under the same lock that Dispose(true) uses to decrement, so the count
			// stays exact when contexts are created and disposed on different threads.
			lock (PadLock)
			{
				_liveContexts++;
			}
		}

		private Color3F _toonEdgeColor;

		private float _toonDetailLevel;

		private readonly List<StellarRenderConfig> _renderConfigs;

		/// <summary>
		/// Compared as a value tuple in the setter, so notification fires only when at least one of
		/// the four numbers differs.
		/// </summary>
		private (int rectX, int rectY, int rectZ, int rectW) _renderRegionOffsets;

		private float _gammaCorrection;

		private CameraPostprocessingData _cameraPostprocessingData;

		private bool _stereoEnabled;

		private StellarRenderTechnique _renderTechnique;

		private bool _batchedScheduling;

		private StellarUpscaling _stellarUpscaling;

		/// <summary>
		/// Runs once per process before the first use of the type. Directory.GetFiles throws when
		/// the msl_shaders folder beside the assembly is missing, and that surfaces as a
		/// TypeInitializationException on any later access to the type.
		/// </summary>
		static StellarVizContext()
		{
			MaterialGraphCache = [];
			MdlEntryToModuleInfo = [];
			ShaderPaths = [];
			ShaderToAxFFilesMap = [];
			AxFModuleNameToModuleInfo = [];
			AssemblyLocation = Assembly.GetExecutingAssembly().Location;
			AssemblyLocationPath = new Uri(Path.GetDirectoryName(AssemblyLocation)).LocalPath;
			// Only bare file names starting with "bs_" are kept. Forward slashes are turned into
			// backslashes before the directory is listed.
			SupportedMdlFileNames = Directory.GetFiles(Path.Combine(AssemblyLocationPath, "msl_shaders").Replace("/", "\\"), "bs_*")
				.Select(Path.GetFileName).ToArray();
		}

		/// <summary>
		/// Dispose(false) only sets the disposed flag. Render configs, the scene and the
		/// live-context count are left as they are on this path.
		/// </summary>
		~StellarVizContext()
		{
			Dispose(false);
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Makes a second Dispose a no-op, so each context decrements the live count at most
			// once.
			if (_disposed)
			{
				return;
			}
			if (disposing)
			{
				// dispose managed state (managed objects)
				_renderConfigs.ForEach(renderConfig => renderConfig?.Dispose());
				// Meshes and Textures are static and shared by every context, so they are disposed
				// only when the last live context goes, and recreated lazily afterwards.
				Scene.Dispose();
				lock (PadLock)
				{
					// Images, IES profiles and shaders are not released here; they live for the
					// whole process.
					if (--_liveContexts == 0)
					{
						_meshes?.Dispose();
						_meshes = null;
						_textures?.Dispose();
						_textures = null;
					}
				}
			}
			_disposed = true;
		}
		
		/// <summary>
		/// Raised when the device type or GPU set of ConfigData changes, when ForceOptix flips, and
		/// when LayerCount changes.
		/// </summary>
		public event EventHandler RendererRecreatingRequired;

		public StellarVizScene Scene { get; set; }

		public string Id { get; private set; }

		public StellarVizConfig ConfigData
		{
			get
			{
				return _configData;
			}
			set
			{
				// The same reference, or two nulls, ends here without comparing any devices.
				if (_configData == value)
				{
					return;
				}

				// With no previous config, the old device type counts as NoAffinity and the old
				// GPU list as null for the comparison below.
				var previousType = _configData?.DeviceType ?? StellarDeviceType.NoAffinity;
				var previousGpus = _configData?.GetGpus();

				_configData = value;

				// A new config object with the same device type and an equal GPU list is stored
				// silently. Only device or GPU differences require a new renderer.
				if (_configData.DeviceType == previousType && _configData.GetGpus().AreEqual(previousGpus))
				{
					return;
				}

				RendererRecreatingRequired?.Invoke(this, new EventArgs());
			}
		}

		public bool ForceOptix
		{
			get
			{
				return _forceOptix;
			}
			set
			{
				if (_forceOptix == value)
				{
					return;
				}
				_forceOptix = value;
				RendererRecreatingRequired?.Invoke(this, EventArgs.Empty);
			}
		}

		public bool AdvancedCausticsEnabled
		{
			get
			{
				return _advancedCausticsEnabled;
			}
			set
			{
				if (_advancedCausticsEnabled == value)
				{
					return;
				}
				_advancedCausticsEnabled = value;
				// Each existing layer config gets the new flag at once rather than at the next
				// render config assignment.
				UpdateAdvancedCaustics();
			}
		}

		public void UpdateAdvancedCaustics()
		{
			// StellarRenderConfig returns null for a layer that has no config yet, and the
			// null-conditional call skips it.
			for (var i = 0; i < _layerCount; i++)
			{
				this.StellarRenderConfig(i)?
					.SetFlag(StellarRenderFlags.AdvancedCaustics, _advancedCausticsEnabled);
			}
		}

		public void UpdateApplyFiltersToGeoOnly(bool applyFiltersToGeoOnly)
		{
			for (var i = 0; i < _layerCount; i++)
			{
				// The two flags are always set opposite. For example, true turns
				// EnvironmentImageFiltersApplyToGeo on and EnvironmentImageApplyFilters off.
				this.StellarRenderConfig(i)?.SetFlag(StellarRenderFlags.EnvironmentImageFiltersApplyToGeo, applyFiltersToGeoOnly);
				this.StellarRenderConfig(i)?.SetFlag(StellarRenderFlags.EnvironmentImageApplyFilters, !applyFiltersToGeoOnly);
			}
		}

		public bool DenoiserEnabled
		{
			get
			{
				return _denoiserEnabled;
			}
			set
			{
				if (_denoiserEnabled == value)
				{
					return;
				}
				_denoiserEnabled = value;
				PropertyChanged?.RaiseThisPropertyChanged(this, nameof(DenoiserEnabled));
			}
		}

		public int DenoiserStartPass
		{
			get
			{
				return _denoiseStartPass;
			}
			set
			{
				if (_denoiseStartPass == value)
				{
					return;
				}
				_denoiseStartPass = value;
				PropertyChanged?.RaiseThisPropertyChanged(this, nameof(DenoiserStartPass));
			}
		}

		public bool ToonEnabled
		{
			get
			{
				return _toonEnabled;
			}
			set
			{
				// The value is stored before comparing, so an unchanged value ends up assigned
				// again but raises no notification.
				var previous = ToonEnabled;
				_toonEnabled = value;

				if (previous == ToonEnabled)
				{
					return;
				}

				PropertyChanged?.RaiseThisPropertyChanged(this, nameof(ToonEnabled));
			}
		}

		public RenderLayers ToonBaseCanvas
		{
			get
			{
				return _toonBaseCanvas;
			}
			set
			{
				if (_toonBaseCanvas == value)
				{
					return;
				}
				_toonBaseCanvas = value;
				PropertyChanged?.RaiseThisPropertyChanged(this, nameof(ToonBaseCanvas));
			}
		}

		public Color3F ToonEdgeColor
		{
			get
			{
				return _toonEdgeColor;
			}
			set
			{
				if (_toonEdgeColor == value)
				{
					return;
				}
				_toonEdgeColor = value;
				PropertyChanged?.RaiseThisPropertyChanged(this, nameof(ToonEdgeColor));
			}
		}

		public float ToonDetailLevel
		{
			get
			{
				return _toonDetailLevel;
			}
			set
			{
				if (_toonDetailLevel == value)
				{
					return;
				}
				_toonDetailLevel = value;
				PropertyChanged?.RaiseThisPropertyChanged(this, nameof(ToonDetailLevel));
			}
		}

		public StellarRenderConfig StellarRenderConfig(int layerIndex)
		{
			// ElementAtOrDefault yields null instead of throwing for a negative or out-of-range
			// index.
			return _renderConfigs.ElementAtOrDefault(layerIndex);
		}

		/// <summary>
		/// Any index past the end appends, so the config lands at the next free slot. With one
		/// config stored, index 5 places it at index 1. A negative index reaches the indexer and
		/// throws.
		/// </summary>
		public void SetStellarRenderConfig(int layerIndex, StellarRenderConfig renderConfig)
		{
			if (layerIndex > _renderConfigs.Count - 1)
			{
				_renderConfigs.Add(renderConfig);
			}
			else
			{
				_renderConfigs[layerIndex] = renderConfig;
			}
			// Reapplies the current caustics flag so a newly stored config matches the others.
			UpdateAdvancedCaustics();
		}

		/// <summary>
		/// The index must exist or the indexer throws. The config is disposed before removal, and
		/// later layers shift down by one.
		/// </summary>
		public void RemoveStellarRenderConfig(int layerIndex)
		{
			var renderConfig = _renderConfigs[layerIndex];
			renderConfig.Dispose();
			_renderConfigs.Remove(renderConfig);
		}

		public (int rectX, int rectY, int rectZ, int rectW) RenderRegionOffsets
		{
			get
			{
				return _renderRegionOffsets;
			}
			set
			{
				if (_renderRegionOffsets.Equals(value))
				{
					return;
				}
				_renderRegionOffsets = value;
				PropertyChanged?.RaiseThisPropertyChanged(this, nameof(RenderRegionOffsets));
			}
		}

		public float GammaCorrection
		{
			get
			{
				return _gammaCorrection;
			}
			set
			{
				if (_gammaCorrection == value)
				{
					return;
				}
				_gammaCorrection = value;
				PropertyChanged?.RaiseThisPropertyChanged(this, nameof(GammaCorrection));
			}
		}

		public CameraPostprocessingData CameraPostProcessingData
		{
			get
			{
				return _cameraPostprocessingData;
			}
			set
			{
				// There is no equality check, so every assignment raises PropertyChanged, even
				// with the same data.
				_cameraPostprocessingData = value;
				PropertyChanged?.RaiseThisPropertyChanged(this, nameof(CameraPostProcessingData));
			}
		}

		public bool StereoEnabled
		{
			get
			{
				// The stored flag can be true while this reads false. Stereo counts only under
				// DefaultRaytracing.
				return _stereoEnabled && _renderTechnique == StellarRenderTechnique.DefaultRaytracing;
			}
			set
			{
				// No notification is raised for StereoEnabled itself; only a resulting LayerCount
				// change is announced. Switching RenderTechnique to DefaultRaytracing later
				// recomputes the count from this stored flag.
				_stereoEnabled = value;
				LayerCount = _stereoEnabled && _renderTechnique == StellarRenderTechnique.DefaultRaytracing ? 2 : 1;
			}
		}

		public int LayerCount
		{
			get
			{
				return _layerCount;
			}
			set
			{
				if (_layerCount == value) return;
				_layerCount = value;
				// The recreation event fires before PropertyChanged, so handlers of the latter see
				// a renderer rebuild already requested.
				RendererRecreatingRequired?.Invoke(this, EventArgs.Empty);
				PropertyChanged?.RaiseThisPropertyChanged(this, nameof(LayerCount));
			}
		}

		public StellarRenderTechnique RenderTechnique
		{
			get
			{
				return _renderTechnique;
			}
			set
			{
				if (_renderTechnique == value)
				{
					return;
				}
				var previous = ToonEnabled;
				_renderTechnique = value;
				// Same rule as the StereoEnabled setter: 2 layers only for stereo under
				// DefaultRaytracing, otherwise 1.
				LayerCount = _stereoEnabled && _renderTechnique == StellarRenderTechnique.DefaultRaytracing ? 2 : 1;

				if (previous != ToonEnabled)
				{
					PropertyChanged?.RaisePropertyChanged(this, nameof(ToonEnabled));
				}

				PropertyChanged?.RaiseThisPropertyChanged(this, nameof(RenderTechnique));
			}
		}


		public bool BatchedScheduling
		{
			get
			{
				return _batchedScheduling;
			}
			set
			{
				if (_batchedScheduling == value)
				{
					return;
				}
				_batchedScheduling = value;
				PropertyChanged?.RaiseThisPropertyChanged(this, nameof(BatchedScheduling));
			}
		}

		public StellarUpscaling FastModeUpscaling
		{
			get
			{
				return _stellarUpscaling;
			}
			set
			{
				if (_stellarUpscaling == value)
				{
					return;
				}
				_stellarUpscaling = value;
				PropertyChanged?.RaiseThisPropertyChanged(this, nameof(FastModeUpscaling));
			}
		}

		/// <summary>
		/// One lock guards lazy creation of all five shared caches and the live-context count. The
		/// caches are shared by all contexts; Meshes and Textures go with the last live context and
		/// are created again on next use.
		/// </summary>
		private static readonly object PadLock = new();
		private static int _liveContexts;
		private static StellarVizImages _images;
		private static StellarVizTextures _textures;
		private static StellarVizIesProfiles _iesprofiles;
		private static StellarVizMeshes _meshes;
		private static StellarVizShaders _shaders;

		public static StellarVizImages Images
		{
			get
			{
				lock (PadLock)
				{
					// ??= inside the lock means concurrent first callers all receive one instance.
					// After the last context is disposed, Meshes and Textures are built fresh here
					// on next access.
					return _images ??= new StellarVizImages();
				}
			}
		}

		public static StellarVizTextures Textures
		{
			get
			{
				lock (PadLock)
				{
					return _textures ??= new StellarVizTextures();
				}
			}
		}

		public static StellarVizIesProfiles Iesprofiles
		{
			get
			{
				lock (PadLock)
				{
					return _iesprofiles ??= new StellarVizIesProfiles();
				}
			}
		}

		public static StellarVizMeshes Meshes
		{
			get
			{
				lock (PadLock)
				{
					return _meshes ??= new StellarVizMeshes();
				}
			}
		}

		public static StellarVizShaders Shaders
		{
			get
			{
				lock (PadLock)
				{
					return _shaders ??= new StellarVizShaders();
				}
			}
		}

		/// <summary>
		/// The five collections below are created empty once in the static constructor and shared
		/// by all contexts.
		/// </summary>
		public static Dictionary<string, StellarMaterialGraph> MaterialGraphCache { get; }

		public static Dictionary<StellarMaterialGraph, IMdlModuleInfo> MdlEntryToModuleInfo { get; }

		public static List<string> ShaderPaths { get; }

		public static Dictionary<string, string> ShaderToAxFFilesMap { get; }

		public static Dictionary<string, IMdlModuleInfo> AxFModuleNameToModuleInfo { get; }

		public static bool HardwareSupportsOptixHDRDenoiser()
		{
			// A static query with no per-context state, usable before any context exists.
			return StellarRenderGraph.SupportsDenoising(StellarDenoiserMode.HDR);
		}

		public static string AssemblyLocation { get; }

		public static string AssemblyLocationPath { get; }

		public static string[] SupportedMdlFileNames { get; }

		/// <summary>
		/// Nothing is added when the image is not found in the shared Images cache, or when it
		/// carries none of the three pixel formats. The texture is stored in the shared Textures
		/// cache under the image key.
		/// </summary>
		public void CreateTexture(string textureName, Common.Interfaces.Raytrace.Data.Texture texture)
		{
			var texImage = Images.Get(texture.Image);
			if (texImage == null)
			{
				return;
			}
			var w = texImage.Resolution.X;
			var h = texImage.Resolution.Y;
			var stellarTexture = GetTexture(texture, textureName, texImage, w, h);
			if (stellarTexture != null)
			{
				Textures.Add(texture.Image, stellarTexture);
			}
		}

		private static StellarVizTexture GetTexture(Common.Interfaces.Raytrace.Data.Texture texture, string textureName, Common.Interfaces.Raytrace.Data.Image texImage, int w, int h)
		{

			StellarVizTexture stellarTexture = null;
			// The first present format wins, in this order: LDR, then HDR, then RGBE.
			if (texImage.LDRColorData != null)
			{
				stellarTexture = new StellarVizTexture(texture.Image, textureName, w, h, texImage.LDRColorData, texImage.IsHDR);
			}
			else if (texImage.HDRColorData != null)
			{
				stellarTexture = new StellarVizTexture(texture.Image, textureName, w, h, texImage.HDRColorData);
			}
			else if (texImage.RGBEColorData != null)
			{
				var elementCount = w * h;
				// 4 half-float channels of 2 bytes each make 8 bytes per pixel. A 4×2 image has 8
				// pixels and needs 64 bytes.
				var hdrPixels = new byte[elementCount * 2 * 4];

				// Iterate through all RGBE pixels
				Parallel.For(0, texImage.RGBEColorData.Length / 4, i =>
				{
					var offset = i * 4;
					var hdrOffset = i * 4 * 2;
					var r = texImage.RGBEColorData[offset];
					var g = texImage.RGBEColorData[offset + 1];
					var b = texImage.RGBEColorData[offset + 2];
					var e = texImage.RGBEColorData[offset + 3];
					// A zero exponent leaves the pixel as zeros from the fresh array, including
					// alpha 0.
					if (e > 0)
					{
						// This is the usual RGBE decode, mantissa/256 × 2^(e−128), folded into
						// 2^(e−136). For example, e = 129 gives m = 1/128, so r = 128 becomes 1.0.
						// R, G and B go at byte offsets 0, 2 and 4, with alpha 1.0 at 6.
						var m = (float)Math.Pow(2, e - 128 - 8);
						BitConverterHalf.GetBytes(r * m).CopyTo(hdrPixels, hdrOffset);
						BitConverterHalf.GetBytes(g * m).CopyTo(hdrPixels, hdrOffset + 2);
						BitConverterHalf.GetBytes(b * m).CopyTo(hdrPixels, hdrOffset + 4);
						BitConverterHalf.GetBytes(1.0f).CopyTo(hdrPixels, hdrOffset + 6);
					}
				});

				stellarTexture = new StellarVizTexture(texture.Image, textureName, w, h, hdrPixels, true);
			}

			return stellarTexture;
		}

		/// <summary>
		/// Filter size and section-plane settings are overwritten wholesale by the incoming set.
		/// Attributes are merged key by key, and this path never removes any.
		/// </summary>
		public void AccumulateOptions(string optionsName, Options options)
		{
			if (!_optionNames.Contains(optionsName))
			{
				_optionNames.Add(optionsName);
			}

			Options.EstablishSectionPlanes = options.EstablishSectionPlanes;
			Options.FilterSize = options.FilterSize;
			Options.SectionPlanes = options.SectionPlanes;

			// A snapshot taken before merging, used to work out which keys changed.
			var entries = new Dictionary<string, AttributeEntry>(Options.Attributes);
			foreach (var e in options.Attributes)
			{
				Options.AssignAttribute(e.Key, e.Value.Value);
			}

			// Reports keys that are new or whose value differs from the snapshot. With a snapshot
			// {a:1} and incoming {a:1, b:2}, the list is ["b"]. The event fires even when the list
			// is empty.
			OptionsChanged?.Invoke(this, Options.Attributes.Keys
				.Where(e => !entries.ContainsKey(e) || entries[e].Value != Options.Attributes[e].Value)
				.ToList());
		}

		/// <summary>
		/// Merges attributes only; filter size and section planes stay as they are. Unknown option
		/// names are ignored without an event.
		/// </summary>
		public void ModifyOptions(string optionsName, AttributeSet attributes)
		{
			if (_optionNames.Contains(optionsName))
			{
				var entries = new Dictionary<string, AttributeEntry>(Options.Attributes);
				foreach (var e in attributes.Attributes)
				{
					Options.AssignAttribute(e.Key, e.Value.Value);
				}

				OptionsChanged?.Invoke(this, Options.Attributes.Keys
					.Where(e => !entries.ContainsKey(e) || entries[e].Value != Options.Attributes[e].Value)
					.ToList());
			}
		}


		public void DeleteOptionAttribute(string optionsName, string attribute)
		{
			if (_optionNames.Contains(optionsName))
			{
				Options.DeleteAttribute<StellarVizContext>(attribute);
				// The event names the attribute whether or not it existed before.
				OptionsChanged?.Invoke(this, [attribute]);
			}
		}

		/// <summary>
		/// Options holds the merged result of every set, so this reset also drops attributes
		/// contributed by other names. The name stays registered, and no OptionsChanged is raised.
		/// </summary>
		public void DeleteOption(string optionsName)
		{
			if (_optionNames.Contains(optionsName))
			{
				Options.FilterSize = 1;
				Options.EstablishSectionPlanes = false;
				Options.SectionPlanes = null;
				Options.Attributes.Clear();
			}
		}

		/// <summary>
		/// Each setter notifies only when its own value differs, so this raises between zero and
		/// four PropertyChanged events.
		/// </summary>
		public void UpdateToon(bool enabled, RenderLayers baseCanvas, Color3F edgeColor, float detailLevel)
		{
			ToonEnabled = enabled;
			ToonBaseCanvas = baseCanvas;
			ToonEdgeColor = edgeColor;
			ToonDetailLevel = detailLevel;
		}

		/// <summary>
		/// Each entry is parsed as a flag name and OR-ed in. For example, ["AdvancedCaustics",
		/// "EnvironmentImageApplyFilters"] sets both bits. Null gives None, and an unknown name
		/// throws.
		/// </summary>
		private StellarRenderFlags ParseStellarRenderFlags(StringCollection configOptions)
		{
			var renderFlags = StellarRenderFlags.None;
			if (configOptions == null) return renderFlags;
			foreach (var stellarConfigOption in configOptions)
			{
				renderFlags |= (StellarRenderFlags)Enum.Parse(typeof(StellarRenderFlags), stellarConfigOption);
			}
			return renderFlags;
		}
		
		private StellarRenderConfigOptions ParseStellarRenderOptions(Common.Interfaces.System.IUserSettings settings)
		{
			// Only null enum texts fall back to the named defaults. Non-null text that names no
			// member throws from Enum.Parse.
			var rco = new StellarRenderConfigOptions
			{
				Brightness = settings.StellarBrightness,
				ClampColorValue = settings.StellarClampColorValue,
				ClampColorMethod = (StellarClampingMethod)Enum.Parse(typeof(StellarClampingMethod), settings.StellarClampColorMethod ?? "Luminance"),
				ClampColorHeuristicValue = settings.StellarClampColorHeuristicValue,
				ClampColorHeuristicMultiplier = settings.StellarClampColorHeuristicMultiplier,
				RayTerminationStartDepth = settings.StellarRayTerminationStartDepth,
				RayTerminationMaxBounces = settings.StellarRayTerminationMaxBounces,
				GlossyThreshold = settings.StellarGlossyThreshold,
				ReconstructionFilterRadius = settings.StellarReconstructionFilterRadius,
				ReconstructionFilterAlpha = settings.StellarReconstructionFilterAlpha,
				ReconstructionGauss = settings.StellarReconstructionGauss,
				FinalGatheringPhotonPaths = settings.StellarFinalGatheringPhotonPaths,
				FinalGatheringMaxBounces = settings.StellarFinalGatheringMaxBounces,
				FinalGatheringRadius = settings.StellarFinalGatheringRadius,
				CausticMapPhotonPaths = settings.StellarCausticMapPhotonPaths,
				CausticMapMaxBounces = settings.StellarCausticMapMaxBounces,
				CausticMapRadius = settings.StellarCausticMapRadius,
				LightSamplingMode = (StellarLightSamplingMode)Enum.Parse(typeof(StellarLightSamplingMode), settings.StellarLightSamplingMode ?? "Equal"),
				LightSamplingMeshlightRatio = settings.StellarLightSamplingMeshlightRatio,
				AmbientOcclusionMaxDistance = settings.StellarAmbientOcclusionMaxDistance,
				AmbientOcclusionSamples = settings.StellarAmbientOcclusionSamples,
				BaseSeed = settings.StellarBaseSeed,
				BakingOffset = settings.StellarBakingOffset,
				VoxelAmbientOcclusionDarkness = settings.StellarVoxelAmbientOcclusionDarkness,
				VoxelAmbientOcclusionEdgeIntensity = settings.StellarVoxelAmbientOcclusionEdgeIntensity,
				VoxelAmbientOcclusionEdgeDepthThreshold = settings.StellarVoxelAmbientOcclusionEdgeDepthThreshold,
				RoundEdgesEnabled = settings.StellarRoundEdgesEnabled,
				AntialiasingMultisampling = settings.StellarAntialiasingMultisampling,
				WhittedRayTerminationContributionThreshold = settings.StellarWhittedRayTerminationContributionThreshold,
				WhittedRayTerminationMaxBounces = settings.StellarWhittedRayTerminationMaxBounces,
				WhittedSpecularThreshold = settings.StellarWhittedSpecularThreshold,
				PixelSubsampling = settings.StellarPixelSubsampling,
				PixelSubsamplingRenderTechnique = (StellarRenderTechnique)Enum.Parse(typeof(StellarRenderTechnique), settings.StellarPixelSubsamplingRenderTechnique ?? "WhittedRaytracing"),
				ProgressiveIBLEnabled = settings.StellarProgressiveIBLEnabled,
				ProgressiveIBLSamples = settings.StellarProgressiveIBLSamples,
				ProgressiveIBLRenderTechnique = (StellarRenderTechnique)Enum.Parse(typeof(StellarRenderTechnique), settings.StellarProgressiveIBLRenderTechnique ?? "Rasterizer"),
			};
			if (settings.StellarHighlightBackfacesColor != null)
			{
				// Expects four space-separated numbers, such as "1 0 0 1" for Color4F(1, 0, 0, 1).
				// Parts after the fourth are ignored, fewer than four throws, and float.Parse
				// follows the current culture.
				var color = settings.StellarHighlightBackfacesColor.Split(' ').Select(x => float.Parse(x)).ToArray();
				rco.HighlightBackfacesColor = new Color4F(color[0], color[1], color[2], color[3]);
			}
			return rco;
		}
	}
}
