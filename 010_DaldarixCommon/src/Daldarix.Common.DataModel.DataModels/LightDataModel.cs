/*
 * Settable light that starts white with an intensity of 1. Its overall intensity is the colour
 * multiplied by the intensity.
 */
using System;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// A light of the scene.
    /// </summary>
    public class LightDataModel : ILightDataModel
    {
        public Guid Guid { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public LightTypes LightType { get; set; }

        public AssetHandle AssetHandle { get; set; }

        public Color3F Color { get; set; } = Color3F.White;

        public float Intensity { get; set; } = 1f;

        /// <summary>
        /// The product comes from Color3F's multiplication by a float; with the defaults this is
        /// white times 1.
        /// </summary>
        public Color3F GetOverallLightIntensity()
        {
            return Color * Intensity;
        }
    }
}
