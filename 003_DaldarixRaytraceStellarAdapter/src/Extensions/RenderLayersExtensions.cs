using System;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.Stellar.Adapter.Extensions
{
    /// <summary>
    /// How each render layer (canvas) is produced and stored by the engine.
    /// </summary>
    public static class RenderLayersExtensions
    {
        /// <summary>
        /// Image layers are RGBA, one byte per channel or (HDR) a float per channel; depth is one
        /// float, normals and motion vectors three.
        /// </summary>
        public static PixelFormats ToPixelFormat(this RenderLayers renderLayer, bool isHdr)
        {
            switch (renderLayer)
            {
                case RenderLayers.LAYER_DEPTH:
                    return PixelFormats.Depth_Fm;
                case RenderLayers.LAYER_NORMALS:
                    return PixelFormats.Unit3_Fm;
                case RenderLayers.MOTIONVECTOR:
                    return PixelFormats.Vector3_Fm;
                default:
                    return isHdr ? PixelFormats.Rgba_32F : PixelFormats.Rgba_Fm;
            }
        }

        /// <summary>
        /// The channel storage matching <see cref="ToPixelFormat"/>.
        /// </summary>
        public static StellarBufferFormat ToStellarBufferFormat(this RenderLayers renderLayer, bool isHdr)
        {
            switch (renderLayer.ToPixelFormat(isHdr).GetByteCountPerChannel())
            {
                case 1:
                    return StellarBufferFormat.UNorm8;
                case 2:
                    return StellarBufferFormat.Float16;
                default:
                    return StellarBufferFormat.Float32;
            }
        }

        /// <summary>
        /// The fragment property a property layer shows.
        /// </summary>
        public static StellarFragmentProperty ToFragmentProperty(this RenderLayers renderLayer)
        {
            switch (renderLayer)
            {
                case RenderLayers.MATTE_OBJECTS:
                    return StellarFragmentProperty.ENV_MASK;
                case RenderLayers.LAYER_NORMALS:
                    return StellarFragmentProperty.ENV_NORMALS;
                case RenderLayers.MOTIONVECTOR:
                    return StellarFragmentProperty.ENV_MOTIONVECTOR;
                default:
                    throw new ArgumentOutOfRangeException(nameof(renderLayer), renderLayer, "not a fragment property layer");
            }
        }

        /// <summary>
        /// The light paths an image layer collects.
        /// </summary>
        public static StellarLightPath ToLightPath(this RenderLayers renderLayer)
        {
            switch (renderLayer)
            {
                case RenderLayers.LAYER_BEAUTY:
                case RenderLayers.TRANSPARENCY_LAYER:
                case RenderLayers.LAYER_AO:
                    return StellarLightPath.ALL;
                case RenderLayers.REFLECTIONS:
                    return StellarLightPath.REFLECTION;
                case RenderLayers.REFRACTIONS:
                    return StellarLightPath.REFRACTION;
                case RenderLayers.DIRECT_ILLUMINATION:
                    return StellarLightPath.DIRECT;
                case RenderLayers.INDIRECT_ILLUMINATION:
                    return StellarLightPath.INDIRECT;
                case RenderLayers.SHADOWS:
                    return StellarLightPath.SHADOW;
                default:
                    throw new ArgumentOutOfRangeException(nameof(renderLayer), renderLayer, "not an image layer");
            }
        }
    }
}
