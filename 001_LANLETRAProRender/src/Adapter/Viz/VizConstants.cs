
/*
 * String names used across the adapter, grouped by subject: visibility, environment, decals,
 * lights, camera image settings, bloom and ground shadow. Nested static classes hold the names
 * that belong to a single function or shader, such as texture lookup or coordinate transforms. The
 * values mix snake_case, camelCase and upper-case styles and often differ from their constant
 * names. Each string must therefore be copied exactly, never derived from the constant's name.
 */
namespace LANLETRA.ProRender.Adapter.Viz
{
    internal static class VizConstants
    {
        // Visibility
        public const string Disable = "disable";
        public const string Visible = "visible";
        public const string Matte = "matte";

        // Environment
        public const string EnvHdri = "env_hdri";
        public const string EnvBrightness = "env_brightness";
        public const string EnvRotation = "env_rotation";
        public const string EnvFlipImageX = "env_flipImageX";
        public const string EnvFillBackground = "env_fillBackground";
        public const string IrayBackgroundColor = "iray_background_color";
        public const string EnvBackplate = "env_backplate";
        /// <summary>
        /// The value is "environment_dome_radius", not the env_ prefix its neighbours use, so the
        /// string cannot be inferred from the constant name.
        /// </summary>
        public const string EnvRadius = "environment_dome_radius";
        public const string EnvHeight = "env_height";
        public const string EnvFlatten = "env_flatten";
        public const string EnvironmentFunction = "environment_function";
        public const string Spherical = "spherical";

        // Compositing
        public const string MipLensDistortionType = "miAlens_distortion_type";

        // Decal 
        public const string Material = "material";
        public const string DecalMaterial = "decal_material";
        public const string Decals = "decals";
        public const string DisabledDecals = "disabled_decals";
        public const string HookedMaterial = "hooked_material";

        // Extension & Repeat
        public const string Texture = "texture";
        public const string WrapU = "wrap_u";
        public const string WrapV = "wrap_v";

        // Cutout
        public const string OldCutoutOpacity = "cutout_opacity";
        public const string DspbrCutoutOpacity = "cutoutOpacity";

        // Round Corners
        public const string RoundCornerRadius = "roundcornerradius";

        // Denoiser & Rendering
        public const string DenoiserEnabled = "post_denoiser_enabled";
        public const string DenoiserStartIteration = "post_denoiser_start_iteration";
        public const string ProgressiveRenderingMaxSamples = "progressive_rendering_max_samples";

        // Portal
        public const string Depth = "depth";

        // Light properties
        public const string IesProfile = "ies_profile";
        public const string LightColor = "light_color";
        public const string Intensity = "intensity";
        public const string Spread = "spread";

        // MIP properties
        public const string MipGamma = "mip_gamma";
        public const string MipSaturation = "mip_saturation";
        public const string MipCm2Factor = "mip_cm2_factor";
        public const string MipVignetting = "mip_vignetting";
        public const string MipWhitePoint = "mip_whitepoint";
        public const string MipCrushBlacks = "mip_crush_blacks";
        public const string MipBurnHighlights = "mip_burn_highlights";
        public const string MipFilmIso = "mip_film_iso";
        public const string MipFNumber = "mip_f_number";
        public const string MipLensStereoOffset = "mip_lens_stereo_offset";
        public const string MipCameraShutter = "mip_camera_shutter";

        // Bloom 
        public const string BloomFiltering = "iray_bloom_filtering";
        public const string BloomFilteringRadius = "iray_bloom_filtering_radius";
        public const string BloomFilteringThreshold = "iray_bloom_filtering_threshold";
        public const string BloomFilteringBrightnessScale = "iray_bloom_filtering_brightness_scale";

        //Ground Shadow
        public const string EnableGroundShadow = "env_enableGroundShadow";
        public const string FadedGround = "env_fadedGround";
        public const string ShadowIntensity = "env_shadowIntensity";
        public const string Reflectivity = "env_reflectivity";
        /// <summary>
        /// The value "env_GroundReflectionRoughness" carries a mixed-case suffix much longer than
        /// the constant name Roughness.
        /// </summary>
        public const string Roughness = "env_GroundReflectionRoughness";

        /// <summary>
        /// Sits outside every grouped section above.
        /// </summary>
        public const string WhiteTexture = "white_texture";

        /// <summary>
        /// Several nested classes reuse the member name FunctionDecl, so callers must qualify it,
        /// e.g. CoordinateProjection.FunctionDecl gives "coordinate_projection".
        /// </summary>
        internal static class CoordinateProjection
        {
            public const string FunctionDecl = "coordinate_projection";
            public const string ProjectionType = "projection_type";
            public const string ProjectionTransform = "projection_transform";
        }

        internal static class CoordinateSource
        {
            public const string FunctionDecl = "coordinate_source";
        }

        internal static class DspbrMaterial
        {
            /// <summary>
            /// These two values are in upper case, unlike every other constant in this class.
            /// </summary>
            public const string LuminousPower = "LUMINOUS_POWER";
            public const string LuminousEmittance = "LUMINOUS_EMITTANCE";
        }

        internal static class TextureLookup
        {
            /// <summary>
            /// Here the shader name is exposed as ShaderName rather than FunctionDecl.
            /// </summary>
            public const string ShaderName = "texturelookup";
            public const string Factor = "factor";
            public const string Offset = "offset";
            public const string ColorScale = "color_scale";
            public const string ColorOffset = "color_offset";
        }

        /// <summary>
        /// Its Transform is plain "transform", while CoordinateProjection.ProjectionTransform is
        /// "projection_transform".
        /// </summary>
        internal static class TransformCoordinate
        {
            public const string FunctionDecl = "transform_coordinate";
            public const string Transform = "transform";
        }
    }
}
