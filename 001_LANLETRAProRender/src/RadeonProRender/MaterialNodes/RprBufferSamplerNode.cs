/*
 * Wraps a buffer sampler material node created with no inputs; the data to sample and the UV
 * lookup are attached afterwards through the two setters.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes
{
    internal class RprBufferSamplerNode : RprMaterialNode
    {
        public RprBufferSamplerNode(RprContext context) : base(context, MaterialNodeType.BUFFER_SAMPLER)
        {

        }

        public void SetInputUv(RprValue value) => SetInput(MaterialInput.UV, value);

        public void SetInputData(RprValue value) => SetInput(MaterialInput.DATA, value);
    }
}
