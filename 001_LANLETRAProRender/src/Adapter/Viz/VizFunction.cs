using Daldarix.Common.Interfaces.Raytrace.Data;
using System.Collections.Generic;

namespace LANLETRA.ProRender.Adapter.Viz
{
    /// <summary>
    /// An abstraction of a Function graph instance. 
    /// </summary>
    class VizFunction : VizObject<Function>
    {
        /// <summary>
        /// Objects the function refers to, keyed by name; keys are unique, so a repeated name needs
        /// an explicit overwrite.
        /// </summary>
        public Dictionary<string, VizObject> Refers { get; } = new Dictionary<string, VizObject>();
        
        public VizFunction(string name, Function @object)
            : base(name, @object) { }
    }
}
