using System;

namespace Daldarix.Common.Interfaces.Framework
{
    /// <summary>
    /// The images (canvases) a renderer can produce; a set of them is a combination of flags.
    /// Names of one image share a value.
    /// </summary>
    [Flags]
    public enum RenderLayers
    {
        None = 0,
        NONE = None,

        /// <summary>
        /// The final image.
        /// </summary>
        Beauty = 1 << 0,
        Color = Beauty,
        LAYER_BEAUTY = Beauty,
        Primary = Beauty,
        BeautyPass = Beauty,

        Shadow = 1 << 1,
        SHADOWS = Shadow,

        Reflection = 1 << 2,
        REFLECTIONS = Reflection,

        Refraction = 1 << 3,
        REFRACTIONS = Refraction,

        AmbientOcclusion = 1 << 4,
        AO = AmbientOcclusion,
        LAYER_AO = AmbientOcclusion,

        Emission = 1 << 5,
        Emissive = Emission,
        EMISSION = Emission,

        /// <summary>
        /// The coverage (alpha) of the image.
        /// </summary>
        Opacity = 1 << 6,
        Alpha = Opacity,
        TRANSPARENCY_LAYER = Opacity,

        /// <summary>
        /// Object ids.
        /// </summary>
        Segmentation = 1 << 7,
        CRYPTOMATTE = Segmentation,

        Diffuse = 1 << 8,
        Specular = 1 << 9,
        Background = 1 << 10,
        Caustic = 1 << 11,
        Illumination = 1 << 12,
        DIRECT_ILLUMINATION = 1 << 13,
        INDIRECT_ILLUMINATION = 1 << 14,
        LAYER_DEPTH = 1 << 15,
        MATTE_OBJECTS = 1 << 16,
        MOTIONVECTOR = 1 << 17,
        LAYER_NORMALS = 1 << 18,

        /// <summary>
        /// Surface shading only (interactive modes).
        /// </summary>
        Surface = 1 << 19,

        /// <summary>
        /// The colour output of toon (contour) rendering.
        /// </summary>
        ColourAov = 1 << 20,

        /// <summary>
        /// The contour lines of toon rendering.
        /// </summary>
        ContourAov = 1 << 21
    }
}
