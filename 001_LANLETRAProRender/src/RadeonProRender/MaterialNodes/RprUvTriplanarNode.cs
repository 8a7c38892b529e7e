using System.Numerics;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes;

/// <summary>
/// Triplanar UV node: projects world coordinates along the frame given by the X and Z axes.
/// </summary>
internal class RprUvTriplanarNode : RprMaterialNode
{
    public RprUvTriplanarNode(RprContext context)
        : base(context, MaterialNodeType.UV_TRIPLANAR)
    {
    }

    public void SetUvScale(Vector3 value)
    {
        SetInput(MaterialInput.UV_SCALE, value);
    }

    public void SetXAxis(Vector3 value)
    {
        SetInput(MaterialInput.XAXIS, value);
    }

    public void SetZAxis(Vector3 value)
    {
        SetInput(MaterialInput.ZAXIS, value);
    }

    /// <summary>
    /// Blend weight between the three projections.
    /// </summary>
    public void SetWeight(float value)
    {
        SetInput(MaterialInput.WEIGHT, value);
    }

    public void SetOffset(Vector3 value)
    {
        SetInput(MaterialInput.OFFSET, value);
    }
}
