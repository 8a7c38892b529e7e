/*
 * Owns the helper nodes that make up a material's graph. Each factory method builds a node on the
 * shared Context, records it through RegisterNode and returns it, so calls can nest as in
 * Add(Mul(a, b), c). Composite helpers such as FresnelBlend, Lerp, Clamp and Combine chain several
 * of these calls and leave every intermediate node in the list. Clear disposes the recorded nodes
 * and empties the list, and Dispose(true) runs Clear, so the nodes are released when this
 * container is cleared or disposed.
 */
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes;

internal class RprMaterialChildrenNodes : Common.Disposable
{
    /// <summary>
    /// Context handed to every node this container creates.
    /// </summary>
    public RprContext Context { get; }

    /// <summary>
    /// Nodes in registration order, which is also the order in which Clear disposes them; nothing
    /// removes single entries.
    /// </summary>
    private readonly List<RprMaterialNode> _nodes = new();

    public RprMaterialChildrenNodes(RprContext context)
    {
        Context = context;
    }

    /// <summary>
    /// Appends the node and returns the same instance, so factory methods can build, register and
    /// return in one expression. There is no duplicate check, so a node registered twice is listed
    /// twice.
    /// </summary>
    public T RegisterNode<T>(T node)
        where T : RprMaterialNode
    {
        _nodes.Add(node);
        return node;
    }

    /// <summary>
    /// Builds a POW node raising value to gamma; with value 0.5 and the default 2.2 it yields about
    /// 0.218. The gamma constant is an RprFloatValue, not a registered node.
    /// </summary>
    public RprValue InvertGamma(RprValue value, float gamma = 2.2f)
    {
        return Pow(value, new RprFloatValue(gamma));
    }

    /// <summary>
    /// The null default is passed unchanged to the texture node's constructor.
    /// </summary>
    public RprImageTextureNode ImageTexture(RprImage image = null!)
    {
        return RegisterNode(new RprImageTextureNode(Context, image));
    }

    public RprInputLookupNode InputLookup(MaterialNodeLookup materialNodeLookup)
    {
        return RegisterNode(new RprInputLookupNode(Context, materialNodeLookup));
    }

    public RprPrimvarLookup PrimvarLookup(uint key)
    {
        return RegisterNode(new RprPrimvarLookup(Context, key));
    }

    public RprUvTriplanarNode UvTriplanar()
    {
        return RegisterNode(new RprUvTriplanarNode(Context));
    }

    public RprUvProceduralNode UvProcedural(MaterialNodeUvtype materialNodeUvtype)
    {
        return RegisterNode(new RprUvProceduralNode(Context, materialNodeUvtype));
    }

    public RprRoundedCornerNode RoundedCorner(float radius, uint samples)
    {
        return RegisterNode(new RprRoundedCornerNode(Context, radius, samples));
    }

    public RprBlendValueNode BlendValue(RprValue a, RprValue b, RprValue weight)
    {
        return RegisterNode(new RprBlendValueNode(Context, a, b, weight));
    }

    public RprBlendNode Blend(RprValue a, RprValue b, RprValue weight)
    {
        return RegisterNode(new RprBlendNode(Context, a, b, weight));
    }

    public RprNormalMapNode NormalMap()
    {
        return RegisterNode(new RprNormalMapNode(Context));
    }

    public RprBumpMapNode BumpMap()
    {
        return RegisterNode(new RprBumpMapNode(Context));
    }

    /// <summary>
    /// Registers eight nodes: two input lookups for the normal and the incoming direction, then
    /// Dot3, Abs, Sub, Mul, Add and the final BlendValue, which uses the result as its weight.
    /// </summary>
    public RprBlendValueNode FresnelBlend(RprValue a, RprValue b, float fA, float fB)
    {
        var normal = InputLookup(MaterialNodeLookup.N);
        var incomingDirection = InputLookup(MaterialNodeLookup.INVEC);

        // Abs makes the weight the same whichever side of the surface the incoming direction comes
        // from.
        var t0 = Sub(Color3F.White, Abs(Dot3(normal, incomingDirection)));
        var range = fB - fA;
        // Linearly maps t0 onto fA..fB: with fA 0.04, fB 1 and t0 0.5, range is 0.96 and the
        // weight is 0.5*0.96+0.04 = 0.52. The floats reach Mul and Add through implicit conversion
        // to RprValue.
        var t1 = Add(Mul(t0, range), fA);

        return BlendValue(a, b, t1);
    }

    public RprTransparentNode Transparent(RprValue color)
    {
        return RegisterNode(new RprTransparentNode(Context, color));
    }

    public RprEmissiveNode Emissive()
    {
        return RegisterNode(new RprEmissiveNode(Context));
    }

    public RprToonClosureNode ToonClosure()
    {
        return RegisterNode(new RprToonClosureNode(Context));
    }

