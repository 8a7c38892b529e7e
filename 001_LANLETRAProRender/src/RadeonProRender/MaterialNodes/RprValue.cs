using System;
using System.Numerics;
using Daldarix.Common.Base.Types;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes;

/// <summary>
/// A value a material node input can take: a constant, an image, a buffer or another node.
/// Constants, colours, vectors and node enums convert implicitly.
/// </summary>
internal abstract class RprValue
{
    /// <summary>
    /// Sets this value on one input of the native node.
    /// </summary>
    public abstract void Apply(RprMaterialNode node, MaterialInput input);

    /// <summary>
    /// A copy whose texture lookups read the given uv; nodes are copied into nodes, other values
    /// are shared.
    /// </summary>
    public virtual RprValue Clone(RprMaterialChildrenNodes nodes, RprValue uv) => this;

    public static implicit operator RprValue(float value) => new RprFloatValue(value);

    public static implicit operator RprValue(uint value) => new RprUIntValue(value);

    public static implicit operator RprValue(Color3F value) => new RprFloatValue(value.R, value.G, value.B, 1f);

    public static implicit operator RprValue(Color4F value) => new RprFloatValue(value.R, value.G, value.B, value.A);

    public static implicit operator RprValue(Vector3 value) => new RprFloatValue(value.X, value.Y, value.Z, 0f);

    public static implicit operator RprValue(Vector4 value) => new RprFloatValue(value.X, value.Y, value.Z, value.W);

    public static implicit operator RprValue(RprImage value) => value == null ? null : new RprImageValue(value);

    public static implicit operator RprValue(RprBuffer value) => value == null ? null : new RprBufferValue(value);

    public static implicit operator RprValue(RprMaterialNode value) => value == null ? null : new RprNodeValue(value);

    public static implicit operator RprValue(MaterialNodeOp value) => new RprUIntValue((uint)value);

    public static implicit operator RprValue(MaterialNodeLookup value) => new RprUIntValue((uint)value);

    public static implicit operator RprValue(MaterialNodeUvtype value) => new RprUIntValue((uint)value);

    public static implicit operator RprValue(ImageWrapType value) => new RprUIntValue((uint)value);

    public static implicit operator RprValue(UberMaterialMode value) => new RprUIntValue((uint)value);

    public static implicit operator RprValue(UberMaterialEmissionMode value) => new RprUIntValue((uint)value);
}

/// <summary>
/// Four floats; a single float fills all four.
/// </summary>
internal class RprFloatValue : RprValue
{
    public float X { get; }
    public float Y { get; }
    public float Z { get; }
    public float W { get; }

    public RprFloatValue(float value) : this(value, value, value, value)
    {
    }

    public RprFloatValue(float x, float y, float z, float w)
    {
        X = x;
        Y = y;
        Z = z;
        W = w;
    }

    public override void Apply(RprMaterialNode node, MaterialInput input) => MaterialNodeSetInputFByKey(node.Ptr, input, X, Y, Z, W);
}

internal class RprUIntValue : RprValue
{
    public uint Value { get; }

    public RprUIntValue(uint value)
    {
        Value = value;
    }

    public override void Apply(RprMaterialNode node, MaterialInput input) => MaterialNodeSetInputUByKey(node.Ptr, input, Value);
}

internal class RprImageValue : RprValue
{
    public RprImage Image { get; }

    public RprImageValue(RprImage image)
    {
        Image = image;
    }

    public override void Apply(RprMaterialNode node, MaterialInput input) => MaterialNodeSetInputImageDataByKey(node.Ptr, input, Image.Ptr);
}

internal class RprBufferValue : RprValue
{
    public RprBuffer Buffer { get; }

    public RprBufferValue(RprBuffer buffer)
    {
        Buffer = buffer;
    }

    public override void Apply(RprMaterialNode node, MaterialInput input) => MaterialNodeSetInputBufferDataByKey(node.Ptr, input, Buffer.Ptr);
}

/// <summary>
/// Another node connected to the input.
/// </summary>
internal class RprNodeValue : RprValue
{
    public RprMaterialNode Node { get; }

    public RprNodeValue(RprMaterialNode node)
    {
        Node = node;
    }

    public override void Apply(RprMaterialNode node, MaterialInput input) => MaterialNodeSetInputNByKey(node.Ptr, input, Node.Ptr);

    /// <summary>
    /// Copies the node graph into nodes. A UV lookup becomes uv, and an image texture without its
    /// own UV input reads uv.
    /// </summary>
    public override RprValue Clone(RprMaterialChildrenNodes nodes, RprValue uv)
    {
        if (Node.MaterialNodeType == MaterialNodeType.INPUT_LOOKUP &&
            Node.Inputs.TryGetValue(MaterialInput.VALUE, out var lookup) &&
            lookup is RprUIntValue { Value: (uint)MaterialNodeLookup.UV })
        {
            return uv;
        }

        var copy = nodes.RegisterNode(new RprMaterialNode(nodes.Context, Node.MaterialNodeType));
        foreach (var input in Node.Inputs)
        {
            copy.SetInput(input.Key, input.Value.Clone(nodes, uv));
        }

        if (Node.MaterialNodeType == MaterialNodeType.IMAGE_TEXTURE && !Node.Inputs.ContainsKey(MaterialInput.UV))
        {
            copy.SetInput(MaterialInput.UV, uv);
        }

        return copy;
    }
}

/// <summary>
/// Disconnects the input.
/// </summary>
internal class RprClearNodeValue : RprValue
{
    public override void Apply(RprMaterialNode node, MaterialInput input) => MaterialNodeSetInputNByKey(node.Ptr, input, IntPtr.Zero);
}
