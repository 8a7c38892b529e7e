using LANLETRA.ProRender.Common;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;
using System.Collections.Generic;
using System.Numerics;

namespace LANLETRA.ProRender.Adapter.Viz
{
    /// <summary>
    /// An abstraction of a RenderGraph material. Materials can have incoming connections with
    /// attribute paths describing which attributes they expose.
    /// </summary>
    class VizMaterial : VizObject<Material>
    {
        /// <summary>
        /// Radii at or below this are treated as zero, so tiny values never add a rounded-corner
        /// node.
        /// </summary>
        private const float RoundCornerRadiusEpsilon = 9e-5f;

        /// <summary>
        /// TriangleMeshName -> VizMaterial instances dictionary.
        /// </summary>
        public Dictionary<string, VizObject> TriangleMeshes { get; } = new Dictionary<string, VizObject>();

        public float CutoutOpacity
        {
            get
            {
                float opacity;

                // Note, there seem to be other materials with 'cutoutOpacity'. This has caused some confusion.
                if (Object.TryGetValue("cutout_opacity", out opacity))
                {
                    return opacity;
                }
                else if (Object.TryGetValue("cutoutOpacity", out opacity))
                {
                    return opacity;
                }

                // With neither key present the material is fully opaque.
                return 1.0f;
            }
        }

        public float? GetRoundCornerRadius(RprMaterialNodesSupport nodesSupport)
        {
            // Null means no rounded corner: either the node is unsupported or the radius does not
            // exceed the epsilon.
            if (nodesSupport.RoundedCorner && Object.TryGetValue("roundcornerradius", out float radius) && radius > RoundCornerRadiusEpsilon)
            {
                return radius;
            }
            return null;
        }

        public VizMaterial(string name, Material @object) 
            : base(name, @object) { }
    }
}
