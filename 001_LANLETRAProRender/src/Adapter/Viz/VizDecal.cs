/*
 * Names a Decal descriptor and holds two function graphs, assigned later, for projection and
 * coordinate projection.
 */
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Adapter.Viz
{ 
    class VizDecal : VizObject<Decal>
    {
        public VizFunction Projection { get; set; }
        public VizFunction CoordinateProjection { get; set; }

        public VizDecal(string name, Decal @object)
            : base(name, @object) { }
    }
}
