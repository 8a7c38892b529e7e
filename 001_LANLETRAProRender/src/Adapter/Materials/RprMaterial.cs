/*
 * Turns a visualizer material into a render-engine material node graph. The static Create method
 * picks a subclass from the material's type, and each subclass builds its graph in Update. The
 * shared helpers turn named texture channels into node chains. Each one looks up the channel's
 * TextureData, finds its image, and creates or reuses an RprImage cached in
 * TransactionState.TextureImages. It then wraps that image in an image-texture node with a UV
 * transform and wrap mode. Finally it applies amplification, color modulation, normal or bump
 * mapping, or displacement. Dispose releases the node held in MaterialNode.
 */
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;
using LANLETRA.ProRender.Common;
using LANLETRA.ProRender.RadeonProRender;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using System;
using System.Collections.Generic;
using System.Numerics;
using LANLETRA.ProRender.Adapter.Viz;
using Image = Daldarix.Common.Interfaces.Raytrace.Data.Image;

namespace LANLETRA.ProRender.Adapter.Materials
{
    /// <summary>
    /// Every helper below adds its nodes through MaterialNode.ChildrenNodes, so a subclass must
    /// make MaterialNode available before calling them.
    /// </summary>
    internal abstract class RprMaterial : Disposable
    {
        /// <summary>
        /// Tolerance for color modulation. A modulation color whose largest channel is below this
        /// value counts as black. One whose smallest channel is within this value of 1 counts as
        /// white.
        /// </summary>
        protected const float ModulationEpsilon = 0.00001f;

        public abstract RprMaterialNode MaterialNode { get; }

        /// <summary>
        /// Subclasses fill this in; the base class only declares it.
        /// </summary>
        public RprMaterialNode Displacement { get; protected set; }

        protected RprContext Context { get; }

        protected RprTransactionState TransactionState { get; }

        public RprMaterial(RprContext context, RprTransactionState transactionState)
        {
            Context = context;
            TransactionState = transactionState;
        }

        /// <summary>
        /// The cache key is the texture name, so gamma is applied only when the image is first
        /// created. A later call with a different gamma gets back the cached image unchanged.
        /// </summary>
        protected RprImage CreateTexture(Image vizImage, TextureData textureData, float gamma)
        {
            if (!TransactionState.TextureImages.TryGetValue(textureData.Texture, out RprImage rprImage))
            {
                rprImage = Context.CreateRprImageForMaterials(vizImage);
                rprImage.SetGamma(gamma);
                TransactionState.TextureImages.Add(textureData.Texture, rprImage);
            }

            return rprImage;
        }

        /// <summary>
        /// File-path textures share the same cache as named textures, keyed by the path string.
        /// Gamma again applies only on first creation.
        /// </summary>
        protected RprImage CreateTexture(string path, float gamma)
        {
            if (!TransactionState.TextureImages.TryGetValue(path, out RprImage rprImage))
            {
                rprImage = new RprImage(Context, path);
                rprImage.SetGamma(gamma);
                TransactionState.TextureImages.Add(path, rprImage);
            }

            return rprImage;
        }

