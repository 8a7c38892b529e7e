/*
 * Creates a procedural UV node and sets its UV type in the constructor; origin, axes, UV scale and
 * threshold are optional setters through SetInput.
 */
using System.Numerics;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes;

internal class RprUvProceduralNode : RprMaterialNode
{
    public RprUvProceduralNode(RprContext context, MaterialNodeUvtype materialNodeUvtype)
        : base(context, MaterialNodeType.UV_PROCEDURAL)
    {
        SetUvType(materialNodeUvtype);
    }

    public void SetUvType(MaterialNodeUvtype value)
    {
        SetInput(MaterialInput.UV_TYPE, value);
    }

    /// <summary>
    /// Vector3 and float arguments reach SetInput through implicit conversion to RprValue, so these
    /// setters cannot pass null to clear an input.
    /// </summary>
    public void SetOrigin(Vector3 value)
    {
        SetInput(MaterialInput.ORIGIN, value);
    }

    public void SetZAxis(Vector3 value)
    {
        SetInput(MaterialInput.ZAXIS, value);
    }

    public void SetXAxis(Vector3 value)
    {
        SetInput(MaterialInput.XAXIS, value);
    }

    public void SetUvScale(Vector3 value)
    {
        SetInput(MaterialInput.UV_SCALE, value);
    }

    public void SetThreshold(float value)
    {
        SetInput(MaterialInput.THRESHOLD, value);
    }
}
