/*
 * Creates a MaterialX node and loads its definition from a file path or a memory buffer; both
 * calls bypass SetInput, so Inputs never records them.
 */
using System;
using FireRender.LANLETRA.RenderEngine.Core;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes;

internal class RprMatXNode : RprMaterialNode
{
    public RprMatXNode(RprContext context)
        : base(context, MaterialNodeType.MATX)
    {
    }

    public void SetFile(string xmlFile)
    {
        MaterialXSetFile(Ptr, xmlFile);
    }

    public void SetFileAsBuffer(IntPtr data, long size)
    {
        MaterialXSetFileAsBuffer(Ptr, data, size);
    }
}
