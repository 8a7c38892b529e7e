/*
 * Gives any material one fixed look on the uber node: a grey-blue diffuse colour plus a white
 * glossy reflection, with only cutout opacity and an optional normal map taken from the input.
 */
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using LANLETRA.ProRender.Adapter.Viz;
using Daldarix.Common.Base.Types;
using System.Collections.Generic;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Adapter.Materials
{
    class RprDefaultMaterial : RprMaterialBasedOnUber
    {
        public RprDefaultMaterial(RprContext context, RprTransactionState transactionState) : 
            base(context, transactionState)
        {
        }

        public override void Update(VizMaterial vizMaterial, IDictionary<string, TextureData> textures)
        {
            // Runs before every setter below, so none of the values set here is undone by it.
            ClearComponents();

            Uber.SetDiffuseWeight(1);
            Uber.SetDiffuseColor(new Color3F(0.7098f, 0.7254f, 0.7804f).InvGamma());

            Uber.SetReflectionWeight(0.8f);
            Uber.SetReflectionColor(Color3F.White);
            Uber.SetReflectionRoughness(0.2f);

            var alpha = GetAlpha(vizMaterial.CutoutOpacity, textures);
            // Transparency is the node result of 1 minus alpha, so an alpha of 0.25 gives 0.75 and
            // an alpha of 1 gives 0.
            Uber.SetTransparency(Uber.ChildrenNodes.Sub(1.0f, alpha));

            // A normal is set only when the lookup succeeds; otherwise the material keeps no
            // normal map.
            if (TryGetNormal(textures, TextureChannel.Normal.ToString(), vizMaterial.GetRoundCornerRadius(TransactionState.MaterialNodesSupport), out var normalMap))
            {
                SetNormal(normalMap);
            }
        }
    }
}
