/*
 * Sets up the render engine's uber material to look like glass, using a visualizer GlassMaterial
 * and its textures. Reflection and refraction both run at full weight and share the material's
 * index of refraction. Roughness and color come from the material and its texture set.
 */
using LANLETRA.ProRender.RadeonProRender;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Adapter.Materials
{
    internal class RprGlassMaterial : RprLegacyMaterial<GlassMaterial>
    {
        public RprGlassMaterial(RprContext context, RprTransactionState transactionState)
            : base(context, transactionState)
        {
        }

        /// <summary>
        /// Reflection roughness can come from a Roughness texture, but refraction roughness comes
        /// only from the constant. Both are square-rooted, so a roughness of 0.25 becomes 0.5.
        /// </summary>
        protected override void Update(GlassMaterial vizMaterial, IDictionary<string, TextureData> textures)
        {
            Uber.SetReflectionWeight(1.0f);
            Uber.SetReflectionColor(Color3F.White);
            Uber.SetReflectionIor(vizMaterial.IndexOfRefraction);
            Uber.SetReflectionRoughness(GetReflectionRoughness(vizMaterial.Roughness, textures));
            Uber.SetReflectionMode(UberMaterialMode.PBR);

            Uber.SetRefractionWeight(1.0f);
            Uber.SetRefractionRoughness(GetRefractionRoughness(vizMaterial.Roughness));
            // Caustics are switched on only when the engine reports that it supports them;
            // otherwise the setting is left alone.
            if (TransactionState.UberSupport.RefractionCaustics)
                Uber.SetRefractionCaustics(1U);
            var refractionColor = vizMaterial.GlassColor.InvGamma();
            // One-sided glass is treated as a thin surface and gets only a tint. Two-sided glass
            // becomes a solid volume, and its color is also used for absorption.
            var isThinSurface = !vizMaterial.TwoSidedRendering;
            Uber.SetRefractionThinSurface(isThinSurface ? 1U : 0U); //enable thin-lens approximation
            if (isThinSurface)
            {
                Uber.SetRefractionColor(refractionColor);
            }
            else
            {
                refractionColor = RprMaterial.ClampColorSat(refractionColor); //for straight through refraction and unity you cannot exceed 0.999
                Uber.SetRefractionIor(vizMaterial.IndexOfRefraction);
                Uber.SetRefractionColor(refractionColor);
                Uber.SetRefractionAbsorptionColor(refractionColor); //colored refraction only works with thin-dense surface approximation (i.e. no refractive caustics)
                // The material's color density sets the absorption distance, which is held at or
                // above MinAbsorptionDistance.
                Uber.SetRefractionAbsorptionDistance(Math.Max(vizMaterial.ColorDensity, MinAbsorptionDistance));
            }
        }
    }
}
