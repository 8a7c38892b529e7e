/*
 * Base for the material nodes. The constructor creates the native node in the context's material
 * system and gives the node its own ChildrenNodes, which are disposed along with it.
 */
using System.Collections.Generic;
using LANLETRA.ProRender.Common;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes;

internal class RprMaterialNode : RprObject
{
    public MaterialNodeType MaterialNodeType { get; }

    public RprMaterialChildrenNodes ChildrenNodes { get; }

    public Dictionary<MaterialInput, RprValue> Inputs { get; } = new();

    public RprMaterialNode(RprContext context, MaterialNodeType materialNodeType)
    {
        MaterialNodeType = materialNodeType;
        ChildrenNodes = new RprMaterialChildrenNodes(context);

        MaterialSystemCreateNode(context.MaterialSystem.Ptr, materialNodeType, out _ptr);
    }

    /// <summary>
    /// A null value is replaced by RprClearNodeValue. The value is applied natively before it is
    /// recorded, and it replaces any earlier entry for that input.
    /// </summary>
    public void SetInput(MaterialInput materialInput, RprValue value)
    {
        value ??= new RprClearNodeValue();
        value.Apply(this, materialInput);
        Inputs[materialInput] = value;
    }

    public RprValue GetInput(MaterialInput materialInput)
    {
        // Throws KeyNotFoundException for an input that was never set through SetInput.
        return Inputs[materialInput];
    }

    public void CopyInputsTo(RprMaterialNode dst)
    {
        foreach (var (key, value) in Inputs)
            dst.SetInput(key, value);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            ChildrenNodes.Dispose();

        base.Dispose(disposing);
    }
}
