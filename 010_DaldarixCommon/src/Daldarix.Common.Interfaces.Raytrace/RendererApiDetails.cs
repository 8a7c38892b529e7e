using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// What a renderer supports and how the scene mapping has to treat it. A renderer API sets
    /// these once when it is created.
    /// </summary>
    public class RendererApiDetails
    {
        public RendererApiDetails(AllRequirements requirements)
        {
            Requirements = requirements;
            SupportedRenderLayers = new Dictionary<RenderingMethodEnum, List<RenderLayers>>();
        }

        public AllRequirements Requirements { get; }

        public bool AdaptiveKeyframesForMotion { get; set; }
        public int MaxAdaptiveKeyframes { get; set; }
        public float VelocityThreshold { get; set; }
        public bool CameraAddMotionTransforms { get; set; }
        public CameraFov CameraFovForPerspectiveFocalLength { get; set; }
        public bool CanAssignExtraAttributes { get; set; }
        public bool ComputeShadersConvert16bitTo32bitImages { get; set; }
        public bool ComputeShadersConvertRGBETo16BitImages { get; set; }
        public bool Convert16bitToFloatBufferImages { get; set; }
        public float CornerRadiusFactor { get; set; }
        public bool RoundedCornersHandledByShape { get; set; }
        public float DecalsLayerOffsetFactor { get; set; }
        public bool EmissiveDecalsRequirePartSplitting { get; set; }
        public bool UnmaskedDecalsDeclareFullWhiteTexture { get; set; }
        public bool EnvironmentAssignEnvOptions { get; set; }
        public bool EnvironmentUpdateMaterialWithBackplateTexture { get; set; }
        public bool GenerateSunSkyProcedural { get; set; }
        public bool RendererSupportsFiniteSunAndSkyEnvironment { get; set; }
        public bool MaterialsAssignOpacity { get; set; }
        public bool MaterialsDeclareModify { get; set; }
        public bool MaterialsSupportAxF { get; set; }
        public bool MaterialsSupportMDL { get; set; }
        public bool MaterialsUpdateDistTextures { get; set; }
        public bool DistilledColorTexturesAreInsRGBSpace { get; set; }
        public float DistilledColorTexturesGamma { get; set; }
        public bool DistilledNormalMapsInDirectXConvention { get; set; }
        public bool MeshSupportsProceduralMapping { get; set; }
        public bool PartsAssignMaterialToInstance { get; set; }
        public bool PartsUseEnvironmentShadowCatcherProperties { get; set; }
        public bool SupportsClusterRendering { get; set; }
        public bool SupportsCpu { get; set; }
        public bool SupportsCPUToonShading { get; set; }
        public bool SupportsDenoiser { get; set; }
        public bool SupportsDistillation { get; set; }
        public bool SupportsDynamicDeviceUpdate { get; set; }
        public bool SupportsHeterogeneousGpus { get; set; }
        public bool SupportsIntermediateResultsBetweenIterations { get; set; }
        public bool SupportsMultiGpus { get; set; }
        public bool SupportsPowerboostRendering { get; set; }
        public bool SupportsUpscalingInFastMode { get; set; }

        /// <summary>
        /// Whether the viewport's render driver runs each pass from the UI thread (the default).
        /// </summary>
        public bool SyncRenderDriverWithUIThread { get; set; } = true;

        /// <summary>
        /// Whether the U and V directions of normal-map textures are flipped.
        /// </summary>
        public (bool, bool) TexturesNormalFlipUV { get; set; }

        public int ThumbnailRenderPasses { get; set; }
        public bool ThumbnailsUseDenoiser { get; set; }
        public RendererUVTextureTransforms UVTextureTransforms { get; set; }
        public RendererProjectorTransforms ProjectorTransforms { get; set; }

        /// <summary>
        /// The names of the user settings properties holding this renderer's device choices.
        /// </summary>
        public string UserSettingsGpuDevicesPropertyName { get; set; }
        public string UserSettingsCpuLoadPropertyName { get; set; }
        public string UserSettingsIsCpuEnabledPropertyName { get; set; }
        public string UserSettingsShowDriverWarningPropertyName { get; set; }

        /// <summary>
        /// The render layers each rendering method can produce.
        /// </summary>
        public Dictionary<RenderingMethodEnum, List<RenderLayers>> SupportedRenderLayers { get; set; }
    }

    /// <summary>
    /// The transforms from the object space of a cylindrical or spherical texture projection to the
    /// renderer's own mapping space.
    /// </summary>
    public class RendererUVTextureTransforms
    {
        public RendererUVTextureTransforms()
        {
            CylindricalTransform = Matrix34.Identity;
            SphericalTransform = Matrix34.Identity;
        }

        public Matrix34 CylindricalTransform { get; protected set; }

        public Matrix34 SphericalTransform { get; protected set; }
    }

    /// <summary>
    /// The base of a renderer's decal projector transforms.
    /// </summary>
    public class RendererProjectorTransforms
    {
    }

    /// <summary>
    /// What to tell the user when the graphics driver cannot run the renderer: a message and two links.
    /// </summary>
    public class RendererApiDriverWarningDetails
    {
        public string Message { get; set; }
        public string LinkOneText { get; set; }
        public string LinkOne { get; set; }
        public string LinkTwoText { get; set; }
        public string LinkTwo { get; set; }

        /// <summary>
        /// The standard driver warning text.
        /// </summary>
        public static string FormattedMessage()
        {
            return "The graphics driver cannot run this renderer. Install a newer driver or use a supported GPU.";
        }
    }

    /// <summary>
    /// What to tell the user when no device (and no CPU fallback) can run the renderer.
    /// </summary>
    public class RendererNoCpuWarningDetails
    {
        public string Message { get; set; }
        public string LinkOneText { get; set; }
        public string LinkOne { get; set; }
        public string LinkTwoText { get; set; }
        public string LinkTwo { get; set; }
    }

    /// <summary>
    /// The renderer's log, for the UI that shows it.
    /// </summary>
    public class RendererLogger
    {
    }
}
