using Daldarix.Common.Interfaces.Raytrace.Data;
using System.Collections.Generic;

namespace LANLETRA.ProRender.Adapter.Viz
{
    /// <summary>
    /// An abstraction of a RenderGraph shader graph. ShaderGraphs hold the mapping between the light sources defined in the render
    /// graph and the light objects attached to the shader graph.
    /// </summary>
    class VizShaderGraph : VizObject<ShaderGraph>
    {
        /// <summary>
        /// Lights attached to this shader graph, keyed by the name of the light source in the
        /// render graph.
        /// </summary>
        public Dictionary<string, VizLight> Lights { get; } = new Dictionary<string, VizLight>();
        
        public VizShaderGraph(string name, ShaderGraph @object)
            : base(name, @object) { }
    }
}
