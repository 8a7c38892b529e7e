using Daldarix.Common.Interfaces.Raytrace.Data;
using System.Collections.Generic;

namespace LANLETRA.ProRender.Adapter.Viz
{
    /// <summary>
    /// An abstraction of a Group graph instance. Instances hold the information about the object's 
    /// transform in the Group's local space.
    /// </summary>
    class VizGroup : VizObject<Group>
    {
        /// <summary>
        /// Objects attached to this group, keyed by name. Transforms up the tree follow Parent, not
        /// this map.
        /// </summary>
        public Dictionary<string, VizObject> Attached { get; } = new Dictionary<string, VizObject>();
        
        public VizGroup(string name, Group @object)
            : base(name, @object) { }
    }
}