    public RprBufferSamplerNode BufferSampler()
    {
        return RegisterNode(new RprBufferSamplerNode(Context));
    }

    /// <summary>
    /// Computes (1 - t) * a + t * b from four registered nodes; with a 2, b 6 and t 0.25 the result
    /// is 1.5 + 1.5 = 3.
    /// </summary>
    public RprArithmeticNode Lerp(RprValue a, RprValue b, RprValue t)
    {
        return Add(Mul(Sub(new RprFloatValue(1f), t), a), Mul(t, b));
    }

    public RprArithmeticNode Greater(RprValue a, RprValue b)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.GREATER, a, b));
    }

    public RprArithmeticNode GreaterOrEqual(RprValue a, RprValue b)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.GREATER_OR_EQUAL, a, b));
    }

    public RprArithmeticNode Lower(RprValue a, RprValue b)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.LOWER, a, b));
    }

    public RprArithmeticNode LowerOrEqual(RprValue a, RprValue b)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.LOWER_OR_EQUAL, a, b));
    }

    /// <summary>
    /// Takes three operands, condition first, unlike the two-operand comparison and logic helpers.
    /// </summary>
    public RprArithmeticNode Ternary(RprValue condition, RprValue @if, RprValue @else)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.TERNARY, condition, @if, @else));
    }

    public RprArithmeticNode And(RprValue a, RprValue b)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.AND, a, b));
    }

    public RprArithmeticNode Or(RprValue a, RprValue b)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.OR, a, b));
    }

    public RprArithmeticNode Add(RprValue a, RprValue b)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.ADD, a, b));
    }

    public RprArithmeticNode Sub(RprValue a, RprValue b)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.SUB, a, b));
    }

    public RprArithmeticNode Mul(RprValue a, RprValue b)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.MUL, a, b));
    }

    public RprArithmeticNode Div(RprValue a, RprValue b)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.DIV, a, b));
    }

    public RprArithmeticNode Min(RprValue a, RprValue b)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.MIN, a, b));
    }

    public RprArithmeticNode Max(RprValue a, RprValue b)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.MAX, a, b));
    }

    /// <summary>
    /// Applies Max before Min, so 5 with bounds 0 and 1 becomes 5 and then 1; if min exceeds max,
    /// the result is max.
    /// </summary>
    public RprArithmeticNode Clamp(RprValue a, RprValue min, RprValue max)
    {
        return Min(Max(a, min), max);
    }

    public RprArithmeticNode Pow(RprValue a, RprValue b)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.POW, a, b));
    }

    public RprArithmeticNode Abs(RprValue a)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.ABS, a));
    }

    public RprArithmeticNode SelectW(RprValue color0)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.SELECT_W, color0));
    }

    public RprArithmeticNode SelectX(RprValue color0)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.SELECT_X, color0));
    }

    public RprArithmeticNode SelectY(RprValue color0)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.SELECT_Y, color0));
    }

    public RprArithmeticNode SelectZ(RprValue color0)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.SELECT_Z, color0));
    }

    public RprArithmeticNode Dot3(RprValue a, RprValue b)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.DOT3, a, b));
    }

    public RprArithmeticNode Length3(RprValue a)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.LENGTH3, a));
    }

    public RprArithmeticNode Floor(RprValue a)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.FLOOR, a));
    }

    public RprArithmeticNode Mod(RprValue a, RprValue b)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.MOD, a, b));
    }

    public RprArithmeticNode MatMul(RprValue a, RprValue b)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.MAT_MUL, a, b));
    }

    public RprArithmeticNode Normalize3(RprValue a)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.NORMALIZE3, a));
    }


    public RprArithmeticNode Average(RprValue a, RprValue b)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.AVERAGE, a, b));
    }

    public RprArithmeticNode AverageXYZ(RprValue a, RprValue b)
    {
        return RegisterNode(new RprArithmeticNode(Context, MaterialNodeOp.AVERAGE_XYZ, a, b));
    }

    /// <summary>
    /// Multiplies a by the X unit vector and b by the Y unit vector and adds the products, which
    /// registers three nodes; the unit vectors enter as constants through implicit conversion.
    /// </summary>
    public RprArithmeticNode Combine(RprValue a, RprValue b)
    {
        return Add(Mul(a, System.Numerics.Vector4.UnitX), Mul(b, System.Numerics.Vector4.UnitY));
    }

    /// <summary>
    /// Disposes in registration order, then empties the list so a later Clear or Dispose does not
    /// reach the same nodes again and the container can be refilled.
    /// </summary>
    public void Clear()
    {
        foreach (var node in _nodes)
            node.Dispose();

        _nodes.Clear();
    }

    /// <summary>
    /// Clears only when disposing is true, so the managed list is not walked from a finalizer.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
            Clear();

        base.Dispose(disposing);
    }
}
