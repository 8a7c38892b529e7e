using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Adapter.Viz
{
    /// <summary>
    /// An abstraction of a Light graph instance. 
    /// </summary>
    class VizLight : VizObject<Light>
    {
        /// <summary>
        /// The shader graph this light belongs to, or null while unassigned.
        /// </summary>
        public VizShaderGraph ShaderGraph { get; set; }
        
        public VizLight(string name, Light @object) 
            : base(name, @object) { }
    }
}
