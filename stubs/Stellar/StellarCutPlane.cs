// Stand-in for the Stellar engine binding: section (cut) planes.
using Daldarix.Common.Base.Types;
using Daldarix.Raytrace.Stellar;

namespace StellarInterop
{
    /// <summary>
    /// A plane that cuts away the geometry on the side its normal points to.
    /// </summary>
    public class StellarCutPlane : StellarSceneObject
    {
        internal StellarCutPlane(StellarScene scene, int id, Float3 origin, Float3 normal) : base(scene)
        {
            Normal = normal;
            Enabled = true;
        }

        public Float3 Normal { get; }
        public bool Enabled { get; internal set; }
    }
}
