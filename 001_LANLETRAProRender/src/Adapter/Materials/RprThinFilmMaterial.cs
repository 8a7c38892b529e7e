/*
 * Maps a thin film material to thin-surface glass. Reflection and refraction both have full weight
 * and a fixed IOR of 1.52, reflection is white, and refraction is tinted by the glass color after
 * InvGamma. Caustics are enabled only where the uber node reports support.
 */
#region

using System.Collections.Generic;
using LANLETRA.ProRender.RadeonProRender;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;

#endregion

namespace LANLETRA.ProRender.Adapter.Materials;

internal class RprThinFilmMaterial : RprLegacyMaterial<ThinFilmMaterial>
{
    public RprThinFilmMaterial(RprContext context, RprTransactionState transactionState)
        : base(context, transactionState)
    {
    }

    protected override void Update(ThinFilmMaterial vizMaterial, IDictionary<string, TextureData> textures)
    {
        Uber.SetReflectionWeight(1.0f);
        Uber.SetReflectionColor(Color3F.White);
        Uber.SetReflectionIor(1.52f);
        // Reflection roughness goes through GetReflectionRoughness with the textures, while
        // refraction below takes the raw roughness.
        Uber.SetReflectionRoughness(GetReflectionRoughness(vizMaterial.Roughness, textures));

        Uber.SetRefractionWeight(1.0f);
        Uber.SetRefractionColor(vizMaterial.GlassColor.InvGamma());
        Uber.SetRefractionIor(1.52f);
        Uber.SetRefractionRoughness(vizMaterial.Roughness);
        Uber.SetRefractionThinSurface(1);

        if (TransactionState.UberSupport.RefractionCaustics)
        {
            Uber.SetRefractionCaustics(1);
        }
    }
}
