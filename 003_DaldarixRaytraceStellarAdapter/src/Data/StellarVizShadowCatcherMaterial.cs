/*
 * Configures a native shadow-catcher material from intensity, reflectivity and roughness, scaling
 * the first two by an opacity read from the shader graph's cutout entry, which defaults to 1. The
 * constructor and CreateMaterial both push the parameters to the handle. Every channel validity
 * check returns false and every transform or texture-mapping override has an empty body, so none
 * of the base class's texture-channel work reaches this material.
 */
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Extensions;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public class StellarVizShadowCatcherMaterial : StellarVizMaterial
    {
        public float Intensity { get; }

        /// <summary>
        /// Example: intensity 0.8 with opacity 0.5 sends 0.4 as "intensity".
        /// </summary>
        public float NetIntensity
        {
            get { return Intensity * Opacity; }
        }

        public float Reflectivity { get; }

        public float NetReflectivity
        {
            get { return Reflectivity * Opacity; }
        }

        public float Glossiness { get; }

        /// <summary>
        /// Starts at 1 and is refreshed only inside UpdateParameters, so the net values follow
        /// cutout changes only when parameters are pushed again.
        /// </summary>
        public float Opacity { get; private set; } = 1f;

        public StellarVizShadowCatcherMaterial(string name, StellarVizScene scene, Material material,
            float intensity, float reflectivity, float roughness)
            : base(name, scene, material)
        {
            Intensity = intensity;
            Reflectivity = reflectivity;
            // Roughness is stored inverted as glossiness: roughness 0.3 gives 0.7.
            Glossiness = 1f - roughness;

            UpdateParameters();
        }

        protected override void CreateMaterial()
        {
            // A newly created handle gets the current values straight away through
            // UpdateParameters.
            Handle = StellarVizScene.StellarScene.CreateShadowCatcherMaterial();
            UpdateParameters();
        }

        private void UpdateParameters()
        {
            // Opacity is read first because both net values sent next are computed from it.
            Opacity = ShaderGraph.GetFloat(CutoutEntry, 1f);
            Handle.UpdateParam("intensity", NetIntensity);
            Handle.UpdateParam("reflectivity", NetReflectivity);
            Handle.UpdateParam("glossiness", Glossiness);
        }

        protected override bool BlendChannelIsValid(TextureChannel channel)
        {
            return false;
        }

        protected override bool BlendChannelIsValid(string parameter)
        {
            return false;
        }

        protected override bool ChannelIsValid(TextureChannel channel)
        {
            return false;
        }

        protected override bool ChannelIsValid(string parameter)
        {
            return false;
        }

        protected override void TransformBlendChannel(TextureChannel channel, StellarFloat3 uvX, StellarFloat3 uvY, StellarFloat3 uvZ,
            TextureData textureData = null)
        {
        }

        protected override void TransformBlendChannel(string parameter, StellarFloat3 uvX, StellarFloat3 uvY, StellarFloat3 uvZ,
            TextureData textureData = null)
        {
        }

        protected override void TransformChannel(TextureChannel channel, StellarFloat3 uvX, StellarFloat3 uvY, StellarFloat3 uvZ,
            TextureData textureData = null)
        {
        }

        protected override void TransformChannel(string parameter, StellarFloat3 uvX, StellarFloat3 uvY, StellarFloat3 uvZ,
            TextureData textureData = null)
        {
        }

        protected override void UpdateBlendTextureMapping(TextureChannel channel, TextureData textureData)
        {
        }

        protected override void UpdateBlendTextureMapping(string parameter, TextureData textureData)
        {
        }

        protected override void UpdateTextureMapping(TextureChannel channel, TextureData textureData)
        {
        }

        protected override void UpdateTextureMapping(string parameter, TextureData textureData)
        {
        }
    }
}
