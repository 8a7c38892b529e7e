/*
 * Drives a toon closure node whose color is either the flat diffuse color or, when the material
 * has a nonzero ramp, a buffer sampler reading a generated color ramp. The sampler coordinate is
 * the negated dot product of the normal and the incoming vector, scaled by ramp + 1. The ramp
 * buffer is rebuilt on each ramp update and owned by this object until it is replaced or disposed.
 */
#region

using System.Collections.Generic;
using System.Linq;
using LANLETRA.ProRender.Adapter.Viz;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

#endregion

namespace LANLETRA.ProRender.Adapter.Materials;

internal class RprToonMaterial : RprMaterial
{
    #region Fields

    /// <summary>
    /// Null until the first ramp update. A later update with ramp 0 leaves it in place.
    /// </summary>
    private RprBuffer _rampData;

    #endregion

    #region Properties

    public override RprMaterialNode MaterialNode => _toonClosureNode;

    #endregion

    private readonly RprBufferSamplerNode _bufferSampler;
    private readonly RprToonClosureNode _toonClosureNode;

    public RprToonMaterial(RprContext context, RprTransactionState transactionState)
        : base(context, transactionState)
    {
        _bufferSampler = new RprBufferSamplerNode(context);
        _toonClosureNode = new RprToonClosureNode(context);
    }

    /// <summary>
    /// Builds ramp + 1 RGBA entries: the base color, then repeated halvings that keep the original
    /// alpha, ending in black. They are written in reverse, so black comes first. For ramp 2 and a
    /// red of 1, the reds are stored as 0 (black), 0.5, 1.
    /// </summary>
    private static unsafe RprBuffer CalculateRampData(RprContext context, Color4F color, int ramp)
    {
        var comp = new float[(ramp + 1) * 4];
        var values = new Color4F[ramp + 1];
        values[0] = color;
        values[ramp] = Color4F.Black;

        for (var i = 1; i < ramp; i++)
        {
            values[i] = values[i - 1] * 0.5f;
            values[i].a = color.a;
        }

        var j = 0;
        foreach (var value in values.Reverse())
        {
            comp[j] = value.r;
            comp[j + 1] = value.g;
            comp[j + 2] = value.b;
            comp[j + 3] = value.a;
            j += 4;
        }

        // The element count is the number of RGBA entries, ramp + 1.
        var bufferDesc = new BufferDesc
        {
            NbElement = (uint)comp.Length / 4,
            ElementType = 2u,
            ElementChannelSize = 4,
        };

        // The array is pinned only inside this block, so the pointer is valid only while the
        // RprBuffer constructor runs.
        fixed (float* compPtr = &comp[0])
        {
            return new RprBuffer(context, bufferDesc, (nint)compPtr);
        }
    }

    public override void Update(VizMaterial vizMaterial, IDictionary<string, TextureData> textures)
    {
        // The toon settings come from the object's UserMaterial, and the cast throws if it is some
        // other type.
        Update((ToonMaterial)vizMaterial.Object.UserMaterial);
    }

    private void Update(ToonMaterial vizToonMaterial)
    {
        // Both child node lists are cleared first, so nodes built by earlier updates do not pile
        // up.
        _toonClosureNode.ChildrenNodes.Clear();
        _bufferSampler.ChildrenNodes.Clear();

        var color = vizToonMaterial.DiffuseColor.ToColor4F();
        var ramp = vizToonMaterial.Ramp;
        // Ramp 0 bypasses the sampler and uses the flat diffuse color.
        if (ramp == 0)
        {
            _toonClosureNode.SetColor(color);
            return;
        }

        // The sampler's data is detached before the old buffer is disposed, so it never points at
        // a freed buffer.
        _bufferSampler.SetInputData(null);
        _rampData?.Dispose();
        _rampData = CalculateRampData(Context, color, ramp);

        RprValue nDotInVec = _toonClosureNode.ChildrenNodes.Dot3(_toonClosureNode.ChildrenNodes.InputLookup(MaterialNodeLookup.N), _toonClosureNode.ChildrenNodes.InputLookup(MaterialNodeLookup.INVEC));
        RprValue nDotInVecNeg = _toonClosureNode.ChildrenNodes.Sub(0.0f, nDotInVec);
        // With ramp 2, a negated dot product of 1 maps to coordinate 3.
        RprValue rampUv = (RprMaterialNode)_toonClosureNode.ChildrenNodes.Mul(nDotInVecNeg, ramp + 1.0f);
        _bufferSampler.SetInputUv(rampUv);
        _bufferSampler.SetInputData(_rampData);

        _toonClosureNode.SetColor(_bufferSampler);
    }

    /// <summary>
    /// Disposes both nodes and the last ramp buffer, then runs the base cleanup.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _toonClosureNode.Dispose();
            _bufferSampler.Dispose();
            _rampData?.Dispose();
        }

        base.Dispose(disposing);
    }
}
