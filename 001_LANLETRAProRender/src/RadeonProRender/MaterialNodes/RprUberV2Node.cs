/*
 * Configures an uber material node whose inputs fall into diffuse, reflection, refraction,
 * coating, sheen, emission, transparency, subsurface and backscatter groups. The constructor sets
 * no inputs, so each one keeps the native node's starting value until a setter runs, and GetInput
 * throws for any input not yet set. Every setter forwards one value to SetInput under its own
 * UBER_ key. A null argument therefore clears that input, and each value set is recorded in
 * Inputs, where CopyInputsTo can replay it onto another node.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes;

internal class RprUberV2Node : RprMaterialNode
{
    public RprUberV2Node(RprContext context)
        : base(context, MaterialNodeType.UBERV2)
    {
    }

    /// <summary>
    /// Diffuse group of four setters: color, weight, roughness and normal, each writing only its
    /// own key.
    /// </summary>
    public void SetDiffuseColor(RprValue color)
    {
        SetInput(MaterialInput.UBER_DIFFUSE_COLOR, color);
    }

    public void SetDiffuseWeight(RprValue weight)
    {
        SetInput(MaterialInput.UBER_DIFFUSE_WEIGHT, weight);
    }

    public void SetDiffuseRoughness(RprValue roughness)
    {
        SetInput(MaterialInput.UBER_DIFFUSE_ROUGHNESS, roughness);
    }

    public void SetDiffuseNormal(RprValue normal)
    {
        SetInput(MaterialInput.UBER_DIFFUSE_NORMAL, normal);
    }

    /// <summary>
    /// Reflection group of nine setters, covering anisotropy and its rotation, mode, IOR and
    /// metalness as well as color, weight, roughness and normal.
    /// </summary>
    public void SetReflectionColor(RprValue color)
    {
        SetInput(MaterialInput.UBER_REFLECTION_COLOR, color);
    }

    public void SetReflectionWeight(RprValue weight)
    {
        SetInput(MaterialInput.UBER_REFLECTION_WEIGHT, weight);
    }

    public void SetReflectionRoughness(RprValue roughness)
    {
        SetInput(MaterialInput.UBER_REFLECTION_ROUGHNESS, roughness);
    }

    public void SetReflectionAnisotropy(RprValue anisotropy)
    {
        SetInput(MaterialInput.UBER_REFLECTION_ANISOTROPY, anisotropy);
    }

    public void SetReflectionAnisotropyRotation(RprValue anisotropyRotation)
    {
        SetInput(MaterialInput.UBER_REFLECTION_ANISOTROPY_ROTATION, anisotropyRotation);
    }

    /// <summary>
    /// Takes an UberMaterialMode enum rather than an RprValue and relies on an implicit conversion
    /// to RprValue for SetInput.
    /// </summary>
    public void SetReflectionMode(UberMaterialMode mode)
    {
        SetInput(MaterialInput.UBER_REFLECTION_MODE, mode);
    }

    public void SetReflectionIor(RprValue ior)
    {
        SetInput(MaterialInput.UBER_REFLECTION_IOR, ior);
    }

    public void SetReflectionMetalness(RprValue metalness)
    {
        SetInput(MaterialInput.UBER_REFLECTION_METALNESS, metalness);
    }

    public void SetReflectionNormal(RprValue normal)
    {
        SetInput(MaterialInput.UBER_REFLECTION_NORMAL, normal);
    }

    /// <summary>
    /// Refraction group of nine setters, including thin surface, absorption color and distance, and
    /// caustics; refraction IOR and normal are kept apart from the reflection ones.
    /// </summary>
    public void SetRefractionColor(RprValue color)
    {
        SetInput(MaterialInput.UBER_REFRACTION_COLOR, color);
    }

    public void SetRefractionWeight(RprValue weight)
    {
        SetInput(MaterialInput.UBER_REFRACTION_WEIGHT, weight);
    }

    public void SetRefractionRoughness(RprValue roughness)
    {
        SetInput(MaterialInput.UBER_REFRACTION_ROUGHNESS, roughness);
    }

    public void SetRefractionIor(RprValue ior)
    {
        SetInput(MaterialInput.UBER_REFRACTION_IOR, ior);
    }

    public void SetRefractionNormal(RprValue normal)
    {
        SetInput(MaterialInput.UBER_REFRACTION_NORMAL, normal);
    }

    public void SetRefractionThinSurface(RprValue thinSurface)
    {
        SetInput(MaterialInput.UBER_REFRACTION_THIN_SURFACE, thinSurface);
    }

    public void SetRefractionAbsorptionColor(RprValue absorptionColor)
    {
        SetInput(MaterialInput.UBER_REFRACTION_ABSORPTION_COLOR, absorptionColor);
    }

    public void SetRefractionAbsorptionDistance(RprValue absorptionDistance)
    {
        SetInput(MaterialInput.UBER_REFRACTION_ABSORPTION_DISTANCE, absorptionDistance);
    }

    public void SetRefractionCaustics(RprValue caustics)
    {
        SetInput(MaterialInput.UBER_REFRACTION_CAUSTICS, caustics);
    }

    /// <summary>
    /// Coating group of nine setters, whose mode, IOR, metalness and normal are independent of the
    /// reflection inputs of the same names.
    /// </summary>
    public void SetCoatingColor(RprValue color)
    {
        SetInput(MaterialInput.UBER_COATING_COLOR, color);
    }

    public void SetCoatingWeight(RprValue weight)
    {
        SetInput(MaterialInput.UBER_COATING_WEIGHT, weight);
    }

    public void SetCoatingRoughness(RprValue roughness)
    {
        SetInput(MaterialInput.UBER_COATING_ROUGHNESS, roughness);
    }

    public void SetCoatingMode(UberMaterialMode mode)
    {
        SetInput(MaterialInput.UBER_COATING_MODE, mode);
    }

    public void SetCoatingIor(RprValue ior)
    {
        SetInput(MaterialInput.UBER_COATING_IOR, ior);
    }

    public void SetCoatingMetalness(RprValue metalness)
    {
        SetInput(MaterialInput.UBER_COATING_METALNESS, metalness);
    }

    public void SetCoatingNormal(RprValue normal)
    {
        SetInput(MaterialInput.UBER_COATING_NORMAL, normal);
    }

    public void SetCoatingTransmissionColor(RprValue transmissionColor)
    {
        SetInput(MaterialInput.UBER_COATING_TRANSMISSION_COLOR, transmissionColor);
    }

    public void SetCoatingThickness(RprValue thickness)
    {
        SetInput(MaterialInput.UBER_COATING_THICKNESS, thickness);
    }

    /// <summary>
    /// The sheen color is stored under the UBER_SHEEN key, which is the key GetInput and
    /// CopyInputsTo use for it; tint and weight have their own keys.
    /// </summary>
    public void SetSheenColor(RprValue sheen)
    {
        SetInput(MaterialInput.UBER_SHEEN, sheen);
    }

    public void SetSheenTint(RprValue tint)
    {
        SetInput(MaterialInput.UBER_SHEEN_TINT, tint);
    }

    public void SetSheenWeight(RprValue weight)
    {
        SetInput(MaterialInput.UBER_SHEEN_WEIGHT, weight);
    }

    public void SetEmissionColor(RprValue color)
    {
        SetInput(MaterialInput.UBER_EMISSION_COLOR, color);
    }

    public void SetEmissionWeight(RprValue weight)
    {
        SetInput(MaterialInput.UBER_EMISSION_WEIGHT, weight);
    }

    /// <summary>
    /// Takes UberMaterialEmissionMode, an enum separate from UberMaterialMode, and converts it
    /// implicitly like the other mode setters.
    /// </summary>
    public void SetEmissionMode(UberMaterialEmissionMode mode)
    {
        SetInput(MaterialInput.UBER_EMISSION_MODE, mode);
    }

    public void SetTransparency(RprValue transparency)
    {
        SetInput(MaterialInput.UBER_TRANSPARENCY, transparency);
    }

    /// <summary>
    /// Subsurface group of five setters: scatter color, distance and direction, weight and
    /// multiscatter; the two backscatter setters follow.
    /// </summary>
    public void SetSssScatterColor(RprValue color)
    {
        SetInput(MaterialInput.UBER_SSS_SCATTER_COLOR, color);
    }

    public void SetSssScatterDistance(RprValue distance)
    {
        SetInput(MaterialInput.UBER_SSS_SCATTER_DISTANCE, distance);
    }

    public void SetSssScatterDirection(RprValue direction)
    {
        SetInput(MaterialInput.UBER_SSS_SCATTER_DIRECTION, direction);
    }

    public void SetSssWeight(RprValue weight)
    {
        SetInput(MaterialInput.UBER_SSS_WEIGHT, weight);
    }

    public void SetSssMultiscatter(RprValue multiscatter)
    {
        SetInput(MaterialInput.UBER_SSS_MULTISCATTER, multiscatter);
    }

    public void SetBackscatterWeight(RprValue weight)
    {
        SetInput(MaterialInput.UBER_BACKSCATTER_WEIGHT, weight);
    }

    public void SetBackscatterColor(RprValue color)
    {
        SetInput(MaterialInput.UBER_BACKSCATTER_COLOR, color);
    }
}
