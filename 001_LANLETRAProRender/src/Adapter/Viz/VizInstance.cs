using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;
using System.Numerics;

namespace LANLETRA.ProRender.Adapter.Viz
{
    /// <summary>
    /// An abstraction of an Instance graph instance. Instances hold the information about the information about the attached object's 
    /// transform in the instance node's local space. Can have an optional object attached to it.
    /// </summary>
    class VizInstance : VizObject<Instance>
    {
        /// <summary>
        /// The object placed by this instance; it may be null.
        /// </summary>
        public VizObject Attached { get; }
        
        public VizInstance(string name, Instance @object, VizObject attached)
            : base(name, @object) => Attached = attached;
    }
}
