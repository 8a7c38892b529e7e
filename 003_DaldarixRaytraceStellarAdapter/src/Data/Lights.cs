/*
 * Wraps a scene Light as an engine light handle. The constructors read intensity and colour from
 * the shader graph named by the light's "material" entry, turn the colour into a spectrum, and
 * leave Emission and Handle for subclasses to create. Two flags control what the engine shows:
 * Enabled follows whether the item is rooted, and Visible follows the light's "visible" attribute.
 * Both reach the engine only through the Show, Hide and ResetVisibilityToCamera members that each
 * subclass supplies.
 */
using System;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Extensions;
using Daldarix.Raytrace.Stellar.Adapter.Utilities;

namespace Daldarix.Raytrace.Stellar.Adapter.Data;

public interface IStellarVizLight : IStellarVizSceneItem, IWorldTransformable
{
}

public abstract class StellarVizLight<T> : StellarVizSceneItemTransformable<T>, IStellarVizLight where T : IDisposable
{
    private readonly StellarVizShaderGraphs _shaderGraphs;
    private static readonly ILog log = LogManager.GetLogger("Stellar");

    protected abstract void Show();
    protected abstract void Hide();
    protected abstract void ResetVisibilityToCamera();

    // True if the whole light hierarchy is visible
    private bool _isEnabled = true;
    /// <summary>
    /// Setting Enabled to its current value does nothing; otherwise enabling calls Show and
    /// disabling calls Hide.
    /// </summary>
    protected bool Enabled
    {
        get => _isEnabled;
        set
        {
            if (_isEnabled == value)
                return;
            _isEnabled = value;
            if (_isEnabled)
            {
                Show();
                // After Show, camera visibility is pushed again only when Visible is false, so a
                // hidden-to-camera state set while disabled still takes effect on re-enable.
                if (!Visible)
                {
                    ResetVisibilityToCamera();
                }
            }
            else
            {
                Hide();
            }
        }
    }

    // True if this light will be visible in the immediate viewport
    private bool _isVisible = true;
    protected bool Visible
    {
        get => _isVisible;
        set
        {
            if (_isVisible == value)
                return;
            _isVisible = value;
            // While disabled, the new value is only stored, and the Enabled setter applies it
            // later.
            if (!_isEnabled)
                return;
            ResetVisibilityToCamera();
        }
    }
    protected bool IsVisibleToRefraction { get; set; }

    protected StellarEmission Emission { get; set; }

    protected Light LightData { get; }
    protected float Intensity { get; }
    protected StellarSpectrum Spectrum { get; }
    protected Color3F Color { get; }

    protected StellarVizLight(string name, StellarVizScene scene, Light light, StellarVizShaderGraphs shaderGraphs) : this(
        name, scene, light, 1.0f, shaderGraphs)
    {
    }

    /// <summary>
    /// LightData and _shaderGraphs must be assigned before Intensity and Color, because both are
    /// read through GetShaderGraph, and Spectrum then needs Color. Example: shader intensity 5 with
    /// intensityScale 2 gives Intensity 10.
    /// </summary>
    protected StellarVizLight(string name, StellarVizScene scene, Light light, float intensityScale,
        StellarVizShaderGraphs shaderGraphs) : base(name, scene)
    {
        LightData = light;
        _shaderGraphs = shaderGraphs;
        Intensity = GetIntensityFromShaderGraph() * intensityScale;
        Color = GetColorFromShaderGraph();
        Spectrum = this.StellarVizScene.StellarScene.CreateSpectrum(Color.R, Color.G, Color.B);
    }

    public void Update(Light light)
    {
    }

    public override void AttributesChanged()
    {
        // Without a "visible" entry the previous Visible value is kept.
        if (LightData.HasEntry("visible"))
        {
            Visible = LightData.GetBool("visible");
        }
    }

    public override void IsRootedChanged()
    {
        Enabled = this.IsRooted();
    }

    /// <summary>
    /// A null or empty "material" entry logs a warning and returns null, and the getters below then
    /// fall back to their defaults.
    /// </summary>
    protected ShaderGraph GetShaderGraph()
    {
        var shaderGraphName = LightData.GetString("material");
        if (string.IsNullOrEmpty(shaderGraphName))
        {
            log.Warn("Name: " + Name + " - GetShaderGraph: _lightData did not contain material key");
            return null;
        }

        return _shaderGraphs.Get(shaderGraphName);
    }

    protected Color3F GetColorFromShaderGraph()
    {
        var shaderGraph = GetShaderGraph();
        if (shaderGraph != null)
        {
            return shaderGraph.GetColor3F("light_color");
        }

        // A missing shader graph gives white, with no warning beyond the one GetShaderGraph
        // already logged.
        return Color3F.White;
    }

    protected float GetIntensityFromShaderGraph()
    {
        var shaderGraph = GetShaderGraph();
        if (shaderGraph == null)
        {
            log.Warn("Name: " + Name + " - GetIntensityFromShaderGraph: null shaderGraph");
            // An Intensity of 0 here makes every emission derived from it 0 as well.
            return 0.0f;
        }

        return shaderGraph.GetFloat("intensity");
    }

    protected float GetSpotlightSpreadFromShaderGraph()
    {
        var shaderGraph = GetShaderGraph();
        if (shaderGraph == null)
        {
            log.Warn("Name: " + Name + " - GetSpotlightSpreadFromShaderGraph: null shaderGraph");
            return 0.0f;
        }

        return shaderGraph.GetFloat("spread");
    }

    /// <summary>
    /// Rectangle uses x times y, so x 2 and y 0.5 give 1.0. Sphere and any other shape use pi times
    /// AreaSize squared, so AreaSize 0.5 gives about 0.785.
    /// </summary>
    protected float GetLightArea()
    {
        switch (LightData.LightShape)
        {
            case Light.LightShapes.Rectangle:
                return (float)(LightData.x * LightData.y);
            case Light.LightShapes.Sphere:
                return (float)(System.Math.PI * System.Math.Pow(LightData.AreaSize, 2));
            case Light.LightShapes.Cylinder:
                // Side area of a cylinder with radius AreaSize and length x times 2, the same
                // length the cylinder transform gives its C axis; AreaSize 0.1 and x 1 give about
                // 1.257.
                return (float)(2.0 * System.Math.PI * LightData.AreaSize * LightData.x * 2.0);
            default:
                return (float)(System.Math.PI * System.Math.Pow(LightData.AreaSize, 2));
        }
    }

    /// <summary>
    /// Returns Position passed through FlipOrientationC; the disk, rectangle, spot and cylinder
    /// lights start their transforms from it.
    /// </summary>
    protected Matrix34 CreatePositionWithEmissionFlipped()
    {
        // set position
        return Position.FlipOrientationC();
    }
}
