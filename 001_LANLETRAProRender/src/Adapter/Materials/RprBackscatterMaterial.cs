/*
 * Maps a backscatter viz material onto the Uber node with full diffuse, reflection at 0.75 weight,
 * a clamped high roughness and a constant anisotropy rotation. Unlike the anisotropic mapping, no
 * texture can drive the rotation.
 */
using System;
using System.Collections.Generic;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Base.Maths;
using LANLETRA.ProRender.Adapter.Viz;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Raytrace;


namespace LANLETRA.ProRender.Adapter.Materials
{
    internal class RprBackscatterMaterial : RprLegacyMaterial<BackscatterMaterial>
    {
        public RprBackscatterMaterial(RprContext context, RprTransactionState transactionState) : base(context, transactionState)
        {

        }

        protected override void Update(BackscatterMaterial vizMaterial, IDictionary<string, TextureData> textures)
        {
            Uber.SetDiffuseWeight(1.0f);
            Uber.SetDiffuseColor(GetColor(textures, TextureChannel.Diffuse, vizMaterial.DiffuseColor.InvGamma(), 2.2f));
            Uber.SetReflectionWeight(0.75f);
            Uber.SetReflectionColor(GetColor(textures, TextureChannel.FresnelReflectance, vizMaterial.ReflectionColor.InvGamma(), 2.2f));
            Uber.SetReflectionIor(vizMaterial.IndexOfRefraction);
            // The square root of roughness is held in [0.75, 1], so roughness 0.25 gives sqrt 0.5
            // and then 0.75, while 0.81 gives 0.9.
            Uber.SetReflectionRoughness(GetReflectionRoughness(MathHelpers.Clamp((float)Math.Sqrt(vizMaterial.Roughness), 0.75f, 1f), textures));

            // Eccentricity e and 1/e give the same anisotropy, so 2 or 0.5 both yield (4-1)/4 =
            // 0.75. A rotation of π radians becomes -0.5 turns.
            var eccentricity = vizMaterial.Eccentricity * vizMaterial.Eccentricity;
            if (eccentricity <= 1.0f) eccentricity = 1 / eccentricity;
            var anisotropy = (eccentricity - 1) / eccentricity;
            Uber.SetReflectionAnisotropy(anisotropy);
            Uber.SetReflectionAnisotropyRotation(-vizMaterial.AnisotropyRotation / (2.0f * (float)Math.PI));
        }
    }
}
