/*
 * Maps an anisotropic viz material onto the shared Uber node. Diffuse and reflection colors come
 * from textures or from the gamma-adjusted material colors, and roughness is doubled before
 * conversion. Eccentricity and rotation become the anisotropy amount and its rotation. A
 * specular-direction texture, when found, replaces the constant rotation with a negated image
 * texture node.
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
    internal class RprAnisotropicMaterial : RprLegacyMaterial<AnisotropicMaterial>
    {
        public RprAnisotropicMaterial(RprContext context, RprTransactionState transactionState) : base(context, transactionState)
        {
        }

        protected override void Update(AnisotropicMaterial vizMaterial, IDictionary<string, TextureData> textures)
        {
            // Squaring, then inverting values at or below 1, makes e and 1/e equivalent.
            // Eccentricity 0.5 gives 0.25, then 4, so anisotropy is (4-1)/4 = 0.75, the same as
            // for eccentricity 2. Eccentricity 1 gives 0, while 0 gives infinity and then NaN.
            float eccentricity = vizMaterial.Eccentricity * vizMaterial.Eccentricity;
            if (eccentricity <= 1.0f) eccentricity = 1 / eccentricity;
            float anisotropy = (eccentricity - 1) / eccentricity;

            Uber.SetDiffuseWeight(1.0f);
            Uber.SetDiffuseColor(GetColor(textures, TextureChannel.Diffuse, vizMaterial.DiffuseColor.InvGamma(), 2.2f));
            Uber.SetReflectionWeight(1.0f);
            Uber.SetReflectionColor(GetColor(textures, TextureChannel.FresnelReflectance, vizMaterial.ReflectionColor.InvGamma(), 2.2f));
            Uber.SetReflectionIor(vizMaterial.IndexOfRefraction);
            Uber.SetReflectionRoughness(GetReflectionRoughness(GetRoughness(vizMaterial.Roughness * 2), textures));
            Uber.SetReflectionAnisotropy(anisotropy);

            // Radians become negated fractions of a full turn, so π/2 gives -0.25; a texture found
            // below overrides this value.
            var rotation = -vizMaterial.AnisotropyRotation / (2.0f * (float)Math.PI);
            RprValue result = rotation;
            if (TryGetTexture(textures, TextureChannel.SpecularDirection.ToString(), 1.0f, out var image, out var textureData))
            {
                var operations = (TextureOperations)textureData.Operations;
                var settings = (TextureSettings)textureData.Settings;
                var direction = Uber.ChildrenNodes.ImageTexture(image);
                ApplyTextureTransformAndWarping(direction, operations, settings);
                result = Uber.ChildrenNodes.Mul(direction, -1);
            }


            Uber.SetReflectionAnisotropyRotation(result);
        }
    }
}
