/*
 * Turns a DS-PBR material's named parameter list and its resolved textures into inputs on the
 * ProRender uber node. Update reads each parameter in one of three ways: GetValue/TryGetValue give
 * colour or texture node values, GetUniformValue gives plain values, and HasWeight tells whether a
 * lobe is active. It then fills the uber node's diffuse, reflection, refraction, cutout
 * transparency, coating, sheen, normal, backscatter, subsurface and emission inputs. Reflection
 * uses either metalness mode or PBR mode, and either can be overlaid by a procedural flake mask.
 * Last, it stores the displacement and sets DependsOnShapeArea only for luminous-power emission.
 */
using LANLETRA.ProRender.Adapter.Viz;
using LANLETRA.ProRender.Common;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace LANLETRA.ProRender.Adapter.Materials
{
    /// <summary>
    /// The material producing Radeon ProRender representation of Direct DS-PBR Plus material.
    /// </summary>
    internal class RprDspbrMaterial : RprMaterial<DsPbrMaterial>
    {
        /// <summary>
        /// Shared threshold used in four places: HasWeight's cutoff, the cutout-opacity test
        /// against 1, the lower clamp on flipFlop, and the subsurface-colour test.
        /// </summary>
        private const float EPSILON = 0.001f;

        /// <summary>
        /// Gets a value indicating whether material needs to be updated according to shape area.
        /// </summary>
        public bool DependsOnShapeArea { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RprDspbrMaterial"/> class.
        /// </summary>
        /// <param name="context">Instance of <see cref="RprContext"/></param>
        /// <param name="transactionState">The transactional state of <see cref="RprMaterial"/>.</param>
        public RprDspbrMaterial(RprContext context, RprTransactionState transactionState) :
            base(context, transactionState)
        {
        }

        /// <summary>
        /// Uses the first parameter item with a matching name. A missing item or a null value
        /// returns false with a null result. Only float and Color3F values are converted; any other
        /// type throws.
        /// </summary>
        private bool TryGetValue(DsPbrMaterial vizMaterial, IDictionary<string, TextureData> textures, string name, out RprValue result)
        {
            var value = vizMaterial.MaterialParameterItemList.FirstOrDefault(x => x.ParameterName == name)?.ParameterValue;
            if (value == null)
            {
                result = null;
                return false;
            }


            //NOTE For float-based textures use grayscale texture to preserve the original source value.
            if (value is float)
            {
                // A float becomes a grey colour looked up with gamma 1. For example, roughness 0.4
                // becomes (0.4, 0.4, 0.4).
                var v = (float)value;
                result = GetColor(textures, name, new Color3F(v, v, v), 1f);
                return true;
            }
            else if (value is Color3F)
            {
                Color3F color = (Color3F)value;
                // The uniform colour goes through InvGamma, and the texture lookup uses gamma 2.2
                // instead of the float branch's 1.
                color = color.InvGamma();
                var t = GetColor(textures, name, color, 2.2f);

                // Gain is applied only when all three hold: a texture is bound under this name,
                // the material allows colour gain for the parameter, and its TextureOperations has
                // texturing enabled.
                if (textures.TryGetValue(name, out var textureData))
                {
                    if (vizMaterial.CanTextureParameterUseColorGain(name))
                    {
                        // Pass the color gain to the RPR texture node, since this is data-driven PBR+. The gain operation is limited to textures only.
                        if (textureData.Operations is TextureOperations operations && operations.EnableTexturing)
                        {
                            var gain = new Color3F(operations.ColorGain.X, operations.ColorGain.Y, operations.ColorGain.Z);
                            // Only the smallest gain component is tested against 1. A gain of (1,
                            // 1, 1) adds no node, while (0.5, 1, 1) wraps the value in a multiply
                            // node.
                            if (!gain.Min().NearlyEqual(1, ModulationEpsilon))
                            {
                                t = MaterialNode.ChildrenNodes.Mul(t, gain);
                            }
                        }
                    }
                }
                result = t;
                return true;

            }
            else
            {
                // Booleans and enums must be read through GetUniformValue instead, or this throws.
                throw new NotImplementedException($"Unexpected type of {name} parameter.");
            }
        }

        /// <summary>
        /// A missing parameter yields a clear node value instead of failing, so optional parameters
        /// can be read freely.
        /// </summary>
        private RprValue GetValue(DsPbrMaterial vizMaterial, IDictionary<string, TextureData> textures, string name)
        {
            if (TryGetValue(vizMaterial, textures, name, out var result))
            {
                return result;
            }

            // Return default value - black color
            return new RprClearNodeValue();
        }

        /// <summary>
        /// The convenient method to retrieve the uniform value (not map connection) of the parameter used not for coloring, but other stuff.
        /// </summary>
        private T GetUniformValue<T>(DsPbrMaterial dsPbrMaterial, string name)
        {
            // First throws if the name is absent, and unboxing throws unless the stored type is
            // exactly T. So every uniform name read in Update must exist with exactly that type.
            var item = dsPbrMaterial.MaterialParameterItemList.First(x => x.ParameterName == name);
            return (T)item.ParameterValue;
        }

        private bool HasWeight(DsPbrMaterial dsPbrMaterial, IDictionary<string, TextureData> textures, string name)
        {
            // The parameter must also exist as a float here. A bound texture counts as weight even
            // when the uniform is 0, while 0.0005 with no texture counts as no weight.
            float value = GetUniformValue<float>(dsPbrMaterial, name);
            bool textureConnected = false;
            if (textures.TryGetValue(name, out var textureData))
            {
                textureConnected = true;
            }

            // Weighted if a texture is connected or the value is greater than 0.001.
            return textureConnected || value > EPSILON;
        }

        /// <summary>
        /// Updates the RPR representation of this object from the visualization context.
        /// </summary>
        /// <param name="vizMaterial">The visualization material.</param>
        /// <param name="vizUserMaterial">The visualization user material.</param>
        /// <param name="textures">The resolved textures.</param>
        protected override void Update(VizMaterial vizMaterial, DsPbrMaterial vizUserMaterial, IDictionary<string, TextureData> textures)
        {
            // Darkens non-metal reflection colour by the factor 1 - 0.9 × roughness. Roughness 0.5
            // gives 0.55, and roughness 1 gives 0.1.
            const float reflectionTint = 0.9f;

            ClearComponents();

            // The radius is passed to both normal lookups, the base one and the clearcoat one.
            var roundCornerRadius = vizMaterial.GetRoundCornerRadius(TransactionState.MaterialNodesSupport);

            RprValue albedo = GetValue(vizUserMaterial, textures, "albedo");
            RprValue metallic = GetValue(vizUserMaterial, textures, "metallic");
            // This single flag picks metalness or PBR mode for the reflection weight, colour, IOR
            // and mode set below.
            bool isMetallicWeightNonZero = HasWeight(vizUserMaterial, textures, "metallic");
            RprValue roughness = GetValue(vizUserMaterial, textures, "roughness");
            RprValue anisotropy = GetValue(vizUserMaterial, textures, "anisotropy");
            RprValue anisotropyRotation = GetValue(vizUserMaterial, textures, "anisotropyRotation");

            // The return values are ignored; whatever the helpers place in the out variables is
            // assigned to the uber inputs.
            TryGetNormal(textures, "normal", roundCornerRadius, out var normal);

            TryGetDisplacement(textures, "displacement", out var displacement);

            RprValue translucencyColor;
            // Without its own value, translucency colour reuses the albedo value.
            if (!TryGetValue(vizUserMaterial, textures, "translucencyColor", out translucencyColor))
            {
                translucencyColor = albedo;
            }

            RprValue translucency = GetValue(vizUserMaterial, textures, "translucency");

            RprValue transparency = GetValue(vizUserMaterial, textures, "transparency");

            RprValue cutoutOpacity = GetValue(vizUserMaterial, textures, "cutoutOpacity");

            RprValue specular = GetValue(vizUserMaterial, textures, "specular");
            RprValue specularTint = GetValue(vizUserMaterial, textures, "specularTint");

            RprValue sheenColor = GetValue(vizUserMaterial, textures, "sheenColor");
            RprValue sheenRoughness = GetValue(vizUserMaterial, textures, "sheenRoughness");

            RprValue flakeCoverage = GetValue(vizUserMaterial, textures, "flakeCoverage");
            bool flakeCoverageWeightNonZero = HasWeight(vizUserMaterial, textures, "flakeCoverage");

            RprValue flakeColor = GetValue(vizUserMaterial, textures, "flakeColor");

            float flakeSize = GetUniformValue<float>(vizUserMaterial, "flakeSize");

            RprValue flakeRoughness = GetValue(vizUserMaterial, textures, "flakeRoughness");

            RprValue flipFlop = GetValue(vizUserMaterial, textures, "flipFlop");
            bool flipFlopWeightNonZero = HasWeight(vizUserMaterial, textures, "flipFlop");

            RprValue flipFlopColor = GetValue(vizUserMaterial, textures, "flipFlopColor");

            RprValue clearcoat = GetValue(vizUserMaterial, textures, "clearcoat");
            RprValue clearcoatRoughness = GetValue(vizUserMaterial, textures, "clearcoatRoughness");

            TryGetNormal(textures, "clearcoatNormal", roundCornerRadius, out var clearcoatNormal);

            RprValue emissionColor = GetValue(vizUserMaterial, textures, "emissionColor");
            float emissionValue = GetUniformValue<float>(vizUserMaterial, "emissionValue");
            // The enum's string form is compared against "LUMINOUS_POWER" in the emission step.
            string emissionMode = GetUniformValue<DsPbrEnum>(vizUserMaterial, "emissionMode").StrRep;
            bool emissionEnergyNormalization = GetUniformValue<bool>(vizUserMaterial, "emissionEnergyNormalization");

            bool thinWalled = GetUniformValue<bool>(vizUserMaterial, "thinWalled");

            float ior = GetUniformValue<float>(vizUserMaterial, "ior");

            Color3F attenuationColor = GetUniformValue<Color3F>(vizUserMaterial, "attenuationColor");

            float attenuationDistance = GetUniformValue<float>(vizUserMaterial, "attenuationDistance");

            Color3F subsurfaceColor = GetUniformValue<Color3F>(vizUserMaterial, "subsurfaceColor");

            float subsurfaceAnisotropy = GetUniformValue<float>(vizUserMaterial, "subsurfaceAnisotropy");

            // Material conversion
            // cutout opacity
            {
                // When the material-level opacity is not within 0.001 of 1, the smaller of the two
                // opacities wins. For example, 0.5 combined with a parameter of 0.8 gives 0.5.
                if (!vizMaterial.CutoutOpacity.NearlyEqual(1f, EPSILON))
                {
                    cutoutOpacity = Uber.ChildrenNodes.Min(vizMaterial.CutoutOpacity, cutoutOpacity);
                }
            }

            // The diffuse weight is fixed at 1, so albedo alone controls diffuse strength.
            Uber.SetDiffuseWeight(1.0f);
            Uber.SetDiffuseColor(albedo);

            // Roughness is written only when the backend reports diffuse-roughness support.
            if (TransactionState.UberSupport.DiffuseRoughness)
            {
                Uber.SetDiffuseRoughness(roughness);
            }

            // Reflection
            RprValue reflectionWeight;
            RprValue reflectionColor;

            RprValue reflectionRoughness = roughness;
            RprValue reflectionIor = null;

            // Metal path: full weight and the albedo as colour. The metallic amount itself is
            // passed later through SetReflectionMetalness.
            if (isMetallicWeightNonZero)
            {
                reflectionWeight = 1.0f;   // don't multiply weight by metallic this kills reflection
                reflectionColor = albedo;
            }
            else
            {
                // dp is |N·I|, the absolute cosine between the surface normal and the incoming
                // vector. It is used below as the blend factor between IOR 1.5 and the clamped
                // ior.
                var inputLookup1 = Uber.ChildrenNodes.InputLookup(MaterialNodeLookup.N);
                var inputLookup2 = Uber.ChildrenNodes.InputLookup(MaterialNodeLookup.INVEC);
                var dp = Uber.ChildrenNodes.Abs(Uber.ChildrenNodes.Dot3(inputLookup2, inputLookup1));

                reflectionColor = Uber.ChildrenNodes.BlendValue(
                    Color4F.White,
                    specularTint,
                    1.0f);

                // Example: roughness 0.5 scales the tinted colour by 1 - 0.9 × 0.5 = 0.55.
                reflectionColor = Uber.ChildrenNodes.Mul(reflectionColor, Uber.ChildrenNodes.Sub(1.0f,
                        Uber.ChildrenNodes.Mul(reflectionTint, roughness)));

                reflectionIor = Uber.ChildrenNodes.BlendValue(
                    (RprValue)1.5f,
                    (RprValue)Math.Max(ior, 1.0f), // Do not allow negative IORs (less than 1.0).
                    dp);

                // In PBR mode the specular parameter alone sets the reflection weight.
                reflectionWeight = specular;
            }

            if (flakeCoverageWeightNonZero)
            {
                // Deal with the environment map which does not make sense with UV textures.
                // We need to pass world coordinates as UVs in order to have floating constant noise.
                float scale = 1.0f / (Math.Max(flakeSize / 10.0f, 0.0001f));
                // The scale is 1 / max(flakeSize / 10, 0.0001). flakeSize 2 gives 5, and flakeSize
                // 0 gives 10000. A triplanar node with weight 0 and zero offset feeds this scale
                // into the density texture's UVs.
                RprUvTriplanarNode worldCoordinate = Uber.ChildrenNodes.UvTriplanar();
                worldCoordinate.SetUvScale(new Vector3(scale));
                worldCoordinate.SetXAxis(Vector3.UnitX);
                worldCoordinate.SetZAxis(Vector3.UnitY);
                worldCoordinate.SetWeight(0);
                worldCoordinate.SetOffset(Vector3.Zero);
                // The flake density image comes from RprApi.FlakesDensityPath, is read with gamma
                // 2.2 and is sampled at the triplanar coordinates.
                RprImage flake = CreateTexture(RprApi.FlakesDensityPath, 2.2f);
                RprImageTextureNode flakeDensity = Uber.ChildrenNodes.ImageTexture(flake);
                flakeDensity.SetUv(worldCoordinate);

                // flipFlop is clamped to at least EPSILON so that 1/(f×f) stays finite. The blend
                // factor is |N·I|^(1/f²): f = 0.5 gives exponent 4, so a cosine of 0.5 yields
                // 0.0625.
                if (flipFlopWeightNonZero)
                {
                    var inputLookup1 = Uber.ChildrenNodes.InputLookup(MaterialNodeLookup.N);
                    var inputLookup2 = Uber.ChildrenNodes.InputLookup(MaterialNodeLookup.INVEC);

                    flipFlop = Uber.ChildrenNodes.Max(EPSILON, flipFlop);
                    flakeColor = Uber.ChildrenNodes.BlendValue(
                        flakeColor,
                        flipFlopColor,
                        Uber.ChildrenNodes.Pow(
                            Uber.ChildrenNodes.Abs(Uber.ChildrenNodes.Dot3(inputLookup2, inputLookup1)),
                            Uber.ChildrenNodes.Div(1.0f, Uber.ChildrenNodes.Mul(flipFlop, flipFlop))));
                }

                // A per-point binary mask: a point is flake wherever the coverage's X channel is
                // at least the density sample's X channel.
                var weight = Uber.ChildrenNodes.GreaterOrEqual(Uber.ChildrenNodes.SelectX(flakeCoverage), Uber.ChildrenNodes.SelectX(flakeDensity));

                // Flake points take the flake colour and flake roughness, while other points keep
                // the earlier colour and the base roughness.
                reflectionColor = Uber.ChildrenNodes.Ternary(weight, flakeColor, reflectionColor);
                reflectionRoughness = Uber.ChildrenNodes.Ternary(weight, flakeRoughness, roughness);

                // Metal keeps its weight of 1 everywhere, while non-metal gets weight 1 on flakes
                // and specular elsewhere.
                if (!isMetallicWeightNonZero)
                {
                    reflectionWeight = Uber.ChildrenNodes.Ternary(weight, ((RprValue)1.0f), specular);
                }
            }

            Uber.SetReflectionWeight(reflectionWeight);
            Uber.SetReflectionColor(reflectionColor);
            Uber.SetReflectionRoughness(reflectionRoughness);
            Uber.SetReflectionAnisotropy(anisotropy);

            // The rotation is inverted, so 0.25 becomes 0.75.
            Uber.SetReflectionAnisotropyRotation(Uber.ChildrenNodes.Sub(1.0f, anisotropyRotation));

            if (isMetallicWeightNonZero)
            {
                Uber.SetReflectionMode(UberMaterialMode.METALNESS);
                Uber.SetReflectionMetalness(metallic);
            }
            else
            {
                Uber.SetReflectionMode(UberMaterialMode.PBR);
                // reflectionIor is set only on the PBR path; on the metal path it stays null and
                // is never passed.
                Uber.SetReflectionIor(reflectionIor);
            }

            // Refraction
            Uber.SetRefractionWeight(transparency);
            // Refraction uses the raw ior, not the at-least-1 clamp applied to the reflection IOR.
            Uber.SetRefractionColor(albedo);
            Uber.SetRefractionRoughness(roughness);
            Uber.SetRefractionIor(ior);

            if (TransactionState.UberSupport.RefractionCaustics)
            {
                Uber.SetRefractionCaustics(1u);
            }

            if (thinWalled)
            {
                Uber.SetRefractionThinSurface(1u); // 1
            }
            else
            {
                // Skip volumetric effect otherwise it is causing issues with raycasted shadowing
                // in these software: Rhino/ Katana/ NUKE, but not in Houdini. Viz does not
                // have material preview render, hence we need these extra controls for the texture gallery and user to enjoy it.
                float absorptionDistance = attenuationDistance * 0.1f;
                // The absorption distance is a tenth of the attenuation distance, so 50 gives 5.
                // Below MinAbsorptionDistance the colour becomes black and the distance is raised
                // to that minimum.
                if (absorptionDistance < MinAbsorptionDistance)
                {
                    attenuationColor = Color3F.Black;
                }

                Uber.SetRefractionThinSurface(0u);
                Uber.SetRefractionAbsorptionColor(attenuationColor);
                Uber.SetRefractionAbsorptionDistance(Math.Max(absorptionDistance, MinAbsorptionDistance));
            }

            // Transparency (only for cutouts)
            Uber.SetTransparency(Uber.ChildrenNodes.Sub(1.0f, cutoutOpacity));

            // Coating
            Uber.SetCoatingWeight(clearcoat);
            // Coating colour is fixed at white, so clearcoat controls only the coating amount.
            Uber.SetCoatingColor(Color3F.White);
            Uber.SetCoatingRoughness(clearcoatRoughness);

            // Sheen: the uber node has no sheen roughness, and the sheen colour alone sets the
            // amount (black, the default, gives none).
            if (TransactionState.UberSupport.Sheen)
            {
                // Weight and tint are both fixed at 1, leaving the colour as the only variable.
                Uber.SetSheenWeight(1.0f);
                Uber.SetSheenColor(sheenColor);
                Uber.SetSheenTint(1.0f);
            }

            // Normal mapping
            Uber.SetDiffuseNormal(normal);
            // The coat gets its own normal; the diffuse, reflection and, when supported,
            // refraction inputs share the base normal.
            Uber.SetCoatingNormal(clearcoatNormal);
            Uber.SetReflectionNormal(normal);

            if (TransactionState.UberSupport.RefractionNormal)
            {
                Uber.SetRefractionNormal(normal);
            }
            // Transmission
            Uber.SetBackscatterWeight(translucency);
            // This may be the same albedo value as the diffuse colour when translucencyColor is
            // absent.
            Uber.SetBackscatterColor(translucencyColor);

            // Subsurface scattering
            if (TransactionState.UberSupport.SSS)
            {
                // Any channel above 0.001 enables full scattering. Otherwise the weight stays 1
                // with a black scatter colour, so (0, 0, 0.0005) takes the black path. The scatter
                // distance here uses attenuationDistance unscaled, unlike the absorption distance.
                float backscatteringWeight = (subsurfaceColor.Max() > EPSILON) ? 1.0f : 0.0f;

                if (backscatteringWeight > 0.0f)
                {
                    Uber.SetSssWeight(backscatteringWeight);
                    Uber.SetSssScatterColor(subsurfaceColor);
                    Uber.SetSssMultiscatter(1u);
                    Uber.SetSssScatterDistance(attenuationDistance);
                    Uber.SetSssScatterDirection(subsurfaceAnisotropy);
                }
                else
                {
                    Uber.SetSssWeight(1.0f);
                    Uber.SetSssScatterColor(Color3F.Black);
                }
            }

            // Emission
            bool hasEmits = emissionValue > 0.0f;
            // Requires both a positive emission value and the luminous-power mode.
            bool isLuminousPower = hasEmits && emissionMode == "LUMINOUS_POWER";

            if (hasEmits)
            {
                // 1/π ≈ 0.3183.
                const float lambertBrdf = 1.0f / (float)Math.PI;

                if (emissionEnergyNormalization)
                {
                    // Divides the colour by its luminance using the Rec.709 weights. White (1, 1,
                    // 1) has luminance 1 and is unchanged, while pure red is divided by about
                    // 0.2127, giving about 4.70.
                    emissionColor = Uber.ChildrenNodes.Div(emissionColor, Uber.ChildrenNodes.Dot3(emissionColor, new RprFloatValue(0.2126729f, 0.7151522f, 0.0721750f, 1f)));
                }

                // Example: emissionValue 10 multiplies the colour by 10/π ≈ 3.18.
                emissionColor = Uber.ChildrenNodes.Mul(lambertBrdf * emissionValue, emissionColor);

                // Inside this branch hasEmits is true, so the weight written is 1.
                Uber.SetEmissionWeight(hasEmits ? 1.0f : 0.0f);
                Uber.SetEmissionColor(emissionColor);
            }

            // Both values are set on every update; DependsOnShapeArea is false whenever there is
            // no emission or the mode is not luminous power.
            Displacement = displacement;
            DependsOnShapeArea = isLuminousPower;
        }
    }
}
