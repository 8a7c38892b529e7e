/*
 * Models a subsurface material as a dielectric with full reflection and refraction weight, whose
 * tint comes from volume absorption. When the scattering coefficient exceeds 0.001 it adds
 * backscatter, and it adds subsurface scattering where the node supports it.
 */
#region

using System.Collections.Generic;
using LANLETRA.ProRender.Common;
using LANLETRA.ProRender.RadeonProRender;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;

using Math = System.Math;

#endregion

namespace LANLETRA.ProRender.Adapter.Materials;

internal class RprSubsurfaceMaterial : RprLegacyMaterial<SubsurfaceMaterial>
{
    public RprSubsurfaceMaterial(RprContext context, RprTransactionState transactionState)
        : base(context, transactionState)
    {
    }

    protected override void Update(SubsurfaceMaterial vizMaterial, IDictionary<string, TextureData> textures)
    {
        // The absorption color is run through InvGamma and ClampColorSat, and the result drives
        // both the absorption and the HSV test below.
        var absorption = ClampColorSat(vizMaterial.AbsorptionColor.InvGamma());
        // Floored at 1.0001, so an input of 1 or less still yields an IOR above 1.
        var ior = Math.Max(vizMaterial.IndexOfRefraction, 1.0001f);

        Uber.SetReflectionWeight(1);
        Uber.SetReflectionColor(GetColor(textures, TextureChannel.Specular, vizMaterial.ReflectionColor, gamma: 2.2f));
        Uber.SetReflectionIor(ior);
        Uber.SetReflectionRoughness(GetReflectionRoughness(vizMaterial.Roughness, textures));

        Uber.SetRefractionWeight(1);
        Uber.SetRefractionColor(Color3F.White);
        Uber.SetRefractionIor(ior);
        Uber.SetRefractionRoughness(vizMaterial.Roughness);
        Uber.SetRefractionAbsorptionColor(absorption);

        var absorptionDistance = Math.Max(vizMaterial.ColorDensity, MinAbsorptionDistance);
        Uber.SetRefractionAbsorptionDistance(absorptionDistance);

        if (vizMaterial.ScatteringCoefficient > 0.001f)
        {
            absorption.GetHSV(out float h, out float s, out float v);
            // Scatter distance is ColorDensity, raised to at least 0.25 when the absorption value
            // is 1 or more. It is then divided by a lerp from max(1, coefficient) toward 1 by
            // min(distance, 1). For example, density 0.5 and coefficient 3 give Lerp(3, 1, 0.5) =
            // 2 and a distance of 0.25.
            var scatterDistance = Math.Max(v < 1 ? 0 : 0.25f, vizMaterial.ColorDensity);
            scatterDistance /= MathExtensions.Lerp(Math.Max(1, vizMaterial.ScatteringCoefficient), 1, Math.Min(scatterDistance, 1));

            Uber.SetBackscatterWeight(1);
            Uber.SetBackscatterColor(Color3F.White);

            // The SSS settings are written only with reported support, while the backscatter above
            // is set either way.
            if (TransactionState.UberSupport.SSS)
            {
                Uber.SetSssWeight(1);
                Uber.SetSssScatterColor(Color3F.White);
                Uber.SetSssScatterDistance(scatterDistance);
                Uber.SetSssMultiscatter(1);
            }
        }
    }
}
