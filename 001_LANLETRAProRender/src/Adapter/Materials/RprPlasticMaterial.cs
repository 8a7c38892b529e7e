/*
 * Maps a plastic material onto the uber node in layers: diffuse, then reflection, then refraction
 * if there is any, then backscatter. Each layer's weight is the largest channel of its source
 * color, so a color of (0.2, 0.6, 0.4) gives weight 0.6. Refraction is set up only when
 * transmission is nonzero. It is built either as a thin surface or as a solid volume that absorbs
 * light.
 */
#region

using System.Collections.Generic;
using LANLETRA.ProRender.RadeonProRender;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;

using Math = System.Math;

#endregion

namespace LANLETRA.ProRender.Adapter.Materials;

internal class RprPlasticMaterial : RprLegacyMaterial<PlasticMaterial>
{
    public RprPlasticMaterial(RprContext context, RprTransactionState transactionState)
        : base(context, transactionState)
    {
    }

    protected override void Update(PlasticMaterial vizMaterial, IDictionary<string, TextureData> textures)
    {
        var diffuse = vizMaterial.DiffuseColor.Max();
        Uber.SetDiffuseWeight(diffuse);
        Uber.SetDiffuseColor(GetColor(textures, TextureChannel.Diffuse, vizMaterial.DiffuseColor, gamma: 2.2f));

        if (TransactionState.UberSupport.DiffuseRoughness)
        {
            // Set only when the uber node reports diffuse roughness support; the constant is
            // sqrt(0.5), about 0.707.
            Uber.SetDiffuseRoughness((float)Math.Sqrt(0.5));
        }

        var reflection = vizMaterial.SpecularColor.Max();
        // Reflection weight is 80 percent of the specular maximum, and that scaled value is not
        // used in the normalization below.
        Uber.SetReflectionWeight(reflection * 0.8f);
        Uber.SetReflectionColor(vizMaterial.SpecularColor);
        Uber.SetReflectionIor(vizMaterial.IndexOfRefraction);
        Uber.SetReflectionRoughness(GetReflectionRoughness(vizMaterial.Roughness, textures));

        var backscatter = vizMaterial.DiffuseTransmission.Max();
        if (vizMaterial.Transmission.Max() > 0)
        {
            float refraction;
            // One-sided materials become thin surfaces, and two-sided ones become solid refracting
            // volumes.
            var thinSurface = !vizMaterial.TwoSidedRendering;

            Uber.SetRefractionThinSurface(thinSurface ? 1u : 0);

            if (thinSurface)
            {
                refraction = vizMaterial.Transmission.Max();
                Uber.SetRefractionWeight(refraction);
                Uber.SetRefractionColor(vizMaterial.Transmission);

                // When diffuse or backscatter also contribute and the layer total exceeds 1,
                // refraction and backscatter are divided by it. For example, 0.5 + 0.2 + 0.6 + 0.3
                // = 1.6 gives refraction 0.375 and backscatter 0.125.
                if (diffuse > 0 || backscatter > 0)
                {
                    var total = diffuse + backscatter + refraction + reflection;
                    total = total > 1 ? total : 1;
                    refraction /= total;
                    backscatter /= total;
                }
            }
            else
            {
                // Solid volumes use a fixed half weight and white refraction. The transmission
                // color moves into absorption, and ColorDensity is floored at
                // MinAbsorptionDistance.
                refraction = 0.5f;
                Uber.SetRefractionWeight(refraction);
                Uber.SetRefractionColor(Color3F.White);
                Uber.SetRefractionIor(vizMaterial.IndexOfRefraction);
                Uber.SetRefractionAbsorptionColor(ClampColorSat(vizMaterial.Transmission));

                var absorptionDistance = Math.Max(vizMaterial.ColorDensity, MinAbsorptionDistance);
                Uber.SetRefractionAbsorptionDistance(absorptionDistance);
            }

            if (TransactionState.UberSupport.RefractionCaustics)
            {
                Uber.SetRefractionCaustics(1);
            }

            Uber.SetRefractionRoughness(GetRefractionRoughness(vizMaterial.Roughness));
            // Overrides the weight set above with 0.98 times the final refraction, so the
            // normalized thin-surface value only takes effect here.
            Uber.SetRefractionWeight(refraction * 0.98f);
        }

        // Written even when transmission is zero, using the backscatter weight after any
        // normalization.
        Uber.SetBackscatterWeight(backscatter);
        Uber.SetBackscatterColor(vizMaterial.DiffuseTransmission);
    }
}
