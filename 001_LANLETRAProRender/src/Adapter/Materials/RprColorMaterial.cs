/*
 * Turns a color viz material into a pure emitter. The diffuse texture or the gamma-adjusted color,
 * scaled by the material's intensity, becomes the emission color at full weight.
 */
using System.Collections.Generic;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace;
using UberMaterialEmissionMode = FireRender.LANLETRA.RenderEngine.Core.Rpr.UberMaterialEmissionMode;

namespace LANLETRA.ProRender.Adapter.Materials
{
    internal class RprColorMaterial : RprLegacyMaterial<ColorMaterial>
    {
        public RprColorMaterial(RprContext context, RprTransactionState transactionState) : base(context, transactionState)
        {
        }

        protected override void Update(ColorMaterial vizMaterial, IDictionary<string, TextureData> textures)
        {
            var color = vizMaterial.Color.InvGamma().ToColor3F();
            var diffuse = GetColor(textures, TextureChannel.Diffuse, color, 2.2f);
            
            Uber.SetEmissionWeight(1);
            // A color channel of 0.5 with intensity 2 gives emission 1.0 in that channel.
            Uber.SetEmissionColor(Uber.ChildrenNodes.Mul(diffuse, vizMaterial.Intensity));
            // Only EmissiveFacing Both gives double-sided emission; every other value falls to
            // single-sided.
            Uber.SetEmissionMode(vizMaterial.EmissiveFacing == EmissiveFacingEnum.Both ? UberMaterialEmissionMode.DOUBLESIDED : UberMaterialEmissionMode.SINGLESIDED);
        }
    }
}
