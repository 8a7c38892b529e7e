/*
 * Wraps a renderer shape as an emissive area light. The constructor gives the shape an uber
 * material node and turns off its shadow casting and receiving. It starts the light with emission
 * weight 1, primary-only visibility and black emission. The setters push each value to the shape
 * or node, and the color and visibility setters also cache the value so their getters read the
 * copy instead of asking the renderer.
 */
#region

using System.Numerics;
using LANLETRA.ProRender.Common;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using Daldarix.Common.Base.Types;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

#endregion

namespace LANLETRA.ProRender.Adapter.Lights;

internal abstract class RprAreaLight : Disposable
{
    private readonly RprUberV2Node _uber;
    private bool _visiblePrimaryOnlyFlag;
    private Color3F _color;

    public RprShape Shape { get; }

    public RprAreaLight(RprContext context, RprShape shape)
    {
        _uber = new(context);

        Shape = shape;
        Shape.SetMaterial(_uber);
        Shape.SetVisibilityFlag(ShapeInfo.VISIBILITY_SHADOW, false);
        Shape.SetVisibilityFlag(ShapeInfo.VISIBILITY_RECEIVE_SHADOW, false);

        _uber.SetEmissionWeight(1);
        SetVisibilityPrimaryOnly(true);
        // With black emission a new light gives off nothing until a color is set.
        SetEmissiveColor(Color3F.Black);
    }

    public void SetEmissiveColor(Color3F color)
    {
        _uber.SetEmissionColor(color);
        _color = color;
    }

    public Color3F GetEmissiveColor()
    {
        // Returns the cached value, which matches the node only when colors are changed through
        // SetEmissiveColor.
        return _color;
    }

    public void SetTransform(Matrix4x4 transform)
    {
        Shape.SetTransform(transform);
    }

    public Matrix4x4 GetTransform()
    {
        return Shape.GetTransform();
    }

    public void SetVisibilityPrimaryOnly(bool visible)
    {
        Shape.SetVisibilityFlag(ShapeInfo.VISIBILITY_PRIMARY_ONLY_FLAG, visible);
        _visiblePrimaryOnlyFlag = visible;
    }

    public bool GetVisibilityPrimaryOnly()
    {
        return _visiblePrimaryOnlyFlag;
    }

    #region IDisposable

    protected override void Dispose(bool disposing)
    {
        // The shape passed in is owned by this light and is disposed here together with the uber
        // node, on the managed path only.
        if (disposing)
        {
            Shape.Dispose();
            _uber.Dispose();
        }
    }

    #endregion
}