        /// <summary>
        /// Fails when the channel name is missing or its image cannot be resolved. In the second
        /// case textureData is still filled in even though the method returns false.
        /// </summary>
        protected bool TryGetTexture(IDictionary<string, TextureData> textures, string name, float gamma, out RprImage rprImage, out TextureData textureData)
        {
            rprImage = null;
            if (textures.TryGetValue(name, out textureData) && RprTransactionState.TryGetImage(textureData.Texture, out Image vizImage))
            {
                rprImage = CreateTexture(vizImage, textureData, gamma);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false when there is no usable texture or texturing is turned off, so callers
        /// fall back to a constant. When it returns true, the result is either plain black or a
        /// texture node scaled by any amplification and modulation.
        /// </summary>
        protected bool TryGetColor(IDictionary<string, TextureData> textures, string name, Color3F color, float gamma, out RprValue result)
        {
            if (!TryGetTexture(textures, name, gamma, out RprImage rprImage, out TextureData textureData))
            {
                result = null;
                return false;
            }

            var operations = (TextureOperations)textureData.Operations;
            var settings = (TextureSettings)textureData.Settings;
            if (!operations.EnableTexturing)
            {
                result = null;
                return false;
            }

            // A modulation color that is effectively black would zero out the texture, so plain
            // black is returned and no texture nodes are built.
            if (operations.EnableTextureModulation && color.Max() < ModulationEpsilon)
            {
                result = Color3F.Black;
                return true;
            }

            var imageTexture = MaterialNode.ChildrenNodes.ImageTexture(rprImage);
            ApplyTextureTransformAndWarping(imageTexture, operations, settings);

            RprValue result2 = imageTexture;
            // The multiply is skipped when the amplification is exactly 1.
            if (operations.EnableAmplifyOperation && operations.Amplification != 1.0)
                result2 = MaterialNode.ChildrenNodes.Mul(result2, operations.Amplification);
            // The texture is multiplied by the color only when some channel differs from 1. For
            // example, with modulation on, amplification 2 and color (0.5, 0.5, 0.5), the result
            // is texture × 2 × 0.5.
            if (operations.EnableTextureModulation && !color.Min().NearlyEqual(1.0f, ModulationEpsilon))
                result2 = MaterialNode.ChildrenNodes.Mul(result2, color);
            result = result2;
            return true;
        }

        /// <summary>
        /// Without a usable texture, the constant color itself becomes the value.
        /// </summary>
        protected RprValue GetColor(IDictionary<string, TextureData> textures, string name, Color3F color, float gamma)
        {
            return TryGetColor(textures, name, color, gamma, out RprValue result) ? result : color;
        }

        /// <summary>
        /// The channel's enum name is used as the key into the texture dictionary.
        /// </summary>
        protected RprValue GetColor(IDictionary<string, TextureData> textures, TextureChannel channel, Color3F color, float gamma)
        {
            return GetColor(textures, channel.ToString(), color, gamma);
        }

        /// <summary>
        /// Builds the UV input for the texture node. An identity matrix leaves the raw UV lookup
        /// unchanged. Only the X and Y parts of scale and translation are used; the other
        /// components are set to 0.
        /// </summary>
        protected void ApplyTextureTransformAndWarping(RprImageTextureNode imageTexture, TextureOperations operations, TextureSettings settings)
        {
            RprValue uv = MaterialNode.ChildrenNodes.InputLookup(MaterialNodeLookup.UV);
            Matrix4x4 matrix = operations.GetUvMatrix().ToMatrix34().ToSystemNumericsMatrix4x4();
            if (!matrix.IsIdentity)
            {
                // If the matrix splits into scale, rotation and translation, they are applied in
                // that order: scale the UV, then rotate it through dot products with two rotation
                // basis vectors, then offset it.
                if (System.Numerics.Matrix4x4.Decompose(matrix, out Vector3 scale, out Quaternion rotation, out Vector3 translation))
                {
                    uv = MaterialNode.ChildrenNodes.Mul(uv, new RprFloatValue(scale.X, scale.Y, 0.0f, 0.0f));
                    Matrix4x4 rotationTransposeMatrix = Matrix4x4.CreateFromQuaternion(rotation);
                    var xComponent = MaterialNode.ChildrenNodes.Dot3(uv, rotationTransposeMatrix.XBasis());
                    var yComponent = MaterialNode.ChildrenNodes.Dot3(uv, rotationTransposeMatrix.YBasis());
                    uv = MaterialNode.ChildrenNodes.Combine(xComponent, yComponent);
                    uv = MaterialNode.ChildrenNodes.Add(uv, new RprFloatValue(translation.X, translation.Y, 0.0f, 0.0f));
                }
                else
                {
                    // Used when the matrix cannot be decomposed. Each output coordinate is the UV
                    // dotted with one of the first two rows, plus that axis's translation.
                    matrix.GetBasis(out Vector3 row0, out Vector3 row1, out Vector3 row2, out translation);
                    var xComponent = MaterialNode.ChildrenNodes.Add(MaterialNode.ChildrenNodes.Dot3(uv, row0), translation.X);
                    var yComponent = MaterialNode.ChildrenNodes.Add(MaterialNode.ChildrenNodes.Dot3(uv, row1), translation.Y);
                    uv = MaterialNode.ChildrenNodes.Combine(xComponent, yComponent);
                }
            }

            imageTexture.SetUv(uv);
            // When settings are null, both axes clamp to the border instead of repeating.
            var repeatU = settings?.RepeatU ?? false;
            var repeatV = settings?.RepeatV ?? false;
            imageTexture.SetWrapU(repeatU ? ImageWrapType.Repeat : ImageWrapType.ClampToBorder);
            imageTexture.SetWrapV(repeatV ? ImageWrapType.Repeat : ImageWrapType.ClampToBorder);
        }

        /// <summary>
        /// Shared by the normal, bump and displacement paths. The image is loaded with gamma 1 and
        /// no amplification or modulation is applied here; callers apply the amplification
        /// themselves.
        /// </summary>
        private bool TryGetNormalBumpDisplacementTexture(IDictionary<string, TextureData> textures, string name, out TextureData textureData, out TextureOperations operations, out RprImageTextureNode imageTexture)
        {
            imageTexture = null;
            operations = null;

            if (!TryGetTexture(textures, name, 1.0f, out RprImage rprImage, out textureData))
                return false;

            TextureSettings settings = (TextureSettings)textureData.Settings;
            operations = (TextureOperations)textureData.Operations;
            if (!operations.EnableTexturing)
                return false;

            imageTexture = MaterialNode.ChildrenNodes.ImageTexture(rprImage);
            ApplyTextureTransformAndWarping(imageTexture, operations, settings);
            return true;
        }

        /// <summary>
        /// With a usable texture, height maps become bump nodes and other maps become normal-map
        /// nodes. Without a texture, a radius alone still produces a rounded-corner normal.
        /// </summary>
        protected bool TryGetNormal(IDictionary<string, TextureData> textures, string name, float? roundCornerRadius, out RprValue normal)
        {
            if (TryGetNormalBumpDisplacementTexture(textures, name, out TextureData textureData, out TextureOperations operations, out RprImageTextureNode imageTexture))
            {
                // When this check rejects the texture, the method returns here, so the
                // rounded-corner fallback further down is never reached.
                if (textureData.IsDisplacement || (textureData.IsHeightMap && !TransactionState.MaterialNodesSupport.BumpMap))
                {
                    normal = null;
                    return false;
                }

                if (textureData.IsHeightMap)
                {
                    RprBumpMapNode bumpMapNode = MaterialNode.ChildrenNodes.BumpMap();
                    bumpMapNode.SetColor(imageTexture);
                    // Bump scale is set only when amplification is enabled, even if the
                    // amplification is 1.
                    if (operations.EnableAmplifyOperation)
                        bumpMapNode.SetScale(operations.Amplification);

                    if (roundCornerRadius != null)
                        bumpMapNode.SetBaseNormal(MaterialNode.ChildrenNodes.RoundedCorner((float)roundCornerRadius, 12));

                    normal = bumpMapNode;
                }
                else
                {
                    RprNormalMapNode normalMapNode = MaterialNode.ChildrenNodes.NormalMap();
                    normalMapNode.SetColor(imageTexture);
                    if (operations.EnableAmplifyOperation)
                    {
                        // A negative amplification flips the green channel, since (g − 1) × −1 = 1
                        // − g; for example g = 0.8 becomes 0.2. The sign then moves into the map
                        // itself, so an amplification of −2 gives scale 2 on the flipped map.
                        if (operations.Amplification < 0.0f)
                        {
                            RprValue color = MaterialNode.ChildrenNodes.Sub(imageTexture, new RprFloatValue(0, 1.0f, 0, 0));
                            
                            color = MaterialNode.ChildrenNodes.Mul(color, new RprFloatValue(1.0f, -1.0f, 1.0f, 1.0f));
                            normalMapNode.SetColor(color);
                        }    

                        normalMapNode.SetScale(Math.Abs(operations.Amplification));
                    }

                    if (roundCornerRadius != null)
                        normalMapNode.SetBaseNormal(MaterialNode.ChildrenNodes.RoundedCorner((float)roundCornerRadius, 12));
                    
                    // The normal-map output is normalized. The bump-map branch above has no such
                    // step.
                    normal = MaterialNode.ChildrenNodes.Normalize3(normalMapNode);
                }

                return true;
            }

            // Without a texture, a radius alone still yields a rounded-corner normal.
            if (roundCornerRadius != null)
            {
                normal = MaterialNode.ChildrenNodes.RoundedCorner((float) roundCornerRadius, 12);
                return true;
            }

            normal = null;
            return false;
        }

        /// <summary>
        /// Succeeds only for textures flagged as displacement. The result is texture × amplitude +
        /// offset.
        /// </summary>
        protected bool TryGetDisplacement(IDictionary<string, TextureData> textures, string name, out RprMaterialNode displacement)
        {
            if (TryGetNormalBumpDisplacementTexture(textures, name, out TextureData textureData, out TextureOperations operations, out RprImageTextureNode imageTexture) && textureData.IsDisplacement)
            {
                string vizImageName = textureData.Texture;
                // The amplitude starts from the amplification, or 1 when amplification is off, and
                // is then scaled by 0.1. For example, 5 becomes 0.5.
                float vizImageAmp = operations.EnableAmplifyOperation ? operations.Amplification : 1f;
                float vizImageOffset = 0f;
                vizImageAmp *= 0.1f; // Override the amplification to allow the visualizer slider bar to look normal
                if (TransactionState.VizImagesToVizTextures.TryGetValue(vizImageName, out string vizTextureShaderName) && TransactionState.TextureLookups.TryGetValue(vizTextureShaderName, out VizTextureLookup lookup))
                {
                    // A lookup is found by going from the image name to a texture shader name and
                    // then to VizTextureLookup. If one is found, its Factor takes priority, then
                    // the largest ColorScale channel. Either one replaces the scaled amplitude
                    // entirely, so a Factor of 2 gives 2, not 0.2. The offset follows the same
                    // order and defaults to 0.
                    vizImageAmp = lookup.Factor ?? lookup.ColorScale?.Max() ?? vizImageAmp;
                    vizImageOffset = lookup.Offset ?? lookup.ColorOffset?.Max() ?? vizImageOffset;
                }

                displacement = imageTexture?.ChildrenNodes.Add(imageTexture.ChildrenNodes.Mul(imageTexture, vizImageAmp), vizImageOffset);
                return true;
            }

            displacement = null;
            return false;
        }

        /// <summary>
        /// Maps r through r × (3.767 + a fifth-degree polynomial in r). For example, r = 0 gives 0
        /// and r = 1 gives about 0.757.
        /// </summary>
        protected static float GetRoughness(float r)
        {
            return r * (3.767f + (float)((-19.65 * r) + (58.14 * Math.Pow(r, 2.0)) + (-89.76 * Math.Pow(r, 3.0)) +
                (68.9 * Math.Pow(r, 4.0)) + (-20.639999389648438 * Math.Pow(r, 5.0))));
        }

        /// <summary>
        /// The roughness texture, or the constant when there is none, is loaded with gamma 1 and
        /// square-rooted by a Pow node. A constant of 0.25 gives 0.5.
        /// </summary>
        protected RprValue GetReflectionRoughness(float reflectionRoughness, IDictionary<string, TextureData> textures)
        {
            RprValue uv = GetColor(textures, TextureChannel.Roughness, new Color3F(reflectionRoughness), 1f);
            return MaterialNode.ChildrenNodes.Pow(uv, (RprValue)0.5f);
        }

        /// <summary>
        /// Works on the constant only, with the same square root as reflection roughness.
        /// </summary>
        protected float GetRefractionRoughness(float refractionRoughness)
        {
            return (float)Math.Pow(refractionRoughness, 0.5);
        }


        /// <summary>
        /// The opacity texture is modulated with white, so no color multiply is added. Its value is
        /// then capped by the cutout opacity. Without a usable texture, the cutout opacity is used
        /// as it is.
        /// </summary>
        public RprValue GetAlpha(float cutoutOpacity, IDictionary<string, TextureData> textures)
        {
            if (!TryGetColor(textures, TextureChannel.Opacity.ToString(), Color3F.White, 1f, out RprValue result))
                return cutoutOpacity;
            return MaterialNode.ChildrenNodes.Min(result, cutoutOpacity);
        }

        /// <summary>
        /// Clamps each channel into [1e-6, 0.999999], so 1.0 becomes 0.999999 and 0 becomes 1e-6.
        /// </summary>
        protected static Color3F ClampColorSat(Color3F falloffcolor)
        {
            return new Color3F(falloffcolor.R.Clamp(1e-6f, 0.999999f), falloffcolor.G.Clamp(1e-6f, 0.999999f), falloffcolor.B.Clamp(1e-6f, 0.999999f));
        }

        /// <summary>
        /// Returns the largest channel, or 0 when it is below 1e-6. For example, (0.2, 0.7, 0.1)
        /// gives 0.7.
        /// </summary>
        protected float GetColorWeight(Color3F color)
        {
            var max = color.Max();
            if (!(max < 1e-6f))
                return max;
            return 0f;
        }

        /// <summary>
        /// Cases are tested in order and the first match wins. The decal attribute is checked
        /// before any type test. A toon material needs both engine features; without them it falls
        /// through to the later cases and, if none match, to the default material.
        /// </summary>
        public static RprMaterial Create(RprContext context, RprTransactionState transactionState, VizMaterial vizMaterial)
        {
            switch (vizMaterial.Object.UserMaterial)
            {
                case UserMaterial _ when ((AttributeSet)vizMaterial.Object).GetValueOrDefault("decal_material", false):
                    return new RprDecalMaterial(context, transactionState);
                case ToonMaterial _ when transactionState.MaterialNodesSupport.ToonClosure && transactionState.MaterialNodesSupport.BufferSampler:
                    return new RprToonMaterial(context, transactionState);
                case AnisotropicMaterial _:
                    return new RprAnisotropicMaterial(context, transactionState);
                case ColorMaterial _:
                    return new RprColorMaterial(context, transactionState);
                case GlassMaterial _:
                    return new RprGlassMaterial(context, transactionState);
                case PlasticMaterial _:
                    return new RprPlasticMaterial(context, transactionState);
                case MetalMaterial _:
                    return new RprMetalMaterial(context, transactionState);
                case MetallicPaintMaterial _:
                    return new RprMetallicPaintMaterial(context, transactionState);
                case MatteMaterial _:
                    return new RprMatteMaterial(context, transactionState);
                case GenericMaterial _:
                    return new RprGenericMaterial(context, transactionState);
                case PaintMaterial _:
                    return new RprPaintMaterial(context, transactionState);
                case BackscatterMaterial _:
                    return new RprBackscatterMaterial(context, transactionState);
                case SubsurfaceMaterial _:
                    return new RprSubsurfaceMaterial(context, transactionState);
                case PbrMaterial _:
                    return new RprPbrMaterial(context, transactionState);
                case ThinFilmMaterial _:
                    return new RprThinFilmMaterial(context, transactionState);
                case GenericAxfMaterial _:
                    return new RprGenericAxfMaterial(context, transactionState);
                case GenericMdlMaterial _:
                    return new RprGenericMdlMaterial(context, transactionState);
                case DsPbrMaterial _:
                    return new RprDspbrMaterial(context, transactionState);
                default:
                    return new RprDefaultMaterial(context, transactionState);
            }
        }

        /// <summary>
        /// Releases the node held in MaterialNode, only on an explicit dispose, before the base
        /// class cleanup runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                MaterialNode.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Rebuilds the node graph from the current visualizer material and its textures; each
        /// subclass supplies its own version.
        /// </summary>
        public abstract void Update(VizMaterial vizMaterial, IDictionary<string, TextureData> textures);
    }
}
